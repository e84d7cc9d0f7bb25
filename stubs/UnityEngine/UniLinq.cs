// Stand-in of Unity's UniLinq (its own copy of LINQ): the namespace only. The game project
// carries a global using of System.Linq, which does the work.
namespace UniLinq
{
    // A namespace is seen by other assemblies only through a type that it holds.
    static class Namespace { }
}
