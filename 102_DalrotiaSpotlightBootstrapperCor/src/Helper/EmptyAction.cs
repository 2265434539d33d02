/*
 * Provides shared do-nothing delegates, one parameterless and one taking an argument, for use
 * wherever an Action or Action<T> is expected; each closed EmptyAction<T> has its own instance.
 */
#region Usings

using System;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    #region Class

    public static class EmptyAction
    {
        #region Members

        public static readonly Action DoNothing = () => { };

        #endregion
    }

    #endregion

    #region Class

    public static class EmptyAction<T>
    {
        #region Members

        public static readonly Action<T> DoNothing = _ => { };

        #endregion
    }

    #endregion
}
