/*
 * Ordered list of product deployments with a cursor. Enqueue appends to the list. GetNext advances
 * the cursor and returns the item there, or null past the end. Current reads the item at the
 * cursor without moving it. Disposal disposes every deployment, empties the list and resets the
 * cursor. All of these lock on the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dalrotia.Connect.Installer.Extensions;

namespace Dalrotia.Connect.Installer.Deployment
{
    public class ProductDeploymentQueue : IDisposable
    {
        private List<IProductDeployment> deployments = new List<IProductDeployment>();
        /// <summary>
        /// For example, with two items, successive GetNext calls return item 0, item 1 and then
        /// null. A third item enqueued after that becomes Current, because the cursor already sits
        /// at index 2.
        /// </summary>
        private int currentDeploymentPos = -1; // negative values mean 'queue is empty'

        public IProductDeployment Current
        {
            get
            {
                lock (deployments)
                {
                    return GetCurrent();
                }
            }
        }

        public IProductDeployment GetNext()
        {
            lock (deployments)
            {
                currentDeploymentPos++;
                return GetCurrent();
            }
        }

        public void Enqueue(IProductDeployment productDeployment)
        {
            lock (deployments)
            {
                deployments.Add(productDeployment);
            }
        }

        public IProductDeployment Get(AppPrototype prototype)
        {
            // Returns the first deployment with a matching prototype, or null if none matches.
            return deployments.FirstOrDefault(d => d.ProductInfo.Prototype == prototype);
        }

        private IProductDeployment GetCurrent()
        {
            // Any cursor outside the list's bounds yields null instead of throwing.
            return currentDeploymentPos >= 0 && currentDeploymentPos < deployments.Count ? deployments[currentDeploymentPos] : null;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (deployments)
                {
                        deployments.ForEach(d => d.SafeDispose());
                    deployments.Clear();
                    currentDeploymentPos = -1;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
