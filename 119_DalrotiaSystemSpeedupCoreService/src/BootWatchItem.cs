/*
 * Holds one boot entry as a name, a path and a shown count. It round-trips through a tab-separated
 * line via ToString and FromString. Two entries are equal when their name and path match, whatever
 * their count.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public class BootWatchItem
    {
        public string Name;
        public string Path;
        public int Shown;

        public override string ToString()
        {
            return String.Format("{0}\t{1}\t{2}", Name, Path, Shown);
        }

        /// <summary>
        /// Any failure, such as fewer than three fields or a non-numeric count, yields null; fields
        /// after the third are ignored.
        /// </summary>
        public static BootWatchItem FromString(string str)
        {
            try
            {
                var sp = str.Split('\t');
                var ret = new BootWatchItem();
                ret.Name = sp[0];
                ret.Path = sp[1];
                ret.Shown = Int32.Parse(sp[2]);

                return ret;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override bool Equals(object obj)
        {
            BootWatchItem b = obj as BootWatchItem;
            if(b == null)
            {
                return false;
            }

            return Name == b.Name && Path == b.Path;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode() ^ Path.GetHashCode();
        }

        public static bool operator ==(BootWatchItem a, BootWatchItem b)
        {
            if (Object.ReferenceEquals(a, b))
            {
                return true;
            }

            // Casting to object keeps these null checks from calling this operator again.
            if((object)a == null || (object)b == null)
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(BootWatchItem a, BootWatchItem b)
        {
            return !(a == b);
        }
    }
}
