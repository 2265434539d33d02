/*
 * Base class that gives derived accessors the XML storage instance passed at construction, through
 * a protected field.
 */
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Utility;

namespace Dalrotia.OE.WinCore.Utility
{
    public abstract class StorageAccessorBase
    {
        protected readonly IXmlStorage<XmlStorageData> XmlStorage;

        protected StorageAccessorBase(IXmlStorage<XmlStorageData> xmlStorage)
        {
            XmlStorage = xmlStorage;
        }
    }
}
