/// <summary>
/// Reads a 16-bit mono PCM WAV file into native heap memory, compresses it to 4 bits per sample,
/// and writes the packed bytes and a small binary header to two separate files. The constructor
/// fills a native audWaveData block whose first word is the NativeHeap handle of the sample copy.
/// Encode reads samples through that block and hands the packed output to SerialiseADPCM, which
/// reads the block's other fields back for the header. Encode therefore has to run before Dispose,
/// which frees both native allocations and nulls the pointer.
/// </summary>
public class ADPCMEncoder : System.IDisposable {
    private unsafe audWaveData* m_WaveData;
    private string m_DestinationFile;
    private string m_DestinationHeaderFile;
    private string m_Platform;
    /// <summary>
    /// Quantiser step sizes, indexed by stepIndex; Encode clamps that index to 0..Length-1, so
    /// lookups stay inside the table.
    /// </summary>
    private static readonly int[] m_StepTable = {
        7, 8, 9, 10, 11, 12, 13, 14, 16, 17, 19, 21, 23, 25, 28, 31, 34, 37, 41, 45, 50, 55, 60, 66,
        73, 80, 88, 97, 107, 118, 130, 143, 157, 173, 190, 209, 230, 253, 279, 307, 337, 371, 408, 449,
        494, 544, 598, 658, 724, 796, 876, 963, 1060, 1166, 1282, 1411, 1552, 1707, 1878, 2066, 2272,
        2499, 2749, 3024, 3327, 3660, 4026, 4428, 4871, 5358, 5894, 6484, 7132, 7845, 8630, 9493,
        10442, 11487, 12635, 13899, 15289, 16818, 18500, 20350, 22385, 24623, 27086, 29794, 32767
    };
    /// <summary>
    /// Step-index change keyed by a code's three magnitude bits: codes 0-3 move one step down,
    /// codes 4-7 move 2, 4, 6 or 8 steps up.
    /// </summary>
    private static readonly int[] m_IndexTable = { -1, -1, -1, -1, 2, 4, 6, 8 };
    public unsafe ADPCMEncoder(string sourceFile, string destinationFile, string destinationHeaderFile, string platform) {
        byte[] wave = System.IO.File.ReadAllBytes(sourceFile);
        // These offsets are the fmt chunk's format tag, channel count and bits per sample when
        // that chunk directly follows the 12-byte RIFF header.
        if (System.BitConverter.ToInt16(wave, 20) != 1 || System.BitConverter.ToInt16(wave, 22) != 1 || System.BitConverter.ToInt16(wave, 34) != 16) {
            throw new System.NotSupportedException("16-bit mono PCM only");
        }
        int chunk = 12;
        while (System.Text.Encoding.ASCII.GetString(wave, chunk, 4) != "data") {
            // Skips a chunk: 8 header bytes plus its size rounded up to even, so a 13-byte chunk
            // advances 22 bytes.
            chunk += 8 + ((System.BitConverter.ToInt32(wave, chunk + 4) + 1) & ~1);
        }
        int length = System.BitConverter.ToInt32(wave, chunk + 4);
        int samples = NativeHeap.@new(length);
        System.Runtime.InteropServices.Marshal.Copy(wave, chunk + 8, (nint)NativeHeap.Pointer(samples), length);
        m_WaveData = (audWaveData*)NativeHeap.Pointer(NativeHeap.@new(sizeof(audWaveData)));
        // Fields are written by byte offset: sample-block handle, sample count (bytes / 2), WAV
        // sample rate from byte 24, byte length, then -1 and 16; SerialiseADPCM reads these same
        // offsets.
        byte* waveData = (byte*)m_WaveData;
        *(int*)waveData = samples;
        *(int*)(waveData + 4) = length / 2;
        *(int*)(waveData + 8) = System.BitConverter.ToInt32(wave, 24);
        *(int*)(waveData + 12) = length;
        *(short*)(waveData + 22) = -1;
        *(ushort*)(waveData + 24) = 16;
        m_DestinationFile = destinationFile;
        m_DestinationHeaderFile = destinationHeaderFile;
        m_Platform = platform;
    }
    public unsafe void Encode() {
        short* samples = (short*)NativeHeap.Pointer(*(int*)m_WaveData);
        int count = *((int*)m_WaveData + 1);
        // Two codes per byte, rounded up so an odd count still gets a byte for its last code.
        byte[] output = new byte[(count + 1) / 2];
        int predictor = 0;
        int stepIndex = 0;
        for (int i = 0; i < count; i++) {
            int step = m_StepTable[stepIndex];
            int difference = samples[i] - predictor;
            // Bit 3 holds the sign; the loop below sets bits 2..0 by comparing against step,
            // step/2 and step/4.
            int code = difference < 0 ? 8 : 0;
            difference = System.Math.Abs(difference);
            // Example: step 7, predictor 0, sample 20 sets all three bits, giving code 7 and
            // change 11; predictor becomes 11 and stepIndex rises by 8.
            int change = step >> 3;
            for (int bit = 4; bit > 0; bit >>= 1) {
                if (difference >= step) {
                    code |= bit;
                    difference -= step;
                    change += step;
                }
                step >>= 1;
            }
            // Tracks the reconstructed value, clamped to 16 bits, so each difference is taken
            // against it rather than the true previous sample.
            predictor = System.Math.Clamp(code >= 8 ? predictor - change : predictor + change, short.MinValue, short.MaxValue);
            stepIndex = System.Math.Clamp(stepIndex + m_IndexTable[code & 7], 0, m_StepTable.Length - 1);
            // Even samples fill the low nibble, odd samples the high nibble.
            output[i / 2] |= (byte)(code << (i % 2 * 4));
        }
        fixed (byte* data = output) {
            SerialiseADPCM(data, (uint)output.Length);
        }
    }
    private unsafe void ReleaseWaveData() {
        // The sample block is freed through the handle stored in the first word before the block
        // holding that handle is freed.
        NativeHeap.delete(*(int*)m_WaveData);
        NativeHeap.delete(m_WaveData);
        m_WaveData = null;
    }
    private unsafe void SerialiseADPCM(void* waveSampleDataOut, uint waveSampleDataOutLengthBytes) {
        System.IO.BinaryWriter headerWriter;
        uint index;
        System.IO.BinaryWriter dataWriter;
        using System.IO.FileStream dataStream = new System.IO.FileStream(m_DestinationFile, System.IO.FileMode.Create);
        dataWriter = new System.IO.BinaryWriter(dataStream);
        index = 0u;
        // An empty output still creates an empty data file.
        if (0u < waveSampleDataOutLengthBytes) {
            do {
                dataWriter.Write(((byte*)waveSampleDataOut)[index]);
                index = index + 1u;
            } while (index < waveSampleDataOutLengthBytes);
        }
        dataWriter.Flush();
        dataWriter.Close();
        dataStream.Close();
        using System.IO.FileStream headerStream = new System.IO.FileStream(m_DestinationHeaderFile, System.IO.FileMode.Create);
        headerWriter = new System.IO.BinaryWriter(headerStream);
        byte* waveData = (byte*)m_WaveData;
        // The header holds six 32-bit words, each passed through FixEndian for the target
        // platform: sample count, compressed length, rate, PCM length, then the fields at 22 and
        // 24.
        headerWriter.Write(audAssetBuilderCommon.PlatformSpecific.FixEndian((uint)(*(int*)(waveData + 4)), m_Platform));
        headerWriter.Write(audAssetBuilderCommon.PlatformSpecific.FixEndian(waveSampleDataOutLengthBytes, m_Platform));
        headerWriter.Write(audAssetBuilderCommon.PlatformSpecific.FixEndian((uint)(*(int*)(waveData + 8)), m_Platform));
        headerWriter.Write(audAssetBuilderCommon.PlatformSpecific.FixEndian((uint)(*(int*)(waveData + 12)), m_Platform));
        uint unsignedShortValue;
        // The short -1 sign-extends to 0xFFFFFFFF when widened to uint.
        uint signedShortValue = (uint)(*(short*)(waveData + 22));
        headerWriter.Write(audAssetBuilderCommon.PlatformSpecific.FixEndian(signedShortValue, m_Platform));
        unsignedShortValue = *(ushort*)(waveData + 24);
        headerWriter.Write(audAssetBuilderCommon.PlatformSpecific.FixEndian(unsignedShortValue, m_Platform));
        headerWriter.Flush();
        headerWriter.Close();
        headerStream.Close();
    }
    protected virtual unsafe void Dispose(bool disposing) {
        // The null check makes a second Dispose call do nothing.
        if (disposing && m_WaveData != null) {
            ReleaseWaveData();
        }
    }
    public void Dispose() {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }
}
