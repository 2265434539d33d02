/*
 * Resolves the display strings of antivirus events (message, title or action, source name, type
 * name and language) from the product's resource files. A master resource reader supplies the
 * language, the list of type names and, per event source, an entry naming the source and its
 * resource file. GetResourceReader turns that entry into a native string reader and caches it per
 * source. The FillEventStrings overloads for WinAvEvent and ServiceEvent then load strings by id
 * and expand them through the master reader, and disposing the loader disposes every cached native
 * reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dalrotia.OE.AvConnector.Extensions;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.ComHelpers;
using JetBrains.Annotations;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.AvConnector
{
    public class AvEventStringLoader : IDisposable
    {
        private readonly AvMasterResourceReader masterResourceReader;
        /// <summary>
        /// Cache of native readers keyed by event source; only successful lookups are stored, so a
        /// failing source is retried on every call.
        /// </summary>
        [NotNull]
        private readonly Dictionary<int, CppInterface<IStringResourceReader>> resourceReaders =
            new Dictionary<int, CppInterface<IStringResourceReader>>();
        /// <summary>
        /// Source display name keyed by source id; filled in GetResourceReader before any reader
        /// for that source is returned.
        /// </summary>
        private readonly Dictionary<long, string> sourceName = new Dictionary<long, string>();
        private readonly string avLanguage;
        private bool disposed;
        /// <summary>
        /// Type names indexed by TypeId - 1.
        /// </summary>
        private string[] typeStrings;

        public AvEventStringLoader([NotNull] string avInstallPath, int productId)
        {
            masterResourceReader = new AvMasterResourceReader(avInstallPath, productId);
            avLanguage = masterResourceReader.GetValue("$#DEV_LANG_COUNTRY$");
            InitializeTypeStrings();
        }

        /// <summary>
        /// Splits the filter value on ';' and keeps each entry up to its first comma:
        /// 'Info,1;Warn,2' gives ['Info', 'Warn']. A comma at position 0 leaves the entry untouched
        /// because index must be greater than 0.
        /// </summary>
        private void InitializeTypeStrings()
        {
            var filterString = masterResourceReader.GetValue("$#DEF_EVENTLOG_FILTER$");
            typeStrings = filterString.Split(';');

            //the string after the first comma must be removed  
            for (int i = 0; i < typeStrings.Length; ++i)
            {
                var index = typeStrings[i].IndexOf(',');

                if (index > 0)
                {
                    typeStrings[i] = typeStrings[i].Substring(0, index);
                }
            }
        }

        public bool FillEventStrings(WinAvEvent serviceEvent)
        {
            // Returns false and leaves the event unchanged when the source has no usable resource
            // file.
            var resourceReader = GetResourceReader((int)serviceEvent.ModuleId);

            if (resourceReader == null)
                return false;

            serviceEvent.Message = LoadString(resourceReader, serviceEvent.MessageId);
            // sourceName always holds ModuleId here, since GetResourceReader stores the name
            // before it can return a reader.
            serviceEvent.Module = sourceName[serviceEvent.ModuleId];
            serviceEvent.Title = LoadString(resourceReader, serviceEvent.TitleId);

            var typeIndex = serviceEvent.TypeId - 1;
            // TypeId is 1-based; the upper test compares typeIndex so every entry, including the
            // last, can be used.
            if (typeIndex >= 0 && typeIndex < typeStrings.Length)
            {
                serviceEvent.Type = typeStrings[typeIndex];
            }

            serviceEvent.Language = avLanguage;

            return true;
        }

        /// <summary>
        /// Same steps as the WinAvEvent overload, using SourceId and filling Action from
        /// ActionStringId instead of a title.
        /// </summary>
        public bool FillEventStrings(ServiceEvent serviceEvent)
        {
            var resourceReader = GetResourceReader((int)serviceEvent.SourceId);

            if (resourceReader == null)
                return false;

            serviceEvent.Message = LoadString(resourceReader, serviceEvent.MessageId);
            serviceEvent.Source = sourceName[serviceEvent.SourceId];
            serviceEvent.Action = LoadString(resourceReader, serviceEvent.ActionStringId);

            var typeIndex = serviceEvent.TypeId - 1;
            if (typeIndex >= 0 && typeIndex < typeStrings.Length)
            {
                serviceEvent.Type = typeStrings[typeIndex];
            }

            serviceEvent.Language = avLanguage;

            return true;
        }

        public CppInterface<IStringResourceReader> GetResourceReader(int eventSource)
        {
            CppInterface<IStringResourceReader> resourceReader;
            if (resourceReaders.TryGetValue(eventSource, out resourceReader))
            {
                return resourceReader;
            }

            // The entry needs at least three ';'-separated fields: the source name, then a
            // resource file name relative to AvProductInfo.Path. An empty entry splits into one
            // field and returns null.
            var data = GetSourceMasterString(eventSource);
            var values = data.Split(new[] { ';' });
            if (values.Length < 3)
                return null;

            // The name is recorded even if the resource file turns out to be missing.
            sourceName[eventSource] = values[0];
            var resourceFileName = Path.Combine(AvProductInfo.Path, values[1]);

            if (!File.Exists(resourceFileName))
                return null;

            resourceReaders[eventSource] = AvConnectorNativeFactory<IStringResourceReader>.CreateInstance(resourceFileName);

            return resourceReaders[eventSource];
        }

        [NotNull]
        public string GetSourceMasterString(int eventSource)
        {
            // Source ids start at 1; zero or negative ids have no entry.
            if (eventSource <= 0)
                return string.Empty;

            // Source 4, for example, looks up '$#DEF_CC_EVTLOG_SRC4$'.
            var sourceString = $"$#DEF_CC_EVTLOG_SRC{eventSource}$";
            var value = masterResourceReader.GetValue(sourceString);

            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Searching from index 1 finds the closing '$' of a leading '$...$' marker, and only
            // the text after it is kept: '$x$name;file;z' becomes 'name;file;z'. Without a second
            // '$' the value is returned as is.
            var index = value.IndexOf('$', 1);
            if (index > 0)
            {
                value = value.Substring(index + 1);
            }

            return value;
        }

        private string LoadString(CppInterface<IStringResourceReader> resourceReader, long id)
        {
            // The id is narrowed to int for the native call, and the loaded text is passed through
            // the master reader's Replace before use.
            var result = resourceReader.LoadString((int)id);
            return masterResourceReader.Replace(result);
        }

        /// <summary>
        /// Disposes every cached native reader once; later calls return immediately.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;

            if (disposing)
            {
                foreach (var resourceReader in resourceReaders.Values)
                {
                    resourceReader.Dispose();
                }
            }

            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
