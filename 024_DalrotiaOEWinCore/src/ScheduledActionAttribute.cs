using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.Interface;
using System;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Marks a function/method as a task scheduled action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ScheduledActionAttribute : ExportAttribute
    {
        /// <summary>
        /// Importers match on this exact string, so changing it hides every scheduled action from
        /// them.
        /// </summary>
        public const string Contract = "ScheduledActionAttribute";

        /// <summary>
        /// Passing the constant as the contract name means MEF exports each marked method under
        /// that name, so importers must ask for ScheduledActionAttribute.Contract rather than a
        /// type.
        /// </summary>
        public ScheduledActionAttribute() : base(Contract)
        {
        }
    }

    /// <summary>
    /// BackendRepository Factory implementation
    /// </summary>
    [Export(typeof (IBackendRepositoryFactory))]
    public class BackendRepositoryFactory : IBackendRepositoryFactory
    {

        /// <summary>
        /// Constructor BackendRepositoryFactory
        /// </summary>
        /// <param name="communicatorChannel"></param>
        [ImportingConstructor]
        public BackendRepositoryFactory(ICommunicatorChannel communicatorChannel)
        {
            // MEF supplies the channel through the importing constructor when it composes this
            // export.
            _communicatorChannel = communicatorChannel;
        }


        private readonly ICommunicatorChannel _communicatorChannel;

        /// <summary>
        /// Creates BackendRepository object on specific path
        /// </summary>
        /// <param name="path">repository path</param>
        /// <returns></returns>
        public IBackendRepository Create(string path)
        {
            // Each call builds a new repository, and every one shares the single channel injected
            // at construction.
            return new BackendRepository(_communicatorChannel, new OneShotTimer(), new OneShotTimer());
        }
    }

    /// <summary>
    /// BackendRepository Factory contract
    /// </summary>
    public interface IBackendRepositoryFactory
    {
        IBackendRepository Create(string path);
    }
}
