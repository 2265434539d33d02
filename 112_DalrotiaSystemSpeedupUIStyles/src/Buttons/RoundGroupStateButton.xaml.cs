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
        /// The default value is null for a CornerRadius value type, and WPF rejects that default
        /// when the property is registered.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(RoundGroupStateButton), new PropertyMetadata(null));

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
