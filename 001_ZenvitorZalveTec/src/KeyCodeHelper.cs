/*
 * Translates a WPF key event into a two-byte code. The first byte is a number from a fixed table,
 * and the second is 0 for most keys and 1 for the two control keys and the four arrow keys. One
 * switch on e.Key fills a newly allocated array, so each call returns its own array. Keys that the
 * switch does not list pass through untouched and come back as {0, 0}.
 */
using System.Windows.Input;

namespace Zenvitor.ZalveTec
{
    public static class KeyCodeHelper
    {
        /// <summary>
        /// Only e.Key is read, and modifier state is ignored, so Shift+A yields the same {29, 0} as
        /// A alone. Shift shows up only when the Shift key itself raises the event.
        /// </summary>
        public static byte[] GetKeyCode(KeyEventArgs e)
        {
            // Both bytes start at zero, and that is the result for any key not listed below.
            byte[] value = new byte[2];
            switch (e.Key)
            {
                // Top-row digits D0 through D9 take the consecutive values 7 to 16, so D5, for
                // example, yields {12, 0}.
                case Key.D0:
                    value[0] = 7;
                    value[1] = 0;
                    break;
                case Key.D1:
                    value[0] = 8;
                    value[1] = 0;
                    break;
                case Key.D2:
                    value[0] = 9;
                    value[1] = 0;
                    break;
                case Key.D3:
                    value[0] = 10;
                    value[1] = 0;
                    break;
                case Key.D4:
                    value[0] = 11;
                    value[1] = 0;
                    break;
                case Key.D5:
                    value[0] = 12;
                    value[1] = 0;
                    break;
                case Key.D6:
                    value[0] = 13;
                    value[1] = 0;
                    break;
                case Key.D7:
                    value[0] = 14;
                    value[1] = 0;
                    break;
                case Key.D8:
                    value[0] = 15;
                    value[1] = 0;
                    break;
                case Key.D9:
                    value[0] = 16;
                    value[1] = 0;
                    break;
                // Letters A through Z take the consecutive values 29 to 54, so K, the eleventh
                // letter, gets 29 + 10 = 39.
                case Key.A:
                    value[0] = 29;
                    value[1] = 0;
                    break;
                case Key.B:
                    value[0] = 30;
                    value[1] = 0;
                    break;
                case Key.C:
                    value[0] = 31;
                    value[1] = 0;
                    break;
                case Key.D:
                    value[0] = 32;
                    value[1] = 0;
                    break;
                case Key.E:
                    value[0] = 33;
                    value[1] = 0;
                    break;
                case Key.F:
                    value[0] = 34;
                    value[1] = 0;
                    break;
                case Key.G:
                    value[0] = 35;
                    value[1] = 0;
                    break;
                case Key.H:
                    value[0] = 36;
                    value[1] = 0;
                    break;
                case Key.I:
                    value[0] = 37;
                    value[1] = 0;
                    break;
                case Key.J:
                    value[0] = 38;
                    value[1] = 0;
                    break;
                case Key.K:
                    value[0] = 39;
                    value[1] = 0;
                    break;
                case Key.L:
                    value[0] = 40;
                    value[1] = 0;
                    break;
                case Key.M:
                    value[0] = 41;
                    value[1] = 0;
                    break;
                case Key.N:
                    value[0] = 42;
                    value[1] = 0;
                    break;
                case Key.O:
                    value[0] = 43;
                    value[1] = 0;
                    break;
                case Key.P:
                    value[0] = 44;
                    value[1] = 0;
                    break;
                case Key.Q:
                    value[0] = 45;
                    value[1] = 0;
                    break;
                case Key.R:
                    value[0] = 46;
                    value[1] = 0;
                    break;
                case Key.S:
                    value[0] = 47;
                    value[1] = 0;
                    break;
                case Key.T:
                    value[0] = 48;
                    value[1] = 0;
                    break;
                case Key.U:
                    value[0] = 49;
                    value[1] = 0;
                    break;
                case Key.V:
                    value[0] = 50;
                    value[1] = 0;
                    break;
                case Key.W:
                    value[0] = 51;
                    value[1] = 0;
                    break;
                case Key.X:
                    value[0] = 52;
                    value[1] = 0;
                    break;
                case Key.Y:
                    value[0] = 53;
                    value[1] = 0;
                    break;
                case Key.Z:
                    value[0] = 54;
                    value[1] = 0;
                    break;
                // The Oem and punctuation cases take values between 55 and 76 that do not follow
                // the WPF enum order, so each one has to be read from its own case.
                case Key.Oem3:
                    value[0] = 68;
                    value[1] = 0;
                    break;
                // Tab and the Shift and Alt keys sit at 57 to 61 with second byte 0: LeftAlt 57,
                // RightAlt 58, LeftShift 59, RightShift 60 and Tab 61.
                case Key.Tab:
                    value[0] = 61;
                    value[1] = 0;
                    break;
                case Key.LeftShift:
                    value[0] = 59;
                    value[1] = 0;
                    break;
                // LeftCtrl reuses the first byte 29 of Key.A. Only the second byte of 1 tells the
                // two apart, so both bytes are needed to distinguish them.
                case Key.LeftCtrl:
                    value[0] = 29;
                    value[1] = 1;
                    break;
                case Key.LeftAlt:
                    value[0] = 57;
                    value[1] = 0;
                    break;
                case Key.OemMinus:
                    value[0] = 69;
                    value[1] = 0;
                    break;
                case Key.OemPlus:
                    value[0] = 70;
                    value[1] = 0;
                    break;
                // Oem4, Oem6 and Oem5 take 71, 72 and 73, Oem1 and Oem7 take 74 and 75, and Oem2
                // jumps to 76, so adjacent Oem numbers do not give adjacent values.
                case Key.Oem4:
                    value[0] = 71;
                    value[1] = 0;
                    break;
                case Key.Oem6:
                    value[0] = 72;
                    value[1] = 0;
                    break;
                case Key.Oem5:
                    value[0] = 73;
                    value[1] = 0;
                    break;
                case Key.Oem2:
                    value[0] = 76;
                    value[1] = 0;
                    break;
                case Key.Oem1:
                    value[0] = 74;
                    value[1] = 0;
                    break;
                case Key.Oem7:
                    value[0] = 75;
                    value[1] = 0;
                    break;
                // OemComma and OemPeriod take 55 and 56, directly after Z at 54.
                case Key.OemComma:
                    value[0] = 55;
                    value[1] = 0;
                    break;
                case Key.OemPeriod:
                    value[0] = 56;
                    value[1] = 0;
                    break;
                case Key.RightShift:
                    value[0] = 60;
                    value[1] = 0;
                    break;
                case Key.RightAlt:
                    value[0] = 58;
                    value[1] = 0;
                    break;
                // RightCtrl likewise shares 30 with Key.B and differs from it only in the second
                // byte.
                case Key.RightCtrl:
                    value[0] = 30;
                    value[1] = 1;
                    break;
                case Key.Return:
                    value[0] = 66;
                    value[1] = 0;
                    break;
                case Key.Back:
                    value[0] = 67;
                    value[1] = 0;
                    break;
                // Delete (112), Escape (111), Home (122) and End (123) sit well above the block
                // that holds Return (66) and Back (67).
                case Key.Delete:
                    value[0] = 112;
                    value[1] = 0;
                    break;
                // Function keys F1 through F12 take the consecutive values 131 to 142, so F7 gives
                // 131 + 6 = 137.
                case Key.F1:
                    value[0] = 131;
                    value[1] = 0;
                    break;
                case Key.F2:
                    value[0] = 132;
                    value[1] = 0;
                    break;
                case Key.F3:
                    value[0] = 133;
                    value[1] = 0;
                    break;
                case Key.F4:
                    value[0] = 134;
                    value[1] = 0;
                    break;
                case Key.F5:
                    value[0] = 135;
                    value[1] = 0;
                    break;
                case Key.F6:
                    value[0] = 136;
                    value[1] = 0;
                    break;
                case Key.F7:
                    value[0] = 137;
                    value[1] = 0;
                    break;
                case Key.F8:
                    value[0] = 138;
                    value[1] = 0;
                    break;
                case Key.F9:
                    value[0] = 139;
                    value[1] = 0;
                    break;
                case Key.F10:
                    value[0] = 140;
                    value[1] = 0;
                    break;
                case Key.F11:
                    value[0] = 141;
                    value[1] = 0;
                    break;
                case Key.F12:
                    value[0] = 142;
                    value[1] = 0;
                    break;
                case Key.Home:
                    value[0] = 122;
                    value[1] = 0;
                    break;
                case Key.End:
                    value[0] = 123;
                    value[1] = 0;
                    break;
                case Key.Escape:
                    value[0] = 111;
                    value[1] = 0;
                    break;
                // The arrow keys set the second byte to 1 and reuse the first bytes 31 to 34, the
                // same values as C, D, E and F. Up is 31, Down 32, Left 33 and Right 34, which is
                // not the WPF enum order Left, Up, Right, Down.
                case Key.Up:
                    value[0] = 31;
                    value[1] = 1;
                    break;
                case Key.Left:
                    value[0] = 33;
                    value[1] = 1;
                    break;
                case Key.Down:
                    value[0] = 32;
                    value[1] = 1;
                    break;
                case Key.Right:
                    value[0] = 34;
                    value[1] = 1;
                    break;
                // NumLock takes 143, just before the numpad block that starts at 144.
                case Key.NumLock:
                    value[0] = 143;
                    value[1] = 0;
                    break;
                // Numpad digits map to the consecutive codes 144-153, followed by divide,
                // multiply, subtract and add at 154-157.
                case Key.NumPad0:
                    value[0] = 144;
                    value[1] = 0;
                    break;
                case Key.NumPad1:
                    value[0] = 145;
                    value[1] = 0;
                    break;
                case Key.NumPad2:
                    value[0] = 146;
                    value[1] = 0;
                    break;
                case Key.NumPad3:
                    value[0] = 147;
                    value[1] = 0;
                    break;
                case Key.NumPad4:
                    value[0] = 148;
                    value[1] = 0;
                    break;
                case Key.NumPad5:
                    value[0] = 149;
                    value[1] = 0;
                    break;
                case Key.NumPad6:
                    value[0] = 150;
                    value[1] = 0;
                    break;
                case Key.NumPad7:
                    value[0] = 151;
                    value[1] = 0;
                    break;
                case Key.NumPad8:
                    value[0] = 152;
                    value[1] = 0;
                    break;
                case Key.NumPad9:
                    value[0] = 153;
                    value[1] = 0;
                    break;
                // Divide and Multiply are the numpad operator keys, not the top-row symbol keys.
                case Key.Divide:
                    value[0] = 154;
                    value[1] = 0;
                    break;
                case Key.Multiply:
                    value[0] = 155;
                    value[1] = 0;
                    break;
                case Key.Add:
                    value[0] = 157;
                    value[1] = 0;
                    break;
                case Key.Subtract:
                    value[0] = 156;
                    value[1] = 0;
                    break;
            }

            // The array is never null and always has length two, even for unmapped keys.
            return value;
        }
    }
}
