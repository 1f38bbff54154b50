// Stand-in for the Windows API (user32, gdi32, the kernel32 profile functions and disk cache query)
// under Mono, where these libraries do not exist (see the README). libbrivonorwin32.so exports the
// entry points the project calls and hands each call to the method of the same name here, which
// does the work on Mono's own window system: messages go through Mono's XplatUI to the window's
// WndProc, window rectangles are the controls' bounds, device contexts are System.Drawing Graphics
// (an HDC is the libgdiplus graphics pointer, as Mono's Graphics.GetHdc gives it), key events reach
// the focused window, the profile functions read and write INI files, and a disk's write cache is
// the kernel's.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace BRIVONOR.Win32.Host
{
    /// <summary>
    /// Hands the project's Windows API calls to Mono. Window messages go through XplatUI. Device
    /// contexts are Graphics objects kept in a table under their libgdiplus pointer, and GDI
    /// objects, hooks and disks get handles from one shared counter. Key state comes only from
    /// keybd_event, and profile files are parsed anew on each call. Arguments not read below are
    /// ignored, unlike on Windows.
    /// </summary>
    public static class Api
    {
        const BindingFlags Any = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Assembly Swf = typeof(Control).Assembly;
        static readonly Type XplatUI = Swf.GetType("System.Windows.Forms.XplatUI");
        static readonly Type Msg = Swf.GetType("System.Windows.Forms.Msg");
        static readonly Type HwndType = Swf.GetType("System.Windows.Forms.Hwnd");
        static readonly FieldInfo NativeGraphics = typeof(Graphics).GetField("nativeObject", Any);

        static object X(string name, Type[] types, params object[] args)
        {
            return XplatUI.GetMethod(name, Any, null, types, null).Invoke(null, args);
        }

        static readonly Type[] MessageArgs = { typeof(IntPtr), Swf.GetType("System.Windows.Forms.Msg"), typeof(IntPtr), typeof(IntPtr) };

        #region messages and windows

        public static int PostMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            return (bool)X("PostMessage", MessageArgs, hwnd, Enum.ToObject(Msg, msg), wParam, lParam) ? 1 : 0;
        }

        public static IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            return (IntPtr)X("SendMessage", MessageArgs, hwnd, Enum.ToObject(Msg, msg), wParam, lParam);
        }

        static Rectangle ScreenBounds(Control control)
        {
            return control.Parent == null ? control.Bounds : control.Parent.RectangleToScreen(control.Bounds);
        }

        /// <summary>The window's rectangle in screen coordinates.</summary>
        public static int GetWindowRect(IntPtr hwnd, IntPtr rect)
        {
            Control control = Control.FromHandle(hwnd);
            if (control == null)
                return 0;
            Rectangle r = ScreenBounds(control);
            Marshal.WriteInt32(rect, 0, r.Left);
            Marshal.WriteInt32(rect, 4, r.Top);
            Marshal.WriteInt32(rect, 8, r.Right);
            Marshal.WriteInt32(rect, 12, r.Bottom);
            return 1;
        }

        const uint SWP_NOSIZE = 0x1, SWP_NOMOVE = 0x2, SWP_FRAMECHANGED = 0x20;
        const int WM_NCPAINT = 0x85;

        /// <summary>Moves and sizes the window as asked; a frame change has its non-client area
        /// calculated and painted anew.</summary>
        public static int SetWindowPos(IntPtr hwnd, IntPtr after, int x, int y, int cx, int cy, uint flags)
        {
            Control control = Control.FromHandle(hwnd);
            if (control == null)
                return 0;
            // The insert-after window is never read, so the z-order stays as it is, where Windows
            // reorders unless SWP_NOZORDER is set.
            if ((flags & SWP_NOMOVE) == 0 || (flags & SWP_NOSIZE) == 0) {
                Rectangle r = control.Bounds;
                X("SetWindowPos", new[] { typeof(IntPtr), typeof(int), typeof(int), typeof(int), typeof(int) }, hwnd,
                    (flags & SWP_NOMOVE) == 0 ? x : r.X, (flags & SWP_NOMOVE) == 0 ? y : r.Y,
                    (flags & SWP_NOSIZE) == 0 ? cx : r.Width, (flags & SWP_NOSIZE) == 0 ? cy : r.Height);
            }
            if ((flags & SWP_FRAMECHANGED) != 0) {
                X("RequestNCRecalc", new[] { typeof(IntPtr) }, hwnd);
                SendMessage(hwnd, WM_NCPAINT, new IntPtr(1), IntPtr.Zero);
            }
            return 1;
        }

        #endregion

        #region device contexts

        /// <summary>A device context: its graphics, and for a memory DC the bitmap it draws on.</summary>
        class DC
        {
            public Graphics Graphics;
            public Bitmap Bitmap;
            public IntPtr Window;
            public object Selected;
        }

        static readonly Dictionary<IntPtr, DC> sDCs = new Dictionary<IntPtr, DC>();
        static readonly Dictionary<IntPtr, object> sObjects = new Dictionary<IntPtr, object>();
        static readonly Dictionary<IntPtr, object> sSelections = new Dictionary<IntPtr, object>();
        static int sNextObject = 0x1000;

        static IntPtr Handle(Graphics g)
        {
            return (IntPtr)NativeGraphics.GetValue(g);
        }

        static IntPtr NewObject(object o)
        {
            IntPtr handle = new IntPtr(sNextObject += 4);
            sObjects[handle] = o;
            return handle;
        }

        /// <summary>Runs an action on the graphics of a DC: one of ours, or any other HDC, which is a
        /// libgdiplus graphics, through a graphics of its own on the same surface.</summary>
        static void Draw(IntPtr hdc, Action<Graphics> action)
        {
            DC dc;
            if (sDCs.TryGetValue(hdc, out dc)) {
                action(dc.Graphics);
                dc.Graphics.Flush();
                return;
            }
            using (Graphics g = Graphics.FromHdc(hdc)) {
                action(g);
                g.Flush();
            }
        }

        /// <summary>A DC of the whole window, its non-client area included.</summary>
        public static IntPtr GetWindowDC(IntPtr hwnd)
        {
            object hwndObject = HwndType.GetMethod("ObjectFromHandle", Any).Invoke(null, new object[] { hwnd });
            if (hwndObject == null)
                return IntPtr.Zero;
            IntPtr whole = (IntPtr)HwndType.GetProperty("WholeWindow", Any).GetValue(hwndObject, null);
            Graphics g = Graphics.FromHwnd(whole);
            IntPtr hdc = Handle(g);
            sDCs[hdc] = new DC { Graphics = g, Window = hwnd };
            return hdc;
        }

        /// <summary>Releasing the window DC ends the frame paint, as on Windows: Mono repaints no
        /// window whose frame paint is still pending.</summary>
        public static int ReleaseDC(IntPtr hwnd, IntPtr hdc)
        {
            object window = HwndType.GetMethod("ObjectFromHandle", Any).Invoke(null, new object[] { hwnd });
            FieldInfo framePending = HwndType.GetField("nc_expose_pending", Any);
            if (window != null && (bool)framePending.GetValue(window)) {
                framePending.SetValue(window, false);
                HwndType.GetMethod("ClearNcInvalidArea", Any).Invoke(window, null);
                // A client paint asked for meanwhile was held back behind the frame paint.
                if ((bool)HwndType.GetField("expose_pending", Any).GetValue(window)) {
                    object queue = HwndType.GetProperty("Queue", Any).GetValue(window, null);
                    object paint = queue.GetType().GetProperty("Paint", Any).GetValue(queue, null);
                    paint.GetType().GetMethod("Enqueue", Any).Invoke(paint, new[] { window });
                }
            }
            return DeleteDC(hdc);
        }

        /// <summary>A memory DC; it draws on a bitmap the size of the reference DC's window.</summary>
        public static IntPtr CreateCompatibleDC(IntPtr hdc)
        {
            DC reference;
            Size size = new Size(1, 1);
            if (sDCs.TryGetValue(hdc, out reference)) {
                Control window = reference.Window == IntPtr.Zero ? null : Control.FromHandle(reference.Window);
                if (window != null)
                    size = window.Size;
                else if (reference.Bitmap != null)
                    size = reference.Bitmap.Size;
            }
            // A new memory DC draws on a 32-bit bitmap the size of the reference window here,
            // where Windows starts it with a 1 by 1 monochrome bitmap.
            Bitmap bitmap = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height), PixelFormat.Format32bppArgb);
            Graphics g = Graphics.FromImage(bitmap);
            IntPtr mdc = Handle(g);
            sDCs[mdc] = new DC { Graphics = g, Bitmap = bitmap };
            return mdc;
        }

        public static IntPtr CreateCompatibleBitmap(IntPtr hdc, int width, int height)
        {
            return NewObject(new Bitmap(Math.Max(1, width), Math.Max(1, height), PixelFormat.Format32bppArgb));
        }

        public static IntPtr CreateSolidBrush(int colorref)
        {
            return NewObject(new SolidBrush(ColorTranslator.FromWin32(colorref)));
        }

        /// <summary>Selects a bitmap into a memory DC (the DC draws on its contents from then on)
        /// or a brush into any DC; returns the object selected before.</summary>
        public static IntPtr SelectObject(IntPtr hdc, IntPtr obj)
        {
            object o;
            if (!sObjects.TryGetValue(obj, out o))
                return IntPtr.Zero;
            DC dc;
            // The selected bitmap's pixels are copied into the DC's own bitmap, so later drawing
            // never reaches it, unlike Windows, where the DC draws on the selected bitmap itself.
            if (o is Bitmap && sDCs.TryGetValue(hdc, out dc) && dc.Bitmap != null) {
                dc.Graphics.CompositingMode = CompositingMode.SourceCopy;
                dc.Graphics.DrawImageUnscaled((Bitmap)o, 0, 0);
                dc.Graphics.CompositingMode = CompositingMode.SourceOver;
            }
            object previous;
            sSelections.TryGetValue(hdc, out previous);
            sSelections[hdc] = o;
            foreach (KeyValuePair<IntPtr, object> entry in sObjects)
                if (entry.Value == previous)
                    return entry.Key;
            return new IntPtr(1);
        }

        public static int DeleteObject(IntPtr obj)
        {
            object o;
            if (!sObjects.TryGetValue(obj, out o))
                return 0;
            sObjects.Remove(obj);
            ((IDisposable)o).Dispose();
            return 1;
        }

        public static int DeleteDC(IntPtr hdc)
        {
            DC dc;
            if (!sDCs.TryGetValue(hdc, out dc))
                return 0;
            sDCs.Remove(hdc);
            sSelections.Remove(hdc);
            dc.Graphics.Dispose();
            if (dc.Bitmap != null)
                dc.Bitmap.Dispose();
            return 1;
        }

        const uint PATCOPY = 0x00F00021;

        /// <summary>Fills the rectangle with the DC's brush.</summary>
        public static int PatBlt(IntPtr hdc, int x, int y, int width, int height, uint rop)
        {
            object brush;
            // Only PATCOPY fills here; PATINVERT, DSTINVERT, BLACKNESS and WHITENESS, which
            // Windows does, return 0.
            if (rop != PATCOPY || !sSelections.TryGetValue(hdc, out brush) || !(brush is Brush))
                return 0;
            Draw(hdc, g => g.FillRectangle((Brush)brush, x, y, width, height));
            return 1;
        }

        /// <summary>Copies from a memory DC; pixels it never drew on leave the target as it is. A
        /// window cannot be read back here, so a copy from a window DC changes nothing.</summary>
        public static int BitBlt(IntPtr hdcDest, int x, int y, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, uint rop)
        {
            DC source;
            if (!sDCs.TryGetValue(hdcSrc, out source) || source.Bitmap == null)
                return 1;
            source.Graphics.Flush();
            Draw(hdcDest, g => g.DrawImage(source.Bitmap, new Rectangle(x, y, width, height), new Rectangle(xSrc, ySrc, width, height), GraphicsUnit.Pixel));
            return 1;
        }

        /// <summary>Draws uncompressed 24- or 32-bit DIB lines at (x, y); a negative height in the
        /// header marks top-down lines.</summary>
        public static int SetDIBitsToDevice(IntPtr hdc, int x, int y, int width, int height, int xSrc, int ySrc,
            int startScan, int lines, IntPtr bits, IntPtr bmi, int usage)
        {
            int dibWidth = Marshal.ReadInt32(bmi, 4);
            int dibHeight = Marshal.ReadInt32(bmi, 8);
            int bitCount = Marshal.ReadInt16(bmi, 14);
            int stride = ((dibWidth * bitCount + 31) / 32) * 4;
            // Any bit count other than 24 is read as 32-bit, and startScan and usage are ignored,
            // unlike Windows, which also takes palettes and other depths.
            using (Bitmap dib = new Bitmap(dibWidth, Math.Abs(dibHeight), stride,
                bitCount == 24 ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppRgb, bits)) {
                if (dibHeight > 0)
                    dib.RotateFlip(RotateFlipType.RotateNoneFlipY);
                Draw(hdc, g => g.DrawImage(dib, new Rectangle(x, y, width, height), new Rectangle(xSrc, ySrc, width, height), GraphicsUnit.Pixel));
            }
            return lines;
        }

        #endregion

        #region keyboard

        const int VK_SHIFT = 0x10, VK_CONTROL = 0x11, VK_MENU = 0x12, VK_CAPITAL = 0x14, VK_NUMLOCK = 0x90, VK_SCROLL = 0x91;
        const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101, WM_CHAR = 0x102, WM_SYSKEYDOWN = 0x104, WM_SYSKEYUP = 0x105;
        static readonly byte[] sKeyState = new byte[256];

        /// <summary>
        /// The state comes only from keybd_event here, never from the keyboard, unlike Windows,
        /// where it follows the input the thread has read.
        /// </summary>
        public static short GetKeyState(int vk)
        {
            return (short)((sKeyState[vk & 0xff] & 0x80) != 0 ? 0x8000 | (sKeyState[vk & 0xff] & 1) : sKeyState[vk & 0xff] & 1);
        }

        /// <summary>The keyboard layout: US English.</summary>
        public static IntPtr GetKeyboardLayout(uint thread)
        {
            // Every thread gets this one layout, where Windows gives each thread its own.
            return new IntPtr(0x04090409);
        }

        static readonly Dictionary<uint, int> sScanToVk = new Dictionary<uint, int>();

        static Api()
        {
            string row1 = "1234567890", row2 = "QWERTYUIOP", row3 = "ASDFGHJKL", row4 = "ZXCVBNM";
            for (int i = 0; i < row1.Length; i++) sScanToVk[(uint)(0x02 + i)] = row1[i];
            for (int i = 0; i < row2.Length; i++) sScanToVk[(uint)(0x10 + i)] = row2[i];
            for (int i = 0; i < row3.Length; i++) sScanToVk[(uint)(0x1E + i)] = row3[i];
            for (int i = 0; i < row4.Length; i++) sScanToVk[(uint)(0x2C + i)] = row4[i];
            for (int i = 0; i < 10; i++) sScanToVk[(uint)(0x3B + i)] = 0x70 + i;       // F1..F10
            int[,] others = {
                { 0x01, 0x1B }, { 0x0C, 0xBD }, { 0x0D, 0xBB }, { 0x0E, 0x08 }, { 0x0F, 0x09 }, { 0x1A, 0xDB }, { 0x1B, 0xDD },
                { 0x1C, 0x0D }, { 0x1D, 0xA2 }, { 0x27, 0xBA }, { 0x28, 0xDE }, { 0x29, 0xC0 }, { 0x2A, 0xA0 }, { 0x2B, 0xDC },
                { 0x33, 0xBC }, { 0x34, 0xBE }, { 0x35, 0xBF }, { 0x36, 0xA1 }, { 0x37, 0x6A }, { 0x38, 0xA4 }, { 0x39, 0x20 },
                { 0x3A, 0x14 }, { 0x45, 0x90 }, { 0x46, 0x91 }, { 0x47, 0x24 }, { 0x48, 0x26 }, { 0x49, 0x21 }, { 0x4A, 0x6D },
                { 0x4B, 0x25 }, { 0x4C, 0x0C }, { 0x4D, 0x27 }, { 0x4E, 0x6B }, { 0x4F, 0x23 }, { 0x50, 0x28 }, { 0x51, 0x22 },
                { 0x52, 0x2D }, { 0x53, 0x2E }, { 0x56, 0xE2 }, { 0x57, 0x7A }, { 0x58, 0x7B },
                { 0xE01C, 0x0D }, { 0xE01D, 0xA3 }, { 0xE035, 0x6F }, { 0xE038, 0xA5 }, { 0xE047, 0x24 }, { 0xE048, 0x26 },
                { 0xE049, 0x21 }, { 0xE04B, 0x25 }, { 0xE04D, 0x27 }, { 0xE04F, 0x23 }, { 0xE050, 0x28 }, { 0xE051, 0x22 },
                { 0xE052, 0x2D }, { 0xE053, 0x2E }, { 0xE05B, 0x5B }, { 0xE05C, 0x5C }, { 0xE05D, 0x5D },
            };
            for (int i = 0; i < others.GetLength(0); i++)
                sScanToVk[(uint)others[i, 0]] = others[i, 1];
        }

        const uint MAPVK_VK_TO_VSC = 0, MAPVK_VSC_TO_VK_EX = 3;

        public static uint MapVirtualKeyEx(uint code, uint mapType, IntPtr hkl)
        {
            // Types 1, 2 and 4, which Windows also maps, give 0 here, and the layout handle is
            // ignored.
            if (mapType == MAPVK_VSC_TO_VK_EX) {
                int vk;
                return sScanToVk.TryGetValue(code, out vk) ? (uint)vk : 0;
            }
            if (mapType == MAPVK_VK_TO_VSC)
                foreach (KeyValuePair<uint, int> entry in sScanToVk)
                    if (entry.Value == code && entry.Key < 0x100)
                        return entry.Key;
            return 0;
        }

        /// <summary>The character a key types with the given key state, US English; 0 for none.</summary>
        static char Character(int vk, byte[] state)
        {
            bool shift = (state[VK_SHIFT] & 0x80) != 0 || (state[0xA0] & 0x80) != 0 || (state[0xA1] & 0x80) != 0;
            bool caps = (state[VK_CAPITAL] & 1) != 0;
            bool control = (state[VK_CONTROL] & 0x80) != 0 || (state[0xA2] & 0x80) != 0 || (state[0xA3] & 0x80) != 0;
            // No character with Ctrl here, where Windows gives control characters, such as 0x01
            // for Ctrl+A.
            if (control)
                return '\0';
            if (vk >= 'A' && vk <= 'Z')
                return (char)(shift ^ caps ? vk : vk + 32);
            if (vk >= '0' && vk <= '9')
                return shift ? ")!@#$%^&*("[vk - '0'] : (char)vk;
            if (vk >= 0x60 && vk <= 0x69)
                return (char)('0' + vk - 0x60);
            switch (vk) {
                case 0x20: return ' ';
                case 0x08: return '\b';
                case 0x09: return '\t';
                case 0x0D: return '\r';
                case 0x1B: return '\x1b';
                case 0x6A: return '*';
                case 0x6B: return '+';
                case 0x6D: return '-';
                case 0x6E: return '.';
                case 0x6F: return '/';
                case 0xBA: return shift ? ':' : ';';
                case 0xBB: return shift ? '+' : '=';
                case 0xBC: return shift ? '<' : ',';
                case 0xBD: return shift ? '_' : '-';
                case 0xBE: return shift ? '>' : '.';
                case 0xBF: return shift ? '?' : '/';
                case 0xC0: return shift ? '~' : '`';
                case 0xDB: return shift ? '{' : '[';
                case 0xDC: return shift ? '|' : '\\';
                case 0xDD: return shift ? '}' : ']';
                case 0xDE: return shift ? '"' : '\'';
                case 0xE2: return shift ? '|' : '\\';
            }
            return '\0';
        }

        public static int ToUnicodeEx(uint vk, uint scan, IntPtr keyState, IntPtr buffer, int size, uint flags, IntPtr hkl)
        {
            byte[] state = new byte[256];
            Marshal.Copy(keyState, state, 0, 256);
            char c = Character((int)vk, state);
            if (c == '\0' || size < 1)
                return 0;
            Marshal.WriteInt16(buffer, c);
            return 1;
        }

        const int LLKHF_INJECTED = 0x10, LLKHF_UP = 0x80;
        delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);
        static readonly Dictionary<IntPtr, Delegate> sHooks = new Dictionary<IntPtr, Delegate>();

        public static IntPtr SetWindowsHookEx(int idHook, IntPtr proc, IntPtr module, uint thread)
        {
            IntPtr hook = new IntPtr(sNextObject += 4);
            // For a managed callback, Mono hands back the delegate that was passed.
            sHooks[hook] = Marshal.GetDelegateForFunctionPointer(proc, typeof(HookProc));
            return hook;
        }

        public static int UnhookWindowsHookEx(IntPtr hook)
        {
            return sHooks.Remove(hook) ? 1 : 0;
        }

        public static IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr wParam, IntPtr lParam)
        {
            // Passes nothing on and returns 0, where Windows calls the next hook; keybd_event
            // calls every hook itself.
            return IntPtr.Zero;
        }

        public static IntPtr GetModuleHandle(IntPtr name)
        {
            // The name is ignored, where Windows gives null for a module that is not loaded.
            return new IntPtr(0x400000);
        }

        /// <summary>
        /// A key event a program makes: the key state changes, the low-level hooks see it as
        /// injected, and the focused window gets the key down or up message.
        /// </summary>
        public static void keybd_event(byte vk, byte scan, uint flags, int extraInfo)
        {
            bool up = (flags & 2) != 0;
            if (up)
                sKeyState[vk] &= 0x7f;
            else {
                if ((sKeyState[vk] & 0x80) == 0 && (vk == VK_CAPITAL || vk == VK_NUMLOCK || vk == VK_SCROLL))
                    sKeyState[vk] ^= 1;
                sKeyState[vk] |= 0x80;
            }
            foreach (int generic in new[] { VK_SHIFT, VK_CONTROL, VK_MENU })
                sKeyState[generic] = (byte)((sKeyState[generic] & 1) | ((sKeyState[0xA0 + 2 * (generic - VK_SHIFT)] | sKeyState[0xA1 + 2 * (generic - VK_SHIFT)]) & 0x80));

            bool alt = (sKeyState[VK_MENU] & 0x80) != 0;
            int message = up ? (alt ? WM_SYSKEYUP : WM_KEYUP) : (alt ? WM_SYSKEYDOWN : WM_KEYDOWN);
            IntPtr data = Marshal.AllocHGlobal(24);
            try {
                Marshal.WriteInt32(data, 0, vk);
                Marshal.WriteInt32(data, 4, scan);
                Marshal.WriteInt32(data, 8, LLKHF_INJECTED | (up ? LLKHF_UP : 0));
                Marshal.WriteInt32(data, 12, Environment.TickCount);
                Marshal.WriteIntPtr(data, 16, new IntPtr(extraInfo));
                // Hook results are ignored, so a hook cannot stop the key as a nonzero return does
                // on Windows.
                foreach (Delegate hook in new List<Delegate>(sHooks.Values))
                    hook.DynamicInvoke(0, new IntPtr(message), data);
            } finally {
                Marshal.FreeHGlobal(data);
            }

            IntPtr focus = (IntPtr)X("GetFocus", Type.EmptyTypes);
            if (focus == IntPtr.Zero)
                return;
            // The window gets the generic modifier key, and the character the key types under the
            // key state of this call, as on Windows. Bit 31 keeps Mono's message loop from
            // translating the key down once more under its own key state.
            int windowVk = vk >= 0xA0 && vk <= 0xA5 ? VK_SHIFT + (vk - 0xA0) / 2 : vk;
            IntPtr lParam = new IntPtr(1 | (scan << 16) | unchecked((int)0x80000000) | (up ? 0x40000000 : 0));
            PostMessage(focus, message, new IntPtr(windowVk), lParam);
            char c = up || alt ? '\0' : Character(vk, sKeyState);
            if (c != '\0')
                PostMessage(focus, WM_CHAR, new IntPtr(c), new IntPtr(1 | (scan << 16)));
        }

        #endregion

        #region disks

        static readonly Dictionary<IntPtr, string> sDisks = new Dictionary<IntPtr, string>();

        /// <summary>Opens a disk by its device path (/dev/NAME); -1 when the kernel lists no such
        /// block device.</summary>
        public static IntPtr CreateFile(IntPtr name, uint access, uint share, IntPtr security, uint creation, uint flags, IntPtr template)
        {
            // Only names listed under /sys/block open here; a file path gives -1, where Windows
            // opens the file.
            string block = "/sys/block/" + Path.GetFileName(Marshal.PtrToStringUni(name));
            if (!Directory.Exists(block))
                return new IntPtr(-1);
            IntPtr handle = new IntPtr(sNextObject += 4);
            sDisks[handle] = block;
            return handle;
        }

        const uint IOCTL_DISK_GET_CACHE_INFORMATION = 0x000740D4;

        /// <summary>Answers IOCTL_DISK_GET_CACHE_INFORMATION (DISK_CACHE_INFORMATION, whose
        /// WriteCacheEnabled is its third byte) from the disk's write cache mode: on for "write
        /// back"; fails where the kernel shows none.</summary>
        public static int DeviceIoControl(IntPtr device, uint code, IntPtr input, int inputSize, IntPtr output, int outputSize, IntPtr returned, IntPtr overlapped)
        {
            string block;
            if (code != IOCTL_DISK_GET_CACHE_INFORMATION || !sDisks.TryGetValue(device, out block) || !File.Exists(block + "/queue/write_cache"))
                return 0;
            Marshal.Copy(new byte[outputSize], 0, output, outputSize);
            Marshal.WriteByte(output, 2, (byte)(File.ReadAllText(block + "/queue/write_cache").Trim() == "write back" ? 1 : 0));
            Marshal.WriteInt32(returned, outputSize);
            return 1;
        }

        public static int CloseHandle(IntPtr handle)
        {
            // Only disk handles close here; any other handle gives 0.
            return sDisks.Remove(handle) ? 1 : 0;
        }

        #endregion

        #region profile (INI) files

        static List<KeyValuePair<string, List<KeyValuePair<string, string>>>> ReadIni(string path)
        {
            var sections = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();
            if (!File.Exists(path))
                return sections;
            List<KeyValuePair<string, string>> current = null;
            foreach (string raw in File.ReadAllLines(path)) {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) {
                    current = new List<KeyValuePair<string, string>>();
                    sections.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(line.Substring(1, line.Length - 2), current));
                } else if (current != null && line.Length > 0 && !line.StartsWith(";")) {
                    int eq = line.IndexOf('=');
                    current.Add(eq < 0 ? new KeyValuePair<string, string>(line, "") : new KeyValuePair<string, string>(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim()));
                }
            }
            return sections;
        }

        static List<KeyValuePair<string, string>> Section(List<KeyValuePair<string, List<KeyValuePair<string, string>>>> sections, string name)
        {
            foreach (var section in sections)
                if (string.Equals(section.Key, name, StringComparison.OrdinalIgnoreCase))
                    return section.Value;
            return null;
        }

        static int WriteString(string text, IntPtr buffer, int size)
        {
            byte[] bytes = Encoding.Default.GetBytes(text);
            int n = Math.Min(bytes.Length, Math.Max(0, size - 1));
            Marshal.Copy(bytes, 0, buffer, n);
            Marshal.WriteByte(buffer, n, 0);
            return n;
        }

        /// <summary>A value of the file, else the default.</summary>
        public static int GetPrivateProfileString(IntPtr section, IntPtr key, IntPtr def, IntPtr buffer, int size, IntPtr file)
        {
            // A file name without a folder is read from the current directory here, where Windows
            // looks in the Windows folder.
            var entries = Section(ReadIni(Marshal.PtrToStringAnsi(file)), Marshal.PtrToStringAnsi(section));
            string name = Marshal.PtrToStringAnsi(key);
            if (entries != null)
                foreach (var entry in entries)
                    if (string.Equals(entry.Key, name, StringComparison.OrdinalIgnoreCase))
                        return WriteString(entry.Value, buffer, size);
            return WriteString(Marshal.PtrToStringAnsi(def), buffer, size);
        }

        /// <summary>The section's lines "key=value", each ended by a NUL, and a NUL after the last.</summary>
        public static int GetPrivateProfileSection(IntPtr section, IntPtr buffer, int size, IntPtr file)
        {
            var entries = Section(ReadIni(Marshal.PtrToStringAnsi(file)), Marshal.PtrToStringAnsi(section));
            StringBuilder text = new StringBuilder();
            if (entries != null)
                foreach (var entry in entries)
                    text.Append(entry.Key).Append('=').Append(entry.Value).Append('\0');
            text.Append('\0');
            byte[] bytes = Encoding.Default.GetBytes(text.ToString());
            int n = Math.Min(bytes.Length, size);
            Marshal.Copy(bytes, 0, buffer, n);
            return Math.Max(0, n - 1);
        }

        /// <summary>Writes a value.</summary>
        public static int WritePrivateProfileString(IntPtr section, IntPtr key, IntPtr value, IntPtr file)
        {
            string path = Marshal.PtrToStringAnsi(file);
            var sections = ReadIni(path);
            string sectionName = Marshal.PtrToStringAnsi(section);
            var entries = Section(sections, sectionName);
            if (entries == null) {
                entries = new List<KeyValuePair<string, string>>();
                sections.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(sectionName, entries));
            }
            string name = Marshal.PtrToStringAnsi(key);
            int at = entries.FindIndex(e => string.Equals(e.Key, name, StringComparison.OrdinalIgnoreCase));
            if (at >= 0)
                entries[at] = new KeyValuePair<string, string>(entries[at].Key, Marshal.PtrToStringAnsi(value));
            else
                entries.Add(new KeyValuePair<string, string>(name, Marshal.PtrToStringAnsi(value)));
            // The file is written anew from the parsed sections, so comments and lines before the
            // first section are lost. A null key or value writes an entry here, where Windows
            // deletes the section or key.
            StringBuilder text = new StringBuilder();
            foreach (var s in sections) {
                text.Append('[').Append(s.Key).Append("]\r\n");
                foreach (var e in s.Value)
                    text.Append(e.Key).Append('=').Append(e.Value).Append("\r\n");
            }
            File.WriteAllText(path, text.ToString(), Encoding.Default);
            return 1;
        }

        #endregion
    }
}
