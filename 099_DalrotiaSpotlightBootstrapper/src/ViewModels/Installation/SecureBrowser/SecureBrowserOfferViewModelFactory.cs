/*
 * Hands out the secure browser offer view model only when the precondition evaluator reports that
 * all conditions are met. A private lazy holder builds the view model on the first successful
 * request and returns that same instance afterwards, so every caller shares one set of toggles.
 */
using System;

using DryIocAttributes;

using Dalrotia.Spotlight.Bootstrapper.Core.Helper.SecureBrowser;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;


namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Installation.SecureBrowser;

internal class SecureBrowserOfferViewModelFactory : ISecureBrowserOfferViewModelFactory
{
    private readonly IInstallationPreconditionEvaluator _conditionEvaluator;
    private readonly Lazy<ISecureBrowserOfferViewModel> _viewModel;

    public SecureBrowserOfferViewModelFactory(IInstallationPreconditionEvaluator conditionEvaluator,
        IInstallDecision installDecision, IEventTracker eventTracker)
    {
        _conditionEvaluator = conditionEvaluator;
        _viewModel = new Lazy<ISecureBrowserOfferViewModel>(() =>
            new SecureBrowserOfferViewModel(installDecision, eventTracker));
    }

    /// <summary>
    /// Returns null when the evaluator reports false; otherwise it returns the shared instance. The
    /// conditions are checked again on every call, so callers must handle null.
    /// </summary>
    [ExportEx(typeof(ISecureBrowserOfferViewModel))]
    public ISecureBrowserOfferViewModel Create() => !_conditionEvaluator.AreAllConditionsMet() ? null! : _viewModel.Value;

    private sealed class Lazy<T>
    {
        private readonly Func<T> _factory;

        private T _instance;
        private readonly object _instanceLock = new();

        public Lazy(Func<T> factory)
        {
            _factory = factory;
        }

        public T Value
        {
            get
            {
                // The lock makes creation run at most once even when threads read Value together.
                // A null factory result would be retried on the next read.
                lock (_instanceLock)
                {
                    return _instance ??= _factory();
                }
            }
        }
    }
}
