/*
 * Defines the message classes that BLEMessageBuilder creates by reflection from the command
 * number. The base constructor stores the header fields and, when payload bytes are present,
 * passes a stream over them to the virtual Parse, which each command class overrides to read its
 * own layout. A null payload marks an incomplete fragment and skips parsing. Strings are UTF-8
 * with a one-byte length prefix, except latex text, which has a four-byte big-endian length. An
 * exception thrown while parsing leaves the constructor and reaches the builder, which logs it and
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GarneLor.Metadata
{
    public class KbBLEMessage
    {
        public int Version { get; set; }

        public int SequenceID { get; set; }

        public short Command { get; set; }

        /// <summary>
        /// Defaults to true; only a null payload in the constructor sets it to false.
        /// </summary>
        public bool IsCompleted { get; private set; } = true;

        public KbBLEMessage(int version, short command, int sequenceID, byte[] data)
        {
            Version = version;
            Command = command;
            SequenceID = sequenceID;
            if (data == null)
            {
                IsCompleted = false;
                return;
            }
            using (MemoryStream ms = new MemoryStream(data))
            {
                // Parse runs inside the base constructor, before any derived constructor body, so
                // a value assigned in such a body would override what Parse read.
                Parse(ms);
            }
        }

        protected virtual void Parse(MemoryStream stream) { }

        public override string ToString()
        {
            // The command prints in hex: version 1, command 0x1003 and sequence 7 give
            // version:1,cmd:1003,sid:7.
            return string.Format(@"version:{0},cmd:{1:X},sid:{2}", Version, Command, SequenceID);
        }
    }

    public class KbBLEMessage1001 : KbBLEMessage
    {
        public string DeviceName { get; set; }

        public string DeviceId { get; set; }

        public int DeviceType { get; set; }

        public KbBLEMessage1001(int version, short command, int sequenceID, byte[] data)
            : base(version, command, sequenceID, data)
        {
        }

        protected override void Parse(MemoryStream stream)
        {
            // Layout: a name length byte and the name, an id length byte and the id, then one
            // device type byte; a missing type byte reads as -1.
            int size = stream.ReadByte();
            byte[] data = new byte[size];
            stream.Read(data, 0, size);
            DeviceName = Encoding.UTF8.GetString(data);

            size = stream.ReadByte();
            data = new byte[size];
            stream.Read(data, 0, size);
            DeviceId = Encoding.UTF8.GetString(data);

            DeviceType = stream.ReadByte();
        }
    }

    public class KbBLEMessage1002 : KbBLEMessage
    {
        public int IsClear { get; set; }
        public KbBLEMessage1002(int version, short command, int sequenceID, byte[] data)
            : base(version, command, sequenceID, data)
        {
        }

        protected override void Parse(MemoryStream stream)
        {
            // The whole payload is one byte, and an empty payload gives -1.
            IsClear = stream.ReadByte();
        }
    }

    public class KbBLEMessage1003 : KbBLEMessage
    {
        public List<KbFavoriteItem> FavoriteItems { get; private set; }

        public KbBLEMessage1003(int version, short command, int sequenceID, byte[] data)
           : base(version, command, sequenceID, data)
        {
        }

        protected override void Parse(MemoryStream stream)
        {
            // Layout: a favorite count byte, then for each favorite an id and a name, each with a
            // length byte, a latex count byte, and for each latex an id with a length byte plus
            // the latex text with a four-byte length.
            this.FavoriteItems = new List<KbFavoriteItem>();
            int favoriteTotal = stream.ReadByte();
            if (favoriteTotal > 255) throw new ArgumentOutOfRangeException(string.Format(@"favorite items total({0})", favoriteTotal));
            for (int i = 0; i < favoriteTotal; i++)
            {
                KbFavoriteItem fi = new KbFavoriteItem();
                int dataLength = stream.ReadByte();
                if (dataLength > 255) throw new ArgumentOutOfRangeException(string.Format(@"favorite id length({0})", dataLength));
                byte[] data = new byte[dataLength];
                stream.Read(data, 0, dataLength);
                fi.Id = Encoding.UTF8.GetString(data);

                dataLength = stream.ReadByte();
                if (dataLength > 255) throw new ArgumentOutOfRangeException(string.Format(@"favorite name length({0})", dataLength));
                data = new byte[dataLength];
                stream.Read(data, 0, dataLength);
                fi.Name = Encoding.UTF8.GetString(data);

                int latexTotal = stream.ReadByte();
                if (latexTotal > 255) throw new ArgumentOutOfRangeException(string.Format(@"latex items total({0})", latexTotal));
                for (int j = 0; j < latexTotal; j++)
                {
                    KbLatexItem li = new KbLatexItem();
                    dataLength = stream.ReadByte();
                    if (dataLength > 255) throw new ArgumentOutOfRangeException(string.Format(@"latex id length({0})", dataLength));
                    data = new byte[dataLength];
                    stream.Read(data, 0, dataLength);
                    li.Id = Encoding.UTF8.GetString(data);

                    byte[] lengthBytes = new byte[4];
                    stream.Read(lengthBytes, 0, 4);
                    // Reversed so the length reads big-endian: bytes 00 00 01 00 give 256. Lengths
                    // above 2048 are rejected.
                    Array.Reverse(lengthBytes, 0, 4);
                    dataLength = BitConverter.ToInt32(lengthBytes, 0);
                    if (dataLength > 2048) throw new ArgumentOutOfRangeException(string.Format(@"latex length({0})", dataLength));
                    data = new byte[dataLength];
                    stream.Read(data, 0, dataLength);
                    li.Latex = Encoding.UTF8.GetString(data);
                    fi.LatexItems.Add(li);
                }
                this.FavoriteItems.Add(fi);
            }
        }
    }

    /// <summary>
    /// Uses the same payload layout as 1003 and is parsed by the inherited Parse.
    /// </summary>
    public class KbBLEMessage1004 : KbBLEMessage1003
    {
        public KbBLEMessage1004(int version, short command, int sequenceID, byte[] data)
          : base(version, command, sequenceID, data)
        {
        }
    }

    public class KbBLEMessage1005 : KbBLEMessage
    {
        public List<string> Latexs { get; set; }

        public KbBLEMessage1005(int version, short command, int sequenceID, byte[] data)
            : base(version, command, sequenceID, data)
        {
        }

        protected override void Parse(MemoryStream stream)
        {
            byte[] lengthBytes = new byte[4];
            stream.Read(lengthBytes, 0, 4);
            Array.Reverse(lengthBytes, 0, 4);
            int dataLength = BitConverter.ToInt32(lengthBytes, 0);
            // The length must fit in the bytes left after the four-byte prefix, so a 20-byte
            // payload allows at most 16.
            if (dataLength < 0 || dataLength > stream.Length - stream.Position) throw new ArgumentOutOfRangeException(string.Format(@"latexs length({0})", dataLength));
            byte[] data = new byte[dataLength];
            stream.Read(data, 0, dataLength);
            // The text is cut at each "$$" and empty pieces are dropped, so "a$$$$b" gives [a, b]
            // and "$$x$$" gives [x].
            string[] array = Encoding.UTF8.GetString(data).Split(new string[] { "$$" }, StringSplitOptions.RemoveEmptyEntries);
            Latexs = array.ToList();
        }
    }

    /// <summary>
    /// Command 1006 has no payload fields, so the base Parse, which does nothing, is used.
    /// </summary>
    public class KbBLEMessage1006 : KbBLEMessage
    {
        public KbBLEMessage1006(int version, short command, int sequenceID, byte[] data)
           : base(version, command, sequenceID, data)
        {
        }
    }
}
