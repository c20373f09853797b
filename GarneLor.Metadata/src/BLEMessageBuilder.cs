/*
 * Turns raw packets into typed KbBLEMessage objects: the first overload reads the four-byte header
 * (version, big-endian command, sequence id) and picks out the payload, and the second builds the
 * class named after the command through reflection. Payloads of commands in SPLIT_COMMAND span
 * several packets and collect in one static buffer shared by all calls until a packet flags the
 * end, so the fragments of one message must arrive in order and not interleave with another
 * message. Every failure is logged and returned as null.
 */
using GarneLor.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace GarneLor.Metadata
{
    public class BLEMessageBuilder
    {
        private static readonly int HEADER_LENGTH = 4;
        /// <summary>
        /// Packets for these commands carry a fifth flag byte, and their payload fragment must be
        /// accumulated before parsing.
        /// </summary>
        private static HashSet<short> SPLIT_COMMAND = new HashSet<short>() { 0x1003, 0x1004, 0x1005 };
        private static Assembly _assembly = typeof(BLEMessageBuilder).Assembly;
        /// <summary>
        /// Holds the fragments collected so far; any non-split packet clears it, which discards an
        /// unfinished split message.
        /// </summary>
        private static byte[] _dataBytes = null;

        public static KbBLEMessage CreateBLEMessage(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                try
                {
                    // [version:1]
                    int version = ms.ReadByte();

                    // [command:2]
                    byte[] cmdBytes = new byte[2];
                    ms.Read(cmdBytes, 0, 2);
                    // Swapped before BitConverter so the bytes are read big-endian: bytes 10 03
                    // give command 0x1003 on a little-endian host.
                    Array.Reverse(cmdBytes);
                    short command = BitConverter.ToInt16(cmdBytes, 0);

                    // [sequenceID:1]
                    int sequenceID = ms.ReadByte();

                    // dynamic command
                    if (SPLIT_COMMAND.Contains(command))
                    {
                        if (_dataBytes == null)
                        {
                            _dataBytes = new byte[0];
                        }
                        // append this data
                        _dataBytes = _dataBytes.AppendBytes(data.GetRangeWithStart(HEADER_LENGTH + 1));
                        int isFinal = ms.ReadByte();
                        // A flag of 0 marks the last fragment; any other value yields a message
                        // with null data, whose IsCompleted is false.
                        if (isFinal == 0)
                        {
                            // complete
                            var msg = CreateBLEMessage(version, command, sequenceID, _dataBytes);
                            _dataBytes = null;
                            return msg;
                        }
                        else
                        {
                            return CreateBLEMessage(version, command, sequenceID, null);
                        }
                    }
                    _dataBytes = null;
                    return CreateBLEMessage(version, command, sequenceID, data.GetRangeWithStart(HEADER_LENGTH));
                }
                catch (Exception ex)
                {
                    Logger.Error("BLEMessageBuilder", ex);
                }
                return null;
            }
        }

        /// <summary>
        /// The type name is the command in uppercase hex, so 0x1005 gives KbBLEMessage1005; an
        /// unknown name or a throwing constructor yields null.
        /// </summary>
        public static KbBLEMessage CreateBLEMessage(int version, short command, int sequenceID, byte[] data)
        {
            try
            {
                // get type
                var typeName = string.Format(@"GarneLor.Metadata.KbBLEMessage{0:X}", command);

                // create message
                return _assembly.CreateInstance(typeName, true,
                    BindingFlags.CreateInstance, null,
                    new object[] { version, command, sequenceID, data },
                    null, null) as KbBLEMessage;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("BLEMessageBuilder::CreateBLEMessage::{0:X}", command), ex);
            }
            return null;
        }
    }
}
