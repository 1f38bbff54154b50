/*
 * Draws an on-screen keyboard from a layout (key shapes, colours, caption, optional input field)
 * and an allocation (what each key means under the current modifiers), and turns left-button
 * clicks into synthetic key events sent with keybd_event. Mouse down marks the key under the
 * pointer and may arm a close timer. Mouse up runs that key's action: it sends a keyboard key,
 * latches or toggles a modifier or lock key, starts a process, or raises a close request. A global
 * keyboard hook mirrors physical modifier and lock presses into the same special-key states and
 * skips injected events. Those states set the modifier bits in ActiveKeyModifiers, which are
 * copied into the allocation and decide each key's meaning and label.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using BRIVONOR.Lib.Gui.Styles;
using BRIVONOR.Lib.Win32;
using BRIVONOR.Lib.Win32.Hooks;
using BRIVONOR.Lib.Win32.Input;

namespace BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard
{
	/// <summary>
	/// Holds one Key per layout entry in mKeys, which InitKeyboard rebuilds whenever the layout or
	/// allocation changes. The constructor subscribes to the global keyboard hook, so the control
	/// must be disposed to unhook it and to release latched keys.
	/// </summary>
	public class KeyboardCtrl : DialogControl
	{
		private KeyboardLayout mLayout;
		private KeyboardAllocation mAllocation;
		/// <summary>
		/// Null when the layout or the allocation is missing.
		/// </summary>
		private Key[] mKeys;
		/// <summary>
		/// Key under the pointer at left-button down, cleared on mouse up; OnMouseMove switches its
		/// pressed look as the pointer leaves and re-enters it.
		/// </summary>
		private Key mPressedKey;

		/// <summary>
		/// One entry per modifier or lock key, tracking whether the on-screen keyboard holds it
		/// down or, for toggle keys, whether it is on. The mouse handlers, the hook handlers and
		/// InitKeyboard all read it; InitKeyboard uses it to restore pressed looks after a rebuild.
		/// </summary>
		private List<SpecialKeyInfo> mSpecialKeyInfos;
		/// <summary>
		/// Modifier bits used to resolve each key's allocation and label; write them through
		/// ActiveKeyModifiers so the allocation receives the same value.
		/// </summary>
		private KeyModifier mKeyModifiers;

		private InputFieldCtrl mInputFieldCtrl;
		private String mCaptionText;
		private String mInputFieldText;
		/// <summary>
		/// Created on demand when an Accept or Cancel key goes down while mClosePressDuration is
		/// positive; if it ticks before mouse up, an accepted close is requested.
		/// </summary>
		private Timer mCloseTimer;
		/// <summary>
		/// Timer interval in milliseconds; the constructor sets 0, and while it stays 0 no close
		/// timer is armed.
		/// </summary>
		private Int32 mClosePressDuration;



		public KeyboardCtrl(KeyboardLayout layout, KeyboardAllocation alloc)
		{
			BorderWidth = 0;

			mClosePressDuration = 0;
			mCaptionText = null;

			mLayout = layout;
			mAllocation = alloc;
			// Subscribed here and removed in Dispose.
			RegisterGlobalHooks(true);

			mSpecialKeyInfos = new List<SpecialKeyInfo>();
			mSpecialKeyInfos.Add(new SpecialKeyInfo(VK.LControlKey, false));
			mSpecialKeyInfos.Add(new SpecialKeyInfo(VK.RControlKey, false));
			mSpecialKeyInfos.Add(new SpecialKeyInfo(VK.LShiftKey, false));
			mSpecialKeyInfos.Add(new SpecialKeyInfo(VK.RShiftKey, false));
			mSpecialKeyInfos.Add(new SpecialKeyInfo(VK.LWin, false));
			mSpecialKeyInfos.Add(new SpecialKeyInfo(VK.RWin, false));
			mSpecialKeyInfos.Add(new SpecialKeyInfo(VK.LMenu, false));
			mSpecialKeyInfos.Add(new SpecialKeyInfo(VK.RMenu, false));
			mSpecialKeyInfos.Add(new SpecialKeyInfo(VK.CapsLock, true));
			mSpecialKeyInfos.Add(new SpecialKeyInfo(VK.NumLock, true));
			mSpecialKeyInfos.Add(new SpecialKeyInfo(VK.Scroll, true));

			// Only toggle keys are seeded from system state, so Ctrl, Shift, Win and Alt always
			// start released.
			for (int i = 0; i < mSpecialKeyInfos.Count; i++)
			{
				if (mSpecialKeyInfos[i].IsToggleKey && Keyboard.IsKeyToggled(mSpecialKeyInfos[i].KeyCode))
				{
					mSpecialKeyInfos[i].Pressed = true;
				}
			}

			// Set through the property so the allocation passed in also gets the starting bits.
			// Only CapsLock is set here; a NumLock bit follows from InitKeyboard's UpdateKeys call
			// when the layout has a NumLock key.
			ActiveKeyModifiers = KeyModifier.None;
			if (Keyboard.IsKeyToggled(VK.CapsLock))
			{
				ActiveKeyModifiers |= KeyModifier.CapsLock;
			}

			// Runs after the lock states are seeded so lit lock keys are drawn pressed.
			InitKeyboard();

		}


		/// <summary>
		/// Latched modifiers are released before unhooking, so their synthetic key-up events go out
		/// and the system is not left holding them.
		/// </summary>
		protected override void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				ReleaseAllKeys();
				RegisterGlobalHooks(false);
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// A different instance rebuilds every key through OnKeyboardLayoutChanged; assigning the
		/// same reference does nothing.
		/// </summary>
		public KeyboardLayout KeyboardLayout
		{
			set
			{
				if (mLayout != value)
				{
					mLayout = value;
					OnKeyboardLayoutChanged(EventArgs.Empty);
				}
			}
			get { return mLayout; }
		}


		/// <summary>
		/// A different instance rebuilds every key through OnKeyboardAllocationChanged; assigning
		/// the same reference does nothing.
		/// </summary>
		public KeyboardAllocation KeyboardAllocation
		{
			set
			{
				if (mAllocation != value)
				{
					mAllocation = value;
					OnKeyboardAllocationChanged(EventArgs.Empty);
				}
			}
			get { return mAllocation; }
		}


		/// <summary>
		/// A change repaints only the caption rectangle.
		/// </summary>
		public String CaptionText
		{
			set
			{
				if (mCaptionText != value)
				{
					mCaptionText = value;
					OnCaptionTextChanged(EventArgs.Empty);
				}
			}
			get { return mCaptionText; }
		}


		/// <summary>
		/// Stored even while no input field exists, so InitKeyboard can copy it into a field it
		/// creates later.
		/// </summary>
		public String InputFieldText
		{
			set
			{
				if (mInputFieldText != value)
				{
					mInputFieldText = value;
					if (mInputFieldCtrl != null)
					{
						mInputFieldCtrl.Text = value;
					}
				}
			}
			get { return mInputFieldText; }
		}


		/// <summary>
		/// UpdateKeys changes modifier bits only through this setter.
		/// </summary>
		protected KeyModifier ActiveKeyModifiers
		{
			get { return mKeyModifiers; }
			set
			{
				mKeyModifiers = value;
				if (mAllocation != null)
				{
						mAllocation.KeyModifiers = mKeyModifiers;
				}
			}
		}


		/// <summary>
		/// Keeps mInputFieldText in step with typing without calling the InputFieldText setter,
		/// which would write the text back to the control.
		/// </summary>
		private void EH_TextBox_TextChanged(object sender, EventArgs e)
		{
			mInputFieldText = mInputFieldCtrl.Text;
		}


		public event EventHandler KeyboardLayoutChanged;
		public event EventHandler KeyboardAllocationChanged;
		public event EventHandler CaptionTextChanged;
		/// <summary>
		/// Raised for Return and Escape, for Accept and Cancel keys, and by the close timer; the
		/// control does not close itself.
		/// </summary>
		public event EventHandler<GotCloseRequestEventArgs> GotCloseRequest;


		/// <summary>
		/// A background image is stretched over the whole client area; without a layout the area is
		/// cleared red and shows a warning text.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			Rectangle clipRect = e.ClipRectangle;
			base.OnPaintBackground(e);

			if (mLayout != null)
			{
				if (mLayout.BackgroundImage != null)
				{
					e.Graphics.DrawImage(mLayout.BackgroundImage, ClientRectangle);
				}
				else
				{
					e.Graphics.Clear(mLayout.BackgroundColor);
				}
			}
			else
			{
				e.Graphics.Clear(Color.Red);
				e.Graphics.DrawString("Layout missing!", BRIVONORFont.Bold.XXL, Brushes.Black, ClientRectangle);
			}
		}


		/// <summary>
		/// Paints the caption bar, then every key whose rectangle meets the clip rectangle, so
		/// partial invalidations such as Invalidate(key.Rect) repaint only the affected keys.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle clipRect = e.ClipRectangle;

			if (mLayout != null)
			{
				// An empty caption rectangle hides the caption.
				if ((mLayout.Caption != null) &&
					clipRect.IntersectsWith(mLayout.Caption.Rect) &&
					mLayout.Caption.Rect != Rectangle.Empty)
				{
					using (SolidBrush brush = new SolidBrush(mLayout.Caption.BackColor))
					{
						g.FillRectangle(brush, mLayout.Caption.Rect);
					}
					if (mLayout.Caption.Font != null)
					{
						using (SolidBrush brush = new SolidBrush(mLayout.Caption.TextColor))
						{
							StringFormat format = new System.Drawing.StringFormat();
							format.Alignment = StringAlignment.Center;
							format.LineAlignment = StringAlignment.Center;
							g.DrawString(mCaptionText, mLayout.Caption.Font, brush, mLayout.Caption.Rect, format);
						}
					}
				}

				if (mKeys != null)
				{
					foreach (Key key in mKeys)
					{
						if (key != null)
						{
							if (key.Rect.IntersectsWith(clipRect))
							{
								key.Paint(e);
							}
						}
					}
				}
			}
			else
			{
				// The warning is centred: on a 400 x 200 control a 300 x 40 string is drawn at
				// (50, 80).
				g.FillRectangle(Brushes.Red, 0, 0, Size.Width, Size.Height);
				String str = "layout object missing!";
				Font f = BRIVONORFont.Bold.XXL;
				SizeF strSize = g.MeasureString(str, f);
				Single x = (Size.Width - strSize.Width) / 2.0f;
				Single y = (Size.Height - strSize.Height) / 2.0f;
				g.DrawString(str, f, Brushes.Black, x, y);
			}

			base.OnPaint(e);
		}


		/// <summary>
		/// Size comes from the layout; 100 x 100 is returned when there is no layout or it reports
		/// an empty size.
		/// </summary>
		public override Size GetPreferredSize(Size proposedSize)
		{
			if (mLayout != null)
			{
				Size size = mLayout.GetSize();
				if (!size.IsEmpty)
				{
					return size;
				}
			}
			return new Size(100, 100);
		}


		/// <summary>
		/// Selecting all the text when the control is shown means new typing replaces the previous
		/// entry.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			if (Visible && mInputFieldCtrl != null)
			{
				mInputFieldCtrl.TextBox.SelectAll();
			}
			base.OnVisibleChanged(e);
		}


		/// <summary>
		/// Fires once: the timer is stopped and dropped before the request, so the following mouse
		/// up finds no timer to dispose.
		/// </summary>
		private void EH_CloseTimer_Tick(Object sender, EventArgs e)
		{
			mCloseTimer.Stop();
			mCloseTimer = null;

			OnGotCloseRequest(new GotCloseRequestEventArgs(KeyboardCloseReason.Accepted));
		}


		/// <summary>
		/// Return and Escape that reach this control are consumed as accept and cancel requests;
		/// other keys get normal processing.
		/// </summary>
		protected override Boolean ProcessCmdKey(ref Message msg, Keys keyData)
		{
			switch (keyData)
			{
				case Keys.Return:
					OnGotCloseRequest(new GotCloseRequestEventArgs(KeyboardCloseReason.Accepted));
					return true;
				case Keys.Escape:
					OnGotCloseRequest(new GotCloseRequestEventArgs(KeyboardCloseReason.Cancelled));
					return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}


		/// <summary>
		/// Only the key pressed at mouse down reacts. Moving off it draws it released, moving back
		/// draws it pressed, and just its rectangle is repainted.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (mPressedKey != null)
			{
				if (!mPressedKey.Rect.Contains(e.Location))
				{
					if (mPressedKey.Pressed)
					{
						mPressedKey.Pressed = false;
						Invalidate(mPressedKey.Rect);
					}
				}
				else
				{
					if (!mPressedKey.Pressed)
					{
						mPressedKey.Pressed = true;
						Invalidate(mPressedKey.Rect);
					}
				}
			}
			base.OnMouseMove(e);
		}


		/// <summary>
		/// The loop does not stop at the first hit, so with overlapping hit masks the last matching
		/// key becomes mPressedKey.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (mLayout != null && mAllocation != null)
			{
				if (e.Button == MouseButtons.Left)
				{
					foreach (Key key in mKeys)
					{
						if (key.Hit(e.Location))
						{
							mPressedKey = key;
							mPressedKey.Pressed = true;
							Invalidate(mPressedKey.Rect);
							// Accept and Cancel keys also arm the close timer, so holding one for
							// mClosePressDuration milliseconds requests an accepted close before
							// the button is released.
							KeyboardAllocation.CtrlKey ctrlKeyAlloc = key.KeyAllocation as KeyboardAllocation.CtrlKey;
							if (ctrlKeyAlloc != null)
							{
								if (ctrlKeyAlloc.ControlKey == ControlKey.Accept ||
									ctrlKeyAlloc.ControlKey == ControlKey.Cancel)
								{
									if (mClosePressDuration > 0)
									{
										if (mCloseTimer == null)
										{
											mCloseTimer = new Timer();
											mCloseTimer.Tick += EH_CloseTimer_Tick;
										}
										// A reused timer restarts with the current duration.
										mCloseTimer.Interval = mClosePressDuration;
										mCloseTimer.Start();
									}
								}
							}
						}
					}
				}
			}
			base.OnMouseDown(e);
		}


		/// <summary>
		/// Any pending close timer is cancelled first, so a release before it ticks leaves the
		/// close to the key's own action.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (mLayout != null && mAllocation != null)
			{
				if (e.Button == MouseButtons.Left)
				{
					if (mCloseTimer != null)
					{
						mCloseTimer.Stop();
						mCloseTimer.Tick -= EH_CloseTimer_Tick;
						mCloseTimer.Dispose();
						mCloseTimer = null;
					}

					// First key under the release point; null when the button is released outside
					// every key.
					Key upKey = null;
					foreach (Key key in mKeys)
					{
						if (key.Hit(e.Location))
						{
							upKey = key;
							break;
						}
					}

					if (mPressedKey != null)
					{
						// Keyboard keys act only when released over the same key: special keys
						// latch or toggle, others are sent as a down/up pair.
						KeyboardAllocation.CommonKey ck = mPressedKey.KeyAllocation as KeyboardAllocation.CommonKey;
						if (ck != null)
						{
							SpecialKeyInfo ski = GetSpecialKeyInfo(ck.KeyCode);
							// Key does not override Equals here, so this is a reference
							// comparison, and it is false when upKey is null.
							if (mPressedKey.Equals(upKey))
							{
								if (ski != null)
								{
									ReleaseSpecialKey(ski, false);
								}
								else
								{
									ReleaseCommonKey(true);
								}
							}
						}
						else
						{
							// Exec and control keys act wherever the button is released.
							ReleaseCommonKey(true);
						}
						mPressedKey = null;
					}
				}
			}
			base.OnMouseUp(e);
		}


		/// <summary>
		/// Mirrors physical key-downs onto every key with the same code. Events flagged Injected
		/// are skipped, which keeps the control's own keybd_event output from being counted again.
		/// </summary>
		private void EH_GlobalKeyboardHook_KeyDown(GlobalKeyboardHookEventArgs e)
		{
			if (mKeys != null)
			{
				if (!e.Injected)
				{
					Boolean modified = false;
					foreach (Key key in mKeys)
					{
						KeyboardAllocation.CommonKey ck = key.KeyAllocation as KeyboardAllocation.CommonKey;
						if (ck != null)
						{
							if ((Int32)ck.KeyCode == (Int32)e.KeyCode)
							{
								SpecialKeyInfo ski = GetSpecialKeyInfo(ck.KeyCode);
								if (ski != null)
								{
									// Only modifier and lock keys get a pressed look from a
									// physical press; other matching keys are just repainted.
									key.Pressed = true;
									// Windows reports a left Ctrl press together with AltGr, so
									// left Ctrl keys are drawn released again when right Alt goes
									// down.
									if(ck.KeyCode == VK.RMenu)
									{
										Key[] keys = GetKeys(VK.LControlKey);
										foreach (Key k in keys)
										{
											k.Pressed = false;
											Invalidate(k.Rect);
										}
									}
								}
								modified = true;
								Invalidate(key.Rect);
							}
						}
					}
					if (modified)
					{
						// The cast keeps only the low 8 bits of the hook's key code before the
						// modifier bits are recomputed.
						UpdateKeys((VK)(Byte)e.KeyCode);
						Invalidate();
					}
				}
			}
		}


		/// <summary>
		/// Physical key-ups pass through ReleaseSpecialKey with fromKeyboard true, which sends
		/// nothing. Lock keys invert their tracked state, and other modifiers are redrawn from the
		/// latch state in mSpecialKeyInfos.
		/// </summary>
		private void EH_GlobalKeyboardHook_KeyUp(GlobalKeyboardHookEventArgs e)
		{
			if (mKeys != null)
			{
				if (!e.Injected)
				{
					Boolean modified = false;
					foreach (Key key in mKeys)
					{
						KeyboardAllocation.CommonKey ck = key.KeyAllocation as KeyboardAllocation.CommonKey;
						if (ck != null)
						{
							if ((Int32)ck.KeyCode == (Int32)e.KeyCode)
							{
								SpecialKeyInfo ski = GetSpecialKeyInfo(ck.KeyCode);
								if (ski != null)
								{
									ReleaseSpecialKey(ski, true);
								}
								modified = true;
								Invalidate(key.Rect);
							}
						}
					}
					if (modified)
					{
						Invalidate();
					}
				}
			}
		}


		/// <summary>
		/// Asks each keyboard key's allocation to update its key code after an input language
		/// change, then repaints every label.
		/// </summary>
		public void ProcessLanguageChange()
		{
			foreach (Key key in mKeys)
			{
				KeyboardAllocation.CommonKey ck = key.KeyAllocation as KeyboardAllocation.CommonKey;
				if (ck != null)
				{
					ck.UpdateKeyCode();
				}
			}
			Invalidate();
		}


		public void ReleasePressedKeys()
		{
			ReleaseAllKeys();
		}


		/// <summary>
		/// Keys are rebuilt before listeners run, so handlers see the new key set.
		/// </summary>
		protected virtual void OnKeyboardLayoutChanged(EventArgs e)
		{
			InitKeyboard();
			if (KeyboardLayoutChanged != null)
			{
				KeyboardLayoutChanged(this, e);
			}
		}


		/// <summary>
		/// Keys are rebuilt before listeners run, so handlers see the new key set.
		/// </summary>
		protected virtual void OnKeyboardAllocationChanged(EventArgs e)
		{
			InitKeyboard();
			if (KeyboardAllocationChanged != null)
			{
				KeyboardAllocationChanged(this, e);
			}
		}


		protected virtual void OnCaptionTextChanged(EventArgs e)
		{
			if (mLayout != null && mLayout.Caption != null)
			{
				Invalidate(mLayout.Caption.Rect);
			}
			if (CaptionTextChanged != null)
			{
				CaptionTextChanged(this, e);
			}
		}


		protected virtual void OnGotCloseRequest(GotCloseRequestEventArgs e)
		{
			if (GotCloseRequest != null)
			{
				GotCloseRequest(this, e);
			}
		}


		/// <summary>
		/// Returns the tracked entry for a modifier or lock key, or null for any other code;
		/// callers use null to tell ordinary keys from special ones.
		/// </summary>
		private SpecialKeyInfo GetSpecialKeyInfo(VK keyCode)
		{
			mKeyCodeParam = keyCode;
			return mSpecialKeyInfos.Find(ki => ki.KeyCode == mKeyCodeParam);
		}


		/// <summary>
		/// Value compared by the predicate in GetSpecialKeyInfo; it is set just before each search.
		/// </summary>
		private VK mKeyCodeParam;


		/// <summary>
		/// Creates, moves or removes the input field to match the layout, builds one Key per layout
		/// entry, sizes the client area to fit the keys, then redraws the keys whose special key is
		/// held.
		/// </summary>
		private void InitKeyboard()
		{
			Int32 maxWidth = 0;
			Int32 maxHeight = 0;

			if (mLayout != null && mAllocation != null)
			{
				SuspendLayout();
				{
					BackColor = mLayout.BackgroundColor;
					if(mLayout.InputField != null)
					{
						if (mInputFieldCtrl == null)
						{
							// Created once and reused on later rebuilds; only its font, location
							// and size follow the layout after that.
							mInputFieldCtrl = new InputFieldCtrl();
							mInputFieldCtrl.Parent = this;
							mInputFieldCtrl.Padding = new Padding(3, 0, 3, 0);
							mInputFieldCtrl.TextBox.Text = mInputFieldText;
							mInputFieldCtrl.TextBox.TextChanged += EH_TextBox_TextChanged;
							mInputFieldCtrl.Select();
						}
						if(mLayout.InputField.Font != null)
						{
							mInputFieldCtrl.Font = mLayout.InputField.Font;
						}
						mInputFieldCtrl.Location = mLayout.InputField.Rect.Location;
						mInputFieldCtrl.Size = mLayout.InputField.Rect.Size;
					}
					else if(mInputFieldCtrl != null)
					{
						// A layout without an input field removes an existing one.
						mInputFieldCtrl.Dispose();
						mInputFieldCtrl = null;
					}
					// The old keys are replaced, so their pressed looks are lost here and restored
					// below from mSpecialKeyInfos.
					mKeys = new Key[mLayout.Keys.Count];
					Int32 i = 0;
					foreach (KeyboardLayout.KeyLayout keyConf in mLayout.Keys)
					{
						mKeys[i] = new Key(this, keyConf.Id);
						// Setting Layout builds the key's hit mask, which Hit needs.
						mKeys[i].Layout = mLayout;
						mKeys[i].Allocation = mAllocation;

						maxWidth = Math.Max(maxWidth, (keyConf.Rect.X + keyConf.Rect.Width));
						maxHeight = Math.Max(maxHeight, (keyConf.Rect.Y + keyConf.Rect.Height));

						i++;
					}

					// Example: keys reaching x 580 and y 190 with right and bottom borders of 10
					// and 8 give a client size of 590 x 198.
					maxWidth += mLayout.BorderWidthRight;
					maxHeight += mLayout.BorderWidthBottom;
					ClientSize = new Size(maxWidth, maxHeight);

						// Restores the pressed look of every held special key and sets the
						// modifier bits it implies.
						foreach (SpecialKeyInfo ski in mSpecialKeyInfos)
						{
							if (ski.Pressed)
							{
								Key[] keys = GetKeys(ski.KeyCode);
								foreach (Key key in keys)
								{
									key.Pressed = true;
									UpdateKeys(ski.KeyCode);
								}
							}
						}
					ResumeLayout();
				}
			}
			else
			{
				// Without both objects there are no keys; the mouse handlers and hook handlers
				// then do nothing.
				BackColor = Color.Red;
				mKeys = null;
			}
		}


		/// <summary>
		/// Keys are matched through KeyAllocation, which is resolved with the current modifiers, so
		/// the result can change with them; it is empty when nothing matches.
		/// </summary>
		private Key[] GetKeys(VK keyCode)
		{
			List<Key> retVal = new List<Key>();
			foreach (Key key in mKeys)
			{
				KeyboardAllocation.CommonKey ck = key.KeyAllocation as KeyboardAllocation.CommonKey;
				if (ck != null)
				{
					if (ck.KeyCode == keyCode)
					{
						retVal.Add(key);
					}
				}
			}
			return retVal.ToArray();
		}


		/// <summary>
		/// True if any key with that code is drawn pressed; UpdateKeys derives the modifier bits
		/// from this drawn state.
		/// </summary>
		private Boolean IsKeyPressed(VK keyCode)
		{
			foreach (Key key in mKeys)
			{
				KeyboardAllocation.CommonKey ck = key.KeyAllocation as KeyboardAllocation.CommonKey;
				if (ck != null)
				{
					if (ck.KeyCode == keyCode)
					{
						if (key.Pressed)
						{
							return true;
						}
					}
				}

			}
			return false;
		}


		/// <summary>
		/// fromKeyboard true means the change came from the physical keyboard, so no synthetic
		/// event is sent. Afterwards every key with this code is drawn in the tracked state, and
		/// the modifier bits are recomputed.
		/// </summary>
		private void ReleaseSpecialKey(SpecialKeyInfo ski, Boolean fromKeyboard)
		{
			switch (ski.KeyCode)
			{
				// A click sends a full press so the system flips the lock; the tracked state is
				// inverted in both cases.
				case VK.CapsLock:
				case VK.NumLock:
				case VK.Scroll:
					if (!fromKeyboard)
					{
						User32.keybd_event(ski.KeyCode, 0, KeyEventF.None, 0);
						User32.keybd_event(ski.KeyCode, 0, KeyEventF.KeyUp, 0);
					}
					ski.Pressed = !ski.Pressed;
					break;
				// Ctrl and Shift act as sticky latches. The first click sends key-down and holds
				// it; the second click sends key-up. Latching one side releases the other side's
				// latch and sends its key-up.
				case VK.LControlKey:
					if (!fromKeyboard)
					{
						if (ski.Pressed)
						{
							User32.keybd_event(ski.KeyCode, 0, KeyEventF.KeyUp, 0);
							ski.Pressed = false;
						}
						else
						{
							User32.keybd_event(ski.KeyCode, 0, KeyEventF.None, 0);
							ski.Pressed = true;

							SpecialKeyInfo rski = GetSpecialKeyInfo(VK.RControlKey);
							if (rski != null)
							{
								if (rski.Pressed)
								{
									User32.keybd_event(rski.KeyCode, 0, KeyEventF.KeyUp, 0);
								}
								rski.Pressed = false;
							}
							foreach (Key key in GetKeys(VK.RControlKey))
							{
								key.Pressed = false;
								Invalidate(key.Rect);
							}
						}
					}
					break;
				case VK.RControlKey:
					if (!fromKeyboard)
					{
						if (ski.Pressed)
						{
							User32.keybd_event(ski.KeyCode, 0, KeyEventF.KeyUp, 0);
							ski.Pressed = false;
						}
						else
						{
							User32.keybd_event(ski.KeyCode, 0, KeyEventF.None, 0);
							ski.Pressed = true;

							SpecialKeyInfo rski = GetSpecialKeyInfo(VK.LControlKey);
							if (rski != null)
							{
								if (rski.Pressed)
								{
									User32.keybd_event(rski.KeyCode, 0, KeyEventF.KeyUp, 0);
								}
								rski.Pressed = false;
							}
							foreach (Key key in GetKeys(VK.LControlKey))
							{
								key.Pressed = false;
								Invalidate(key.Rect);
							}
						}
					}
					break;
				case VK.LShiftKey:
					if (!fromKeyboard)
					{
						if (ski.Pressed)
						{
							User32.keybd_event(ski.KeyCode, 0, KeyEventF.KeyUp, 0);
							ski.Pressed = false;
						}
						else
						{
							User32.keybd_event(ski.KeyCode, 0, KeyEventF.None, 0);
							ski.Pressed = true;

							SpecialKeyInfo rski = GetSpecialKeyInfo(VK.RShiftKey);
							if (rski != null)
							{
								if (rski.Pressed)
								{
									User32.keybd_event(rski.KeyCode, 0, KeyEventF.KeyUp, 0);
								}
								rski.Pressed = false;
							}
							foreach (Key key in GetKeys(VK.RShiftKey))
							{
								key.Pressed = false;
								Invalidate(key.Rect);
							}
						}
					}
					break;
				case VK.RShiftKey:
					if (!fromKeyboard)
					{
						if (ski.Pressed)
						{
							User32.keybd_event(ski.KeyCode, 0, KeyEventF.KeyUp, 0);
							ski.Pressed = false;
						}
						else
						{
							User32.keybd_event(ski.KeyCode, 0, KeyEventF.None, 0);
							ski.Pressed = true;

							SpecialKeyInfo rski = GetSpecialKeyInfo(VK.LShiftKey);
							if (rski != null)
							{
								if (rski.Pressed)
								{
									User32.keybd_event(rski.KeyCode, 0, KeyEventF.KeyUp, 0);
								}
								rski.Pressed = false;
							}
							foreach (Key key in GetKeys(VK.LShiftKey))
							{
								key.Pressed = false;
								Invalidate(key.Rect);
							}
						}
					}
					break;
				// Win and Alt latch like Ctrl and Shift but do not release the opposite side.
				default:
					if (!fromKeyboard)
					{
						if (ski.Pressed)
						{
							User32.keybd_event(ski.KeyCode, 0, KeyEventF.KeyUp, 0);
							ski.Pressed = false;
						}
						else
						{
							User32.keybd_event(ski.KeyCode, 0, KeyEventF.None, 0);
							ski.Pressed = true;
						}
					}
					break;
			}
			Key[] keys = GetKeys(ski.KeyCode);
			foreach (Key key in keys)
			{
				key.Pressed = ski.Pressed;
				Invalidate(key.Rect);
			}
			UpdateKeys(ski.KeyCode);
		}


		/// <summary>
		/// Each case sets or clears one modifier bit to match the drawn key state and repaints
		/// everything only when the bit changes, so labels are redrawn with the new modifiers.
		/// Shift is on if either Shift key is pressed. Ctrl, Win and Scroll change no bits.
		/// </summary>
		private void UpdateKeys(VK vk)
		{
			switch (vk)
			{
				case VK.CapsLock:
					Boolean b1 = IsKeyPressed(VK.CapsLock);
					if (!b1 && ((mKeyModifiers & KeyModifier.CapsLock) != 0))
					{
						ActiveKeyModifiers &= ~KeyModifier.CapsLock;
						Invalidate();
					}
					else if (b1 && ((mKeyModifiers & KeyModifier.CapsLock) == 0))
					{
						ActiveKeyModifiers |= KeyModifier.CapsLock;
						Invalidate();
					}
					break;
				case VK.LShiftKey:
				case VK.RShiftKey:
					Boolean b3 = IsKeyPressed(VK.LShiftKey) || IsKeyPressed(VK.RShiftKey);
					if (!b3 && ((mKeyModifiers & KeyModifier.Shift) != 0))
					{
						ActiveKeyModifiers &= ~KeyModifier.Shift;
						Invalidate();
					}
					else if (b3 && ((mKeyModifiers & KeyModifier.Shift) == 0))
					{
						ActiveKeyModifiers |= KeyModifier.Shift;
						Invalidate();
					}
					break;
				case VK.LMenu:
					Boolean b4 = IsKeyPressed(VK.LMenu);
					if (!b4 && ((mKeyModifiers & KeyModifier.Alt) != 0))
					{
						ActiveKeyModifiers &= ~KeyModifier.Alt;
						Invalidate();
					}
					else if (b4 && ((mKeyModifiers & KeyModifier.Alt) == 0))
					{
						ActiveKeyModifiers |= KeyModifier.Alt;
						Invalidate();
					}
					break;
				case VK.RMenu:
					Boolean b5 = IsKeyPressed(VK.RMenu);
					if (!b5 && ((mKeyModifiers & KeyModifier.RightAlt) != 0))
					{
						ActiveKeyModifiers &= ~KeyModifier.RightAlt;
						Invalidate();
					}
					else if (b5 && ((mKeyModifiers & KeyModifier.RightAlt) == 0))
					{
						ActiveKeyModifiers |= KeyModifier.RightAlt;
						Invalidate();
					}
					break;
				case VK.NumLock:
					Boolean b6 = IsKeyPressed(VK.NumLock);
					if (!b6 && ((mKeyModifiers & KeyModifier.NumLock) != 0))
					{
						ActiveKeyModifiers &= ~KeyModifier.NumLock;
						Invalidate();
					}
					else if (b6 && ((mKeyModifiers & KeyModifier.NumLock) == 0))
					{
						ActiveKeyModifiers |= KeyModifier.NumLock;
						Invalidate();
					}
					break;
				default:
					break;
			}
		}


		/// <summary>
		/// Acts on mPressedKey, which must be set.
		/// </summary>
		private void ReleaseCommonKey(Boolean send)
		{
			ReleaseCommonKey(mPressedKey, send);
		}


		/// <summary>
		/// Runs a key's release action. Keyboard keys are sent when send is true, exec keys start a
		/// process, and control keys clear the input field or request closing.
		/// </summary>
		private void ReleaseCommonKey(Key key, Boolean send)
		{
			key.Pressed = false;
			Invalidate(key.Rect);

			KeyboardAllocation.KeyBase ka = key.KeyAllocation;

			KeyboardAllocation.CommonKey commonKey = ka as KeyboardAllocation.CommonKey;
			KeyboardAllocation.ExecKey execKey = ka as KeyboardAllocation.ExecKey;
			KeyboardAllocation.CtrlKey ctrlKey = ka as KeyboardAllocation.CtrlKey;

			if (commonKey != null && commonKey.KeyCode != VK.NONE)
			{
				if (send)
				{
					User32.keybd_event(commonKey.KeyCode, 0, KeyEventF.None, 0);
					User32.keybd_event(commonKey.KeyCode, 0, KeyEventF.KeyUp, 0);
				}
				// The key is sent before latched Ctrl, Shift, Alt or Win are let go, so they apply
				// to it. Because send is passed inverted, a synthetic key-up for a modifier goes
				// out only when the key itself was sent.
				foreach (SpecialKeyInfo ski in mSpecialKeyInfos)
				{
					if (ski.Pressed)
					{
						if (!ski.IsToggleKey)
						{
							ReleaseSpecialKey(ski, !send);
						}
					}
				}
			}

			if (execKey != null && execKey.ExecuteableFileName != null)
			{
				try
				{
					// Errors from starting the file are shown in a message box instead of leaving
					// the mouse handler.
					Process.Start(execKey.ExecuteableFileName);
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}


			if (ctrlKey != null && ctrlKey.ControlKey != ControlKey.None)
			{
				switch (ctrlKey.ControlKey)
				{
					case ControlKey.Clear:
						// Without an input field in the layout, mInputFieldCtrl is null here.
						if (mInputFieldCtrl != null)
						{
							mInputFieldCtrl.Text = "";
						}
						break;
					case ControlKey.Accept:
						OnGotCloseRequest(new GotCloseRequestEventArgs(KeyboardCloseReason.Accepted));
						break;
					case ControlKey.Cancel:
						OnGotCloseRequest(new GotCloseRequestEventArgs(KeyboardCloseReason.Cancelled));
						break;
				}
			}
		}


		/// <summary>
		/// The first pass clears every pressed keyboard key and releases latched non-toggle
		/// modifiers through ReleaseSpecialKey. Lock keys are only drawn released there; nothing is
		/// sent for them and their tracked state is kept. The second pass sends a key-up for any
		/// key without a special-key entry that is still drawn pressed.
		/// </summary>
		private void ReleaseAllKeys()
		{
			if (mKeys == null)
			{
				return;
			}

			foreach (Key key in mKeys)
			{
				KeyboardAllocation.CommonKey commonKey = key.KeyAllocation as KeyboardAllocation.CommonKey;
				if (commonKey != null)
				{
					if (key.Pressed)
					{
						key.Pressed = false;
						SpecialKeyInfo ski = GetSpecialKeyInfo(commonKey.KeyCode);
						if (ski != null)
						{
							if (!ski.IsToggleKey)
							{
								ReleaseSpecialKey(ski, false);
							}
						}
					}
				}
			}

			foreach (Key key in mKeys)
			{
				KeyboardAllocation.CommonKey commonKey = key.KeyAllocation as KeyboardAllocation.CommonKey;
				if (commonKey != null)
				{
					if (key.Pressed)
					{
						key.Pressed = false;
						SpecialKeyInfo ski = GetSpecialKeyInfo(commonKey.KeyCode);
						if (ski == null)
						{
							User32.keybd_event(commonKey.KeyCode, 0, KeyEventF.KeyUp, 0);
						}
					}
				}
			}

			Invalidate();
		}


		/// <summary>
		/// SysKeyDown and SysKeyUp, which carry Alt combinations and F10, go to the same handlers
		/// as ordinary key events.
		/// </summary>
		private void RegisterGlobalHooks(Boolean install)
		{
			if (install)
			{
				GlobalKeyboardHook.KeyDown += EH_GlobalKeyboardHook_KeyDown;
				GlobalKeyboardHook.KeyUp += EH_GlobalKeyboardHook_KeyUp;
				GlobalKeyboardHook.SysKeyDown += EH_GlobalKeyboardHook_KeyDown;
				GlobalKeyboardHook.SysKeyUp += EH_GlobalKeyboardHook_KeyUp;
			}
			else
			{
				GlobalKeyboardHook.KeyDown -= EH_GlobalKeyboardHook_KeyDown;
				GlobalKeyboardHook.KeyUp -= EH_GlobalKeyboardHook_KeyUp;
				GlobalKeyboardHook.SysKeyDown -= EH_GlobalKeyboardHook_KeyDown;
				GlobalKeyboardHook.SysKeyUp -= EH_GlobalKeyboardHook_KeyUp;
			}
		}


		/// <summary>
		/// One on-screen key. Its id links a layout entry (shape, colours, font) and an allocation
		/// entry that is resolved with the owning control's current modifiers, so its meaning and
		/// label follow modifier changes.
		/// </summary>
		private class Key
		{
			private KeyboardCtrl mKeyboard;
			private KeyboardLayout mLayout;
			private KeyboardAllocation mAllocation;
			/// <summary>
			/// Drawn state only; sends nothing by itself.
			/// </summary>
			private Boolean mPressed;
			private Int32 mKeyId;
			/// <summary>
			/// Bitmap the size of the key rectangle: white where the key polygon lies, black
			/// elsewhere.
			/// </summary>
			private Bitmap mHitMask;
			/// <summary>
			/// Rectangle captured when the hit mask is built; Rect instead reads the layout on
			/// every call.
			/// </summary>
			private Rectangle mRect;


			public Key(KeyboardCtrl keyboard, Int32 keyId)
			{
				mKeyboard = keyboard;
				mKeyId = keyId;
			}


			public KeyboardLayout Layout
			{
				get { return mLayout; }
				set
				{
					mLayout = value;
					RecreateHitMask();
				}
			}


			public KeyboardAllocation Allocation
			{
				get { return mAllocation; }
				set
				{
					mAllocation = value;
				}
			}


			/// <summary>
			/// Resolved on every read with the current modifiers; null without an allocation.
			/// </summary>
			public KeyboardAllocation.KeyBase KeyAllocation
			{
				get
				{
					KeyboardAllocation.KeyBase retVal = null;
					if (mAllocation != null)
					{
						retVal = mAllocation.GetKeyAllocation(mKeyId, mKeyboard.mKeyModifiers);
					}
					return retVal;
				}
			}


			public Boolean Pressed
			{
				get { return mPressed; }
				set { mPressed = value; }
			}


			public Rectangle Rect
			{
				get { return mLayout.GetKeyLayout(mKeyId).Rect; }
			}


			/// <summary>
			/// Draws the key released or pressed. Each colour and the font are taken from the key's
			/// layout, or else from the layout's key defaults; if either is missing in both places,
			/// the method returns without drawing.
			/// </summary>
			public void Paint(PaintEventArgs e)
			{
				Graphics g = e.Graphics;
				Int32 xys = 2;

				if (mLayout != null && mAllocation != null)
				{
					KeyboardLayout.KeyLayout keyLayout = mLayout.GetKeyLayout(mKeyId);
					KeyboardAllocation.KeyBase keyAlloc = mAllocation.GetKeyAllocation(mKeyId, mKeyboard.mKeyModifiers);
					if (keyLayout == null || keyAlloc == null)
					{
						return;
					}

					// Disabled control keys never use the pressed style.
					Boolean useDsdnCol = !(keyAlloc is KeyboardAllocation.CtrlKey &&
						((KeyboardAllocation.CtrlKey)keyAlloc).ControlKey == ControlKey.Disabled);

					Rectangle outerRect = new Rectangle(
						keyLayout.Rect.X, keyLayout.Rect.Y,
						keyLayout.Rect.Width, keyLayout.Rect.Height);

					Color backOut;
					if (mPressed && useDsdnCol)
					{
						if (keyLayout.DownBackColor != null)
						{
							backOut = (Color)keyLayout.DownBackColor;
						}
						else if (mLayout.KeyDefaults.DownBackColor != null)
						{
							backOut = (Color)mLayout.KeyDefaults.DownBackColor;
						}
						else
						{
							return;
						}
					}
					else
					{
						if (keyLayout.UpBackColor != null)
						{
							backOut = (Color)keyLayout.UpBackColor;
						}
						else if (mLayout.KeyDefaults.UpBackColor != null)
						{
							backOut = (Color)mLayout.KeyDefaults.UpBackColor;
						}
						else
						{
							return;
						}
					}

					Color textCol;
					if (keyLayout.TextColor != null)
					{
						textCol = (Color)keyLayout.TextColor;
					}
					else if (mLayout.KeyDefaults.TextColor != null)
					{
						textCol = (Color)mLayout.KeyDefaults.TextColor;
					}
					else
					{
						return;
					}

					Color shad1;
					if (keyLayout.ShadowColor1 != null)
					{
						shad1 = (Color)keyLayout.ShadowColor1;
					}
					else if (mLayout.KeyDefaults.ShadowColor1 != null)
					{
						shad1 = (Color)mLayout.KeyDefaults.ShadowColor1;
					}
					else
					{
						return;
					}

					Color shad2;
					if (keyLayout.ShadowColor2 != null)
					{
						shad2 = (Color)keyLayout.ShadowColor2;
					}
					else if (mLayout.KeyDefaults.ShadowColor2 != null)
					{
						shad2 = (Color)mLayout.KeyDefaults.ShadowColor2;
					}
					else
					{
						return;
					}

					Font labelFont;
					if (keyLayout.Font != null)
					{
						labelFont = keyLayout.Font;
					}
					else if (mLayout.KeyDefaults.Font != null)
					{
						labelFont = mLayout.KeyDefaults.Font;
					}
					else
					{
						return;
					}


					// A pressed key first fills its polygon with a diagonal gradient between the
					// two shadow colours. It then fills a copy with some edges pulled in by xys
					// pixels using the down colour, which leaves a gradient rim. The label then
					// goes into the smaller shape's bounds.
					if (mPressed && useDsdnCol)
					{
						// Cloned because ShrinkShadowShape edits the points in place and the
						// layout's polygon must stay unchanged.
						Point[] poly = (Point[])keyLayout.Poly.Clone();
						Brush brush = new System.Drawing.Drawing2D.LinearGradientBrush(outerRect, shad1, shad2, System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal);
						try
						{
							g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
							g.FillPolygon(brush, poly);
						}
						finally
						{
							if (brush != null)
							{
								brush.Dispose();
							}
						}

						ShrinkShadowShape(poly, xys, xys);
						outerRect = GetSurroundingRect(poly);

						Brush brushIn = new SolidBrush(backOut);
						try
						{
							g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
							g.FillPolygon(brushIn, poly);
						}
						finally
						{
							if (brushIn != null)
							{
								brushIn.Dispose();
							}
						}
					}
					else
					{
						Brush brush = new SolidBrush(backOut);
						try
						{
							g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
							g.FillPolygon(brush, keyLayout.Poly);
						}
						finally
						{
							if (brush != null)
							{
								brush.Dispose();
							}
						}
					}

					// An allocation image replaces the text label and is stretched into outerRect,
					// which is the shrunk area for a pressed key.
					if(keyAlloc.Image != null)
					{
						g.DrawImage(keyAlloc.Image, outerRect);
					}
					else
					{
						if (labelFont != null)
						{
							String text = GetKeyLabel();
							if (text != null)
							{
								Brush brush = new SolidBrush(textCol);
								try
								{
									StringFormat format = new System.Drawing.StringFormat();
									format.Alignment = StringAlignment.Center;
									format.LineAlignment = StringAlignment.Center;
									g.DrawString(text, labelFont, brush, outerRect, format);
								}
								finally
								{
									if (brush != null)
									{
										brush.Dispose();
									}
								}
							}
						}
					}
				}
			}


			/// <summary>
			/// A point hits when it is inside mRect and the mask pixel there is white, so clicks in
			/// the corners of a non-rectangular key miss. Example: with mRect at (100, 40), a click
			/// at (112, 55) reads mask pixel (12, 15).
			/// </summary>
			public Boolean Hit(Point pt)
			{
				if (mHitMask != null)
				{
					if (mRect.Contains(pt))
					{
						Color clr = mHitMask.GetPixel(pt.X - mRect.X, pt.Y - mRect.Y);
						if (clr.ToArgb() == Color.White.ToArgb())
						{
							return true;
						}
					}
				}
				return false;
			}


			/// <summary>
			/// Walks every edge, including the closing edge from the last point back to the first.
			/// An edge running right moves both its points down by yShadowShift; otherwise an edge
			/// running up moves both right by xShadowShift. Example with shift 2: the square
			/// (0,0),(10,0),(10,10),(0,10) becomes (2,2),(10,2),(10,10),(2,10), so the top and left
			/// edges move in.
			/// </summary>
			private void ShrinkShadowShape(Point[] poly, Int32 xShadowShift, Int32 yShadowShift)
			{
				if (poly.Length < 2)
				{
					return;
				}
				Point p1 = poly[0];
				for (Int32 i = 1; i < poly.Length; i++)
				{
					Point p2 = poly[i];
					Int32 diffX = p2.X - p1.X;
					Int32 diffY = p2.Y - p1.Y;
					if (diffX > 0)
					{
						poly[i - 1].Y += yShadowShift;
						poly[i].Y += yShadowShift;
					}
					else if (diffY < 0)
					{
						poly[i - 1].X += xShadowShift;
						poly[i].X += xShadowShift;
					}
					p1 = p2;
				}
				Point p2t = poly[0];
				Int32 diffXt = p2t.X - p1.X;
				Int32 diffYt = p2t.Y - p1.Y;
				if (diffXt > 0)
				{
					poly[poly.Length - 1].Y += yShadowShift;
					poly[0].Y += yShadowShift;
				}
				else if (diffYt < 0)
				{
					poly[poly.Length - 1].X += xShadowShift;
					poly[0].X += xShadowShift;
				}
			}


			/// <summary>
			/// Bounding box of the points, with width and height taken as max minus min; for
			/// (2,2)..(10,10) it is 8 x 8 at (2,2).
			/// </summary>
			private Rectangle GetSurroundingRect(Point[] poly)
			{
				Int32 minX = Int32.MaxValue;
				Int32 minY = Int32.MaxValue;
				Int32 maxX = Int32.MinValue;
				Int32 maxY = Int32.MinValue;


				foreach (Point pt in poly)
				{
					minX = Math.Min(minX, pt.X);
					minY = Math.Min(minY, pt.Y);
					maxX = Math.Max(maxX, pt.X);
					maxY = Math.Max(maxY, pt.Y);
				}
				return new Rectangle(minX, minY, maxX - minX, maxY - minY);
			}


			/// <summary>
			/// Rebuilds the mask from the layout polygon shifted to the rectangle's origin; a key
			/// with no polygon gets no mask and never reports a hit.
			/// </summary>
			private void RecreateHitMask()
			{
				if (mHitMask != null)
				{
					mHitMask.Dispose();
					mHitMask = null;
				}

				KeyboardLayout.KeyLayout kl = mLayout.GetKeyLayout(mKeyId);

				mRect = kl.Rect;
				Point[] p = new Point[kl.Poly == null ? 0 : kl.Poly.Length];
				for (Int32 i = 0; i < p.Length; i++)
				{
					// Example: point (105, 50) in a rectangle at (100, 40) becomes (5, 10).
					p[i].X = kl.Poly[i].X - mRect.X;
					p[i].Y = kl.Poly[i].Y - mRect.Y;
				}
				if (kl.Poly != null)
				{
					Rectangle rect = kl.Rect;
					using (Graphics g = Graphics.FromImage(mHitMask = new Bitmap(rect.Width, rect.Height, PixelFormat.Format32bppArgb)))
					{
						g.Clear(Color.Black);
						g.FillPolygon(Brushes.White, p);
					}
				}
			}


			/// <summary>
			/// Uses the allocation caption when it has one. Function, navigation, modifier and lock
			/// keys get fixed names. Any other key gets the character the current system keyboard
			/// layout produces for it under the current modifiers.
			/// </summary>
			private String GetKeyLabel()
			{
				KeyboardAllocation.KeyBase keyBase = mAllocation.GetKeyAllocation(mKeyId, mKeyboard.mKeyModifiers);
				if (keyBase == null)
				{
					return null;
				}

					if (keyBase.Caption != null)
					{
						return keyBase.Caption;
					}

					KeyboardAllocation.CommonKey commonKey = keyBase as KeyboardAllocation.CommonKey;
					if (commonKey != null)
					{
						switch ((VK)commonKey.KeyCode)
						{
							case VK.F1: return "F1";
							case VK.F2: return "F2";
							case VK.F3: return "F3";
							case VK.F4: return "F4";
							case VK.F5: return "F5";
							case VK.F6: return "F6";
							case VK.F7: return "F7";
							case VK.F8: return "F8";
							case VK.F9: return "F9";
							case VK.F10: return "F10";
							case VK.F11: return "F11";
							case VK.F12: return "F12";
							case VK.Escape: return "Esc";
							case VK.Back: return "Back";
							case VK.Tab: return "Tab";
							case VK.CapsLock: return "CapsLock";
							case VK.Return: return "Enter";
							case VK.LWin: return "Win";
							case VK.RWin: return "Win";
							case VK.Apps: return "Apps";
							case VK.Insert: return "Ins";
							case VK.Delete: return "Del";
							case VK.Home: return "Home";
							case VK.End: return "End";
							case VK.PageUp: return "PgUp";
							case VK.PageDown: return "PgDown";
							case VK.Up: return "Up";
							case VK.Down: return "Down";
							case VK.Left: return "Left";
							case VK.Right: return "Right";
							case VK.Snapshot: return "Print";
							case VK.Pause: return "Pause";
							case VK.Space: return "Space";
							case VK.LMenu: return "Alt";
							case VK.RMenu: return "Alt Gr";
							case VK.LShiftKey: return "Shift";
							case VK.RShiftKey: return "Shift";
							case VK.LControlKey: return "Ctrl";
							case VK.RControlKey: return "Ctrl";
							case VK.Scroll: return "Scroll";
							case VK.NumLock: return "Num";
						}

						// Alt is removed before mapping, and numeric keypad keys are mapped with
						// no modifiers so Shift or CapsLock do not change their labels.
						KeyModifier mods = mKeyboard.mKeyModifiers & ~KeyModifier.Alt;
						switch (commonKey.KeyCode)
						{
							case VK.NumPad0:
							case VK.NumPad1:
							case VK.NumPad2:
							case VK.NumPad3:
							case VK.NumPad4:
							case VK.NumPad5:
							case VK.NumPad6:
							case VK.NumPad7:
							case VK.NumPad8:
							case VK.NumPad9:
							case VK.Multiply:
							case VK.Add:
							case VK.Subtract:
							case VK.Decimal:
							case VK.Divide:
								mods = KeyModifier.None;
								break;
						}

						return BRIVONOR.Lib.Win32.Input.KeyboardLayout.Current.MapVirtualKeyCodeToUnicode(
							commonKey.KeyCode, mods);
					}
				return null;
			}
		}
	}
}
