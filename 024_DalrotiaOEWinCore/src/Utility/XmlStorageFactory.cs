/*
 * Builds typed storage accessors that all wrap one XmlStorage file in the app-data directory,
 * shared by the whole process.
 */
using System;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Utility;

namespace Dalrotia.OE.WinCore.Utility
{
    public class XmlStorageFactory
    {
        private static IXmlStorage<XmlStorageData> xmlStorage;

        private static IXmlStorage<XmlStorageData> GetXmlStorage(bool allowAccessToAllUsers, string storageFileName)
        {
            // The storage is created on the first call only; later calls reuse it, and their
            // allowAccessToAllUsers and storageFileName arguments have no effect.
            return xmlStorage ?? (xmlStorage = new XmlStorage<XmlStorageData>(
                OeProductInfo.Instance.MakeFullPathInAppDataDirectory(storageFileName),
                @"Global\DalrotiaLauncherXmlStorage",
                SystemIOWrapper.Instance,
                allowAccessToAllUsers));
        }

        public T CreateXmlStorage<T>(bool allowAccessToAllUsers, string storageFileName) where T : StorageAccessorBase
        {
            // T needs a public constructor that takes the storage; otherwise
            // Activator.CreateInstance throws MissingMethodException.
            var xmlStorageAccessor = Activator.CreateInstance(typeof(T), GetXmlStorage(allowAccessToAllUsers, storageFileName)) as T;
            return xmlStorageAccessor;
        }
    }
}
