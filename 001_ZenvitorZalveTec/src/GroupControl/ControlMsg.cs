/*
 * Builds the byte arrays for scrcpy control messages that are sent to a device. Each Serialize
 * method writes a one-byte ControlMsgType tag and then that message's fields, with every
 * multi-byte integer written big-endian by the Write16BE/Write32BE/Write64BE helpers. The methods
 * keep no state, so they can be called in any order. Text takes two steps: SplitUtf8TextChunks
 * cuts a string into UTF-8 pieces, and SerializeInjectText wraps each piece that fits within
 * InjectTextMaxUtf8Bytes.
 */
namespace Zenvitor.ZalveTec.GroupControl
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// scrcpy 控制协议（binary control messages）的消息类型。
    /// </summary>
    public enum ControlMsgType : byte
    {
        INJECT_KEYCODE = 0,
        INJECT_TEXT = 1,
        INJECT_TOUCH_EVENT = 2,
        INJECT_SCROLL_EVENT = 3,
        BACK_OR_SCREEN_ON = 4,
        EXPAND_NOTIFICATION_PANEL = 5,
        COLLAPSE_NOTIFICATION_PANEL = 7,
        GET_CLIPBOARD = 8,
        SET_CLIPBOARD = 9,
        SET_DISPLAY_POWER = 10,
        ROTATE_DEVICE = 11,
    }

    public static class ControlMsg
    {
        /// <summary>
        /// When this id is passed to SerializeTouch, the unchecked cast sends it as the 64-bit
        /// value 0xFFFFFFFFFFFFFFFE.
        /// </summary>
        public const long POINTER_ID_GENERIC_FINGER = -2;
        /// <summary>INJECT_TEXT 单条 raw payload 上限。</summary>
        public const int InjectTextMaxUtf8Bytes = 300;

        // ---------- INJECT_TOUCH_EVENT ----------
        public static byte[] SerializeTouch(
            AndroidMotionEventAction action,
            long pointerId,
            int x,
            int y,
            UInt16 screenWidth,
            UInt16 screenHeight,
            float pressure,
            UInt32 actionButton,
            UInt32 buttons)
        {
            // The message is 32 bytes: type 1, action 1, pointer id 8, x 4, y 4, width 2, height
            // 2, pressure 2, action button 4 and buttons 4.
            using (var ms = new MemoryStream(32))
            using (var bw = new BinaryWriter(ms))
            {
                bw.Write((byte)ControlMsgType.INJECT_TOUCH_EVENT);
                bw.Write((byte)action);
                Write64BE(bw, unchecked((ulong)pointerId));
                // The cast keeps the two's-complement bits of a negative coordinate, so -1 is sent
                // as FF FF FF FF.
                Write32BE(bw, (uint)x);
                Write32BE(bw, (uint)y);
                Write16BE(bw, screenWidth);
                Write16BE(bw, screenHeight);
                // Pressure is clamped to 0..1 and sent as 16-bit fixed point; see FloatToU16FP.
                Write16BE(bw, FloatToU16FP(pressure));
                Write32BE(bw, actionButton);
                Write32BE(bw, buttons);
                return ms.ToArray();
            }
        }

        // ---------- INJECT_KEYCODE ----------
        public static byte[] SerializeKeycode(
            AndroidKeyEventAction action,
            int keycode,
            int repeat,
            int metastate)
        {
            // The message is 14 bytes: type and action, then keycode, repeat and metastate as
            // 32-bit big-endian values.
            using (var ms = new MemoryStream(14))
            using (var bw = new BinaryWriter(ms))
            {
                bw.Write((byte)ControlMsgType.INJECT_KEYCODE);
                bw.Write((byte)action);
                Write32BE(bw, unchecked((uint)keycode));
                Write32BE(bw, unchecked((uint)repeat));
                Write32BE(bw, unchecked((uint)metastate));
                return ms.ToArray();
            }
        }

        // ---------- INJECT_TEXT ----------
        /// <summary>
        /// 构造单条 INJECT_TEXT 消息；上限见 <see cref="InjectTextMaxUtf8Bytes"/>。
        /// </summary>
        public static byte[] SerializeInjectText(byte[] utf8Payload)
        {
            // A null or empty payload returns null instead of a message, so callers have to skip a
            // null result.
            if (utf8Payload == null || utf8Payload.Length == 0) return null;
            if (utf8Payload.Length > InjectTextMaxUtf8Bytes)
                throw new ArgumentException(
                    "UTF-8 片段超过 " + InjectTextMaxUtf8Bytes + " 字节", nameof(utf8Payload));

            int n = utf8Payload.Length;
            // The layout is a type byte, a 4-byte big-endian length, then the payload; for n = 3
            // the header is 01 00 00 00 03.
            var msg = new byte[1 + 4 + n];
            msg[0] = (byte)ControlMsgType.INJECT_TEXT;
            msg[1] = (byte)((n >> 24) & 0xFF);
            msg[2] = (byte)((n >> 16) & 0xFF);
            msg[3] = (byte)((n >> 8) & 0xFF);
            msg[4] = (byte)(n & 0xFF);
            Buffer.BlockCopy(utf8Payload, 0, msg, 5, n);
            return msg;
        }

        /// <summary>
        /// 将原生 UTF-8 字节切成若干条 INJECT_TEXT 的 payload（不截断多字节字符）。
        /// </summary>
        public static IEnumerable<byte[]> SplitUtf8TextChunks(string text,
                                                                int maxBytes)
        {
            // Empty text or a non-positive limit gives no chunks. The method is an iterator, so
            // none of its body runs until the result is enumerated.
            if (string.IsNullOrEmpty(text) || maxBytes <= 0)
            {
                yield break;
            }

            var utf8 = Encoding.UTF8.GetBytes(text);
            int pos = 0;
            while (pos < utf8.Length)
            {
                int take = Math.Min(maxBytes, utf8.Length - pos);
                int end = pos + take;
                // When the cut falls inside the data, end steps back past continuation bytes
                // (10xxxxxx) so the next chunk starts on a character's first byte. For example,
                // "ab中" is 61 62 E4 B8 AD; with maxBytes 4, end moves from 4 back to 2 and yields
                // "ab", then the remaining 3 bytes come as the next chunk.
                if (end < utf8.Length)
                {
                    // 回退至完整 UTF-8 字符边界
                    while (end > pos && (utf8[end] & 0xC0) == 0x80)
                    {
                        --end;
                    }
                    if (end == pos)
                    {
                        // If maxBytes is smaller than one character, there is no boundary after
                        // pos. Taking one byte keeps the loop moving forward, and that character
                        // is then spread over several chunks.
                        end = pos + 1; // 兜底
                    }
                }

                int n = end - pos;
                var slice = new byte[n];
                Buffer.BlockCopy(utf8, pos, slice, 0, n);
                yield return slice;
                pos = end;
            }
        }

        // ---------- INJECT_SCROLL_EVENT ----------
        public static byte[] SerializeScroll(
            int x,
            int y,
            UInt16 screenWidth,
            UInt16 screenHeight,
            short hScroll,
            short vScroll,
            UInt32 buttons)
        {
            // The message is 21 bytes: type 1, x 4, y 4, width 2, height 2, horizontal and
            // vertical scroll 2 each, and buttons 4.
            using (var ms = new MemoryStream(21))
            using (var bw = new BinaryWriter(ms))
            {
                bw.Write((byte)ControlMsgType.INJECT_SCROLL_EVENT);
                Write32BE(bw, (uint)x);
                Write32BE(bw, (uint)y);
                Write16BE(bw, screenWidth);
                Write16BE(bw, screenHeight);
                // Signed scroll amounts keep their two's-complement bits, so -1 is sent as FF FF.
                Write16BE(bw, unchecked((ushort)hScroll));
                Write16BE(bw, unchecked((ushort)vScroll));
                Write32BE(bw, buttons);
                return ms.ToArray();
            }
        }

        // ---------- BACK_OR_SCREEN_ON ----------
        public static byte[] SerializeBackOrScreenOn(bool down)
        {
            // The second byte is the key action: 0 for press, 1 for release.
            return new byte[]
            {
                (byte)ControlMsgType.BACK_OR_SCREEN_ON,
                unchecked((byte)(down ? 0 : 1)),
            };
        }

        // ---------- SET_CLIPBOARD ----------
        //
        // 布局:
        //   u8  type            = 9
        //   u64 sequence        (big-endian)
        //   u8  paste           (0/1)
        //   u32 length          (UTF-8 字节数, big-endian)
        //   u8[length] text     (UTF-8, 不含结尾 \0)
        /// <summary>设置设备剪贴板。</summary>
        public static byte[] SerializeSetClipboard(string text, bool paste)
        {
            // Null text is sent as an empty string of length 0, and no size limit is checked here.
            var utf8 = Encoding.UTF8.GetBytes(text ?? "");
            using (var ms = new MemoryStream(1 + 8 + 1 + 4 + utf8.Length))
            using (var bw = new BinaryWriter(ms))
            {
                bw.Write((byte)ControlMsgType.SET_CLIPBOARD);
                Write64BE(bw, 0UL); // sequence=0
                bw.Write((byte)(paste ? 1 : 0));
                Write32BE(bw, unchecked((uint)utf8.Length));
                bw.Write(utf8);
                return ms.ToArray();
            }
        }

        // ---------- EXPAND/COLLAPSE/SET_DISPLAY_POWER ----------
        /// <summary>发送无附加字段的单字节消息（EXPAND_NOTIFICATION_PANEL / COLLAPSE_NOTIFICATION_PANEL / SET_DISPLAY_POWER）。</summary>
        public static byte[] SerializeSimple(ControlMsgType type)
        {
            return new byte[] { (byte)type };
        }

        // ---------- GET_CLIPBOARD ----------
        /// <summary>请求读取设备剪贴板内容（copyKey 默认 0）。</summary>
        public static byte[] SerializeGetClipboard(byte copyKey = 0)
        {
            // Two bytes: the type, then the copy key value exactly as given.
            return new byte[] { (byte)ControlMsgType.GET_CLIPBOARD, copyKey };
        }

        // ---------- 工具 ----------
        private static UInt16 FloatToU16FP(float f)
        {
            // Clamping first keeps the product within 0..65536, so the cast to uint cannot go
            // negative.
            if (f < 0f) f = 0f;
            if (f > 1f) f = 1f;
            uint v = (uint)(f * 65536f);
            // Exactly 1.0 gives 65536, which does not fit in 16 bits, so it is capped to 0xFFFF;
            // 0.5 gives 0x8000.
            if (v >= 0xFFFF) return 0xFFFF;
            return (UInt16)v;
        }

        private static void Write16BE(BinaryWriter w, UInt16 v)
        {
            w.Write((byte)((v >> 8) & 0xFF));
            w.Write((byte)(v & 0xFF));
        }

        private static void Write32BE(BinaryWriter w, uint v)
        {
            w.Write((byte)((v >> 24) & 0xFF));
            w.Write((byte)((v >> 16) & 0xFF));
            w.Write((byte)((v >> 8) & 0xFF));
            w.Write((byte)(v & 0xFF));
        }

        private static void Write64BE(BinaryWriter w, ulong v)
        {
            // The high 32 bits are written first, then the low 32, giving eight big-endian bytes.
            Write32BE(w, (uint)(v >> 32));
            Write32BE(w, (uint)(v & 0xFFFFFFFF));
        }
    }
}
