using System;
using Dalrotia.OE.WinCore.Interface;
using System.Collections.Generic;

namespace Dalrotia.OE.UiCore
{
    /// <summary>
    /// Defines a service which provides convenient ways to parse AOE commands / parameters.
    /// </summary>
    public interface IAoeProtocolParser
    {
        /// <summary>
        /// Parses the specified URI into the specified command / parameters.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="aoeCommand">The AOE command.</param>
        /// <param name="parameters">The parameters.</param>
        void Parse(Uri uri, out AoeCommand aoeCommand, out IDictionary<string, string> parameters);

        /// <summary>
        /// Parses the specified aoe call data.
        /// </summary>
        /// <param name="aoeCallData">The AOE call data.</param>
        /// <param name="aoeCommand">The AOE command.</param>
        /// <param name="parameters">The parameters.</param>
        void Parse(AoeCallData aoeCallData, out AoeCommand aoeCommand, out IDictionary<string, string> parameters);
    }
}
