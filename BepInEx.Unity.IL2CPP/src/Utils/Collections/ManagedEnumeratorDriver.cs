/*
 * Wraps a managed IEnumerator as a coroutine driver and forwards each step to it. Current casts
 * the routine's item to Il2CppSystem.Object, so an item of another type throws
 * InvalidCastException.
 */
using System.Collections;

namespace BepInEx.Unity.IL2CPP.Utils.Collections;

/// <summary>
/// Drives a managed routine for the coroutine adapter.
/// </summary>
internal sealed class ManagedEnumeratorDriver : IManagedEnumeratorDriver
{
    private readonly IEnumerator _routine;

    public ManagedEnumeratorDriver(IEnumerator routine)
    {
        _routine = routine;
    }

    public Il2CppSystem.Object Current => (Il2CppSystem.Object)_routine.Current;

    public bool MoveNext() => _routine.MoveNext();

    public void Reset() => _routine.Reset();
}
