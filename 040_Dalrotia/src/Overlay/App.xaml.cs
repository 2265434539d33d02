/*
 * Declares the WPF application class, which adds nothing to the base Application behavior.
 */
using System.Windows;

namespace Overlay
{
    public class App : Application
    {
    }
}
