/*
 * Backs a comment entry control whose layout comes from its XAML markup, which InitializeComponent
 * loads in the constructor. It exposes four dependency properties with CLR wrappers so that
 * callers can bind the text, the box height, a length limit and a placeholder.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Resources.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    public partial class CommentsTextBox
    {
        /// <summary>
        /// Binds two-way by default, so a binding on Text writes edits back to its source without
        /// Mode=TwoWay. It starts as an empty string.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                nameof(Text),
                typeof(string),
                typeof(CommentsTextBox),
                new FrameworkPropertyMetadata(
                    string.Empty,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Defaults to 140 device-independent units.
        /// </summary>
        public static readonly DependencyProperty TextBoxHeightProperty =
            DependencyProperty.Register(
                nameof(TextBoxHeight),
                typeof(double),
                typeof(CommentsTextBox),
                new PropertyMetadata(140D));

        /// <summary>
        /// Defaults to 255.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register(
                nameof(MaxLength),
                typeof(int),
                typeof(CommentsTextBox),
                new PropertyMetadata(255));

        /// <summary>
        /// Registered without metadata, so its default is null.
        /// </summary>
        public static readonly DependencyProperty NoTextPlaceholderProperty =
            DependencyProperty.Register(
                nameof(NoTextPlaceholder),
                typeof(string),
                typeof(CommentsTextBox));

        public CommentsTextBox()
        {
            this.InitializeComponent();
        }

        public string Text
        {
            get { return (string)this.GetValue(CommentsTextBox.TextProperty); }
            set { this.SetValue(CommentsTextBox.TextProperty, value); }
        }

        public double TextBoxHeight
        {
            get
            {
                return (double)this.GetValue(CommentsTextBox.TextBoxHeightProperty);
            }

            set
            {
                this.SetValue(CommentsTextBox.TextBoxHeightProperty, value);
            }
        }

        public string NoTextPlaceholder
        {
            get { return (string)this.GetValue(CommentsTextBox.NoTextPlaceholderProperty); }
            set { this.SetValue(CommentsTextBox.NoTextPlaceholderProperty, value); }
        }

        public int MaxLength
        {
            get { return (int)this.GetValue(CommentsTextBox.MaxLengthProperty); }
            set { this.SetValue(CommentsTextBox.MaxLengthProperty, value); }
        }
    }
}
