/*
 * Splits a UTF-8 crash report file into text sections and pulls out two single-value fields. The
 * constructor reads the whole file into Data and runs ParseReportData once, so every property is
 * filled when construction returns. Parsing walks the lines in order. UpdateProperties scans each
 * line for the version and exception message values. GetSection decides whether the line opens a
 * new section, and if it does not, UpdateSectionData appends it to the current one. Lines before
 * the first heading land in Header.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using Dalrotia.GameBooster.Core.CommonUtils;

namespace Dalrotia.GameBooster.Core.ErrorReporter
{
    public class ErrorReportParser
    {
        /// <summary>
        /// Header is the starting section; every other value is entered only through a heading line
        /// recognized in GetSection.
        /// </summary>
        private enum ReportSection
        {
            Header,
            Stacktrace,
            Modules,
            Processes,
            Hardware,
            CpuRegisters,
            StackDump,
            Disassembling,
            ErrorDetails,
            RecentlyUsed,
            LogOutput
        }

        public string Data      { get; private set; }
        public string FileName  { get; private set; }
        public string Version   { get; private set; }

        public string ExceptionMessage  { get; private set; }
        public string Header            { get; private set; }
        public string Stacktrace        { get; private set; }
        public string Modules           { get; private set; }
        public string Processes         { get; private set; }
        public string Hardware          { get; private set; }
        public string CpuRegisters      { get; private set; }
        public string StackDump         { get; private set; }
        public string Disassembling     { get; private set; }
        public string ErrorDetails      { get; private set; }
        public string RecentlyUsed      { get; private set; }
        public string LogOutput         { get; private set; }

        public ErrorReportParser(string fileName)
        {
            // A missing file stops construction here, and a read failure from File.ReadAllText
            // also reaches the caller, so a parser object always holds text from an existing file.
            if (!File.Exists(fileName)) {
                throw new FileNotFoundException(fileName);
            }

            FileName = fileName;
            Data     = File.ReadAllText(FileName, Encoding.UTF8);

            ParseReportData();
        }

        /// <summary>
        /// Starts every section as an empty string rather than null, so += in UpdateSectionData
        /// always has a base and a section with no lines reads as "".
        /// </summary>
        private void InitSectionData()
        {
            Header        = "";
            Stacktrace    = "";
            Modules       = "";
            Processes     = "";
            Hardware      = "";
            CpuRegisters  = "";
            StackDump     = "";
            Disassembling = "";
            ErrorDetails  = "";
            RecentlyUsed  = "";
            LogOutput     = "";
        }

        /// <summary>
        /// Puts back the '\n' that the split in ParseReportData removed; a trailing '\r' from CRLF
        /// text stays on the line.
        /// </summary>
        private void UpdateSectionData(ReportSection section, string line)
        {
            switch(section) {
                case ReportSection.Header:        Header        += line + "\n"; break;
                case ReportSection.Stacktrace:    Stacktrace    += line + "\n"; break;
                case ReportSection.Modules:       Modules       += line + "\n"; break;
                case ReportSection.Processes:     Processes     += line + "\n"; break;
                case ReportSection.Hardware:      Hardware      += line + "\n"; break;
                case ReportSection.CpuRegisters:  CpuRegisters  += line + "\n"; break;
                case ReportSection.StackDump:     StackDump     += line + "\n"; break;
                case ReportSection.Disassembling: Disassembling += line + "\n"; break;
                case ReportSection.ErrorDetails:  ErrorDetails  += line + "\n"; break;
                case ReportSection.RecentlyUsed:  RecentlyUsed  += line + "\n"; break;
                case ReportSection.LogOutput:     LogOutput     += line + "\n"; break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Returns the section that a heading line opens, or the current one unchanged. Matching is
        /// a case-ignoring prefix test checked top-down, so "Modules: 12" opens Modules. A line
        /// starting with "exception message" opens Stacktrace, so that message line itself is
        /// stored in no section.
        /// </summary>
        private static ReportSection GetSection(ReportSection section, string line)
        {
            var newSection = section;

            if (line.StartsWith("exception message", StringComparison.CurrentCultureIgnoreCase)) {
                newSection = ReportSection.Stacktrace;
            } else if (line.StartsWith("modules:", StringComparison.CurrentCultureIgnoreCase)) {
                newSection = ReportSection.Modules;
            } else if (line.StartsWith("processes:", StringComparison.CurrentCultureIgnoreCase)) {
                newSection = ReportSection.Processes;
            } else if (line.StartsWith("hardware:", StringComparison.CurrentCultureIgnoreCase)) {
                newSection = ReportSection.Hardware;
            } else if (line.StartsWith("cpu registers:", StringComparison.CurrentCultureIgnoreCase)) {
                newSection = ReportSection.CpuRegisters;
            } else if (line.StartsWith("stack dump:", StringComparison.CurrentCultureIgnoreCase)) {
                newSection = ReportSection.StackDump;
            } else if (line.StartsWith("disassembling:", StringComparison.CurrentCultureIgnoreCase)) {
                newSection = ReportSection.Disassembling;
            } else if (line.StartsWith("error details:", StringComparison.CurrentCultureIgnoreCase)) {
                newSection = ReportSection.ErrorDetails;
            } else if (line.StartsWith("recently used:", StringComparison.CurrentCultureIgnoreCase)) {
                newSection = ReportSection.RecentlyUsed;
            } else if (line.StartsWith("log output:", StringComparison.CurrentCultureIgnoreCase)) {
                newSection = ReportSection.LogOutput;
            }

            return newSection;
        }

        private void UpdateProperties(string line)
        {
            if (line.StartsWith("version", StringComparison.CurrentCultureIgnoreCase)) {
                Version = line.Substring(line.IndexOf(':') + 1).Trim();
            } else if (line.StartsWith("exception message", StringComparison.CurrentCultureIgnoreCase)) {
                ExceptionMessage = line.Substring(line.IndexOf(':') + 1).Trim();
            }
        }

        private void ParseReportData()
        {
            // These defaults remain when no matching line exists, so the two values are never null
            // after parsing.
            Version          = "0.0.0.0";
            ExceptionMessage = "Unknown exception message";

            var section = ReportSection.Header;
            InitSectionData();

            var lines = Data.Split('\n').ToList();
            foreach(var line in lines) {
                UpdateProperties(line);
                var newSection = GetSection(section, line);
                // A heading only switches the section and is not stored. A heading for the section
                // that is already current returns the same value, so it is appended as ordinary
                // text; a second "modules:" line inside Modules becomes part of Modules.
                if (newSection != section) {
                    section = newSection;
                } else {
                    UpdateSectionData(section, line);
                }
            }
        }
    }
}
