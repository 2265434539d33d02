/*
 * Declares containers for cleaner exclusions keyed by ExclusionSource: ExclusionList keeps a list
 * of plain strings per source, and WildcardExclusionList keeps a list of RegexEntry items per
 * source, each pairing a compiled Regex with a separate StaticPart string.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces.Model.Cleaner;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes.Interfaces;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
  class RegexEntry
  {
    public Regex Regex;
    public string StaticPart;
  }

  class ExclusionList : Dictionary<ExclusionSource, List<String>>
  {

  }
  class WildcardExclusionList : Dictionary<ExclusionSource, List<RegexEntry>>
  {

  }
}
