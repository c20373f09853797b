/*
 * Builds replies: a JSON envelope for text callers, and short binary packets that mirror the
 * header BLEMessageBuilder parses, with the command written big-endian. Replies to a received
 * message echo its version, command and sequence id. The unsolicited 1002 and 1006 packets take a
 * fresh sequence number from the shared Next counter.
 */
using GarneLor.Utilities;
using Newtonsoft.Json;
using System;
using System.IO;

namespace GarneLor.Metadata
{
    /// <summary>
    /// These values go out as the int errorCode in JSON replies and as a single status byte in
    /// binary ones.
    /// </summary>
    public enum ErrorCode
    {
        OK = 0,
        Error = 1,

        FavoriteExceed = 2,
        IpConnected = 3,
        Unauthorize = 4,
        ConnectionExceed = 5,
        CommandNonsupport = 6
    }

    public class BackPackage
    {
        static int seq = 0;
        static readonly object seqLock = new object();

        /// <summary>
        /// Increment, wrap-around and read are done under one lock, so concurrent callers get
        /// distinct ids.
        /// </summary>
        public static byte Next()
        {
            lock (seqLock)
            {
                seq++;
                // The counter wraps without skipping a value (254, 255, 0, 1), and the very first
                // call returns 1.
                if (seq > 255)
                    seq = 0;
                return (byte)seq;
            }
        }

        /// <summary>
        /// Keys are serialized as written, e.g.
        /// {"errorCode":0,"errorMsg":"","data":null,"timestamp":...}, with the time in Unix
        /// seconds.
        /// </summary>
        public static string Response(ErrorCode error, object data = null, string errorMsg = "")
        {
            return JsonConvert.SerializeObject(new
            {
                errorCode = (int)error,
                errorMsg = errorMsg,
                data = data,
                timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            });
        }

        /// <summary>
        /// The reply is five bytes: version, two command bytes, sequence id and status; version and
        /// sequence id are cut to one byte each.
        /// </summary>
        public static byte[] Response(ErrorCode code, KbBLEMessage message)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ms.WriteByte((byte)message.Version);
                byte[] command = BitConverter.GetBytes(message.Command);
                Array.Reverse(command);
                ms.Write(command, 0, 2);
                ms.WriteByte((byte)message.SequenceID);
                ms.WriteByte((byte)code);
                return ms.ToArray();
            }
        }

        public static byte[] Response(ErrorCode code, KbBLEMessage message, byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ms.WriteByte((byte)message.Version);
                byte[] command = BitConverter.GetBytes(message.Command);
                Array.Reverse(command);
                ms.Write(command, 0, 2);
                ms.WriteByte((byte)message.SequenceID);
                ms.WriteByte((byte)code);
                // The body is a one-byte length prefix followed by the payload, so the packet is
                // six bytes plus data.Length.
                ms.WriteByte((byte)data.Length);
                ms.Write(data, 0, data.Length);
                return ms.ToArray();
            }
        }

        public static byte[] KbCommand1006Response()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ms.WriteByte(0);
                byte[] command = BitConverter.GetBytes((short)0x1006);
                Array.Reverse(command);
                ms.Write(command, 0, 2);
                ms.WriteByte(Next());
                return ms.ToArray();
            }
        }

        /// <summary>
        /// This reply uses the same four-byte header as the 1006 reply, with version 0, plus one
        /// trailing zero byte.
        /// </summary>
        public static byte[] KbCommand1002Response()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ms.WriteByte(0);
                byte[] command = BitConverter.GetBytes((short)0x1002);
                Array.Reverse(command);
                ms.Write(command, 0, 2);
                ms.WriteByte(Next());
                ms.WriteByte(0);
                return ms.ToArray();
            }
        }
    }
}
