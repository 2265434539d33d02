/*
 * Lets tree nodes expose a settable link to their parent node.
 */
namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    public interface ITreeViewNode
    {
        #region Properties
        ITreeViewNode Parent { get; set; }
        #endregion
    }
}
