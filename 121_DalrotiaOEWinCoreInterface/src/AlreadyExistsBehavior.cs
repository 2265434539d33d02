/*
 * Chooses whether Save replaces an existing value; DontOverwrite is another name for
 * DoNotOverwrite.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public enum AlreadyExistsBehavior
    {
        Overwrite = 0,
        DoNotOverwrite,
        DontOverwrite = DoNotOverwrite
    }
}
