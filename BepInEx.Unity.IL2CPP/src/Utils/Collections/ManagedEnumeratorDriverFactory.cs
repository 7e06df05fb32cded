/*
 * Holds one process-wide factory that turns a managed IEnumerator into an enumerator driver;
 * Create returns null until SetFactory has been called.
 */
using System;
using System.Collections;

namespace BepInEx.Unity.IL2CPP.Utils.Collections;

internal static class ManagedEnumeratorDriverFactory
{
    private static Func<IEnumerator, IManagedEnumeratorDriver> _factory;

    internal static void SetFactory(
        Func<IEnumerator, IManagedEnumeratorDriver> factory)
    {
        ArgumentNullException.ThrowIfNull(factory);
        // Setting the same delegate again is allowed, but any different second factory throws.
        if (ReferenceEquals(_factory, factory))
        {
            return;
        }

        if (_factory is not null)
        {
            throw new InvalidOperationException(
                "Coroutine adapter ownership has already been selected.");
        }

        _factory = factory;
    }

    internal static IManagedEnumeratorDriver Create(IEnumerator routine)
    {
        // Read once into a local so the null check and the call use the same delegate; a factory
        // that returns null is treated as an error.
        var factory = _factory;
        if (factory is null)
        {
            return null;
        }

        return factory(routine)
            ?? throw new InvalidOperationException(
                "The coroutine adapter factory returned no driver.");
    }
}
