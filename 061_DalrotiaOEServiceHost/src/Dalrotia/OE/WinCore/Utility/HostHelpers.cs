// Small helpers of the service host that its classes call and the first commit lacks
// (settings XML document, web error codes, config message descriptors, Authenticode failure logging).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Dalrotia.OE.WinCore.Interface;
using NodeNotFoundBehavior = Dalrotia.OE.WinCore.NodeNotFoundBehavior;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>An XML settings file opened for change: created with its root when missing, saved when disposed.</summary>
    public sealed class SettingsDocument : IDisposable
    {
        private readonly string path;
        private readonly XDocument document;

        public SettingsDocument(string path, string rootName, XNamespace rootNamespace)
        {
            this.path = path;
            document = File.Exists(path) ? XDocument.Load(path) : new XDocument();
            if (document.Root == null)
            {
                document.Add(new XElement((rootNamespace ?? XNamespace.None) + rootName));
            }
        }

        public XElement Root => document.Root;

        public void Dispose()
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(directory);
            document.Save(path);
        }
    }

    public static class XElementExtensions
    {
        /// <summary>The first child with that name; created (or null, with StopExecution) when missing.</summary>
        public static XElement GetElement(this XElement parent, string name, NodeNotFoundBehavior behavior = NodeNotFoundBehavior.CreateNode)
        {
            return GetOrCreate(parent, parent.Element(name), () => new XElement(name), behavior);
        }

        /// <summary>The first child with that name whose attribute has that value; created with it when missing.</summary>
        public static XElement GetElement(this XElement parent, string name, string attributeName, string attributeValue,
            NodeNotFoundBehavior behavior = NodeNotFoundBehavior.CreateNode)
        {
            var element = parent.Elements(name).FirstOrDefault(e => (string)e.Attribute(attributeName) == attributeValue);
            return GetOrCreate(parent, element, () => new XElement(name, new XAttribute(attributeName, attributeValue)), behavior);
        }

        private static XElement GetOrCreate(XElement parent, XElement element, Func<XElement> create, NodeNotFoundBehavior behavior)
        {
            if (element != null || behavior == NodeNotFoundBehavior.ReturnNull)
            {
                return element;
            }

            if (behavior == NodeNotFoundBehavior.ThrowNodeNotFoundException)
            {
                throw new InvalidOperationException("Node not found under " + parent.Name);
            }

            element = create();
            parent.Add(element);
            return element;
        }
    }

    public static class WebExceptionHelper
    {
        /// <summary>The HTTP status code of a failed web request; otherwise the error's HRESULT (0 without an error).</summary>
        public static int GetErrorCode(Exception error)
        {
            var response = (error as WebException)?.Response as HttpWebResponse;
            if (response != null)
            {
                return (int)response.StatusCode;
            }

            return error?.HResult ?? 0;
        }
    }

    /// <summary>Logs and reports (Mixpanel) an installer that failed the Authenticode check.</summary>
    public static class AuthenticodeErrorLogger
    {
        public class ErrorDetails
        {
            public string ErrorString { get; set; }

            public int LastWin32Error { get; set; }

            public uint TrustCheckResult { get; set; }

            public object Certificate { get; set; }
        }

        public static void LogError(ILogger logger, Dalrotia.Mixpanel.IEventTracker eventTracker, string filePath, ErrorDetails details, string serviceIdentifier)
        {
            logger.Error("Authenticode verification of {0} failed: {1}, trust result {2}, last error {3}", filePath, details.ErrorString, details.TrustCheckResult, details.LastWin32Error);
            eventTracker.TrackEventAsync("Authenticode Check Failed", new Dictionary<string, object>
            {
                { "Service Identifier", serviceIdentifier },
                { "File", Path.GetFileName(filePath) },
                { "Error", details.ErrorString },
                { "Trust Result", details.TrustCheckResult },
                { "Last Win32 Error", details.LastWin32Error }
            });
        }
    }
}

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>The configuration messages and their payload types.</summary>
    public static class ConfigMessages
    {
        public static readonly MessageDescriptor MultisetConfigurationDescriptor = new MessageDescriptor("CONFIG.SET_MULTI", typeof(Dictionary<string, string>));

        public static readonly MessageDescriptor ConfigurationUpdatedDescriptor = new MessageDescriptor("CONFIG.UPDATED", typeof(Dictionary<string, string>));
    }
}
