using Microsoft.Practices.Unity;
using System;
using Dalrotia.Optimizer.Infrastructure.Common.Extensions;

namespace Dalrotia.Optimizer.UI.Common
{
    /// <summary>
    /// Defines extensions that set a view's data context from the container.
    /// </summary>
    public static class UnityResolutionExtensions
    {
        /// <summary>
        /// Implements extensions that indicates that based on ViewModel class name matching, the View may find its ViewModel counterpart.
        /// </summary>
        /// <param name="consumer">The consumer type instance.</param>
        /// <param name="container">The container to be resolved.</param>
        /// <param name="viewModelAppendix">The suffix appended to the consumer's type name.</param>
        public static void SetDataContext(this IHasDataContext consumer, IUnityContainer container, string viewModelAppendix)
        {
            // The non-generic overloads resolve the registration as object.
            setDataContext<object>(consumer, container, viewModelAppendix);
        }

        /// <summary>
        /// Implements extensions that indicates that based on ViewModel class name matching, the View may find its ViewModel counterpart.
        /// This overload resumes to using the default ViewModel appendix.
        /// </summary>
        /// <param name="consumer">The consumer type instance.</param>
        /// <param name="container">The container to be resolved.</param>
        public static void SetDataContext(this IHasDataContext consumer, IUnityContainer container)
        {
            setDataContext<object>(consumer, container, "ViewModel");
        }

        /// <summary>
        /// Implements extensions that indicates that based on ViewModel class name matching, the View may find its ViewModel counterpart.
        /// </summary>
        /// <typeparam name="TTo">The interface type to be resolved.</typeparam>
        /// <param name="consumer">The consumer type instance.</param>
        /// <param name="container">The container to be resolved.</param>
        /// <param name="viewModelAppendix">The suffix appended to the consumer's type name.</param>
        public static void SetDataContext<TTo>(this IHasDataContext consumer, IUnityContainer container, string viewModelAppendix)
        {
            setDataContext<TTo>(consumer, container, viewModelAppendix);
        }

        /// <summary>
        /// Implements extensions that indicates that based on ViewModel class name matching, the View may find its ViewModel counterpart.
        /// This overload resumes to using the default ViewModel appendix.
        /// </summary>
        /// <typeparam name="TTo">The interface type to be resolved.</typeparam>
        /// <param name="consumer">The consumer type instance.</param>
        /// <param name="container">The container to be resolved.</param>
        public static void SetDataContext<TTo>(this IHasDataContext consumer, IUnityContainer container)
        {
            setDataContext<TTo>(consumer, container, "ViewModel");
        }

        // Private methods.
        #region Helpers

        private static void setDataContext<TTo>(this IHasDataContext consumer, IUnityContainer container, string viewModelAppendix)
        {
            // Example: view type "SettingsView" with appendix "ViewModel" resolves the
            // registration named "SettingsViewViewModel".
            string viewModelName = consumer.GetType().Name + viewModelAppendix;

            // A missing registration throws, but a failure while resolving is swallowed and
            // DataContext is left unchanged.
            if (container.IsRegistered<TTo>(viewModelName))
            {
                try
                {
                    consumer.DataContext = container.Resolve<TTo>(viewModelName);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                throw new ContainerUnregisteredException<TTo>(viewModelName);
            }
        }

        #endregion
    }
}
