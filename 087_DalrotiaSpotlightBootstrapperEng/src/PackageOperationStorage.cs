/*
 * Holds the package operations behind a lock and answers completion, restart and failure queries
 * over them. GetAll and GetFailed return array copies, so callers can iterate them while the list
 * changes.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Monitoring;

namespace Dalrotia.Spotlight.Bootstrapper.Engine;

public class PackageOperationStorage(IEnumerable<PackageOperation>? packageOperations = null)
{
    public IEnumerable<TaskBase> Tasks => _packageOperations.SelectMany(operation => operation.Tasks);

    /// <summary>
    /// An empty storage counts as finished, since All is true over no operations.
    /// </summary>
    public bool IsFinished => _lock.Locked(() => _packageOperations.All(operation => operation.Result != null));

    public bool IsRestartRequired => _lock.Locked(() => _packageOperations.Any(operation => operation.RestartRequired));

    public bool TryGetOperation(ApplicationPackageInfo packageInfo, out PackageOperation packageOperation)
    {
        // Operations are matched with the == operator on the package info. SingleOrDefault throws
        // if two stored operations match the same package.
        packageOperation = _lock.Locked(() => _packageOperations.SingleOrDefault(operation => operation.Package == packageInfo));
        return packageOperation != null;
    }

    public IEnumerable<PackageOperation> GetAll()
    {
        return _lock.Locked(() => _packageOperations.ToArray());
    }

    public IEnumerable<PackageOperation> GetFailed()
    {
        return _lock.Locked(() => _packageOperations.Where(operation => operation.HasBlockingFailure).ToArray());
    }

    public void Clear()
    {
        _lock.Locked(() => _packageOperations.Clear());
    }

    private readonly List<PackageOperation> _packageOperations = packageOperations?.ToList() ?? [];

    private readonly Lock _lock = new();
}
