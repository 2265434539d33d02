/*
 * Selects which cleaner kind LoadWinApp2 loads definitions for.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public enum Winapp2CleanerType
    {
        Junk,
        Registry
    }
}
