/*
 * Sender-style callback delivering the list of ResultCategory items from a categories query.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void ItemsQueryCategoriesFinishedEventHandler(object sender, List<ResultCategory> e);
}
