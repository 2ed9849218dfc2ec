using Singlechips.Enums;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Singlechips
{
    /// <summary>
    /// Packet framing shared by the library and the board, both ways:
    /// <code>
    /// 0xA5 0x5A | cmd (1) | len (1) | payload (len bytes) | sum (1)
    /// </code>
    /// cmd is an EnumCmd; sum is the low byte of the sum of cmd, len and the payload. A reply
    /// repeats the command byte of its request. Multi-byte values are little-endian.
    /// </summary>
    public static class CmdHelper
    {
        const byte Head1 = 0xA5, Head2 = 0x5A;

        /// <summary>
        /// Builds one packet.
        /// </summary>
        public static byte[] Pack(EnumCmd cmd, params byte[] payload)
        {
            var packet = new byte[payload.Length + 5];
            packet[0] = Head1;
            packet[1] = Head2;
            packet[2] = (byte)cmd;
            packet[3] = (byte)payload.Length;
            payload.CopyTo(packet, 4);
            packet[packet.Length - 1] = Sum(packet, packet.Length - 1);
            return packet;
        }

        /// <summary>
        /// Finds the first whole packet in the buffer whose checksum holds and whose command is
        /// <paramref name="want"/> (any command when null), and removes it together with
        /// everything before it. The caller holds the buffer's lock.
        /// </summary>
        public static bool Unpack(List<byte> buffer, EnumCmd? want, out EnumCmd cmd, out byte[] payload)
        {
            for (int i = 0; i + 5 <= buffer.Count; i++)
            {
                int end = i + 5 + buffer[i + 3];
                if (buffer[i] != Head1 || buffer[i + 1] != Head2 || end > buffer.Count)
                {
                    continue;
                }
                var packet = buffer.GetRange(i, end - i).ToArray();
                cmd = (EnumCmd)packet[2];
                if (Sum(packet, packet.Length - 1) != packet[packet.Length - 1] || (want != null && want != cmd))
                {
                    continue;
                }
                payload = new byte[packet[3]];
                Array.Copy(packet, 4, payload, 0, payload.Length);
                buffer.RemoveRange(0, end);
                return true;
            }
            cmd = 0;
            payload = null;
            return false;
        }

        private static byte Sum(byte[] packet, int end)
        {
            byte sum = 0;
            for (int i = 2; i < end; i++)
            {
                sum += packet[i];
            }
            return sum;
        }

        /// <summary>
        /// UTF-8 text up to the first 0 byte.
        /// </summary>
        public static string Bytes2String(byte[] bytes)
        {
            int n = Array.IndexOf(bytes, (byte)0);
            return Encoding.UTF8.GetString(bytes, 0, n < 0 ? bytes.Length : n);
        }

        /// <summary>
        /// Text in the given encoding, cut or zero-padded to exactly <paramref name="length"/> bytes.
        /// </summary>
        public static byte[] String2Bytes(string text, int length, string encoding)
        {
            var bytes = Encoding.GetEncoding(encoding).GetBytes(text ?? "");
            Array.Resize(ref bytes, length);
            return bytes;
        }

        /// <summary>
        /// A packed struct as its bytes in memory (the firmware's layout).
        /// </summary>
        public static byte[] ToBytes<T>(T value) where T : struct
        {
            var bytes = new byte[Marshal.SizeOf<T>()];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            handle.Free();
            return bytes;
        }

        /// <summary>
        /// The struct held in the given bytes, the inverse of ToBytes.
        /// </summary>
        public static T FromBytes<T>(byte[] bytes) where T : struct
        {
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            var value = Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
            handle.Free();
            return value;
        }
    }
}
