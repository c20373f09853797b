/*
 * Builds raw messages and checks how BLEMessageBuilder parses them and how BackPackage answers.
 * Each message starts with version, two command bytes and a sequence. Part then adds a byte that
 * is 1 when more parts follow. Split messages are fed one part per call and joined by the builder:
 * the first result is unfinished, and the last carries the parsed fields.
 */
using System;
using System.Linq;
using System.Text;
using GarneLor.Metadata;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarneLor.Tests
{
    public class MetadataTests
    {
        /// <summary>
        /// Version 1, command 0x1001 and sequence 7, then the name and the id, each after a
        /// one-byte length, then the type byte.
        /// </summary>
        internal static byte[] Message1001(string name, string id, byte type)
        {
            var n = Encoding.UTF8.GetBytes(name);
            var i = Encoding.UTF8.GetBytes(id);
            return new byte[] { 1, 0x10, 0x01, 7, (byte)n.Length }.Concat(n).Concat(new[] { (byte)i.Length }).Concat(i).Concat(new[] { type }).ToArray();
        }

        // The 1005 payload: a big-endian length, then the LaTeX strings joined by "$$".
        internal static byte[] Latexs(string joined)
        {
            var text = Encoding.UTF8.GetBytes(joined);
            var length = BitConverter.GetBytes(text.Length).Reverse();
            return length.Concat(text).ToArray();
        }

        internal static byte[] Part(short command, byte sequence, bool more, byte[] payload)
        {
            return new byte[] { 1, (byte)(command >> 8), (byte)command, sequence, (byte)(more ? 1 : 0) }.Concat(payload).ToArray();
        }

        [Fact]
        public void Message1001CarriesNameIdAndType()
        {
            var msg = Assert.IsType<KbBLEMessage1001>(BLEMessageBuilder.CreateBLEMessage(Message1001("Pad", "kb-1", 2)));
            Assert.Equal(("Pad", "kb-1", 2, 1, 7), (msg.DeviceName, msg.DeviceId, msg.DeviceType, msg.Version, msg.SequenceID));
            Assert.True(msg.IsCompleted);
        }

        [Fact]
        public void SplitMessage1005IsAssembledFromItsParts()
        {
            var payload = Latexs("x^2$$\\frac{1}{2}$$a+b");
            // The joined text is 21 bytes, so the payload starts 0,0,0,21. The first 6 bytes hold
            // that length and "x^", flagged as having more to come.
            var first = BLEMessageBuilder.CreateBLEMessage(Part(0x1005, 3, true, payload.Take(6).ToArray()));
            Assert.False(first.IsCompleted);

            // Sequence 4 with the flag clear completes the message, and the text split across both
            // parts parses as one.
            var last = Assert.IsType<KbBLEMessage1005>(BLEMessageBuilder.CreateBLEMessage(Part(0x1005, 4, false, payload.Skip(6).ToArray())));
            Assert.True(last.IsCompleted);
            Assert.Equal(new[] { "x^2", "\\frac{1}{2}", "a+b" }, last.Latexs);
        }

        [Fact]
        public void Message1003ListsFavouritesWithTheirLatex()
        {
            var latex = Encoding.UTF8.GetBytes("e^{i\\pi}");
            // Read as one favourite with id "f1" (length 2) and name "Fav" (length 3), then one
            // item with id "l", then its LaTeX after a big-endian length.
            var payload = new byte[] { 1, 2, (byte)'f', (byte)'1', 3, (byte)'F', (byte)'a', (byte)'v', 1, 1, (byte)'l' }
                .Concat(BitConverter.GetBytes(latex.Length).Reverse()).Concat(latex).ToArray();

            var msg = Assert.IsType<KbBLEMessage1003>(BLEMessageBuilder.CreateBLEMessage(Part(0x1003, 1, false, payload)));
            var favourite = Assert.Single(msg.FavoriteItems);
            Assert.Equal(("f1", "Fav"), (favourite.Id, favourite.Name));
            var item = Assert.Single(favourite.LatexItems);
            Assert.Equal(("l", "e^{i\\pi}"), (item.Id, item.Latex));
        }

        [Fact]
        public void UnparsableBytesGiveNull()
        {
            // A length beyond the data, and a command with no message class.
            Assert.Null(BLEMessageBuilder.CreateBLEMessage(Part(0x1005, 1, false, new byte[] { 0, 0, 1, 0, 65 })));
            // The first case declares 256 bytes, from 0,0,1,0, yet supplies only one; the second
            // uses command 0x2001.
            Assert.Null(BLEMessageBuilder.CreateBLEMessage(new byte[] { 1, 0x20, 0x01, 1, 0 }));
        }

        [Fact]
        public void AcknowledgementEchoesTheMessageHeader()
        {
            var msg = BLEMessageBuilder.CreateBLEMessage(Message1001("Pad", "kb-1", 2));

            // Version, command and sequence are copied from the parsed message, followed by 0 for
            // OK. With data, 5 and then 2, the data's length, come before 9 and 8.
            Assert.Equal(new byte[] { 1, 0x10, 0x01, 7, 0 }, BackPackage.Response(ErrorCode.OK, msg));
            Assert.Equal(new byte[] { 1, 0x10, 0x01, 7, 5, 2, 9, 8 }, BackPackage.Response(ErrorCode.ConnectionExceed, msg, new byte[] { 9, 8 }));
        }

        [Fact]
        public void JsonResponseHoldsCodeMessageDataAndTime()
        {
            // The code arrives as a number, 2 here, and the timestamp in Unix seconds must fall
            // within the last minute.
            var json = JObject.Parse(BackPackage.Response(ErrorCode.FavoriteExceed, new { count = 3 }, "too many"));

            Assert.Equal(2, (int)json["errorCode"]);
            Assert.Equal("too many", (string)json["errorMsg"]);
            Assert.Equal(3, (int)json["data"]["count"]);
            Assert.InRange((long)json["timestamp"], DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }

        [Fact]
        public void CommandResponsesShareARollingSequence()
        {
            var r1002 = BackPackage.KbCommand1002Response();
            var r1006 = BackPackage.KbCommand1006Response();

            // One counter serves both responses. The 1002 response has version byte 0 and a
            // trailing 0, while the 1006 response gets the next sequence and no trailing byte.
            Assert.Equal(new byte[] { 0, 0x10, 0x02, r1002[3], 0 }, r1002);
            // The byte cast wraps too, so a 1002 sequence of 255 makes 0 the expected 1006
            // sequence.
            Assert.Equal(new byte[] { 0, 0x10, 0x06, (byte)(r1002[3] + 1) }, r1006);
            // The sequence runs 1..255, then 0, so it repeats every 256 responses.
            for (int i = 0; i < 255; i++)
                BackPackage.KbCommand1006Response();
            Assert.Equal(r1006[3], BackPackage.KbCommand1006Response()[3]);
        }
    }
}
