/*
 * Empty event data passed to setting-change callbacks; it carries no fields.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public class SettingChangeEventArgs : EventArgs
    {
        public SettingChangeEventArgs() { }
    }
}
