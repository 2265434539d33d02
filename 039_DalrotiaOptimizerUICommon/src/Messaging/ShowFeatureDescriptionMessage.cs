/*
 * Message requesting a feature description, tagged with the request's origin.
 */
namespace Dalrotia.Optimizer.UI.Common.Messaging
{
    public class ShowFeatureDescriptionMessage
    {
        public ShowFeatureDescriptionMessageOrigin Origin { get; set; }
    }
}
