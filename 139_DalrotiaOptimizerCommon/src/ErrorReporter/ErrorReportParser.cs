using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Dalrotia.Optimizer.Common.ErrorReporter
{
    /// <summary>
    ///     Used to parse an Dalrotia SE error report file.
    /// </summary>
    public class ErrorReportParser
    {
        /// <summary>
        ///     Defines the various error report text sections.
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

        /// <summary>
        ///     The raw content of the error report.
        /// </summary>
        public string Data { get; private set; }

        /// <summary>
        ///     The file name of the error report.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        ///     The product version as it was reported in the error report.
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        ///     The exception message if an exception caused the report generation.
        /// </summary>
        public string ExceptionMessage { get; private set; }

        /// <summary>
        ///     The error report header section content.
        /// </summary>
        public string Header { get; private set; }

        /// <summary>
        ///     The error report stack trace section content.
        /// </summary>
        public string Stacktrace { get; private set; }

        /// <summary>
        ///     The error report loaded modules section content.
        /// </summary>
        public string Modules { get; private set; }

        /// <summary>
        ///     The error report processes section content.
        /// </summary>
        public string Processes { get; private set; }

        /// <summary>
        ///     The error report hardware section content.
        /// </summary>
        public string Hardware { get; private set; }

        /// <summary>
        ///     The error report cpu registers section content.
        /// </summary>
        public string CpuRegisters { get; private set; }

        /// <summary>
        ///     The error report stack dump section content.
        /// </summary>
        public string StackDump { get; private set; }

        /// <summary>
        ///     The error report disassembling section content.
        /// </summary>
        public string Disassembling { get; private set; }

        /// <summary>
        ///     The error report error details section content.
        /// </summary>
        public string ErrorDetails { get; private set; }

        /// <summary>
        ///     The error report recently used files section content.
        /// </summary>
        public string RecentlyUsed { get; private set; }

        /// <summary>
        ///     The error report raw log output section content.
        /// </summary>
        public string LogOutput { get; private set; }

        /// <summary>
        ///     Create new instance and parse the specified file.
        /// </summary>
        /// <param name="fileName">
        ///     The file name of the report file.
        /// </param>
        public ErrorReportParser(string fileName)
        {
            // Checked up front so a missing file fails with the file name rather than inside
            // ReadAllText.
            if (!File.Exists(fileName))
                throw new FileNotFoundException(fileName);

            FileName = fileName;
            Data = File.ReadAllText(FileName, Encoding.UTF8);

            ParseReportData();
        }

        /// <summary>
        ///     Check if report is valid by checking the content for the version and the exception message element.
        /// </summary>
        /// <returns>
        ///     True if valid.
        /// </returns>
        public bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(Version) && !string.IsNullOrWhiteSpace(ExceptionMessage);
        }

        /// <summary>
        ///     Reset all content fields.
        /// </summary>
        private void InitSectionData()
        {
            Version = string.Empty;
            ExceptionMessage = string.Empty;
            Header = string.Empty;
            Stacktrace = string.Empty;
            Modules = string.Empty;
            Processes = string.Empty;
            Hardware = string.Empty;
            CpuRegisters = string.Empty;
            StackDump = string.Empty;
            Disassembling = string.Empty;
            ErrorDetails = string.Empty;
            RecentlyUsed = string.Empty;
            LogOutput = string.Empty;
        }

        /// <summary>
        ///     Add the specified line to the proper output buffer depending on the specified report section.
        /// </summary>
        /// <param name="section">
        ///     The section to add the content to.
        /// </param>
        /// <param name="line">
        ///     The line to add.
        /// </param>
        private void UpdateSectionData(ReportSection section, string line)
        {
            switch (section)
            {
                case ReportSection.Header:
                    Header += (line + "\n");
                    break;
                case ReportSection.Stacktrace:
                    Stacktrace += (line + "\n");
                    break;
                case ReportSection.Modules:
                    Modules += (line + "\n");
                    break;
                case ReportSection.Processes:
                    Processes += (line + "\n");
                    break;
                case ReportSection.Hardware:
                    Hardware += (line + "\n");
                    break;
                case ReportSection.CpuRegisters:
                    CpuRegisters += (line + "\n");
                    break;
                case ReportSection.StackDump:
                    StackDump += (line + "\n");
                    break;
                case ReportSection.Disassembling:
                    Disassembling += (line + "\n");
                    break;
                case ReportSection.ErrorDetails:
                    ErrorDetails += (line + "\n");
                    break;
                case ReportSection.RecentlyUsed:
                    RecentlyUsed += (line + "\n");
                    break;
                case ReportSection.LogOutput:
                    LogOutput += (line + "\n");
                    break;
            }
        }

        /// <summary>
        ///     Check if the specified line of text defines a start of a new section and if so returns the new section type.
        /// </summary>
        /// <param name="section">
        ///     The current section type.
        /// </param>
        /// <param name="line">
        ///     The line to check for a new section.
        /// </param>
        /// <returns>
        ///     A new section type or the current section type.
        /// </returns>
        private static ReportSection GetSection(ReportSection section, string line)
        {
            var newSection = section;

            // The "exception message" line opens the stack trace section; it is matched here and
            // in UpdateProperties, so it sets ExceptionMessage and switches section.
            if (line.StartsWith("exception message", StringComparison.CurrentCultureIgnoreCase))
            {
                newSection = ReportSection.Stacktrace;
            }

            else if (line.StartsWith("modules:", StringComparison.CurrentCultureIgnoreCase))
            {
                newSection = ReportSection.Modules;
            }
            else if (line.StartsWith("processes:", StringComparison.CurrentCultureIgnoreCase))
            {
                newSection = ReportSection.Processes;
            }
            else if (line.StartsWith("hardware:", StringComparison.CurrentCultureIgnoreCase))
            {
                newSection = ReportSection.Hardware;
            }
            else if (line.StartsWith("cpu registers:", StringComparison.CurrentCultureIgnoreCase))
            {
                newSection = ReportSection.CpuRegisters;
            }

            else if (line.StartsWith("stack dump:", StringComparison.CurrentCultureIgnoreCase))
            {
                newSection = ReportSection.StackDump;
            }

            else if (line.StartsWith("disassembling:", StringComparison.CurrentCultureIgnoreCase))
            {
                newSection = ReportSection.Disassembling;
            }

            else if (line.StartsWith("error details:", StringComparison.CurrentCultureIgnoreCase))
            {
                newSection = ReportSection.ErrorDetails;
            }

            else if (line.StartsWith("recently used:", StringComparison.CurrentCultureIgnoreCase))
            {
                newSection = ReportSection.RecentlyUsed;
            }

            else if (line.StartsWith("log output:", StringComparison.CurrentCultureIgnoreCase))
            {
                newSection = ReportSection.LogOutput;
            }

            return newSection;
        }

        /// <summary>
        ///     Check and parse the specified line and set/update the appropriate properties, such as version, exception
        ///     message, etc.
        /// </summary>
        /// <param name="line">
        ///     The line to check.
        /// </param>
        private void UpdateProperties(string line)
        {
            // Text after the first colon is the value. Without a colon IndexOf returns -1, so the
            // whole line is taken, e.g. "version 5" gives "version 5".
            if (line.StartsWith("version", StringComparison.CurrentCultureIgnoreCase))
            {
                Version = line.Substring(line.IndexOf(':') + 1).Trim();

                return;
            }

            if (line.StartsWith("exception message", StringComparison.CurrentCultureIgnoreCase))
            {
                ExceptionMessage = line.Substring(line.IndexOf(':') + 1).Trim();
            }
        }

        /// <summary>
        ///     Scan the raw report data and split it into the different report content chunks.
        /// </summary>
        private void ParseReportData()
        {
            // Lines before the first recognised section marker are collected into Header.
            var section = ReportSection.Header;

            InitSectionData();

            // Splitting on '\n' alone leaves a trailing '\r' on CRLF lines; section prefixes still
            // match because only the start is tested.
            var lines = Data.Split('\n').ToList();

            foreach (var line in lines)
            {
                // Properties are read from every line regardless of section, so a later "version"
                // line overrides an earlier one.
                UpdateProperties(line);

                var newSection = GetSection(section, line);

                // A marker line only switches the section and is not added to any section text.
                if (newSection != section)
                {
                    section = newSection;
                }
                else
                {
                    UpdateSectionData(section, line);
                }
            }
        }
    }
}
