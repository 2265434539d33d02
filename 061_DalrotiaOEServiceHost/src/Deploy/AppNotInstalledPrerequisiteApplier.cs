/*
 * When an app's CurrentStatus changes to Success, every app named in its AppNotInstalled
 * prerequisites is removed from the service model storage. All work happens in the
 * property-changed handler that the constructor subscribes to the storage. The same storage both
 * raises the event and receives the removals.
 */
using System.ComponentModel.Composition;

using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.Deploy
{
    /// <summary>
    /// Handles the case when app should not be installed because of some prerequisites
    /// <seealso cref="IAppNotInstalledPrerequisiteApplier"/>
    /// </summary>
    [Export(typeof(IAppNotInstalledPrerequisiteApplier))]
    public class AppNotInstalledPrerequisiteApplier : IAppNotInstalledPrerequisiteApplier
    {
        private readonly IServiceModelListStorage serviceModelListStorage;

        /// <summary>
        /// Constructor for mef to inject deps
        /// </summary>
        /// <param name="serviceModelListStorage">List of installed apps</param>
        [ImportingConstructor]
        public AppNotInstalledPrerequisiteApplier(IServiceModelListStorage serviceModelListStorage)
        {
            this.serviceModelListStorage = serviceModelListStorage;

            // The handler is attached here, so the removals only happen while this instance
            // exists.
            this.serviceModelListStorage.ServiceModelHtmlPropertyChanged += this.ServiceModelHtmlPropertyChanged;
        }

        private void ServiceModelHtmlPropertyChanged(object sender, ServiceModelHtmlPropertyChangedEventArgs args)
        {
            // Only CurrentStatus changes matter; any other property change returns immediately.
            if (!args.PropertyName.Equals("CurrentStatus"))
            {
                return;
            }

            // A missing prerequisite list means there is nothing to remove.
            if (args.ServiceModel.CurrentStatus != ServiceModel.Status.Success ||
                args.ServiceModel.Prerequisites == null)
            {
                return;
            }

            // Each matching prerequisite's Value is turned into a string with ToString and used as
            // the identifier of the model to remove; prerequisites with a null Value are skipped.
            args.ServiceModel
                .Prerequisites
                .FindAll(m => m.Type.Equals(PrerequisiteType.AppNotInstalled))
                .ForEach(
                    p =>
                        {
                            if (p.Value != null)
                            {
                                this.serviceModelListStorage.RemoveServiceModel(p.Value.ToString());
                            }
                        });
        }
    }
}
