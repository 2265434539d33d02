/*
 * Turns an incoming call, given either as a URI or as call data, into an AoeCommand and its
 * parameters. Both paths share one command lookup and rethrow any failure as
 * AoeCommandParseException, carrying the raw input as text.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.UiCore
{
    public class AoeProtocolParser : IAoeProtocolParser
    {
        public void Parse(Uri uri, out AoeCommand aoeCommand, out IDictionary<string, string> parameters)
        {
            try
            {
                aoeCommand = ParseCommand(uri.Host);
                parameters = uri.GetParameters();
            }
            catch (Exception ex)
            {
                throw new AoeCommandParseException(uri.ToString(), ex);
            }
        }

        public void Parse(AoeCallData aoeCallData, out AoeCommand aoeCommand, out IDictionary<string, string> parameters)
        {
            try
            {
                aoeCommand = ParseCommand(aoeCallData.Method);
                parameters = aoeCallData.Params;
            }
            catch (Exception ex)
            {
                // Call data is serialized to JSON so the exception can carry the input that
                // failed.
                throw new AoeCommandParseException(ServiceStack.Text.JsonSerializer.SerializeToString(aoeCallData), ex);
            }
        }

        private static AoeCommand ParseCommand(string rawCommand)
        {
            return EnumUtils<AoeCommand>.Parse(rawCommand, true);
        }
    }
}
