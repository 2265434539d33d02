/*
 * Holds a command and an observable list of named graphs, each a series of double values, for a
 * view to bind to.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class NetworkTrafficInfo
    {
        public ICommand Command { get; set; }
        public ObservableCollection<KeyValuePair<string, double[]>> Graphs { get; set; }
    }
}
