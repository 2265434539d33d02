/*
 * Resolves view models from the container by type; an object that is not a ViewModelBase, or not
 * the expected type, comes back as null.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.ViewModels;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Helper
{
    [ExportEx(typeof(IViewModelLocator))]
    public class ViewModelLocator : IViewModelLocator
    {
        public ViewModelBase Locate(Type viewModelType) => DiContainer.Resolve(viewModelType) as ViewModelBase;
        public MainWindowViewModel MainWindowViewModel => Locate(typeof(MainWindowViewModel)) as MainWindowViewModel;
    }
}
