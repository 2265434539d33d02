/*
 * Exposes an observable collection of service view models that callers refresh from a whole
 * dictionary, a single model or a list, plus an Updated event for change notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dalrotia.OE.WinCore.Interface;
namespace Dalrotia.OE.MiniGui
{
    public interface IServiceModelList
    {
        event EventHandler<EventArgs> Updated;
        ObservableCollection<ServiceViewModel> ServiceViewModels
        {
            get;
        }
        void UpdateServiceList(ServiceModelDictionary serviceModelDictionary);
        void UpdateServiceModel(ServiceModel serviceModel);

        void UpdateServiceModelList(List<ServiceModel> serviceModels);
    }
}
