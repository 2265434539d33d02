/*
 * Client-side proxy for encryption, decryption and integrity checks on a host service: each
 * request goes through the base SendRequest, and host status polls are turned into .NET events.
 * EncryptItems and DecryptItems share one polling-task field. While a loop started by either one
 * is running, another call still sends its request but starts no new loop. The loop waits out OK
 * and PathOverride, raises Started, raises Progress every 500 ms while InProgress, and raises
 * Finished only on a Finished status. CheckIntegrity follows a similar pattern with
 * GetIntegrityStatus and reports the host's Integrity value.
 */
using System;
using System.Reflection;
using System.Threading;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.Client
{
    using Log = Dalrotia.Optimizer.Common.Tools.Log;

    public class ClientEncryptionToolService : ClientBaseService, IEncryptionToolServiceClient
    {
        protected override Type HostServiceType
        {
            get
            {
                return typeof(IEncryptionToolServiceHost);
            }
        }

        /// <summary>
        /// Shared by EncryptItems and DecryptItems; the poll loop sets it back to null when it
        /// ends, which lets the next call start a fresh loop.
        /// </summary>
        private System.Threading.Tasks.Task _pollTask;
        private System.Threading.Tasks.Task _pollTaskIntegrity;

        /// <summary>
        /// Any reply other than OK or InProgress is returned at once with no polling, so for
        /// example a Failed reply raises no events.
        /// </summary>
        public DefaultResponse EncryptItems(EncryptionToolEncryptionArgs args)
        {
            var response = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

            if (response.Response != EResponse.OK && response.Response != EResponse.InProgress)
            {
                return response;
            }

            // If a loop from an earlier encrypt or decrypt call is still set here, this call
            // starts none and relies on the existing loop, which polls the same GetStatus.
            if (_pollTask == null)
            {
                _pollTask = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    // First wait phase: poll every 100 ms while the host still reports OK or
                    // PathOverride.
                    var progressResponse = GetStatus();
                    while (progressResponse.Response == EResponse.OK || progressResponse.Response == EResponse.PathOverride)
                    {
                        Thread.Sleep(100);
                        progressResponse = GetStatus();
                    }

                    // Started fires as soon as the status leaves OK/PathOverride, whatever the new
                    // status is, so it fires even when the job goes straight to Finished or
                    // Failed.
                    OnStarted();

                    while (progressResponse.Response == EResponse.InProgress)
                    {
                        // The cast to int drops any fractional part of the host's progress value,
                        // so 42.9 would be reported as 42.
                        OnProgress(new EncryptionProgressEventArgs {Progress = (int) progressResponse.Progress});
                        Thread.Sleep(500);

                        progressResponse = GetStatus();
                    }

                    // Any other end status, such as Failed, ends the loop without Finished, so
                    // subscribers see Started but never Finished.
                    if (progressResponse.Response == EResponse.Finished)
                    {
                        OnFinished();
                    }

                    _pollTask = null;
                }
                );
            }

            return response;
        }

        /// <summary>
        /// Uses the same gate as EncryptItems: only OK or InProgress replies lead to polling.
        /// </summary>
        public EncryptionIntegrityResponse CheckIntegrity(EncryptionToolIntegrityArgs args)
        {
            var response = SendRequest<EncryptionIntegrityResponse>(args, MethodBase.GetCurrentMethod());

            if (response.Response != EResponse.OK && response.Response != EResponse.InProgress)
                return response;

            if (_pollTaskIntegrity == null)
            {
                _pollTaskIntegrity = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    var progressResponse = GetIntegrityStatus();
                    // This loop waits until the integrity status is InProgress, Finished or
                    // Failed. Any other status keeps it polling every 100 ms.
                    while (progressResponse.Response != EResponse.InProgress &&
                           progressResponse.Response != EResponse.Finished && progressResponse.Response != EResponse.Failed)
                    {
                        Thread.Sleep(100);
                        progressResponse = GetIntegrityStatus();
                    }

                    // Integrity checks have no progress event; this phase only waits in 500 ms
                    // steps.
                    while (progressResponse.Response == EResponse.InProgress)
                    {
                        Thread.Sleep(500);
                        progressResponse = GetIntegrityStatus();
                    }

                    // Finished raises IntegrityCheckFinished with the host's Integrity value.
                    // Failed is only logged, so subscribers get no event on failure.
                    if (progressResponse.Response == EResponse.Finished)
                    {
                        OnIntegrityCheckFinished(new EncryptionIntegrityCheckEventArgs {Integrity = progressResponse.Integrity});
                        return;
                    }

                    if (progressResponse.Response == EResponse.Failed)
                        Log.Error(Dalrotia.Optimizer.Common.Tools.LogModule.Product,"Something went wrong with check integrity in core encryptiontoolservice");
                });

                _pollTaskIntegrity = null;
            }

            return response;
        }

        /// <summary>
        /// Mirrors EncryptItems, including the shared _pollTask, so its loop raises the same
        /// Started, Progress and Finished events.
        /// </summary>
        public DefaultResponse DecryptItems(EncryptionToolDecryptionArgs args)
        {
            var response = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
            if (response.Response != EResponse.OK && response.Response != EResponse.InProgress)
            {
                return response;
            }

            if (_pollTask == null)
            {
                _pollTask = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    var progressResponse = GetStatus();
                    while (progressResponse.Response == EResponse.OK || progressResponse.Response == EResponse.PathOverride)
                    {
                        Thread.Sleep(100);
                        progressResponse = GetStatus();
                    }

                    OnStarted();

                    while (progressResponse.Response == EResponse.InProgress)
                    {
                        OnProgress(new EncryptionProgressEventArgs {Progress = (int) progressResponse.Progress});
                        Thread.Sleep(500);

                        progressResponse = GetStatus();
                    }

                    if (progressResponse.Response == EResponse.Finished)
                    {
                        OnFinished();
                    }

                    _pollTask = null;
                }
                );
            }

            return response;
        }

        public EncryptionHintResponse GetPasswordHint(EncryptionToolHintArgs args)
        {
            var response = SendRequest<EncryptionHintResponse>(args, MethodBase.GetCurrentMethod());
            return response;
        }

        /// <summary>
        /// Only sends the cancel request. A running poll loop keeps going until GetStatus stops
        /// reporting InProgress.
        /// </summary>
        public DefaultResponse Cancel()
        {
            return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// This is what the encrypt and decrypt loops poll; each call is a separate request to the
        /// host.
        /// </summary>
        public EncryptionStatusResponse GetStatus()
        {
            return SendRequest<EncryptionStatusResponse>(MethodBase.GetCurrentMethod());
        }

        public EncryptionIntegrityResponse GetIntegrityStatus()
        {
            return SendRequest<EncryptionIntegrityResponse>(MethodBase.GetCurrentMethod());
        }

        public event EncryptionStartedEventHandler Started;

        /// <summary>
        /// The poll loops call these raisers, so handlers run on the background task's thread.
        /// </summary>
        protected virtual void OnStarted()
        {
            if (Started != null)
            {
                Started(this);
            }
        }

        public event EncryptionProgressEventHandler Progress;

        protected virtual void OnProgress(EncryptionProgressEventArgs e)
        {
            if (Progress != null)
            {
                Progress(this, e);
            }
        }

        public event EncryptionFinishedEventHandler Finished;

        protected virtual void OnFinished()
        {
            if (Finished != null)
            {
                Finished(this);
            }
        }

        public event EncryptionIntegrityCheckFinishedEventhandler IntegrityCheckFinished;

        protected virtual void OnIntegrityCheckFinished(EncryptionIntegrityCheckEventArgs e)
        {
            if (IntegrityCheckFinished != null)
            {
                IntegrityCheckFinished(this, e);
            }
        }
    }
}
