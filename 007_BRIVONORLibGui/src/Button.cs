using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace BRIVONOR.Lib.Gui {
	/// <summary>
	/// Represents a button drawn by a <see cref="BRIVONOR.Lib.Gui.ButtonPainter"/> with
	/// optional long click support.
	/// </summary>
	public abstract class Button : DialogControl {
		/// <summary>
		/// Draws the button.
		/// </summary>
		private ButtonPainter mButtonPainter;

		/// <summary>
		/// Timer to detect long clicks.
		/// </summary>
		private Timer mLongClickTimer;

		/// <summary>
		/// True if initially clicked inside Button and is still dragging.
		/// </summary>
		/// <remarks>Stays true even if the mouse leaves the Button. Only used for a
		/// transparent Button.</remarks>
		private bool mDragging;

		/// <summary>
		/// True when the Button it's faking being down.
		/// </summary>
		/// <remarks>Mainly used when the mouse is down but not over opaque pixels of a transparent Button.</remarks>
		private bool mDown;

		/// <summary>
		/// True if and only if the long click event was fired.
		/// </summary>
		private bool mLongClickEventFired;

		/// <summary>
		/// True if the button is may deem opaque regions inside transparent regions of
		/// the button as part of the button.
		/// </summary>
		private bool mTreatTransparentRegionsAsOpaque;

		#region Events
		/// <summary>
		/// The long click delay has changed.
		/// </summary>
		public event EventHandler LongClickDelayChanged;

		/// <summary>
		/// Clicked and held.
		/// </summary>
		public event EventHandler LongClick;
		#endregion

		private Font mDefaultFont = Styles.BRIVONORFont.Bold.L;
		#region Constructors, Destructor
		/// <summary>
		/// Initializes a new instance of the <see cref="BRIVONOR.Lib.Gui.Button"/> class.
		/// </summary>
		public Button(ButtonPainter painter) {
			// Set defaults.
			BorderWidth = 0;

			// The painter is bound to this button before anything else, because the painter reads
			// the button's client size and invalidates it when its own properties change.
			painter.ImageButton = this;
			mButtonPainter = painter;
			mLongClickTimer = null;
			mLongClickEventFired = false;
			mDragging = false;
			mDown = false;
			// By default a click on a fully transparent pixel still counts as a press; the
			// transparency checks in the mouse handlers only apply when this is false.
			mTreatTransparentRegionsAsOpaque = true;
			Font = mDefaultFont;
			BackColor = Color.Transparent;
			// The initial size comes straight from the painter; padding and border are added only
			// when the layout engine asks for the preferred size.
			Size = mButtonPainter.GetPreferredSize();
		}

		/// <summary>
		/// Releases all resources used by this object.
		/// </summary>
		protected override void Dispose(bool disposing) {
			// The painter and the long click timer are owned by the button, so they are disposed
			// with it.
			if (mLongClickTimer != null) mLongClickTimer.Dispose();
			if (mButtonPainter != null) mButtonPainter.Dispose();
			base.Dispose(disposing);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Duration, in milliseconds, a click must be continuously pressed within
		/// the <see cref="BRIVONOR.Lib.Gui.Button"/> to be considered a long click, or
		/// 0 if a separate long click event will not be used.
		/// </summary>
		[DefaultValue(0), Category("Behavior"), Description("Duration, in milliseconds, a click must be continuously pressed within the Button to be considered a long click. Default is 0, meaning a separate long click event will not be used.")]
		public int LongClickDelay {
			get {
				// The timer exists only while a positive delay is set, so having no timer means a
				// delay of 0.
				if (mLongClickTimer != null) return mLongClickTimer.Interval;
				return 0;
			}
			set {
				// A negative delay is rejected here, before any state is touched, so an invalid
				// value leaves the current timer as it was.
				if (value < 0) throw new ArgumentException("Delay must be >= 0.");
				if (mLongClickTimer != null) {
					if (value > 0) {
						// Setting the same positive delay again still raises the changed event,
						// because only the transition to or from zero is tested.
						mLongClickTimer.Interval = value;
						OnLongClickDelayChanged(EventArgs.Empty);
					}
					else {
						// Stop using long click events.
						mLongClickTimer.Dispose();
						// With no timer, every later check for a null timer skips the long click
						// logic entirely.
						mLongClickTimer = null;
						OnLongClickDelayChanged(EventArgs.Empty);
					}
				}
				else {
					if (value > 0) {
						// Start using long click events.
						mLongClickTimer = new Timer();
						mLongClickTimer.Interval = value;
						mLongClickTimer.Tick +=
							new EventHandler(EH_LongClickTimer_Tick);
						OnLongClickDelayChanged(EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Responds to a timer <see cref="Timer.Tick"/> event to signal a long click.
		/// </summary>
		private void EH_LongClickTimer_Tick(object sender, EventArgs e) {
			// The Tick handler only forwards to a virtual method so that subclasses can change how
			// a long click is detected.
			OnLongClickTimerTick();
		}

		/// <summary>
		/// Returns the preferred size of the button.
		/// </summary>
		public override Size GetPreferredSize(Size proposedSize) {
			// Size determined by image.
			Size prefSize = mButtonPainter.GetPreferredSize();

			// Add the border size.
			Padding r = GetNonClientArea();
			// The non-client area size adds the border on both sides; for example, a 40x20 image
			// with a 2 pixel border on every side becomes 44x24.
			prefSize += r.Size;

			// Add padding.
			prefSize.Width += Scale(Padding.Horizontal);
			prefSize.Height += Scale(Padding.Vertical);

			return prefSize;
		}
		#endregion

		#region Events
		/// <summary>
		/// True if the button is in its pressed state.
		/// </summary>
		protected abstract bool Pressed { get; }

		/// <summary>
		/// Paints the button.
		/// </summary>
		/// <param name="pevent"><see cref="System.Windows.Forms.PaintEventArgs"/>
		/// that contains the event data.</param>
		protected override void OnPaint(PaintEventArgs pevent) {
			Graphics grfx = pevent.Graphics;
			if (Enabled) {
				// mDown draws the button down during a drag even when the subclass says it is not
				// pressed, and Pressed keeps a toggled button down with no mouse involved.
				if (mDown || Pressed)
					mButtonPainter.PaintEnabledDownButton(grfx);
				else // Not pressed.
					mButtonPainter.PaintEnabledUpButton(grfx);
			}
			else { // Not enabled.
				if (mDown || Pressed)
					mButtonPainter.PaintDisabledDownButton(grfx);
				else // Not pressed.
					mButtonPainter.PaintDisabledUpButton(grfx);
			}
		}

		/// <summary>
		/// Responds to a left mouse button press event within the button.
		/// </summary>
		/// <param name="e">A <see cref="System.Windows.Forms.MouseEventArgs"/> that
		/// contains event data.</param>
		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);
			if (e.Button == MouseButtons.Left) {
				// Transparent status.
				if (mButtonPainter.GetPixelAt(e.Location).A == 0 &&
					!mTreatTransparentRegionsAsOpaque) {
					// Transparent here -- fake unpressing button and stop dragging
					// so when mouse moves back over an opaque area, optic buttons
					// don't mysteriously turn down.
					mDown = false;
					mDragging = false;
					Invalidate();
					return;
				}

				// Cursor in opaque region of transparent button.
				mDown = true;
				mDragging = true;
				Invalidate();

				// The flag is cleared on every new press, so a long click from an earlier press
				// cannot suppress this press's click.
				mLongClickEventFired = false;
				// Start is called only if the timer is stopped, so the delay is counted from the
				// first press and is not restarted.
				if (mLongClickTimer != null && !mLongClickTimer.Enabled) {
					mLongClickTimer.Start();
				}
			}
		}

		/// <summary>
		/// Responds to a click event. This override suppresses the standard click
		/// handling; the click is fired from
		/// <see cref="BRIVONOR.Lib.Gui.Button.OnMouseUp"/> instead.
		/// </summary>
		/// <param name="e">A <see cref="System.EventArgs"/> that contains the
		/// event data.</param>
		protected override void OnClick(EventArgs e) {
			// Button has its own custom behavior for a click in OnMouseUp.
		}

		/// <summary>
		/// Responds to a double click event. This is overridden to 
		/// non-functional because it doesn't work properly. The button is
		/// either drag-over repeatedable, or it's a window-style button so
		/// that both single and double clicks are desired. In window-style,
		/// both single and double clicks are generated.
		/// </summary>
		/// <param name="e">A <see cref="System.EventArgs"/> that
		/// contains the event data.</param>
		protected override void OnDoubleClick(EventArgs e) {
			// Basically turn off the ability for a double click event to get fired
			// for a button. Because as it is *now* (as of 2008-10-19), an initial
			// single click will make the painting show button-up, and so the second
			// rapid click won't be detected as a double click. Better to have no
			// double click events for the button than to have a button that
			// doesn't paint itself correctly when receiving double clicks.
		}

		/// <summary>
		/// Responds to a mouse button release within the button.
		/// </summary>
		/// <param name="e">A <see cref="System.Windows.Forms.MouseEventArgs"/>
		/// that contains event data.</param>
		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);
			// Click doesn't seem to happen when pressing a button, dragging out,
			// and then releasing. So handle the mouse-up event and fire the
			// click event ourselves if it seems appropriate.

			if (ClientRectangle.Contains(e.Location)) { // Released over the button.
				if ((e.Button & MouseButtons.Left) != 0) { // Left button released.
					// A release only counts if the press began on the button or a long click
					// already fired; a press that began elsewhere and was dragged in is ignored.
					if (mDragging || mLongClickEventFired) {
						// Button released over button after dragging in or after long click.

						// If this is a transparent image button it may be released over a
						// transparent part of the image. Disallow that.
						Color c = mButtonPainter.GetPixelAt(e.Location);
						if (c.A == 0 && !mTreatTransparentRegionsAsOpaque) {
							// Transparent here. Set it so the button doesn't maintain
							// a depressed state.
							if (mLongClickTimer != null && mLongClickTimer.Enabled) {
								mLongClickTimer.Stop();
							}
							mDown = false;
							mDragging = false;
							Invalidate();
							return;
						}

						// Not transparent or transparent allowed. Button released
						// down over button.
						if (mLongClickTimer != null && mLongClickTimer.Enabled) {
							mLongClickTimer.Stop();
						}
						// When a long click has fired, the normal click is not raised, so the
						// release after a hold produces one event, not two.
						if (!mLongClickEventFired) base.OnClick(EventArgs.Empty);
						mDown = false;
						mDragging = false;
						Invalidate();
						return;
					}

					// Left button released over button, but not dragged in. Do nothing.
				}
			}
		}

		/// <summary>
		/// Responds to mouse movement over the button.
		/// </summary>
		/// <param name="e">A <see cref="System.Windows.Forms.MouseEventArgs"/>
		/// that contains event data.</param>
		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			// Leaving the client area pauses the timer and draws the button up, but mDragging
			// stays set, so moving back over the button draws it down again.
			if (!ClientRectangle.Contains(e.Location)) { // Mouse not over button.
				if (mLongClickTimer != null && mLongClickTimer.Enabled) {
					// Disabling the timer stops it, so a long click fires only after an unbroken
					// hold of the full delay over opaque pixels.
					mLongClickTimer.Enabled = false;
				}
				mDown = false;
				Invalidate();
				return;
			}

			// Button is down.
			if ((e.Button & MouseButtons.Left) != 0 && mDragging) { // Dragging on button.
				// Transparent status.
				Color c = mButtonPainter.GetPixelAt(e.Location);
				if (c.A == 0 && !mTreatTransparentRegionsAsOpaque) {
					// Transparent here.
					if (mLongClickTimer != null && mLongClickTimer.Enabled) {
						mLongClickTimer.Enabled = false;
					}
					mDown = false;
					Invalidate();
					return;
				}

				// Opaque here.
				if (mLongClickTimer != null && !mLongClickTimer.Enabled) {
					// The timer is started again from zero when the cursor comes back over an
					// opaque area, so the hold time must be met all over again.
					mLongClickTimer.Enabled = true;
				}
				mDown = true;
				Invalidate();
				return;
			}
		}

		protected override void OnMouseLeave(EventArgs e) {
			if (mLongClickTimer != null && mLongClickTimer.Enabled) mLongClickTimer.Stop();
			mDown = false;
			Invalidate();
			base.OnMouseLeave(e);
		}

		protected override void OnMouseEnter(EventArgs e) {
			// If the left button is already held when the cursor enters, this counts as dragging
			// in, and the button goes down on the next move.
			mDragging = (Control.MouseButtons & MouseButtons.Left) != 0;
			base.OnMouseEnter(e);
		}

		/// <summary>
		/// Responds to a timer <see cref="System.Windows.Forms.Timer.Tick"/> event to
		/// signal a long click.
		/// </summary>
		protected virtual void OnLongClickTimerTick() {
			// Tick can still arrive after the timer was disabled, so the event fires only if the
			// timer is still running; it fires at most once per hold.
			if (mLongClickTimer.Enabled) {
				mLongClickTimer.Enabled = false;
				OnLongClick(EventArgs.Empty);
				mLongClickEventFired = true;
				// Clearing mDragging stops later moves from drawing the button down again; the
				// release is still accepted because the long click flag is set.
				mDragging = false; // To make button up when mouse released.
			}
		}

		/// <summary>
		/// Fires the long click delay changed event.
		/// </summary>
		/// <param name="e">A <see cref="System.EventArgs"/> that contains the event data.</param>
		protected virtual void OnLongClickDelayChanged(EventArgs e) {
			if (LongClickDelayChanged != null) LongClickDelayChanged(this, e);
		}

		/// <summary>
		/// Fires the long click event.
		/// </summary>
		/// <param name="e">A <see cref="System.EventArgs"/>
		/// that contains the event data.</param>
		protected virtual void OnLongClick(EventArgs e) {
			if (LongClick != null) LongClick(this, e);
		}
		#endregion
	}
}
