/*
 * A ContentControl tagged with IHasContent that adds no members of its own.
 */
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.UI.Common;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    internal class ContentRegion : ContentControl, IHasContent
    { 
        public ContentRegion() : base() { }
    }
}
