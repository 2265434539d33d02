// The code-behind of the MiniGui views the first commit lacks (ProfileView.xaml, FooterView.xaml).
namespace Dalrotia.OE.MiniGui
{
    /// <summary>The profile header; VisualStateHelper drives the states of the one instance.</summary>
    public partial class ProfileView
    {
        public ProfileView()
        {
            this.InitializeComponent();
            Instance = this;
        }

        public static ProfileView Instance { get; private set; }
    }

    public partial class FooterView
    {
        public FooterView()
        {
            this.InitializeComponent();
        }
    }
}
