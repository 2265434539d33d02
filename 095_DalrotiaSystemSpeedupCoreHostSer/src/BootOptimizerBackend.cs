/*
 * Implements the boot optimizer backend by forwarding each call to a COM boot optimizer object,
 * created from a class id when the backend is constructed. Return codes from the COM object are
 * passed back as they are. Only Optimize and StartDelayed adapt their arguments first.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using SpeedupInterface;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Speedup boot optimizer backend.
    /// Wraps the boot optimizer methods into the service.
    /// </summary>
    public class BootOptimizerBackend : IBootOptimizerBackend
	{
		private readonly BootOptimizer _bootOptimizer = (BootOptimizer)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("4C4775EE-0C83-43F1-92ED-CF401D209974")));

		/// <summary>
		/// Maps the integer form of OptimizationState to the COM enum. For example, Delayed becomes
		/// bstDelayed, while any value outside the four known states falls back to bstEnabled.
		/// </summary>
		private BootOptimizerState ConvertState(int newstate)
        {
            BootOptimizerState state;
            switch (newstate)
            {
                case (int)OptimizationState.Enabled: state = BootOptimizerState.bstEnabled; break;
                case (int)OptimizationState.Disabled: state = BootOptimizerState.bstDisabled; break;
                case (int)OptimizationState.Delayed: state = BootOptimizerState.bstDelayed; break;
                case (int)OptimizationState.RemoveStartup: state = BootOptimizerState.bstRemove; break;
                default: state = BootOptimizerState.bstEnabled; break;
            }
            return state;
        }

		public int Analyze(IBootOptimizerAnalyzeCallback callback, int sessionId)
        {
            return _bootOptimizer.Analyze(callback, sessionId);
        }

		public int Optimize(BootOptimizerItem item, int newstate)
        {
            return _bootOptimizer.Optimize(item, ConvertState(newstate));
        }
        
		public int StartDelayed(int sessionId, int kind, bool async)
        {
            // The COM method takes the flag as an integer, so true is sent as 1 and false as 0.
            return _bootOptimizer.StartDelayed(sessionId, kind, async ? 1 : 0);
        }

		public int StartOptimize(string backupfile)
        {
            return _bootOptimizer.StartOptimize(backupfile);
        }
        
		public int FinishOptimize()
        {
            return _bootOptimizer.FinishOptimize();
        }
       
		public int Migrate(int sessionId)
        {
            return _bootOptimizer.Migrate(sessionId);
        }
    }
}
