/*
 * Builds plain-text error reports from exceptions, writes them to the error reports folder and can
 * launch a separate reporter program. A caller turns an exception into details with
 * ExceptionToDetails and into a short identifier with ExceptionToIdentifier. It then passes the
 * identifier and the Base64 of the details' UTF-8 bytes to Save, as CreateErrorReport in
 * GlobalFunctions does. Save decodes the details, names the file after the time, a random number
 * and a CRC of one details line, and writes a header followed by the details. Quoted file paths
 * are stripped before each CRC, so the same fault on different files hashes alike.
 */
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Reflection;
using System;
using System.Text;
using System.Globalization;
using System.Collections.Generic;

namespace Dalrotia.GameBooster.Core.CommonUtils
{
    public class ErrorReport
    {
        /// <summary>
        /// Separator for every report line; GetReportCrc splits on '\n' alone, so each split line
        /// keeps its trailing '\r'.
        /// </summary>
        private const string Cr = "\r\n";
        
        // below position doesn't include inner exceptions or below version information
        private const int ExceptionTextPos = 2;

        private string GetAssemblyLocation()
        {
            return Assembly.GetExecutingAssembly().Location;
        }

        private string GetAssemblyVersion()
        {
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(GetAssemblyLocation());
            return fileVersionInfo.FileVersion;
        }

        /// <summary>
        /// ASCII encoding turns any non-ASCII character into '?' before hashing; "X8" always gives
        /// eight uppercase hex digits, for example 0x1A2B becomes "00001A2B".
        /// </summary>
        private string GetStringHash(string input)
        {
            Crc32 crc32 = new Crc32();
            string hash = crc32.ComputeChecksum(System.Text.Encoding.ASCII.GetBytes(input)).ToString("X8");
            return hash;
        }

        /// <summary>
        /// Returns -1 when toFind occurs fewer than two times; the second search starts one
        /// character after the first match.
        /// </summary>
        private int IndexOfSecond(string theString, string toFind)
        {
            int firstQuote = theString.IndexOf(toFind);
            if (firstQuote == -1)
                return -1;
            return theString.IndexOf(toFind, firstQuote + 1);
        }

        /// <summary>
        /// Only text holding both ":\" and a quote is changed. It keeps what precedes the first
        /// quote, adds ".", and resumes two characters after the second quote. Example: `Could not
        /// find file "C:\a.txt".` gives "Could not find file .". Math.Min keeps Substring in range
        /// when the closing quote is last, and a lone quote leaves the input unchanged.
        /// </summary>
        private string FilterOutFilenames(string input)
        {
            if (input != null && input.Contains(":\\") && input.Contains("\""))
            {
                string filteredOutput = "";
                int firstQuote = input.IndexOf("\"");
                filteredOutput = input.Substring(0, firstQuote);
                int secondQuote = IndexOfSecond(input, "\"");
                if (secondQuote > 0)
                {
                    filteredOutput = filteredOutput + "." + input.Substring(Math.Min(secondQuote + 2, input.Length));
                    return filteredOutput;
                }
            }
            return input;
        }

        /// <summary>
        /// A null or whitespace identifier yields "none" for both the CRC and the message lines
        /// instead of hashing empty text.
        /// </summary>
        private string GetReportHeader(string identifier)
        {
            // filter out filenames and get string hash
            string report;

            // date and time of exception
            report = "Date/time: " +  DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd, HH:mm:ss") + Cr;
            // operating system from which error has been reported
            report += "Operating system: " + Environment.OSVersion.VersionString + Cr;
            // application version in which error occurred
            report += "Version: " + GetAssemblyVersion() + Cr;
            // the "shortened" exception message used to compute the crc
            if (!string.IsNullOrWhiteSpace(identifier))
            {
                string filteredOut = FilterOutFilenames(identifier);
                report += "Callstack crc: " + GetStringHash(filteredOut) + Cr; //for identification of "closed" errors
                report += "Exception message: " + filteredOut + Cr;
            }
            else
            {
                report += "Callstack crc: none" + Cr;
                report += "Exception message: none" + Cr;
            }

            return report;
        }

        private string GetReportCrc(string reportData)
        {
            // split exception data into lines and get crc of first line, analog for other reports
            List<string> exceptionStrings = new List<string>(reportData.Split('\n'));
            if (exceptionStrings.Count > ExceptionTextPos)
            {
                return GetStringHash(FilterOutFilenames(exceptionStrings[ExceptionTextPos])).PadLeft(8, '0');
            }
            return "00000000";
        }

        /// <summary>
        /// The process's main module path and this assembly's location go before the raw details.
        /// </summary>
        private string GetReportDetails(string reportData)
        {
            return Cr + "Exception details:" + Cr +
                   "Process: " + Process.GetCurrentProcess().MainModule.FileName + Cr +
                   "Assembly: " + GetAssemblyLocation() + Cr +
                   reportData;
        }

