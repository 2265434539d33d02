/*
 * Exceptions for a lookup key that has no registration. Callers can catch the abstract base for
 * any such failure, while the generic form builds its message from the key and TTo's full type
 * name.
 */
using System;

[Serializable]
public abstract class ContainerUnregisteredException : Exception
{
    public ContainerUnregisteredException(string message) : base(message)
    {
    }
}

public class ContainerUnregisteredException<TTo> : ContainerUnregisteredException
{
    public ContainerUnregisteredException(string unregisteredKey)
        : base(String.Join(" ", "Unknown Registration Key:",
                    unregisteredKey, "\nfor type:",
                    typeof(TTo).FullName))
    { }
}
