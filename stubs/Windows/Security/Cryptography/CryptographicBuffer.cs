// Stand-in for Windows.Security.Cryptography.CryptographicBuffer (Windows Runtime).
using Windows.Storage.Streams;

namespace Windows.Security.Cryptography
{
    public static class CryptographicBuffer
    {
        public static void CopyToByteArray(IBuffer buffer, out byte[] value)
        {
            // Only a ByteBuffer passes the cast in this stub, unlike Windows, which accepts any
            // IBuffer.
            value = buffer == null ? null : (byte[])((ByteBuffer)buffer).Bytes.Clone();
        }
    }
}
