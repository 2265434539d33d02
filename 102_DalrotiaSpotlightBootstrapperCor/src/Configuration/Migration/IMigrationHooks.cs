namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration
{
    using Engine;

    /// <summary>
    /// Hooks around one package's migration: CanExecute is a bool check, OnStarting returns a
    /// nullable result, and OnCompleted returns nothing.
    /// </summary>
    public interface IMigrationHooks
    {
        string PackageId { get; }

        bool CanExecute();

        EngineOperationResult? OnStarting();

        void OnCompleted();
    }
}
