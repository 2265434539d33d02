/*
 * Holds the current list of service models, merges incoming updates into it, and raises Updated
 * when a merge changes something.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Systray {
    public interface IServiceModelList
    {
        event EventHandler<EventArgs> Updated;

        List<ServiceModel> ServiceModels { get; }

        void UpdateServiceList(ServiceModelDictionary serviceModelDictionary);

        void UpdateServiceModelList(System.Collections.Generic.List<ServiceModel> serviceModels);
    }
}
