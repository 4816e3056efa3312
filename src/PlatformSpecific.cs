/*
 * Reverses a uint's byte order only when the platform string is exactly PS3 or XBOX360, so
 * 0x11223344 becomes 0x44332211; any other platform gets the value unchanged.
 */
namespace audAssetBuilderCommon {
    public static class PlatformSpecific {
        public static uint FixEndian(uint value, string platform) {
            return platform == "PS3" || platform == "XBOX360" ? System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(value) : value;
        }
    }
}
