/*
 * Declares an empty class that has no members or behaviour.
 */
using System.Windows.Threading;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    class WorkSimulator
    {
    }
}
