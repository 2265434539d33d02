using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Optimizer.Common.Tools;
using ServiceStack.Text;

namespace Dalrotia.Optimizer.Core.Common.Library.Acp
{
    #region Types

    /// <summary>
    /// ACP me resource user info
    /// </summary>
    public class MeResourceUserInfo
    {
        /// <summary>
        /// First name
        /// </summary>
        public string FirstName;

        /// <summary>
        /// Last name
        /// </summary>
        public string LastName;

        /// <summary>
        /// E-Mail address
        /// </summary>
        public string Email;

        /// <summary>
        /// Language
        /// </summary>
        public string Language;

    }

    #endregion
}
