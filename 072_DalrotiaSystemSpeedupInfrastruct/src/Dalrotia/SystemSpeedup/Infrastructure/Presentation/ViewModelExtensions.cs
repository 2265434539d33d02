/*
 * Fills a view model's collection slot with all entities of BO and its selection slot with the
 * first one. When no entities exist, it creates newCountOnEmpty new ones, lets an optional action
 * initialize each by index, selects the first and adds them all to the business service.
 */
#region Using Directives

using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Domain.Business;
using System;
using System.Linq;

#endregion

namespace Dalrotia.SystemSpeedup.Infrastructure.Presentation
{
    public static class ViewModelExtensions
    {
        public static void LoadConvenience<BO>(this IIndexed viewModel, Object collectionKey, Object selectionKey, IBusinessService businessService, Int32 newCountOnEmpty = 1) where BO : IBusinessEntity
        {
            LoadConvenience<BO>(viewModel, collectionKey, selectionKey, businessService, null, newCountOnEmpty);
        }

        public static void LoadConvenience<BO>(this IIndexed viewModel, Object collectionKey, Object selectionKey, IBusinessService businessService, Action<Int32, BO> initializeAction, Int32 newCountOnEmpty = 1) where BO : IBusinessEntity
        {
            try
            {
                var values = businessService.GetData<BO>();

                viewModel[collectionKey] = values;

                if (!values.Any())
                {
                    // Create new items and add them
                    BO[] newBos = new BO[newCountOnEmpty];
                    for (int i = 0; i < newBos.Length; ++i)
                    {
                        newBos[i] = businessService.CreateNew<BO>();
                        if (initializeAction != null)
                            initializeAction(i, newBos[i]);
                    }

                    viewModel[selectionKey] = newBos[0];

                    // Items are added last to first; with a count of 3, they are added in order 2,
                    // 1, 0, while newBos[0] stays selected.
                    foreach (BO newBo in newBos.Reverse())
                        businessService.Add<BO>(newBo);
                }
                else
                    viewModel[selectionKey] = values.ElementAt(0);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
