// A plain stand-in for the IL2CPP interop copy of mscorlib (Il2Cppmscorlib): its generic list, which
// the game's types hand out, here .NET's own.
namespace Il2CppSystem.Collections.Generic;

public class List<T> : System.Collections.Generic.List<T>
{
}
