/*
 * Extension methods that raise an event only when it has subscribers. The delegate is passed by
 * value, so the null check and the call use the same reference even if a subscriber detaches in
 * between.
 */
using System;

namespace Dalrotia.OE.WinCore
{
    public static class EventHandlerExtensions
    {
        public static void SafeInvoke<T>(this EventHandler<T> eventHandler, object sender, T eventArgs) where T : EventArgs
        {
            if (eventHandler != null)
            {
                eventHandler(sender, eventArgs);
            }
        }
        public static void SafeInvoke(this EventHandler eventHandler, object sender, EventArgs eventArgs)
        {
            if (eventHandler != null)
            {
                eventHandler(sender, eventArgs);
            }
        }
    }
}
