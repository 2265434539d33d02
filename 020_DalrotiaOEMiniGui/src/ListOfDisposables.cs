// A list that disposes its items with itself (first commit lacks it; TrayIconArea returns one).
using System;
using System.Collections.Generic;

namespace Dalrotia.OE.MiniGui
{
    public class ListOfDisposables<T> : List<T>, IDisposable where T : IDisposable
    {
        public void Dispose()
        {
            foreach (var item in this)
            {
                item?.Dispose();
            }

            this.Clear();
        }
    }
}
