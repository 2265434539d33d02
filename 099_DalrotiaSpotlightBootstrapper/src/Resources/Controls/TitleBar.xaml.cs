/*
 * Declares the close and minimize commands, a movability flag and a size value for a title bar
 * control as bindable dependency properties. Its visual tree is loaded from XAML by
 * InitializeComponent.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Resources.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ViewModels;

    public partial class TitleBar
    {
        /// <summary>
        /// Registered without metadata, like MinimizeCommand, so both commands are null until bound
        /// or set.
        /// </summary>
        public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register(
            nameof(CloseCommand), typeof(ICommand), typeof(TitleBar));

        public static readonly DependencyProperty MinimizeCommandProperty = DependencyProperty.Register(
            nameof(MinimizeCommand), typeof(ICommand), typeof(TitleBar));

        /// <summary>
        /// No metadata is given, so it defaults to false.
        /// </summary>
        public static readonly DependencyProperty MoveableProperty = DependencyProperty.Register(
            nameof(Moveable), typeof(bool), typeof(TitleBar));

        /// <summary>
        /// No metadata is given, so it starts at default(ViewSize).
        /// </summary>
        public static readonly DependencyProperty ViewSizeProperty = DependencyProperty.Register(
            nameof(ViewSize), typeof(ViewSize), typeof(TitleBar));

        public TitleBar()
        {
            InitializeComponent();
        }

        public ICommand CloseCommand
        {
            get { return (ICommand)GetValue(CloseCommandProperty); }
            set { this.SetValue(CloseCommandProperty, value); }
        }

        public ICommand MinimizeCommand
        {
            get { return (ICommand)GetValue(MinimizeCommandProperty); }
            set { this.SetValue(MinimizeCommandProperty, value); }
        }

        public bool Moveable
        {
            get { return (bool)GetValue(MoveableProperty); }
            set { this.SetValue(MoveableProperty, value); }
        }

        public ViewSize ViewSize
        {
            get { return (ViewSize)GetValue(ViewSizeProperty); }
            set { this.SetValue(ViewSizeProperty, value); }
        }
    }
}
