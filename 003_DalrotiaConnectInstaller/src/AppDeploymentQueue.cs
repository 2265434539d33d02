/*
 * Keeps a list of deployments that grows through Enqueue and a cursor that GetNext moves forward,
 * with Current reading the item at the cursor; one lock on the list guards both.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Connect.Installer.Extensions;


namespace Dalrotia.Connect.Installer
{
	/// <summary>
	/// This sinple class hides complex app deployment queue proccessing mechanism.
	/// </summary>
	public class AppDeploymentQueue : IDisposable
	{
		private List<IAppDeployment> deployments = new List<IAppDeployment>();
		/// <summary>
		/// The cursor starts before the first item and GetNext advances it even past the end, so
		/// with two items a third GetNext returns null, and a later Enqueue is reached only if the
		/// new item's index equals the cursor.
		/// </summary>
		private int currentDeploymentPos = -1;

		public AppDeploymentQueue()
		{
		}

		public IAppDeployment Current
		{
			get
			{
				lock (this.deployments)
				{
					return this.GetCurrent();
				}
			}
		}

		public IAppDeployment GetNext()
		{
			lock (this.deployments)
			{
				this.currentDeploymentPos++;
				return this.GetCurrent();
			}
		}

		public void Enqueue(IAppDeployment appDeployment)
		{
			lock (this.deployments)
			{
				this.deployments.Add(appDeployment);
			}
		}

		private IAppDeployment GetCurrent()
		{
			if (this.currentDeploymentPos >= 0 && this.currentDeploymentPos < this.deployments.Count)
			{
				return this.deployments[this.currentDeploymentPos];
			}

			return null;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				lock (this.deployments)
				{
					this.deployments.ForEach(d => d.SafeDispose());
					this.deployments.Clear();
					this.currentDeploymentPos = -1;
				}
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
		}
	}
}
