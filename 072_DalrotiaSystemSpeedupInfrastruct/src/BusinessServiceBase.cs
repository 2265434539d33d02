/*
 * Gives typed access to business entities over a data service reached through reflection.
 * Injecting the data service caches its generic GetData, InsertBulk, ClearAll and Reload methods.
 * The first request for an entity type registers a singleton model for it in the container and
 * loads it by invoking GetData for the record type, then resolving one entity per record with that
 * record as the poco constructor argument. Saving calls the data service and then lets the change
 * tracker refresh states.
 */
#region Using Directives

using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Domain.Business;
using Dalrotia.SystemSpeedup.Infrastructure.Domain.Data;

using Microsoft.Practices.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#endregion

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain.Business
{
    public abstract partial class BusinessServiceBase : IBusinessService
    {
        #region IBusinessService-Implementation

        [Dependency]
        public IUnityContainer Container { get; set; }

        [OptionalDependency]
        public IBusinessChangeTrackerService ChangeTracker { get; set; }

        [OptionalDependency]
        public IDataService DataService
        {
            set
            {
                m_dataService = value;

                // Methods are looked up by name alone, except GetData, for which the parameterless
                // overload is chosen; each is made generic for the record type at call time.
                DataServiceGetDataFunc = m_dataService.GetType().GetMethod("GetData", Type.EmptyTypes);
                DataServiceBulkInsertAction = m_dataService.GetType().GetMethod("InsertBulk");
                DataServiceClearAllAction = m_dataService.GetType().GetMethod("ClearAll");
                DataServiceReload = m_dataService.GetType().GetMethod("Reload");
            }
        }

        Bo IBusinessService.CreateAndAdd<Bo>()
        {
            // Explicit interface members are reachable only through an interface reference, which
            // _this supplies.
            return _this.Add(_this.CreateNew<Bo>());
        }

        IEnumerable<Bo> IBusinessService.GetData<Bo>()
        {
            IBusinessModel<Bo> model = getBusinessModel<Bo>();
            return model.Data;
        }

        Bo IBusinessService.GetData<Bo>(Object primaryKeyValue)
        {
            if (primaryKeyValue == null)
                throw new ArgumentNullException("primaryKeyValue");

            return getBusinessModel<Bo>().GetData(primaryKeyValue);
        }

        void IBusinessService.SaveChanges()
        {
            saveChanges();
        }

        bool IBusinessService.HasChanges()
        {
            return ChangeTracker != null && ChangeTracker.HasChanges();
        }

        void IBusinessService.RevertChanges()
        {
            ChangeTracker.RevertChanges();
        }

        void IBusinessService.ClearAll<Bo>()
        {
            // An entity type never requested is registered and loaded first, then cleared.
            IBusinessModel<Bo> model = getBusinessModel<Bo>();
            model.Clear();

            Type pocoType = _this.GetPocoType<Bo>();
            MethodInfo method = DataServiceClearAllAction.MakeGenericMethod(pocoType);
            method.Invoke(m_dataService, new Object[] { });
        }

        void IBusinessService.Refresh<Bo>()
        {
            // Only the data service reloads; the cached model is left as it is.
            Type pocoType = _this.GetPocoType<Bo>();
            MethodInfo method = DataServiceReload.MakeGenericMethod(pocoType);
            method.Invoke(m_dataService, new Object[] { });
        }

        private IBusinessService _this
        {
            get { return this; }
        }

        private void saveChanges()
        {
            try
            {
                m_dataService.SaveChanges();

                // AllSaved runs only after SaveChanges returns, so a thrown save keeps every
                // track.
                if (ChangeTracker != null)
                    ChangeTracker.AllSaved();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private IBusinessModel<Bo> getBusinessModel<Bo>() where Bo : IBusinessEntity
        {
            if (!Container.IsRegistered<IBusinessModel<Bo>>())
            {
                // Registering before loadData matters because loadData calls back into this
                // method; the registration then exists, so the call only resolves and doesn't
                // reload.
                Container.RegisterType<IBusinessModel<Bo>, BusinessModel<Bo>>(new ContainerControlledLifetimeManager());
                loadData<Bo>();
            }

            return Container.Resolve<IBusinessModel<Bo>>();
        }

        private void loadData<Bo>() where Bo : IBusinessEntity
        {
            var Pocotype = _this.GetPocoType<Bo>();
            MethodInfo method = DataServiceGetDataFunc.MakeGenericMethod(Pocotype);
            // The cast relies on IEnumerable<T> covariance over the reference-type records.
            Object[] pocos = ((IEnumerable<Object>)method.Invoke(m_dataService, null)).ToArray();
            int pocoCount = pocos.Count();
            if (pocoCount == 0)
            {
                try
                {
                    // Resolve to ensure it is registered
                    getBusinessModel<Bo>().Data.Any();
                }
                catch (Exception)
                {
                    throw;
                }

                return;
            }

            Bo[] bos = new Bo[pocoCount];
            int i = 0;
            foreach (Object poco in pocos)
                bos[i++] = Container.Resolve<Bo>(new ParameterOverride("poco", poco));

            Container.Resolve<IBusinessModel<Bo>>().AddRange(bos);
        }

        #endregion

        #region Member

        private IDataService m_dataService;

        #endregion

        #region DataService-Methoden

        private MethodInfo DataServiceGetDataFunc;
        private MethodInfo DataServiceBulkInsertAction;
        private MethodInfo DataServiceClearAllAction;
        private MethodInfo DataServiceReload;

        #endregion
    }
}
