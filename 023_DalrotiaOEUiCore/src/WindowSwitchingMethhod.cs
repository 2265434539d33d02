/*
 * Options for bringing a window forward, with or without the Alt+Tab sequence.
 */
namespace Dalrotia.OE.UiCore
{
    public enum WindowSwitchingMethhod
    {
        UseAltTabSequence = 0,

        DoNotUseAltTabSequence = 1
    }
}
