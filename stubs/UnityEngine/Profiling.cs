// Stand-in of UnityEngine.Profiling.Profiler: memory figures read from the .NET runtime.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long usedHeapSizeLong { get { return System.GC.GetTotalMemory(false); } }
        public static long GetTotalReservedMemoryLong() { return System.GC.GetGCMemoryInfo().HeapSizeBytes; }
        /// <summary>
        /// Managed GC bytes here; Unity counts its native allocators instead.
        /// </summary>
        public static long GetTotalAllocatedMemoryLong() { return System.GC.GetTotalMemory(false); }
        public static long GetMonoUsedSizeLong() { return System.GC.GetTotalMemory(false); }
        public static long GetMonoHeapSizeLong() { return System.GC.GetGCMemoryInfo().HeapSizeBytes; }
    }
}
