/*
 * Parses text made of "name: digit" pairs into five protection component values and succeeds only
 * if all five names appear.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public class AvProtectionState
    {
        public int Firewall { get; set; }

        public int Guard { get; set; }

        public int Umbrella { get; set; }

        public int Webguard { get; set; }

        public int Mailguard { get; set; }

        public static bool TryParse(string protectionStateString, out AvProtectionState protectionState)
        {
            try
            {
                var protectionStateDictionary = new Dictionary<string, int>();
                // Each match is a word, a colon, optional whitespace and exactly one digit. So
                // "guard: 12" yields "guard: 1". A null input throws here and ends as false.
                var matches = Regex.Matches(protectionStateString, @"(\w+\:\s*\d)");
                foreach (var match in matches)
                {
                    try
                    {
                        // "guard: 1" splits into "guard" and "1". Unparsable pairs are skipped,
                        // and a later duplicate name overwrites an earlier one.
                        var keyValue = match.ToString().Split(new[] { ' ', ',', ':' }, StringSplitOptions.RemoveEmptyEntries);
                        protectionStateDictionary[keyValue[0]] = int.Parse(keyValue[1]);
                    }
                    catch (Exception)
                    {
                    }
                }

                // Keys are case-sensitive. A missing name throws KeyNotFoundException, which the
                // outer catch turns into false with a null result.
                protectionState = new AvProtectionState
                {
                    Firewall = protectionStateDictionary["firewall"],
                    Guard = protectionStateDictionary["guard"],
                    Mailguard = protectionStateDictionary["mailguard"],
                    Umbrella = protectionStateDictionary["umbrella"],
                    Webguard = protectionStateDictionary["webguard"],
                };

                return true;
            }
            catch (Exception)
            {
                protectionState = default(AvProtectionState);
                return false;
            }
        }

    }
}
