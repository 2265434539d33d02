/*
 * Sets up a CustomWindow with corners rounded to 5 and a margin of 10 on every side.
 */
namespace Dalrotia.SystemSpeedup.UI.Styles.Windows
{
    public class AppMainWindow 
        : CustomWindow 
    {
        public AppMainWindow()
        {
            Radius = new System.Windows.CornerRadius(5);
            WindowMargin = new System.Windows.Thickness(10);
        }
    }
}
