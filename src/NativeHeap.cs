// The native heap. A pointer does not fit in an int, so an int stands for a block by its number.
using System.Runtime.InteropServices;

public static unsafe class NativeHeap {
    private static System.Collections.Generic.List<nint> m_Blocks = new();
    public static int @new(int size) {
        m_Blocks.Add(Marshal.AllocHGlobal(size));
        return m_Blocks.Count - 1;
    }
    public static void* Pointer(int number) {
        return (void*)m_Blocks[number];
    }
    public static void delete(int number) {
        Marshal.FreeHGlobal(m_Blocks[number]);
    }
    public static void delete(void* pointer) {
        Marshal.FreeHGlobal((nint)pointer);
    }
}