        /// <summary>
        /// One block per exception: any msg prefix, the full type name, ToString with its stack
        /// trace, the message, then a rule line and a blank line.
        /// </summary>
        private static string Append(Exception ex, string msg = "")
        {
            var sb = new StringBuilder(msg);

            sb.Append(ex.GetType().FullName).Append(Cr).
                Append(ex.ToString()).Append(Cr).
                Append(ex.Message).Append(Cr).
                Append("_______________________________________________________________________________").Append(Cr + Cr);

            return sb.ToString();
        }

        /// <summary>
        /// Nothing is written for empty or whitespace details. Invalid Base64, path or IO errors
        /// are logged as a warning and not rethrown.
        /// </summary>
        public void Save(string identifier, string details)
        {
            if (!string.IsNullOrWhiteSpace(details))
            {
                try
                {
                    // The value is between 1 and Int32.MaxValue - 1 and has at least four hex
                    // digits, so reports saved in the same second get different names.
                    string random = (new Random().Next(1, Int32.MaxValue)).ToString("X4");

                    string decodedBase64Details = Encoding.UTF8.GetString(Convert.FromBase64String(details));

                    string exceptionFile = GlobalDefinitions.ErrorReportsDir + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-") +
                            random + "-" + GetReportCrc(decodedBase64Details) + ".txt";

                    if (!Directory.Exists(GlobalDefinitions.ErrorReportsDir))
                    {
                        Directory.CreateDirectory(GlobalDefinitions.ErrorReportsDir);
                    }
                    // The directory is created first because WriteAllText does not create missing
                    // folders.
                    File.WriteAllText(exceptionFile, GetReportHeader(identifier) + GetReportDetails(decodedBase64Details));
                }
                catch (Exception ex)
                {
                    Log.Warning(LogModule.General, "Failed to save error report: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Looks for the reporter executable next to this assembly and returns true as soon as it
        /// is started, without waiting for it; returns false if the file is absent.
        /// </summary>
        public bool SendAll()
        {
            var senderProcess = Path.Combine(Path.GetDirectoryName(GetAssemblyLocation()), "Dalrotia.GameBooster.Core.ErrorReporter.exe");
            if (File.Exists(senderProcess))
            {
                Process.Start(senderProcess);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The timestamp line heads the outer exception's block, then one block is added per inner
        /// exception from outermost to innermost.
        /// </summary>
        public static string ExceptionToDetails(Exception exception)
        {
            var sb = new StringBuilder(Append(exception, DateTime.Now.ToString("yyyy-MM-dd - HH:mm:ss:ffff\r\n")));
        
             Exception temp;
             for (temp = exception.InnerException; temp != null; temp = temp.InnerException)
                 sb.Append(Append(temp));

             return sb.ToString();
        }

        /// <summary>
        /// Frame 0 of an exception's trace is the method that threw. A null declaring type gives
        /// just ".".
        /// </summary>
        private static string GetMethodDeclaration(StackTrace stackTrace)
        {
            Type dclType = stackTrace.GetFrame(0).GetMethod().DeclaringType;
            // if there is no class declaration (but even if) show a namespace
            string nameSpace = dclType != null ? dclType.Namespace : string.Empty;
            // if there is a class declaration show the name
            string declaringClassName = dclType != null ? dclType.Name : string.Empty;
            return nameSpace + @"." + declaringClassName;
        }

        /// <summary>
        /// Takes the first frame, going outward from the throw site, whose module name contains
        /// "dalrotia" in any case. "???" means no such frame, "????" means a failure and "??" means
        /// no frames.
        /// </summary>
        private static string GetMethodName(StackTrace stackTrace)
        {
            try
            {
                var frames = stackTrace.GetFrames();
                if (frames != null)
                {
                    foreach (var frame in frames)
                    {
                        if (
                            frame.GetMethod().Module.Name.ToLowerInvariant().Contains(
                                "dalrotia"))
                        {
                            // The line number is 0 when no debug symbols are present, and then
                            // only the method name is returned.
                            int line = frame.GetFileLineNumber();
                            return line > 0 ? frame.GetMethod().Name + " (" + line + ")" : frame.GetMethod().Name;
                        }
                    }
                    return "???";
                }
            }
            catch (Exception)
            {
                return "????";
            }
            return "??";
        }

        /// <summary>
        /// Creates a fresh instance of the same type with its parameterless constructor under the
        /// given UI culture, so the result is that type's default message, not ex's own text. The
        /// finally restores the thread's culture even when creation throws.
        /// </summary>
        private static string GetExceptionMessage(Exception ex, string culture)
        {
            Type type = ex.GetType();
            CultureInfo origingalCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
                Exception exception = (Exception)Activator.CreateInstance(type);
                return exception.Message;
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = origingalCulture;
            }
        }

        /// <summary>
        /// Produces "Namespace.Class.Method (line): default message". Any failure, such as a type
        /// without a parameterless constructor, falls back to the exception's own message.
        /// </summary>
        public static string ExceptionToIdentifier(Exception exception)
        {
            try
            {
                StackTrace st = new StackTrace(exception);
                return GetMethodDeclaration(st) + @"." +
                    GetMethodName(st) + @": " +
                    GetExceptionMessage(exception, "en-EN");
            }
            catch (Exception)
            {
                return exception.Message;
            }
        }
    }
}
