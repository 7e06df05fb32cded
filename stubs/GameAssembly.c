/* Stand-in for the game's native GameAssembly library, a host library that only the game ships:
   it exports il2cpp_runtime_invoke alone, so the loader's start can find it, and runs nothing. */
void *il2cpp_runtime_invoke(void *method, void *obj, void **params, void **exc)
{
    return 0;
}
