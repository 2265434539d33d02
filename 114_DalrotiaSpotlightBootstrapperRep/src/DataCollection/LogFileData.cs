/*
 * Holds one log file's name, its readable size text and the text read from it; the constructor
 * sets all three, which never change afterwards.
 */
namespace Dalrotia.Spotlight.Bootstrapper.ReportingTool.DataCollection
{
    internal class LogFileData
    {
        public LogFileData(string name, string size, string data)
        {
            Name = name;
            Size = size;
            Data = data;
        }

        public string Name { get; }

        public string Size { get; }

        public string Data { get; }
    }
}
