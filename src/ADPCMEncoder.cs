public class ADPCMEncoder : System.IDisposable {
    private unsafe audWaveData* m_WaveData;
    private string m_DestinationFile;
    private string m_DestinationHeaderFile;
    private string m_Platform;
    private unsafe void ReleaseWaveData() {
        // The first int of the wave data refers to a separate allocation, so it is freed before
        // the block that holds it.
        Module1.delete(*(int*)m_WaveData);
        Module1.delete((void*)m_WaveData);
    }
    private unsafe void SerialiseADPCM(void* waveSampleDataOut, uint waveSampleDataOutLengthBytes) {
        System.IO.BinaryWriter headerWriter;
        uint index;
        System.IO.BinaryWriter dataWriter;
        System.IO.FileStream headerStream;
        System.IO.FileStream dataStream = new System.IO.FileStream(m_DestinationFile, System.IO.FileMode.Create);
        dataWriter = new System.IO.BinaryWriter(dataStream);
        index = 0u;
        // A zero length leaves an empty data file, but the header is still written.
        if (0u < waveSampleDataOutLengthBytes) {
            do {
                dataWriter.Write(((byte*)waveSampleDataOut)[index]);
                index = index + 1u;
            } while (index < waveSampleDataOutLengthBytes);
        }
        dataWriter.Flush();
        dataWriter.Close();
        dataStream.Close();
        headerStream = new System.IO.FileStream(m_DestinationHeaderFile, System.IO.FileMode.Create);
        headerWriter = new System.IO.BinaryWriter(headerStream);
        byte* waveData = (byte*)m_WaveData;
        // The header is six uint fields, 24 bytes in all. The second field is the compressed
        // length passed in, not a value read from the wave data.
        headerWriter.Write(audAssetBuilderCommon.PlatformSpecific.FixEndian((uint)(*(int*)(waveData + 4)), m_Platform));
        headerWriter.Write(audAssetBuilderCommon.PlatformSpecific.FixEndian(waveSampleDataOutLengthBytes, m_Platform));
        headerWriter.Write(audAssetBuilderCommon.PlatformSpecific.FixEndian((uint)(*(int*)(waveData + 8)), m_Platform));
        headerWriter.Write(audAssetBuilderCommon.PlatformSpecific.FixEndian((uint)(*(int*)(waveData + 12)), m_Platform));
        uint unsignedShortValue;
        // The short is sign-extended to 32 bits, so -1 is written as 0xFFFFFFFF before the byte
        // order is fixed.
        uint signedShortValue = (uint)(*(short*)(waveData + 22));
        headerWriter.Write(audAssetBuilderCommon.PlatformSpecific.FixEndian(signedShortValue, m_Platform));
        unsignedShortValue = *(ushort*)(waveData + 24);
        headerWriter.Write(audAssetBuilderCommon.PlatformSpecific.FixEndian(unsignedShortValue, m_Platform));
        headerWriter.Flush();
        headerWriter.Close();
        headerStream.Close();
    }
    protected virtual unsafe void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
        // The native wave data is freed only when disposing is true.
        if (disposing) {
            ReleaseWaveData();
        }
    }
    public void Dispose() {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }
}
