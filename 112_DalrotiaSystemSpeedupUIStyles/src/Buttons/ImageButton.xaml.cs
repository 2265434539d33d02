/*
 * Runs one of two commands when the left mouse button is pressed on this control: a double press
 * executes Command, and a single press executes CommandSingle. Both commands are dependency
 * properties, so XAML can bind them. A double click reaches the handler twice, with ClickCount 1
 * and then 2, so CommandSingle runs before Command does.
 */
using System.Windows;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.UI.Styles.Windows;

namespace Dalrotia.SystemSpeedup.UI.Styles.Buttons
{
    /// <summary>
    /// Interaction logic for ImageButton.xaml
    /// </summary>
    public partial class ImageButton
    {
        #region public static readonly DependencyProperty MyPropertyProperty

        /// <summary>
        /// CommandSingle is stored under this property, registered with the name "CommandSingle", so
        /// XAML binding uses that name.
        /// </summary>
        public static readonly DependencyProperty MyPropertyProperty 
            = DependencyProperty.Register("CommandSingle", typeof(ICommand), typeof(ImageButton), 
            new PropertyMetadata(null));
        #endregion

        /// <summary>
        /// Backs the Command property. The default is null, so a double press does nothing until a
        /// command is set.
        /// </summary>
        public static readonly DependencyProperty CommandProperty 
            = DependencyProperty.Register("Command", typeof(ICommand), typeof(ImageButton), 
            new PropertyMetadata(null));

        [System.ComponentModel.Category("CommandImage")]
        [System.ComponentModel.Description("Die Dokumentation wird später erstellt.")]
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        [System.ComponentModel.Category("CommandImage")]
        [System.ComponentModel.Description("Die Dokumentation wird später erstellt.")]
        public ICommand CommandSingle
        {
            get { return (ICommand)GetValue(MyPropertyProperty); }
            set { SetValue(MyPropertyProperty, value); }
        }

        /// <summary>
        /// This runs in the tunneling phase. A ClickCount of 3 or more matches neither branch and
        /// runs no command.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                if (Command != null)
                {
                    // Both commands get a null parameter.
                    Command.Execute(null);
                }
            }
            else if (e.ClickCount == 1)
            {
                if (CommandSingle != null)
                {
                    CommandSingle.Execute(null);
                }
            }
        
            // The base handler runs after the command, and e.Handled is left unchanged, so the
            // press keeps routing.
            base.OnPreviewMouseLeftButtonDown(e);
        }
    }
}
