/*
 * Locates and loads language text for the application, either from a Lng folder beside the entry
 * executable or from resources embedded in the executing assembly. A fixed table of culture names
 * is built on first access and cached in a static field. A culture counts as supported only when
 * it is in that table and its global.json is embedded. Both content readers behave alike: they
 * return the text, optionally with line breaks stripped, or log and return an empty string when
 * the source is missing or reading throws.
 */
using System.Collections.Generic;
using System.IO;
using NLog;
using System;
using System.Linq;
using System.Reflection;
using Dalrotia.FirewallManager.Core.DataTypes.Entities;
using System.Text;
using System.Windows.Forms;

namespace Dalrotia.FirewallManager.CodeBehind
{
    public class HelperLanguage
    {
        /// <summary>
        /// Filled by the ListofLanguages getter on first read and reused afterwards.
        /// </summary>
        private static List<Languages> listofLanguages;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        internal static readonly string DefaultLanguage = "en-US";

        /// <summary>
        /// Builds the table once, then returns the same list instance, so changes callers make to
        /// its entries, such as IsCurrent, persist across calls.
        /// </summary>
        internal static List<Languages> ListofLanguages { get { if (listofLanguages == null) { listofLanguages = ListofSupportedLanguages(); } return listofLanguages; } }

        public static bool LanguageFolderExists(string lng)
        {
            // The folder is resolved against the entry assembly's directory, not the working
            // directory; for example, an executable in C:\App with lng "de-DE" checks
            // C:\App\Lng\de-DE.
            var path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            if (Directory.Exists(string.Format("{0}\\Lng\\{1}", path, lng)))
            {
                return true;
            }
            return false;
        }

        public static string GetFileContent(string filename, bool removeReturns = true)
        {
            try
            {
                // A missing file is logged only at Debug level and yields the same empty string as
                // an empty file, so callers cannot tell the two apart.
                if (File.Exists(filename))
                {
                    using (var sr = new StreamReader(filename, Encoding.UTF8))
                    {
                        var result = sr.ReadToEnd();

                        if (removeReturns)
                        {
                            // Both characters are removed with no separator inserted, so lines are
                            // joined directly; for example, "a\r\nb" becomes "ab".
                            result = result.Replace("\r",string.Empty);
                            result = result.Replace("\n", string.Empty);
                        }
                        return result;
                    }
                }
                else
                {
                    Logger.Debug("File not found: " + filename);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return string.Empty;
        }

        public static bool LanguageIsEmbeddedInResource(string lng)
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();

                // Hyphens become underscores to match how folder names appear in manifest resource
                // names; with assembly name A and lng "de-DE", the lookup is
                // A.Lng.de_DE.global.json.
                var resourceFile = string.Format("Lng\\{0}\\global.json", lng.Replace("-", "_"));
                var manifestResourceFile = assembly.GetName().Name + "." + resourceFile.Replace("\\", ".");

                if (assembly.GetManifestResourceInfo(manifestResourceFile) != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return false;
        }

        public static string GetFileContentFromResource(string filename, bool removeReturns = true)
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // No hyphen replacement happens here, so callers must pass a path whose folder
                // names already match the manifest form, such as Lng\de_DE\global.json.
                var manifestResourceFile = assembly.GetName().Name + "." + filename.Replace("\\", ".");

                if (assembly.GetManifestResourceInfo(manifestResourceFile) != null)
                {
                    using (var stream = assembly.GetManifestResourceStream(manifestResourceFile))
                    {
                        if (stream != null)
                        {
                            // No encoding is given, so the reader detects it from a byte order
                            // mark and otherwise reads UTF-8.
                            using (var reader = new StreamReader(stream))
                            {
                                var result = reader.ReadToEnd();

                                if (removeReturns)
                                {
                                    result = result.Replace("\r", string.Empty);
                                    result = result.Replace("\n", string.Empty);
                                }

                                return result;
                            }
                        }
                    }
                }
                else
                {
                    Logger.Debug("File not found: " + filename);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return string.Empty;
        }


        internal static bool LanguageIsSupported(string lng)
        {
            // Needs an exact, case-sensitive culture name match in the table plus an embedded
            // global.json; the Lng folder on disk is not consulted.
            return ListofLanguages.FirstOrDefault(x => x.CultureName == lng) != null && LanguageIsEmbeddedInResource(lng);
        }


        private static List<Languages> ListofSupportedLanguages()
        {
            // Each call creates fresh entries with IsCurrent false, so the order and contents here
            // define the recognized cultures.
            return new List<Languages>()
            {
                new Languages(){ CultureName = "de-DE" , ResourceData = "global.language.deDE" , IsCurrent = false },
                new Languages(){ CultureName = "en-US" , ResourceData = "global.language.enUS" , IsCurrent = false },
                new Languages(){ CultureName = "es-ES" , ResourceData = "global.language.enEs" , IsCurrent = false },
                new Languages(){ CultureName = "fr-FR" , ResourceData = "global.language.frFR" , IsCurrent = false },
                new Languages(){ CultureName = "it-IT" , ResourceData = "global.language.itIT" , IsCurrent = false },
                new Languages(){ CultureName = "ja-JP" , ResourceData = "global.language.jaJP" , IsCurrent = false },
                new Languages(){ CultureName = "nl-NL" , ResourceData = "global.language.nlNL" , IsCurrent = false },
                new Languages(){ CultureName = "pl-PL" , ResourceData = "global.language.plPL" , IsCurrent = false },
                new Languages(){ CultureName = "pt-BR" , ResourceData = "global.language.ptBR" , IsCurrent = false },
                new Languages(){ CultureName = "ru-RU" , ResourceData = "global.language.ruRU" , IsCurrent = false },
                new Languages(){ CultureName = "tr-TR" , ResourceData = "global.language.trTR" , IsCurrent = false },
                new Languages(){ CultureName = "zh-CN" , ResourceData = "global.language.zhCN" , IsCurrent = false },
                new Languages(){ CultureName = "zh-TW" , ResourceData = "global.language.zhTW" , IsCurrent = false }
            };
        }
    }
}
