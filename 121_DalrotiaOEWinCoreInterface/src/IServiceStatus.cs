namespace Dalrotia.OE.WinCore.Interface
{
    using System.Diagnostics.CodeAnalysis;

    using ServiceStack.Text;

    public interface IServiceStatus
    {
        /// <summary>
        /// Read-only: the implementation derives it, and callers cannot set it.
        /// </summary>
        string CheckSum { get; }

        /// <summary>
        /// returns Query status.
        /// Minimum status contains necessary 'name' member.
        /// </summary>
        JsonObject GetStatus();
    }
}
