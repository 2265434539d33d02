/*
 * Tracks the current operation type and its attempt count as a list of nested levels with a
 * cursor. Initialize moves into a level and Uninitialize steps back out. Re-entering a level of
 * the same type counts as a retry rather than a new level.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine;

[ExportEx(typeof(IOperationContext))]
internal class OperationContext : IOperationContext
{
    private List<OperationAttempts> _operationAttempts = [];
    private int _currentIndex = -1;

    public void Initialize(OperationType operationType)
    {
        if (GetOrDefault(_currentIndex)?.OperationType == operationType)
        {
            GetOrDefault(_currentIndex)!.Attempt++;
        }
        else if (GetOrDefault(_currentIndex + 1)?.OperationType == operationType)
        {
            // Example: Initialize(A), Initialize(B), Uninitialize, Initialize(B) gives index 1
            // with attempt 1, so IsRetry is true. Calling Initialize(C) in place of the last step
            // would drop B and append C.
            _currentIndex++;
            GetOrDefault(_currentIndex)!.Attempt++;
        }
        else
        {
            _currentIndex++;
            _operationAttempts = _operationAttempts.Take(_currentIndex).ToList();
            _operationAttempts.Add(new OperationAttempts(operationType));
        }
    }

    /// <summary>
    /// The argument is ignored; the entry is kept so that re-entering the same type later counts as
    /// a retry.
    /// </summary>
    public void Uninitialize(OperationType operationType)
    {
        if (_currentIndex >= 0)
        {
            _currentIndex--;
        }
    }

    public OperationType OperationType => GetOrDefault(_currentIndex)?.OperationType ?? OperationType.Unknown;

    public bool IsRetry => Attempt > 0;

    public int Attempt => GetOrDefault(_currentIndex)?.Attempt ?? 0;

    private OperationAttempts? GetOrDefault(int index)
    {
        return (index >= 0 && _operationAttempts.Count > index) ? _operationAttempts[index] : null;
    }

    private class OperationAttempts(OperationType operationType)
    {
        public int Attempt { get; set; } = 0;

        public OperationType OperationType { get; set; } = operationType;
    }
}
