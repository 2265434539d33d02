// The object-lifetime half of BusinessServiceBase and the typed business-entity contract, which the
// first part and BusinessEntity<T> use and no file declares.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain.Business
{
    /// <summary>A business object that wraps a record of type T.</summary>
    public interface IBusinessEntity<T> : IBusinessEntity
    {
    }

    public abstract partial class BusinessServiceBase
    {
        /// <summary>A new object around a new record; it is Detached until added.</summary>
        Bo IBusinessService.CreateNew<Bo>()
        {
            return _this.CreateNew<Bo>(null);
        }

        /// <summary>A new object around the given record (null: a new record), built by the container.</summary>
        Bo IBusinessService.CreateNew<Bo>(object x)
        {
            return Container.Resolve<Bo>(new ParameterOverride("poco", x ?? Activator.CreateInstance(_this.GetPocoType<Bo>())));
        }

        /// <summary>Puts the object into its model and marks it Added, so the next save inserts it.</summary>
        Bo IBusinessService.Add<Bo>(Bo bo)
        {
            getBusinessModel<Bo>().Add(bo);
            bo[Business.State] = EntityState.Added;
            return bo;
        }

        IEnumerable<Bo> IBusinessService.AddRange<Bo>(IEnumerable<Bo> bos)
        {
            return bos.Select(bo => _this.Add(bo)).ToList();
        }

        /// <summary>Takes the object out of its model and marks it Deleted, so the next save removes it.</summary>
        void IBusinessService.Delete<Bo>(Bo bo)
        {
            getBusinessModel<Bo>().Remove(bo);
            bo[Business.State] = EntityState.Deleted;
        }
    }
}
