/*
 * Builds the drive tree for NTFS volumes from the master file table read by NtfsReader, taking the
 * reader's private name and node arrays through reflection. Load copies the names, then converts
 * the nodes into TFSItem records with sizes and attributes while counting children per parent. It
 * then disposes the reader to free memory and builds the child id lists. Ids are record numbers
 * shifted down by five, so the root is id 0 with parent -1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO.Filesystem.Ntfs;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;


namespace Dalrotia.Optimizer.Core.Common.Library.VirtualFileSystem
{
    public static class PrivateAccess
    {
        /// <summary>
        /// Finds the first type in the NtfsReader assembly with this simple name and returns its
        /// public field of that name, or null when that type has no such field.
        /// </summary>
        private static FieldInfo GetFieldInfo(string typeName, string fieldName)
        {
            FieldInfo fi = typeof(NtfsReader).Assembly
                .GetTypes().FirstOrDefault(t => t.Name == typeName)
                .GetFields().FirstOrDefault(f => f.Name == fieldName);
            return fi;
        }


        /// <summary>
        /// Reads a field of the object's runtime type matching the binding flags; Load and
        /// generateItems use it for the reader's non-public _names and _nodes.
        /// </summary>
        public static object GetFieldValue(Object source, string fieldName,
            BindingFlags bindingFlags)
        {
            Type t = source.GetType();
            FieldInfo[] fields = t.GetFields(bindingFlags);
            FieldInfo field = fields.Where(f => f.Name == fieldName).FirstOrDefault();
            return field.GetValue(source);
        }


        // Private member cache.

        // For "Node" struct
        public static FieldInfo NameIndex = GetFieldInfo("Node", "NameIndex");
        /// <summary>
        /// These caches are filled once, on first use of the class, and read values from the boxed
        /// Node structs in generateItems.
        /// </summary>
        public static FieldInfo Attributes = GetFieldInfo("Node", "Attributes");
        public static FieldInfo ParentNodeIndex = GetFieldInfo("Node", "ParentNodeIndex");
        public static FieldInfo Size = GetFieldInfo("Node", "Size");

        // For "StandardInformation" struct
        public static FieldInfo CreationTime = GetFieldInfo("StandardInformation", "CreationTime");
        public static FieldInfo LastAccessTime = GetFieldInfo("StandardInformation", "LastAccessTime");
        public static FieldInfo LastChangeTime = GetFieldInfo("StandardInformation", "LastChangeTime");
    }


    public class FileSystemNtfs : IFileSystemLoader
    {
        /// <summary>
        /// NTFS keeps the root directory in master file table record 5; the records below it are
        /// volume metadata.
        /// </summary>
        private const uint ROOTDIRECTORY = 5;

        private bool _cancelled;


        /// <summary>
        /// Record 5 gives 0, record 12 gives 7, and a record below 5 gives a negative number.
        /// </summary>
        private int trans(int index)
        {
            return (int) (index - ROOTDIRECTORY);
        }


        public void Cancel()
        {
            _cancelled = true;
        }


        public void Load(DriveInfo drive,
            out List<TFSItem> items,
            out List<string> names,
            out List<List<int>> subItems,
            out List<long> sizes,
            out List<FileAttributes> attributes)
        {
            _cancelled = false;

            items = null;
            names = null;
            subItems = null;
            sizes = null;
            attributes = null;

            Log.Verbose(LogModule.OptimizerCore, "Loading ntfs");
            NtfsReader ntfs = new NtfsReader(drive, RetrieveMode.Minimal);
            if (!_cancelled)
            {
                Log.Verbose(LogModule.OptimizerCore, "ntfs complete");
                // Node NameIndex values index this table, and the copy below keeps those
                // positions.
                names = PrivateAccess.GetFieldValue(ntfs, "_names", BindingFlags.Instance | BindingFlags.NonPublic) as List<string>;

                    // clean up memory for nameindex
                names = (List<string>) (names.ToList());
                names.Capacity = names.Count;

                Log.Verbose(LogModule.OptimizerCore, "ntfs names complete");

                int[] subitemsCount;
                int[] namesCount = new int[names.Count];

                generateItems(ntfs, out items, out sizes, out attributes, namesCount, out subitemsCount);

                // A cancel here leaves subItems null while items, sizes and attributes are set; a
                // cancel during the reader constructor leaves every output null.
                if (_cancelled)
                    return;

                Log.Verbose(LogModule.OptimizerCore, "ntfs items complete");

                // ntfs is not needed from now. Use memory for sorting, sizing and indexing
                ntfs.Dispose();
                ntfs = null;
                GC.Collect();

                Log.Verbose(LogModule.OptimizerCore, "ntfs reader disposed");

                if (_cancelled)
                    return;

                generateIndices(items, subitemsCount, namesCount, out subItems);
                subitemsCount = null;
                namesCount = null;

                Log.Verbose(LogModule.OptimizerCore, "ntfs indices complete");
            }
        }


        protected void generateItems(NtfsReader ntfs,
            out List<TFSItem> items,
            out List<long> sizes,
            out List<FileAttributes> attributes,
            int[] namesCount,
            out int[] subitemsCount)
        {
            Array nodes = PrivateAccess.GetFieldValue(ntfs, "_nodes", BindingFlags.Instance | BindingFlags.NonPublic) as Array;

            items = new List<TFSItem>(nodes.Length);
            sizes = new List<long>(nodes.Length);
            attributes = new List<FileAttributes>(nodes.Length);
            subitemsCount = new int[nodes.Length];

            int index = 0;
            foreach (var node in nodes)
            {
                // Unboxing needs the field's exact type, hence uint before int here, and ulong and
                // the library's Attributes below.
                int parentIndex = (int) (uint) PrivateAccess.ParentNodeIndex.GetValue(node);

                // skip the first five transaction log items
                if (index < ROOTDIRECTORY)
                {
                    index++;
                    continue;
                }

                // build tfsitem
                int id = trans(index);
                // Items are appended in record order from record 5, so each item's list position
                // equals its id. A parent record below 5 gives a negative parent that is not
                // counted. The root's parent is itself, which maps to 0 and is then replaced by
                // -1.
                int parent = trans(parentIndex);
                if (id == 0 && parent == 0)
                    parent = -1; // set parent of root to -1

                int nameIndex = (int) PrivateAccess.NameIndex.GetValue(node);
                items.Add(new TFSItem()
                {
                    Id = id,
                    Parent = parent,
                    Name = nameIndex
                });

                // add receipt for file attributes
                attributes.Add((FileAttributes)(Attributes)PrivateAccess.Attributes.GetValue(node));

                // add recipt for file size
                sizes.Add((long) (ulong)PrivateAccess.Size.GetValue(node));

                // count the subitems
                if (parent >= 0)
                {
                    subitemsCount[parent]++;
                }

                // count the names
                namesCount[nameIndex]++;

                index++;
            }
        }


        protected void generateIndices(List<TFSItem> items, int[] subitemsCount, int[] namesCount,
            out List<List<int>> subItems)
        {

            // There is one slot per record, five more than there are items. Items without
            // children, including all files, keep null, and the rest get lists sized exactly by
            // generateItems' counts.
            subItems = new List<List<int>>(subitemsCount.Length);
            for (int i = 0; i < subitemsCount.Length; i++)
            {
                subItems.Add(null);
            }

            foreach (TFSItem item in items)
            {
                if (item.Parent >= 0)
                {
                    if (subItems[item.Parent] == null)
                    {
                        subItems[item.Parent] = new List<int>(subitemsCount[item.Parent]);
                    }
                    // Children are added in item order, so each list holds ids in ascending order.
                    subItems[item.Parent].Add(item.Id);
                }
            }
        }
    }
}
