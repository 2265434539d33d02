/*
 * Extension that appends the inner exception's full ToString text, stack trace included, after the
 * outer message, separated by a space.
 */
using System;

namespace Dalrotia.GameBooster.Core.CommonUtils
{
    public static class ExceptionHelper
    {
        public static string FullExceptionMessage(this Exception exception)
        {
            if (exception.InnerException != null)
            {
                return exception.Message + " " + exception.InnerException;
            }
            return exception.Message;
        }
    }
}
