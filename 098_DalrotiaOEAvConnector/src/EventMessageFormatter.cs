/*
 * Fills the numbered placeholders in event messages with their parameters, writing the result back
 * onto the ServiceEvent or WinAvEvent passed in.
 */
using Dalrotia.OE.WinCore.Interface;
using System;
using System.Collections.Generic;

namespace Dalrotia.OE.AvConnector
{
    public class EventMessageFormatter
    {
        public void UpdateEventMessage(ServiceEvent serviceEvent)
        {
            serviceEvent.Message = FormatMessage(serviceEvent.Message, serviceEvent.Parameters);
        }

        public void UpdateEventMessage(Dalrotia.OE.AvConnector.Interface.WinAvEvent avEvent)
        {
            avEvent.Message = FormatMessage(avEvent.Message, avEvent.Parameters);
        }

        /// <summary>
        /// Parameter i (0-based) replaces the first occurrence of %(i+1)!d!, or failing that
        /// %(i+1), or failing that %s, and only one placeholder is replaced per parameter. The !d!
        /// form is tried first because %1 is its prefix. For example, "Found %1 in %s" with [x, y]
        /// becomes "Found x in %s" and then "Found x in y".
        /// </summary>
        private string FormatMessage(string message, List<string> parameters)
        {
            // A null or empty message yields an empty string, and a null parameter list returns
            // the message unchanged.
            if (string.IsNullOrEmpty(message))
            {
                return string.Empty;
            }

            if (parameters == null)
            {
                return message;
            }

            string[] placeHolders = { "%{0}!d!", "%{0}", "%s" };

            for (int index = 0; index < parameters.Count; index++)
            {
                string parameter = parameters[index].Replace("@APOSTROPHE@", "'");

                placeHolders[0] = string.Format("%{0}!d!", index + 1); // Integer
                placeHolders[1] = string.Format("%{0}", index + 1);    // string

                foreach (var placeHolder in placeHolders)
                {
                    int position = message.IndexOf(placeHolder, StringComparison.Ordinal);

                    if (position < 0)
                    {
                        continue;
                    }

                    message = message.Remove(position, placeHolder.Length).Insert(position, parameter);
                    break;
                }
            }

            return message;
        }
    }
}
