using Automation.Libs.Core;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Automation;

namespace Overlay
{
    /// <summary>
    /// Application shell with no members of its own.
    /// </summary>
    public partial class App : Application
    {
    }
}
