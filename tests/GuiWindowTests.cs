/*
 * Shows controls of the GUI library in real forms and checks their geometry and behaviour once the
 * message loop has run. Each test calls Show and then Pump before it asserts, because sizes and
 * key positions only settle after the queued layout and paint messages have been handled. The
 * tests cover a dialog built from rows and columns, a tab control losing pages, and the on-screen
 * keypad. The keypad is driven by calling its protected mouse handlers through reflection with
 * clicks at the centres of its keys.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using BRIVONOR.Lib.Gui;
using BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard;
using BRIVONOR.Lib.Win32;
using Xunit;
using TabControl = BRIVONOR.Lib.Gui.TabControl;
using TabPage = BRIVONOR.Lib.Gui.TabPage;

namespace BRIVONOR.Tests
{
    /// <summary>Windows of the GUI library on Mono's window system (run under Xvfb).</summary>
    public class GuiWindowTests
    {
        /// <summary>
        /// Handles the thread's queued messages 20 times with a 20 ms pause between passes, about
        /// 400 ms in all, so that late layout passes also finish.
        /// </summary>
        static void Pump(Form form)
        {
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>
        /// One column holds a row with Fixed and Wide, with Rest below the row. Each using block
        /// opens a row or column that the Add calls inside it fill, and the block ends when it is
        /// disposed.
        /// </summary>
        class LayoutDialog : DialogBuilderControl
        {
            public Control Fixed, Wide, Rest;

            public LayoutDialog()
            {
                using (NewColumn())
                {
                    using (NewRow())
                    {
                        Fixed = new Panel();
                        // With no weights, Fixed keeps its 100 x 40 size.
                        Add(Fixed, 100, 40);
                        Wide = new Panel();
                        // A horizontal weight of 1 and a vertical weight of 0 let Wide take the
                        // width the row has left but keep its 40 px height.
                        Add(Wide, 50, 40, 1f, 0f);
                    }
                    Rest = new Panel();
                    // Weights of 1 in both directions give Rest all the space left below the row.
                    Add(Rest, 10, 10, 1f, 1f);
                }
            }
        }

        [Fact]
        public void DialogLaysOutItsRowsAndColumnsAtItsSize()
        {
            using (Form form = new Form { ClientSize = new Size(400, 300) })
            {
                LayoutDialog dialog = new LayoutDialog();
                form.Controls.Add(dialog);
                form.Show();
                Pump(form);
                Assert.Equal(new Size(400, 300), dialog.ClientSize);
                Assert.Equal(100, dialog.Fixed.Width);
                // 400 - 100 = 300: Wide gets all of the row width that Fixed leaves.
                Assert.Equal(300, dialog.Wide.Width);
                Assert.Equal(40, dialog.Wide.Height);
                // The row is 40 px high, so Rest is 300 - 40 = 260 px high and spans the full 400
                // px width.
                Assert.Equal(new Size(400, 260), dialog.Rest.Size);

                // Back at factor 1, a wrapped control without a font of its own has the dialog's.
                dialog.ScaleFactor = 2;
                // At factor 2 the wrapped panel's font is double the dialog's.
                Assert.Equal(2 * dialog.Font.Size, dialog.Fixed.Font.Size);
                dialog.ScaleFactor = 1;
                Assert.Equal(dialog.Font.Size, dialog.Fixed.Font.Size);
            }
        }

        [Fact]
        public void RemovingTabsKeepsAPageActive()
        {
            using (Form form = new Form { ClientSize = new Size(300, 200) })
            {
                // The aliases at the top make TabControl and TabPage the library's own classes
                // rather than the Windows Forms ones.
                TabControl tabs = new TabControl { Dock = DockStyle.Fill };
                form.Controls.Add(tabs);
                TabPage first = new TabPage("First"), second = new TabPage("Second"), third = new TabPage("Third");
                tabs.TabPages.Add(first);
                tabs.TabPages.Add(second);
                tabs.TabPages.Add(third);
                form.Show();
                Pump(form);
                // The first page added becomes the active one, and only the active page is
                // visible.
                Assert.True(first.Visible);
                Assert.False(second.Visible);
                // The tab strip lies outside the client area and counts once.
                Assert.Equal(tabs.Height - tabs.ClientSize.Height + first.GetPreferredSize(Size.Empty).Height,
                    tabs.GetPreferredSize(Size.Empty).Height);
                // Removing the active page makes the next page, second, active.
                tabs.TabPages.Remove(first);
                Assert.Same(second, tabs.ActiveTabPage);
                // Removing a page that is not active leaves the active page as it is.
                tabs.TabPages.Remove(third);
                Assert.Same(second, tabs.ActiveTabPage);
                tabs.TabPages.Clear();
                // With no pages left there is no active page.
                Assert.Null(tabs.ActiveTabPage);
            }
        }

        [Fact]
        public void OnScreenKeyboardTypesIntoItsFieldAndAccepts()
        {
            using (Form form = new Form())
            {
                KeyboardCtrl keyboard = Keyboards.CreateReducedKeyPadCtrl();
                keyboard.Dock = DockStyle.Fill;
                // The form is sized to the keypad's preferred size so every key lies inside it and
                // can be clicked.
                form.ClientSize = keyboard.GetPreferredSize(Size.Empty);
                form.Controls.Add(keyboard);
                KeyboardCloseReason? reason = null;
                // reason stays null until the keypad asks to close.
                keyboard.GotCloseRequest += (s, e) => reason = e.Reason;
                form.Show();
                Pump(form);

                // The protected mouse handlers are called directly so clicks can be sent without
                // real input.
                MethodInfo down = typeof(KeyboardCtrl).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
                MethodInfo up = typeof(KeyboardCtrl).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic);
                // The private key list is read by reflection, and each key's KeyAllocation and
                // Rect are read by property name.
                IEnumerable keys = (IEnumerable)typeof(KeyboardCtrl).GetField("mKeys", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(keyboard);
                // Clicks the first key whose allocation matches and then pumps; if no key matches
                // it throws, so the test fails at once.
                Action<Func<KeyboardAllocation.KeyBase, bool>> press = match =>
                {
                    foreach (object key in keys)
                    {
                        KeyboardAllocation.KeyBase allocation = (KeyboardAllocation.KeyBase)key.GetType().GetProperty("KeyAllocation").GetValue(key, null);
                        if (allocation != null && match(allocation))
                        {
                            Rectangle rect = (Rectangle)key.GetType().GetProperty("Rect").GetValue(key, null);
                            // Clicks the key's centre: a key at (5, 6) sized 40 x 30 is clicked at
                            // (25, 21).
                            MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, rect.X + rect.Width / 2, rect.Y + rect.Height / 2, 0);
                            down.Invoke(keyboard, new object[] { click });
                            up.Invoke(keyboard, new object[] { click });
                            Pump(form);
                            return;
                        }
                    }
                    throw new InvalidOperationException("No such key");
                };
                // The letter codes are the uppercase character codes, but without Shift they type
                // lowercase, which gives "hi5".
                foreach (VK vk in new[] { (VK)'H', (VK)'I', (VK)'5' })
                    press(a => a is KeyboardAllocation.CommonKey && ((KeyboardAllocation.CommonKey)a).KeyCode == vk);
                Assert.Equal("hi5", keyboard.InputFieldText);
                // Shift latches for one key; CapsLock stays on until it is pressed again.
                foreach (VK vk in new[] { VK.LShiftKey, (VK)'A', VK.CapsLock, (VK)'B', (VK)'C', VK.CapsLock, (VK)'D' })
                    press(a => a is KeyboardAllocation.CommonKey && ((KeyboardAllocation.CommonKey)a).KeyCode == vk);
                // Shift makes only A uppercase, CapsLock makes B and C uppercase, and the second
                // CapsLock returns D to lowercase.
                Assert.Equal("hi5ABCd", keyboard.InputFieldText);
                press(a => a is KeyboardAllocation.CtrlKey && ((KeyboardAllocation.CtrlKey)a).ControlKey == ControlKey.Accept);
                // Pressing the Accept control key raises GotCloseRequest with the Accepted reason.
                Assert.Equal(KeyboardCloseReason.Accepted, reason);
            }
        }
    }
}
