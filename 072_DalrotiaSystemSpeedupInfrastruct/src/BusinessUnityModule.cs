/*
 * Registers business entity types with Unity so that every resolution builds a new instance
 * through the constructor taking the entity's record type.
 */
#region Using Directives

using System;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Domain.Data;
using Microsoft.Practices.Unity;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using Dalrotia.SystemSpeedup.Core.Common.Library;

#endregion

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain.Business
{
    public abstract class BusinessUnityModule : UnityModule
    {
        public void RegisterBusinessFactory<TFrom, TTo>()
            where TFrom : IBusinessEntity
            where TTo : TFrom
        {
            // The record type is the first type argument of the first generic interface assignable
            // to IBusinessEntity.
            var iface = typeof(TTo).GetInterfaces().FirstOrDefault(i => typeof(IBusinessEntity).IsAssignableFrom(i) && i.IsGenericType);
            if (iface == null)
                throw new ArgumentException("Es existiert nicht das passende Interface");

            var poco = iface.GetGenericArguments().ElementAt(0);
            Container.RegisterType<TFrom, TTo>(new TransientLifetimeManager(), new InjectionConstructor(new OptionalParameter(poco, "poco")));
        }

        static Boolean IsFrom<TFrom, TTo>(Type i)
            where TFrom : IBusinessEntity
            where TTo : TFrom
        {
            // Same test as the lambda above; TFrom and TTo don't affect the result.
            return typeof(IBusinessEntity).IsAssignableFrom(i) && i.IsGenericType;
        }
    }
}
