/*
 * Pairs one package with its tasks, its initial installed state and its eventual result. A null
 * Result means the operation has not completed yet.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Monitoring;

namespace Dalrotia.Spotlight.Bootstrapper.Engine;

public class PackageOperation(
    ApplicationPackageInfo package,
    bool wasInitiallyInstalled,
    params TaskBase[]? tasks)
{
    public IEnumerable<TaskBase> Tasks => _tasks;

    public ApplicationPackageInfo Package { get; } = package;

    public bool WasInitiallyInstalled { get; } = wasInitiallyInstalled;

    public OperationResult? Result { get; private set; }

    public bool RestartRequired => Result?.IsRestartRequired ?? false;

    /// <summary>
    /// A missing result is never blocking, and optional packages never block.
    /// </summary>
    public bool HasBlockingFailure => !Package.Optional && Result != null && Result.Outcome != OperationOutcome.Success;

    /// <summary>
    /// A null tasks argument yields an empty array.
    /// </summary>
    private readonly TaskBase[] _tasks = tasks?.ToArray() ?? [];

    public T? GetTask<T>()
    {
        return _tasks.OfType<T>().FirstOrDefault();
    }

    public void Complete(OperationResult result)
    {
        Result = result;
    }
}
