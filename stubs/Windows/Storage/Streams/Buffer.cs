// Stand-in for the Windows Runtime buffers (Windows.Storage.Streams): a buffer holds a copy of
// its bytes.
namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
    }

    internal sealed class ByteBuffer : IBuffer
    {
        internal readonly byte[] Bytes;

        internal ByteBuffer(byte[] bytes)
        {
            Bytes = (byte[])bytes.Clone();
        }
    }

    public sealed class DataWriter
    {
        private readonly System.IO.MemoryStream stream = new System.IO.MemoryStream();

        public void WriteBytes(byte[] value)
        {
            stream.Write(value, 0, value.Length);
        }

        public IBuffer DetachBuffer()
        {
            var buffer = new ByteBuffer(stream.ToArray());
            stream.SetLength(0);
            return buffer;
        }
    }
}
