using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BRIVONOR.Lib.Win32.Input
{
    /// <summary>
    /// Modifier keys and lock states that change what a key types.
    /// </summary>
    [Flags]
    public enum KeyModifier
    {
        None = 0x00,
        Shift = 0x01,
        CapsLock = 0x02,
        Alt = 0x04,
        RightAlt = 0x08,
        NumLock = 0x10,
    }

    public static class Keyboard
    {
        [DllImport("user32.dll")]
        private static extern short GetKeyState(int nVirtKey);

        /// <summary>
        /// True while a toggle key (Caps Lock, Num Lock, Scroll Lock) is switched on.
        /// </summary>
        public static bool IsKeyToggled(VK key)
        {
            return (GetKeyState((int)key) & 0x0001) != 0;
        }
    }

    /// <summary>
    /// The keyboard layout of the calling thread: maps scan codes to virtual keys and virtual keys
    /// to the text they type.
    /// </summary>
    public class KeyboardLayout
    {
        private const uint MAPVK_VK_TO_VSC = 0;
        private const uint MAPVK_VSC_TO_VK_EX = 3;

        [DllImport("user32.dll")]
        private static extern IntPtr GetKeyboardLayout(uint idThread);

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKeyEx(uint uCode, uint uMapType, IntPtr dwhkl);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ToUnicodeEx(uint wVirtKey, uint wScanCode, byte[] lpKeyState,
            StringBuilder pwszBuff, int cchBuff, uint wFlags, IntPtr dwhkl);

        private readonly IntPtr mHkl;

        private KeyboardLayout(IntPtr hkl)
        {
            mHkl = hkl;
        }

        public static KeyboardLayout Current
        {
            get { return new KeyboardLayout(GetKeyboardLayout(0)); }
        }

        /// <summary>
        /// Scan codes of the keypad digits and its decimal point, which type digits while Num Lock
        /// is on and Shift is up, and move the cursor otherwise.
        /// </summary>
        private static readonly uint[] sNumPadScanCodes = { 0x52, 0x4F, 0x50, 0x51, 0x4B, 0x4C, 0x4D, 0x47, 0x48, 0x49 };

        /// <summary>
        /// The virtual key of a scan code; E0-extended keys are given as 0xE0nn.
        /// </summary>
        public VK GetVirtualKeyByScanCode(uint scanCode, bool shift)
        {
            if (!shift && Keyboard.IsKeyToggled(VK.NumLock))
            {
                int digit = Array.IndexOf(sNumPadScanCodes, scanCode);
                if (digit >= 0)
                    return (VK)((int)VK.NumPad0 + digit);
                if (scanCode == 0x53)
                    return VK.Decimal;
            }
            return (VK)MapVirtualKeyEx(scanCode, MAPVK_VSC_TO_VK_EX, mHkl);
        }

        /// <summary>
        /// The text a key types with the given modifiers, or null for a key that types nothing.
        /// </summary>
        public string MapVirtualKeyCodeToUnicode(VK key, KeyModifier modifiers)
        {
            byte[] state = new byte[256];
            if ((modifiers & KeyModifier.Shift) != 0)
                state[0x10] = 0x80;                     // VK_SHIFT
            if ((modifiers & KeyModifier.CapsLock) != 0)
                state[(int)VK.CapsLock] = 0x01;
            if ((modifiers & KeyModifier.NumLock) != 0)
                state[(int)VK.NumLock] = 0x01;
            if ((modifiers & KeyModifier.Alt) != 0)
                state[0x12] = 0x80;                     // VK_MENU
            if ((modifiers & KeyModifier.RightAlt) != 0)
            {
                // Alt Gr is Ctrl and Alt together.
                state[0x11] = 0x80;                     // VK_CONTROL
                state[0x12] = 0x80;                     // VK_MENU
            }

            uint scanCode = MapVirtualKeyEx((uint)key, MAPVK_VK_TO_VSC, mHkl);
            StringBuilder text = new StringBuilder(8);
            int count = ToUnicodeEx((uint)key, scanCode, state, text, text.Capacity, 0, mHkl);
            if (count < 0)
            {
                // A dead key: its own character is shown, and a second call clears the
                // pending accent from the layout's state.
                string dead = text.ToString(0, 1);
                ToUnicodeEx((uint)key, scanCode, state, new StringBuilder(8), 8, 0, mHkl);
                return dead;
            }
            return count > 0 ? text.ToString(0, count) : null;
        }
    }
}
