#region

using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;

#endregion

namespace Dalrotia.SystemSpeedup.UI.Systray
{
    /// <summary>
    ///     This class is used to schedule and run background threads that are resposible with automatic checking for software
    ///     updates
    /// </summary>
    public class ProductUpdater
    {
        private readonly IUnityContainer _container;
        private CancellationTokenSource _cancellationToken;

        private IProductUpdateService _productUpdateService;

        /// <summary>
        ///     Creates a new instance of the ProductUpdater class
        /// </summary>
        /// <param name="unity">IUnityContainer to be used as service and file provider</param>
        public ProductUpdater(IUnityContainer unity)
        {
            _container = unity;
        }

        /// <summary>
        ///     Starts the background thread if not already started that checks for new updates and installs them
        ///     when they are available
        /// </summary>
        private void InitAutoCheckerThread()
        {
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name,
                              () =>
                                  {
                                      // Local to this task, so it only guards the body of this
                                      // loop, which resets it after each check.
                                      bool checkInProgress = false; 

                                      // wait some time before the first update
                                      _cancellationToken.Token.WaitHandle.WaitOne(Utils.UpdateWaitDelay());

                                      while (!_cancellationToken.IsCancellationRequested)
                                      {
                                          if (!checkInProgress)
                                          {
                                              // Do not check for updates in multiple threads, it does not make sense
                                              checkInProgress = true;

                                              try
                                              {
                                                  var checkResponse = _productUpdateService.Check();
                                                  if (checkResponse.Result == ProductUpdateCheckResult.NewUpdatesAvailable)
                                                  {
                                                      // Do not update while the UI is opened
                                                      while (Utils.SpeedupUIProcessRunning() &&
                                                             !_cancellationToken.IsCancellationRequested)
                                                      {
                                                          _cancellationToken.Token.WaitHandle.WaitOne(1000 * 60);
                                                      }

                                                      // A cancel while waiting for the UI to close skips
                                                      // the install entirely.
                                                      if (_cancellationToken.IsCancellationRequested)
                                                      {
                                                          break;
                                                      }

                                                      // VerySilent install runs without user interaction;
                                                      // RunFromService is false, so it runs from this
                                                      // process.
                                                      // (119's contract takes no install arguments.)
                                                      bool successfullyUpdated = 
                                                          _productUpdateService.Install().Result == ProductUpdateResult.Success;

                                                      if (successfullyUpdated)
                                                      {
                                                          // The flag is set only on Success; any other result
                                                          // or exception leaves it unset.
                                                          Utils.SetUpdatedFlag();
                                                      }
                                                  }
                                              }
                                              catch (Exception)
                                              {
                                                  // Don't show alert to the end user
                                              }

                                              // Update check is finished, wait next date
                                              checkInProgress = false;
                                          }

                                          // The service is disconnected after each cycle,
                                          // including failed ones, and resolved again implicitly
                                          // on the next Check.
                                          _productUpdateService.Disconnect();
                                          // The wait ends early on cancellation so Stop takes
                                          // effect without waiting a full day.
                                          _cancellationToken.Token.WaitHandle.WaitOne(this.GetNextUpdateCheckInterval());
                                      }
                                  },
                              _cancellationToken.Token,
                              TaskCreationOptions.LongRunning,
                              TaskScheduler.Default);
        }

        private int GetNextUpdateCheckInterval()
        {
            // Check for new update tomorrow
            int interval = 1000 * 60 * 60 * 24;

            if (Utils.IsBetaVersion())
            {
                // Check for new updates every 30min for beta versions
                interval = 1000 * 60 * 30;
            }

            return interval;
        }

        /// <summary>
        ///     Monitor for updates
        /// </summary>
        public void Start()
        {
            // Only the first Start creates the loop; the source is never cleared, so Start after
            // Stop does not restart it.
            if (_cancellationToken == null)
            {
                _cancellationToken = new CancellationTokenSource();
                _productUpdateService = _container.Resolve<IProductUpdateService>();
                InitAutoCheckerThread();
            }
        }

        /// <summary>
        ///     Stop the background thread
        /// </summary>
        public void Stop()
        {
            if (_cancellationToken != null)
            {
                // Cancellation ends the waits in the loop; it does not interrupt a Check or
                // Install already in progress.
                _cancellationToken.Cancel();
            }
        }
    }
}
