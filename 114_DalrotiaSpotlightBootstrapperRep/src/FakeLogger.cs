/*
 * Implements ILogger<T> with every method body empty, so all messages and exceptions passed to it
 * are discarded. Program hands it to each helper whose constructor requires a logger, so this tool
 * writes no log output of its own.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.ReportingTool
{
    public class FakeLogger<T> : ILogger<T>
    {
        public void Debug(string message)
        {
        }

        public void Error(string message)
        {
        }

        public void Error(Exception exception, string message)
        {
        }

        public void Fatal(string message)
        {
        }

        public void Fatal(Exception exception, string message)
        {
        }

        public void Info(string message)
        {
        }

        public void Trace(string message)
        {
        }

        public void Warn(string message)
        {
        }

        public void Warn(Exception exception, string message)
        {
        }
    }
}
