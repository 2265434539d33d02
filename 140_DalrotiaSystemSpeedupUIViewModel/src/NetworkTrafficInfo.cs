/*
 * Carries a command and a bindable list that pairs each name with an array of doubles; only adding
 * or removing pairs notifies the view.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class NetworkTrafficInfo
    {
        public ICommand Command { get; set; }
        public ObservableCollection<KeyValuePair<string, double[]>> Graphs { get; set; }
    }
}
