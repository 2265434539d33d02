namespace Dalrotia.GameBooster.Core.Host.Services
{
    using Dalrotia.GameBooster.Core.Contracts;
    using Dalrotia.GameBooster.Core.CommonUtils;
    using Microsoft.Practices.Unity;

    /// <summary>
    /// Class implementing Engine Error operations
    /// </summary>
    public class ErrorReportService : IErrorReportService
    {
        /// <summary>
        /// Gets or sets the container.
        /// </summary>
        /// <value>
        /// The container.
        /// </value>
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Creates an error report and save to local DB for future sending.
        /// </summary>
        /// <param name="args">Creation arguments including exception details</param>
        /// <returns>
        /// An Ok response
        /// </returns>
        public DefaultResponse CreateReport(ErrorReportCreateArgs args)
        {
            // The report is only stored here; it leaves the machine when SendReports runs.
            new ErrorReport().Save(args.Identifier, args.Details);

            // The response is Ok whenever Save returns; a failure in Save surfaces as an
            // exception, not as Fail.
            return new DefaultResponse
            {
                Response = EResponse.Ok
            };
        }

        /// <summary>
        /// Sends reports saved in local DB to back-end.
        /// </summary>
        /// <returns>
        /// An Ok response
        /// </returns>
        public DefaultResponse SendReports()
        {
            // Each call works on a fresh ErrorReport instance, so no state carries over between
            // calls.
            new ErrorReport().SendAll();

            return new DefaultResponse
            {
                Response = EResponse.Ok
            };
        }

    }
}
