// The controls the pages' XAML names and the namespace a page imports, missing from the first commit.
namespace Dalrotia.PrivacyPal.Infrastructure.Presentation.ViewModel.Services { }

namespace Dalrotia.PrivacyPal.UI.Views
{
    /// <summary>A button showing an icon glyph before its content.</summary>
    public class IconButton : System.Windows.Controls.Button
    {
        public string Icon { get; set; }
    }
}

namespace Dalrotia.PrivacyPal.UI.Views.Pages
{
    public class IconButton : Views.IconButton { }

    /// <summary>A list whose items the user ticks (the questionnaire's answers).</summary>
    public class SelectableItemsList : System.Windows.Controls.ListBox { }
}

namespace Dalrotia.PrivacyPal.UI.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>A text box whose text is the filter the list below it applies.</summary>
    public class SearchField : TextBox
    {
        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register("SearchText", typeof(string), typeof(SearchField));

        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            SearchText = Text;
        }
    }
}

namespace Dalrotia.PrivacyPal.UI.Views.User_Controls
{
    using System.Collections.Generic;
    using System.Windows.Controls;

    /// <summary>An icon glyph (Icon) that pulses; hovering it opens its popup.</summary>
    public class PulsatingIcon : Control
    {
        public char Icon { get; set; }
    }

    /// <summary>The curve segments of one wave of the particle background.</summary>
    public class SingleWaveData
    {
        public List<BeizerCurveSegment> BezierBeizerCurveSegments { get; set; } = new List<BeizerCurveSegment>();
    }
}
