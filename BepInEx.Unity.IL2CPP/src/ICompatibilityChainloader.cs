/*
 * Contract for a chainloader that can be armed and can initialize its loggers.
 */
namespace BepInEx.Unity.IL2CPP;

internal interface ICompatibilityChainloader
{
    void Arm();
    void InitializeLoggers();
}
