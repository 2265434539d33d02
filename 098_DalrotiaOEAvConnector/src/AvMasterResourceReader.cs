/*
 * Builds a key-to-text table from string resources in up to three native text modules under an
 * install path, then substitutes keys of the form $#...$ inside strings. The constructor loads
 * rctext.dll and commontextrc.dll from the install directory and producttextrc.dll from a
 * subdirectory named after the product id. A later module overwrites an earlier one's text for the
 * same key. Replace expands the first key in a string and repeats until no further change happens.
 */
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.AvConnector.Extensions;

using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;

namespace Dalrotia.OE.AvConnector
{
    public class AvMasterResourceReader
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public AvMasterResourceReader(string avInstallPath, int productId)
        {
            // A null path leaves the table empty, so GetValue returns empty strings and Replace
            // returns its input unchanged.
            if (avInstallPath == null)
                return;

            this.ReadValuesFromDll(avInstallPath, "rctext.dll");
            this.ReadValuesFromDll(avInstallPath, "commontextrc.dll");

            // For product id 7 the product module is looked up in <install>\7, with the number
            // formatted in invariant culture.
            string productTextDllPath = Path.Combine(avInstallPath, productId.ToString(System.Globalization.CultureInfo.InvariantCulture));
            
            this.ReadValuesFromDll(productTextDllPath, "producttextrc.dll");
        }

        private void ReadValuesFromDll(string directoryPath, string dllName)
        {
            string path = Path.Combine(directoryPath, dllName);
            // A missing module file is skipped silently.
            if (!File.Exists(path))
                return;

            using (var moduleInstance = AvConnectorNativeFactory<IStringResourceReader>.CreateInstance(path))
            {
                // Group 1 is the "$#...$" key up to its first closing "$" and group 2 is the text after it.
                Regex regex = new Regex(@"(\$#.+?\$)(.*)");
                // Ids 0 through 9999 are all probed. Strings without a key pattern, including
                // empty ones, add nothing.
                for (int id = 0; id < 10000; id++)
                {
                    var loadedString = moduleInstance.LoadString(id);
                    var match = regex.Match(loadedString);
                    if (match.Success)
                    {
                        this.values[match.Groups[1].ToString()] = match.Groups[2].ToString();
                    }
                }
            }
        }

        public string GetValue(string key)
        {   
            string value;
            // An unknown key yields an empty string, which Replace treats as no substitution.
            if (!this.values.TryGetValue(key, out value))
                return string.Empty;

            return value;
        }

        public string Replace(string inputString)
        {
            var regex = new Regex(@"(\$#.+?\$)");
            var match = regex.Match(inputString);
            if (match.Success)
            {
                string replace = GetValue(match.Groups[1].ToString());
                if (!string.IsNullOrEmpty(replace))
                {
                    // string.Replace swaps every occurrence of this key. An unchanged result ends
                    // the recursion.
                    string retStr = inputString.Replace(match.Groups[1].ToString(), replace);
                    if (retStr == inputString)
                        return retStr;
                    // The recursion picks up the next key, so values that contain keys are
                    // expanded too. A string whose first key is unknown stops there, leaving later
                    // keys as they are.
                    return Replace(retStr);
                }
            }
            return inputString;
        }
    }
}
