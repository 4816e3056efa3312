// Native wave data for 32-bit code, read by offset.
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 28)]
public struct audWaveData {
}
