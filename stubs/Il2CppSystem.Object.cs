// Stand-in for the game's IL2CPP interop type Il2CppSystem.Object, which the game provides at run
// time; plain and empty, so the coroutine adapter builds and runs outside a game.
namespace Il2CppSystem;

public class Object
{
}
