// The MEF container the OE programs compose their parts in (first commit lacks it).
using System.ComponentModel.Composition.Hosting;

namespace Dalrotia.OE.WinCore
{
    public static class DiContainer
    {
        private static CompositionContainer compositionContainer;

        /// <summary>The program's container; an empty thread-safe one until a program sets its own.</summary>
        public static CompositionContainer CompositionContainer
        {
            get { return compositionContainer ?? (compositionContainer = new CompositionContainer(CompositionOptions.IsThreadSafe)); }
            set { compositionContainer = value; }
        }
    }
}
