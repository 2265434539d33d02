/*
 * Formats a DateTime for debug logs as year/month/day-hour:minute:second.milliseconds, followed by
 * the UTC offset in parentheses.
 */
using System;

#pragma warning disable SA1636 // File header copyright text must match
namespace Dalrotia.SystemSpeedup.Core.Host.Services
#pragma warning restore SA1636 // File header copyright text must match
{
  public static class DateTimeDbgStringHelper
  {
    public static string DbgStr(this DateTime d)
    {
      return d.ToString("yyyy/MM/dd-HH:mm:ss.fff(zzz)");
    }
  }
}
