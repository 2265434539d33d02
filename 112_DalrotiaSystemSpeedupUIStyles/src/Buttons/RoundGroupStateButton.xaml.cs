using System.Windows;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Styles.Buttons
{
    /// <summary>
    /// Interaction logic for RoundGroupStateButton.xaml
    /// </summary>
    public partial class RoundGroupStateButton : RadioButton
    {
        /// <summary>
        /// The default value is an empty CornerRadius: WPF rejects a null default for this value
        /// type when the property is registered.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(RoundGroupStateButton), new PropertyMetadata(default(CornerRadius)));

        public CornerRadius CornerRadius
        {
            get
            {
                return (CornerRadius)this.GetValue(RoundGroupStateButton.CornerRadiusProperty);
            }
            set
            {
                this.SetValue(RoundGroupStateButton.CornerRadiusProperty, value);
            }
        }
        public RoundGroupStateButton()
        {
            InitializeComponent();
        }

    }
}
