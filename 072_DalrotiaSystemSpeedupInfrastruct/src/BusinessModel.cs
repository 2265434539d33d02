/*
 * Holds the in-memory collection of one entity type and looks entities up by a single primary key.
 * The key properties are computed once per BO type from the record type's KeyAttribute properties.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Common;

#endregion

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain.Business
{
    internal class BusinessModel<BO> : IBusinessModel<BO> where BO : IBusinessEntity
    {
        static BusinessModel()
        {
            m_Pks = BusinessExtensions.GetPrimaryKeyProperties<BO>(null).ToArray();
        }

        public static PropertyInfo[] m_Pks { get; private set; }

        #region IBusinessModel-Implementierung

        void IBusinessModel<BO>.AddRange(IEnumerable<BO> bos)
        {
            // An empty collection is replaced by the incoming items; otherwise Union merges them,
            // dropping entities already present by default equality. Either way a new collection
            // instance is created.
            if (m_collection.Count == 0)
            {
                m_collection = new ObservableCollection<BO>(bos);
                return;
            }

            m_collection = new ObservableCollection<BO>(m_collection.Union(bos));
        }

        void IBusinessModel<BO>.Add(BO bo)
        {
            m_collection.Add(bo);
        }

        IEnumerable<BO> IBusinessModel<BO>.Data
        {
            get { return m_collection; }
        }

        void IBusinessModel<BO>.Remove(BO bo)
        {
            m_collection.Remove(bo);
        }

        BO IBusinessModel<BO>.GetData(object primaryKeyValue)
        {
            lock (m_collection)
            {
                IEnumerable<BO> items;
                // Only single-column keys are allowed; two or more key properties throw here.
                if (m_Pks.Count() > 1)
                    throw new ArgumentOutOfRangeException("Diese Methode kann nur mit Daten verwendet werden, die einen einzigen Primary Key besitzen.");

                // Object.Equals compares boxed values, so a key of type int 5 doesn't match a long
                // 5.
                items = from bo in m_collection
                        where Object.Equals(m_Pks[0].GetValue(bo[Business.Poco]), primaryKeyValue)
                        select bo;

                // No match yields default(BO), while two matches throw.
                if (items.Count() == 0)
                    return default(BO);
                else if (items.Count() > 1)
                    throw new InvalidOperationException("Es darf keine 2 Datenobjekte mit demselben Primary Key geben.");

                return items.First();
            }
        }

        void IBusinessModel<BO>.Clear()
        {
            m_collection.Clear();
        }

        #endregion

        #region Member

        private ObservableCollection<BO> m_collection = new ObservableCollection<BO>();

        #endregion
    }
}
