/*
 * Steps through a managed enumerator, exposing each current item as an IL2CPP object.
 */
namespace BepInEx.Unity.IL2CPP.Utils.Collections;

internal interface IManagedEnumeratorDriver
{
    Il2CppSystem.Object Current { get; }
    bool MoveNext();
    void Reset();
}
