/*
 * Each Create call asks the executable process factory for a new process and wraps it in a fresh
 * SecureRunner. Every runner shares the event tracker and retry policy that were injected once, at
 * construction.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper.Retry;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
	[ExportEx(typeof(IErrorReportingProcessFactory), IfAlreadyExported.AppendNotKeyed)]
	public class ErrorReportingProcessFactory : IErrorReportingProcessFactory
	{
		private readonly IExecutableProcessFactory _executableProcessFactory;
		private readonly IEventTracker _eventTracker;
		
		private readonly IRetryPolicy _retryPolicy;

		public ErrorReportingProcessFactory(
			IExecutableProcessFactory executableProcessFactory,
			IEventTracker eventTracker,
			IRetryPolicy retryPolicy)
		{
			_executableProcessFactory = executableProcessFactory;
			_eventTracker = eventTracker;
			_retryPolicy = retryPolicy;
		}

		public IRunner Create()
		{
			return new SecureRunner(_executableProcessFactory.Create(), _eventTracker, _retryPolicy);
		}
	}
}
