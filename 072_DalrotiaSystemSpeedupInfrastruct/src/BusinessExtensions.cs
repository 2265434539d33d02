/*
 * Finds the record type behind a business entity type and that record's primary key properties.
 * The record type is the first type argument of the first generic interface assignable to
 * IBusinessEntity; for an entity implementing IBusinessEntity<Order>, that is Order. The extension
 * methods ignore their receiver, so they can be called with null. Key properties are those
 * carrying KeyAttribute, inherited ones included.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using Dalrotia.SystemSpeedup.Infrastructure.Common;

#endregion

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain.Business
{
    internal static class BusinessExtensions
    {
        public static Type GetPocoType<Bo>(this IBusinessService service) where Bo : IBusinessEntity
        {
            return getPocoType<Bo>();
        }

        public static Type GetPocoType<Bo>(this IBusinessModel<Bo> model) where Bo : IBusinessEntity
        {
            return getPocoType<Bo>();
        }

        public static IEnumerable<System.Reflection.PropertyInfo> GetPrimaryKeyProperties<Bo>(this IBusinessModel<Bo> model) where Bo : IBusinessEntity
        {
            return from pi in getPocoType<Bo>().GetProperties()
                   where pi.GetCustomAttribute<KeyAttribute>(true) != null
                   select pi;
        }

        static Type getPocoType<Bo>() where Bo : IBusinessEntity
        {
            var iface = typeof(Bo).GetInterfaces().FirstOrDefault(i => typeof(IBusinessEntity).IsAssignableFrom(i) && i.IsGenericType);
            if (iface == null)
                throw new ArgumentException("Es existiert nicht das passende Interface");

            return iface.GetGenericArguments().ElementAt(0);
        }
    }
}
