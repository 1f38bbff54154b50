/*
 * Provides a WinForms control base that acts as a leaf in a tree of dialog blocks. It reports
 * minimum sizes built from MinWidth/MinHeight or the preferred size. Those sizes are scaled by a
 * factor taken from the nearest parent DialogControl and cached until InvalidateLayout clears the
 * cache and passes the request up the block chain. A parent block then positions the control
 * through OnLayouting. Process-wide static settings supply text translation, unit-converter
 * notifications and an optional modal soft keyboard. When a border or non-client support is on,
 * WndProc takes over the non-client messages to shrink the client area and paint a border around
 * it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard;
using BRIVONOR.Lib.Win32;
using BRIVONOR.Lib.Gui.Localization;

namespace BRIVONOR.Lib.Gui {
	/// <summary>
	/// A leaf block: AddBlock and RemoveBlock throw, so container blocks must override them.
	/// </summary>
	public class DialogControl : Control, IDialogBlock {

		/// <summary>
		/// Static and shared by every instance; when set, OnPaint turns the background RosyBrown.
		/// </summary>
		static bool sDebugPaint;

		/// <summary>
		/// Static; the soft keyboard opens only when this is true and the instance's
		/// CanUseSoftKeyboard is also true.
		/// </summary>
		static bool sUseSoftKeyboard;
		static IKeyboardForm sDefaultSoftKeyboard;

		/// <summary>
		/// The constructor subscribes to LanguageChanged only if this is set before the control is
		/// created; controls built earlier are never re-translated.
		/// </summary>
		static ILanguage sLanguageInstance;
		static IUnitConverters sUnitConvertersInstance;
		/// <summary>
		/// When true and the control is hidden, both minimum sizes and both variable sizes report
		/// 0.
		/// </summary>
		bool mZeroSizeIfNotVisible;
		bool mAutoSize = true;

		int mMinWidth;
		int mMinHeight;

		/// <summary>
		/// Caps the auto-computed minimum only when greater than 0; 0 means no cap.
		/// </summary>
		int mMaxAutoMinWidth;
		int mMaxAutoMinHeight;

		/// <summary>
		/// -1 marks the cache as stale. GetActualMinWidth/Height fill it, and InvalidateLayout
		/// resets it.
		/// </summary>
		int mChachedMinWidth = -1, mChachedMinHeight = -1;

		float mVariableWidth;
		float mVariableHeight;

		IDialogBlock mParentBlock;

		/// <summary>
		/// 0 means inherit from ParentControl; see ScaleFactor.
		/// </summary>
		float mScaleFactor;
		/// <summary>
		/// Created lazily by ScaledFont and dropped on every scale or font change so it is rebuilt
		/// at the new size.
		/// </summary>
		Font mScaledFont;

		bool mSupressInvalidateLayout;

		DebugBreakCondition mDebugBreakOnLayouting;

		/// <summary>
		/// Stays true until Font is set explicitly. While true and the scale is inherited,
		/// ScaledFont delegates to the parent.
		/// </summary>
		bool mFontAmbient = true;

		/// <summary>
		/// Makes sure Load is raised only on the first time the control becomes visible.
		/// </summary>
		bool mBecameVisible;

		string mKeyText;

		IKeyboardForm mSoftKeyboard;
		string mSoftKeyboardCaptionText;
		string mSoftKeyboardCaptionKeyText;

		bool mNcSupportEnabled;
		/// <summary>
		/// The default of 2 makes SupportsNonClientArea true, so new instances draw a border unless
		/// BorderWidth is set to 0.
		/// </summary>
		int mBorderWidth = 2;
		Color mBorderColor = Color.Black;

		public DialogControl()
			: base() {

			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);

			// Selectable is virtual and read here, so an override runs before the derived
			// constructor body and must not depend on fields it sets.
			SetStyle(ControlStyles.Selectable, this.Selectable);
			this.TabStop = Selectable;

			if(sUnitConvertersInstance != null)
				sUnitConvertersInstance.UnitConvertersChanged += UnitConverters_Changed;

			if(sLanguageInstance != null) {
				sLanguageInstance.LanguageChanged += Language_Changed;
				// Unhooks from the static language instance so a disposed control is no longer
				// re-translated.
				Disposed += delegate {
					if(sLanguageInstance != null)
						sLanguageInstance.LanguageChanged -= Language_Changed;
				};
			}
		}

		public override bool AutoSize {
			get { return mAutoSize; }
			set {
				if(mAutoSize != value) {
					mAutoSize = value;
					OnAutoSizeChanged(EventArgs.Empty);
				}
			}
		}

		public bool ZeroSizeIfNotVisible {
			get { return mZeroSizeIfNotVisible; }
			set {
				if(mZeroSizeIfNotVisible != value) {
					mZeroSizeIfNotVisible = value;
					InvalidateLayout();
				}
			}
		}

		public virtual int MinWidth {
			get { return mMinWidth; }
			set {
				if(mMinWidth != value) {
					mMinWidth = value;
					InvalidateLayout();
				}
			}
		}

		public virtual int MinHeight {
			get { return mMinHeight; }
			set {
				if(mMinHeight != value) {
					mMinHeight = value;
					InvalidateLayout();
				}
			}
		}

		public int MaxAutoMinWidth {
			get { return mMaxAutoMinWidth; }
			set {
				if(mMaxAutoMinWidth != value) {
					mMaxAutoMinWidth = value;
					InvalidateLayout();
				}
			}
		}

		public int MaxAutoMinHeight {
			get { return mMaxAutoMinHeight; }
			set {
				if(mMaxAutoMinHeight != value) {
					mMaxAutoMinHeight = value;
					InvalidateLayout();
				}
			}
		}

		/// <summary>
		/// Returns the hosted block's minimum size including padding.
		/// The width of hosted block mustn't be smaller than this value.
		/// </summary>
		public virtual int GetActualMinWidth() {
			// Checked before the cache, so hiding the control neither reads nor overwrites the
			// cached value.
			if(!Visible && mZeroSizeIfNotVisible) return 0;

			if(ChachedMinWidth != -1) {
				return ChachedMinWidth;
			}

			int actualMinWidth;
			// MinWidth is in unscaled units, for example 50 at ScaleFactor 1.5 becomes 75.
			int minWidth = Scale(mMinWidth);

			if(AutoSize) {
				// Takes the larger of the preferred width and the scaled MinWidth, then applies
				// the cap. At scale 1 with preferred 120, MinWidth 75 and MaxAutoMinWidth 100 the
				// result is 100. The cap can also go below MinWidth.
				actualMinWidth = GetPreferredSize(Size.Empty).Width;
				if(minWidth > actualMinWidth)
					actualMinWidth = minWidth;
				if(MaxAutoMinWidth > 0)
					actualMinWidth = Math.Min(actualMinWidth, Scale(MaxAutoMinWidth));
			}
			else {
				actualMinWidth = minWidth;
			}

			// Stays cached until InvalidateLayout runs, so any change that affects the preferred
			// size must call it.
			ChachedMinWidth = actualMinWidth;

			return actualMinWidth;
		}

		/// <summary>
		/// Returns the hosted block's minimum size including padding.
		/// The height of hosted block mustn't be smaller than this value.
		/// </summary>
		public virtual int GetActualMinHeight() {
			if(!Visible && mZeroSizeIfNotVisible) return 0;

			if(ChachedMinHeight != -1) {
				return ChachedMinHeight;
			}

			int actualMinHeight;
			int minHeight = Scale(mMinHeight);

			if(AutoSize) {
				// Same rules as the width: preferred height, raised to the scaled MinHeight, then
				// capped by MaxAutoMinHeight when that is above 0.
				actualMinHeight = GetPreferredSize(Size.Empty).Height;
				if(minHeight > actualMinHeight)
					actualMinHeight = minHeight;
				if(MaxAutoMinHeight > 0)
					actualMinHeight = Math.Min(actualMinHeight, Scale(MaxAutoMinHeight));
			}
			else {
				actualMinHeight = minHeight;
			}

			ChachedMinHeight = actualMinHeight;

			return actualMinHeight;
		}

		/// <summary>
		/// Protected so derived classes can reset or preset the cache directly.
		/// </summary>
		protected int ChachedMinWidth {
			get { return mChachedMinWidth; }
			set { mChachedMinWidth = value; }
		}

		protected int ChachedMinHeight {
			get { return mChachedMinHeight; }
			set { mChachedMinHeight = value; }
		}

		public virtual float VariableWidth {
			get {
				if(!Visible && mZeroSizeIfNotVisible) return 0;

				return mVariableWidth;
			}
			set {
				if(mVariableWidth != value) {
					mVariableWidth = value;
					InvalidateLayout();
				}
			}
		}

		public virtual float VariableHeight {
			get {
				if(!Visible && mZeroSizeIfNotVisible) return 0;

				return mVariableHeight;
			}
			set {
				if(mVariableHeight != value) {
					mVariableHeight = value;
					InvalidateLayout();
				}
			}
		}

		protected override Size DefaultSize {
			get {
				return new Size(100, 100);
			}
		}

		/// <summary>
		/// Example: width 100 with 10 px padding on each side at scale 2 gives X += 20 and width
		/// 60. A negative result is clamped to 0.
		/// </summary>
		public override Rectangle DisplayRectangle {
			get {
				Rectangle rect = base.DisplayRectangle;
				rect.X += Scale(Padding.Left);
				rect.Y += Scale(Padding.Top);
				rect.Width -= Scale(Padding.Horizontal);
				if(rect.Width < 0)
					rect.Width = 0;
				rect.Height -= Scale(Padding.Vertical);
				if(rect.Height < 0)
					rect.Height = 0;
				return rect;
			}
		}

		public virtual void AddBlock(IDialogBlock block) {
			throw new NotSupportedException("Control does not support adding of child blocks.");
		}

		public virtual void RemoveBlock(IDialogBlock block) {
			throw new NotSupportedException("Control does not support removing of child blocks.");
		}

		/// <summary>
		/// The old block removes this control and the new one adds it. Dock and Anchor are reset so
		/// that only the block layout places the control.
		/// </summary>
		public IDialogBlock ParentBlock {
			get { return mParentBlock; }
			set {
				if(mParentBlock != value) {
					if(mParentBlock != null) mParentBlock.RemoveBlock(this);
					if(value != null) {
						value.AddBlock(this);
						this.Dock = System.Windows.Forms.DockStyle.None;
						this.Anchor = System.Windows.Forms.AnchorStyles.Left | AnchorStyles.Top;
					}
					else {
						this.Parent = null;
					}
					// The parent's AddBlock or RemoveBlock may set ParentBlock themselves,
					// re-entering this setter. In that case the field already holds the new value
					// and the rest is skipped.
					if(mParentBlock == value) {
						// parent block changed itself
						return;
					}
					mParentBlock = value;
					// Parent is cleared first so that ParentControl resolves through the new block
					// chain rather than the old control parent.
					this.Parent = null;
					OnParentControlChanged(ParentControl);
					InvalidateLayout();
				}
			}
		}

		/// <summary>
		/// Gets the parent control. The parent block may be null, so this member is recommended for accessing
		/// the parent control.
		/// </summary>
		public DialogControl ParentControl {
			get {
				// The nearest DialogControl among the WinForms parents wins; the block chain is
				// searched only when there is none.
				for(Control ctl = Parent; ctl != null; ctl = ctl.Parent) {
					DialogControl dialogControl = ctl as DialogControl;
					if(dialogControl != null) {
						return dialogControl;
					}
				}
				if(mParentBlock == null) {
					return null;
				}
				if(mParentBlock is DialogControl) {
					return mParentBlock as DialogControl;
				}
				return mParentBlock.ParentControl;
			}
		}

		public Form ParentForm {
			get {
				// Walks only Parent links; returns null when the control is not inside a Form.
				for(Control ctl = Parent; ctl != null; ctl = ctl.Parent) {
					if(ctl is Form) {
						return ctl as Form;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Called when the parent control changed.
		/// </summary>
		public void OnParentControlChanged(DialogControl parentControl) {
			// The scale is recomputed only for a non-null parent, because ScaleFactor may now be
			// inherited from it.
			Parent = parentControl;
			if(parentControl != null) {
				// force scale factor calculation
				OnScaleChanged();
			}
		}

		/// <summary>
		/// Does not reach child controls itself; derived containers must pass the change on if
		/// their children depend on it.
		/// </summary>
		public virtual void OnScaleChanged() {
			mScaledFont = null;

			if(this.Created) InvalidateNonClientArea();

			InvalidateLayout();
		}

		public virtual int Scale(float distance) {
			// Convert.ToInt32 rounds ties to even, so 2.5 gives 2. A positive distance is never
			// scaled to 0, so 0.3 at scale 1 gives 1. Zero and negative values are not raised.
			int result = Convert.ToInt32(distance * ScaleFactor);
			if(distance > 0 && result == 0) result = 1;
			return result;
		}

		/// <summary>
		/// Gets or sets the internal scale factor. This value determines how
		/// sizes (such as MinWidth, MinHeight) are scaled.
		/// 0 (default): Use scale factor of container control, or 1 if there is none.
		/// Other values below 0.1 are raised to 0.1.
		/// </summary>
		public float ScaleFactor {
			get {
				// Read on every call and resolved up the ParentControl chain, with no caching.
				if(mScaleFactor != 0f) return mScaleFactor;
				DialogControl parent = ParentControl;
				if(parent != null) return parent.ScaleFactor;
				return 1;
			}
			set {
				if(mScaleFactor != value) {
					mScaleFactor = value;
					// Any nonzero value below 0.1 is raised to 0.1, including negative ones: 0.05
					// and -1 both become 0.1.
					if(mScaleFactor != 0f && mScaleFactor < 0.1f) mScaleFactor = 0.1f;
					OnScaleChanged();
				}
			}
		}

		public override Font Font {
			get {
				return base.Font;
			}
			set {
				// Only a different font marks the font as explicitly set.
				if(!value.Equals(Font)) {
					mFontAmbient = false;
					mScaledFont = null;
					base.Font = value;
					OnScaleChanged();
				}
			}
		}

		public override void ResetFont() {
			// Makes the font ambient again so ScaledFont can again follow the parent.
			mFontAmbient = true;
			mScaledFont = null;
			base.ResetFont();
		}

		public virtual Font ScaledFont {
			get {
				float scaleFactor = ScaleFactor;
				// At scale 1 the plain Font is returned and nothing is cached.
				if(scaleFactor == 1) return Font;
				// An inherited scale other than 1 is only possible when a ParentControl exists,
				// because ScaleFactor returns 1 without one, so this call has a target.
				if(mFontAmbient && mScaleFactor == 0)
					return ParentControl.ScaledFont;
				// Example: an 8 pt font at scale 1.5 becomes 12 pt. The cached font's size is not
				// checked again, so OnScaleChanged or the Font setter must clear it.
				float scaledSize = scaleFactor * this.Font.Size;
				if(mScaledFont == null) {
					Font f = this.Font;
					mScaledFont = new Font(f.FontFamily, scaledSize, f.Style, f.Unit, f.GdiCharSet, f.GdiVerticalFont);
				}
				return mScaledFont;
			}
		}

		public virtual void InvalidateLayout() {
			// While suppressed, neither the parent is told nor the cache cleared; sizes stay stale
			// until a later call.
			if(SupressInvalidateLayout) return;

			// The parent is notified first so every ancestor's cached minimum is discarded along
			// with this one.
			if(mParentBlock != null) {
				// forward request to parent block.
				mParentBlock.InvalidateLayout();
			}

			// cause recalculation of minimum sizes.
			mChachedMinWidth = -1;
			mChachedMinHeight = -1;
		}

		public bool SupressInvalidateLayout {
			get { return mSupressInvalidateLayout; }
			set { mSupressInvalidateLayout = value; }
		}

		/// <summary>
		/// Backing delegate for the Layouting event.
		/// </summary>
		EventHandler<LayoutingEventArgs> Layouted;

		public event EventHandler<LayoutingEventArgs> Layouting {
			add { Layouted = (EventHandler<LayoutingEventArgs>)Delegate.Combine(Layouted, value); }
			remove { Layouted = (EventHandler<LayoutingEventArgs>)Delegate.Remove(Layouted, value); }
		}

		/// <summary>
		///  Called when the control is positioned and sized.
		/// </summary>
		public virtual void OnLayouting(Rectangle bounds) {
			// Subscribers see the new bounds before they are applied. Bounds are set only when the
			// control belongs to a block tree.
			if(Layouted != null) {
				Layouted(this, new LayoutingEventArgs(bounds));
			}

			if(mParentBlock != null) {
				this.Bounds = bounds;
			}
		}

		public DebugBreakCondition DebugBreakOnLayouting {
			get { return mDebugBreakOnLayouting; }
			set { mDebugBreakOnLayouting = value; }
		}

		public static bool DebugPaint {
			get { return sDebugPaint; }
			set { sDebugPaint = value; }
		}

		protected override void OnPaint(PaintEventArgs e) {
			if(sDebugPaint) {
				// Changing BackColor lasts beyond this paint and makes the control paint again.
				BackColor = Color.RosyBrown;
			}
			base.OnPaint(e);
		}

		/// <summary>
		/// Called when content is painted on the specified graphics.
		/// </summary>
		public virtual void OnDebugPaint(Graphics graphics) {
			BackColor = Color.RosyBrown;
		}

		public override string ToString() {
			return DialogBlock.GetDebugString(this) + (string.IsNullOrEmpty(this.Text) ? "" : "  \"" + this.Text + '"');
		}

		protected override void OnResize(EventArgs e) {
			// The non-client area is recalculated only once the window handle exists.
			if(Created)
				InvalidateNonClientArea();

			base.OnResize(e);
		}

		protected override void OnAutoSizeChanged(EventArgs e) {
			InvalidateLayout();
			base.OnAutoSizeChanged(e);
		}

		protected override void OnFontChanged(EventArgs e) {
			InvalidateLayout();
			base.OnFontChanged(e);
		}

		protected override void OnPaddingChanged(EventArgs e) {
			InvalidateLayout();
			base.OnPaddingChanged(e);
		}

		protected override void OnStyleChanged(EventArgs e) {
			InvalidateLayout();
			base.OnStyleChanged(e);
		}

		protected override void OnTextChanged(EventArgs e) {
			// Always repaints, but re-measures only when AutoSize, since the fixed minimums do not
			// depend on the text.
			Invalidate();
			if(AutoSize) {
				InvalidateLayout();
			}
			base.OnTextChanged(e);
		}

		protected override void OnVisibleChanged(EventArgs e) {
			if(Visible) {
				// OnLoad runs once per instance. The non-client area is refreshed every time the
				// control is shown.
				if(!mBecameVisible) {
					OnLoad(EventArgs.Empty);
					mBecameVisible = true;
				}
				InvalidateNonClientArea();
			}
			base.OnVisibleChanged(e);
		}

		EventHandler Loaded;

		/// <summary>
		/// Occurs when the control's visibility changes for the first time.
		/// </summary>
		public event EventHandler Load {
			add { Loaded = (EventHandler)Delegate.Combine(Loaded, value); }
			remove { Loaded = (EventHandler)Delegate.Remove(Loaded, value); }
		}

		protected virtual void OnLoad(EventArgs e) {
			if(Loaded != null) {
				Loaded(this, e);
			}
		}

		/// <summary>
		/// Treats every key except TAB and SHIFT+TAB as an input key, so these two
		/// remain available for navigation.
		/// </summary>
		protected override bool IsInputKey(Keys keyData) {

			// Combinations such as Ctrl+Tab are not listed and so still count as input keys.
			switch(keyData) {

				case Keys.Tab:
				case (Keys.Shift | Keys.Tab):
					return false;

			}
			return true;
		}

		/// <summary>
		/// Gets whether it is allowed to set the keyboard focus on this control.
		/// </summary>
		protected virtual bool Selectable {
			get { return false; }
		}

		protected Control GetFocusedControl(ControlCollection controls) {
			// Depth-first: it returns the first child that has focus, or descends into the first
			// child containing focus. It returns null when none does.
			foreach(Control ctl in controls) {
				if(ctl.Focused)
					return ctl;
				else if(ctl.ContainsFocus)
					return GetFocusedControl(ctl.Controls);
			}
			return null;
		}

		protected Control FocusFirstControl(ControlCollection controls) {
			Control ctl;
			foreach(Control child in controls) {
				// A child that can take focus is selected and its own children are not searched;
				// otherwise its subtree is searched in order.
				if(child.CanFocus) {
					child.Select();
					return child;
				}
				ctl = FocusFirstControl(child.Controls);
				if(ctl != null)
					return ctl;
			}
			return null;
		}

		public virtual string KeyText {
			get { return mKeyText; }
			set {
				if(mKeyText != value) {
					mKeyText = value;
					// Setting null leaves the current Text as it is.
					if(mKeyText != null) {
						this.Text = GetTranslation(mKeyText);
					}
				}
			}
		}

		protected string GetTranslation(string text) {
			// Without a language instance the key itself is used as the text.
			if(LanguageInstance == null) return text;
			return LanguageInstance[text];
		}

		public static ILanguage LanguageInstance {
			get { return sLanguageInstance; }
			set { sLanguageInstance = value; }
		}

		void Language_Changed(object sender, LanguageChangedEventArgs e) {
			OnLanguageChanged(e.Language);
		}

		protected virtual void OnLanguageChanged(string language) {
			// Re-translates only controls whose text came from KeyText.
			if(mKeyText != null) {
				this.Text = GetTranslation(mKeyText);
			}
		}

		public static IUnitConverters UnitConvertersInstance {
			get { return sUnitConvertersInstance; }
			set { sUnitConvertersInstance = value; }
		}

		void UnitConverters_Changed(object sender, EventArgs e) {
			OnUnitConvertersChanged();
		}

		/// <summary>
		/// Called from the static converters' change event; derived classes override it to refresh
		/// values shown in units.
		/// </summary>
		protected virtual void OnUnitConvertersChanged() {
			// nothing here
		}

		public static bool UseSoftKeyboard {
			get { return sUseSoftKeyboard; }
			set { sUseSoftKeyboard = value; }
		}

		protected virtual bool CanUseSoftKeyboard {
			get { return false; }
		}

		public static IKeyboardForm DefaultSoftKeyboard {
			get { return sDefaultSoftKeyboard; }
			set { sDefaultSoftKeyboard = value; }
		}

		public IKeyboardForm SoftKeyboard {
			get { return mSoftKeyboard; }
			set { mSoftKeyboard = value; }
		}

		public string SoftKeyboardCaptionText {
			get { return mSoftKeyboardCaptionText; }
			set { mSoftKeyboardCaptionText = value; }
		}

		public string SoftKeyboardCaptionKeyText {
			get { return mSoftKeyboardCaptionKeyText; }
			set { mSoftKeyboardCaptionKeyText = value; }
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			if(e.Button == MouseButtons.Left) {
				if(CanUseSoftKeyboard && UseSoftKeyboard) {
					// Use soft keyboard
					IKeyboardForm kbform = mSoftKeyboard != null ? mSoftKeyboard : sDefaultSoftKeyboard;
					if(kbform != null) {
						// A caption key, if set, is translated and takes priority over the plain
						// caption text.
						if(mSoftKeyboardCaptionKeyText != null)
							kbform.CaptionText = GetTranslation(mSoftKeyboardCaptionKeyText);
						else
							kbform.CaptionText = mSoftKeyboardCaptionText;
						kbform.InputFieldText = this.Text;
						// Modal; Text is replaced only when the dialog closes with OK, and
						// base.OnMouseDown runs after it closes.
						DialogResult result = kbform.ShowDialog();
						if(result == DialogResult.OK) {
							this.Text = kbform.InputFieldText;
						}
					}
				}
			}
			base.OnMouseDown(e);
		}

		protected bool SupportsNonClientArea {
			// With BorderWidth 0 and support not enabled, WndProc passes every message straight to
			// the base.
			get { return mNcSupportEnabled || mBorderWidth > 0; }
		}

		protected void EnableNonClientAreaSupport(bool enable) {
			mNcSupportEnabled = enable;
			if(Created)
				InvalidateNonClientArea();
		}

		public virtual int BorderWidth {
			get { return mBorderWidth; }
			set {
				if(mBorderWidth != value) {
					mBorderWidth = value;
					// Invalidates layout as well because the border changes the non-client
					// padding.
					InvalidateLayout();
					if(Created)
						InvalidateNonClientArea();
				}
			}
		}

		public virtual Color BorderColor {
			get { return mBorderColor; }
			set {
				if(!mBorderColor.Equals(value)) {
					mBorderColor = value;
					if(Created)
						InvalidateNonClientArea();
				}
			}
		}

		protected override void WndProc(ref Message msg) {

			if(SupportsNonClientArea) {

				switch((WM)msg.Msg) {

					// Consumed without calling the base, so the default non-client activation
					// drawing is skipped.
					case WM.NCACTIVATE:

						// Don't draw blue caption when window inactive 
						// or developer dictates. 
						break;

					case WM.NCCALCSIZE:

						ProcessMessageWmNcCalcSize(ref msg);
						break;

					case WM.NCPAINT:

						ProcessMessageWmNcPaint(ref msg);
						break;

					case WM.NCHITTEST:

						ProcessMessageWmNcHitTest(ref msg);
						break;

					case WM.NCLBUTTONDOWN:

						ProcessMessageWmNcLButtonDown(ref msg);
						break;

					case WM.NCLBUTTONUP:

						ProcessMessageWmNcLButtonUp(ref msg);
						break;

					case WM.NCLBUTTONDBLCLK:

						ProcessMessageWmNcLButtonDblClk(ref msg);
						break;

					default:
						base.WndProc(ref msg);
						break;

				}

			}
			else {

				base.WndProc(ref msg);

			}

		}

		private void ProcessMessageWmNcCalcSize(ref Message msg) {

			// With wParam 0, LParam points to a single RECT holding the proposed window rectangle,
			// which is replaced by the client rectangle.
			if((int)msg.WParam == 0) {
				RECT r = (RECT)Marshal.PtrToStructure(msg.LParam, typeof(RECT));
				Rectangle rect = (Rectangle)r;
				GetClientAreaInWindow(ref rect);
				r = (RECT)rect;
				Marshal.StructureToPtr(r, msg.LParam, true);
				msg.Result = IntPtr.Zero;
			}
			else {
				// Otherwise only the first rectangle of NCCALCSIZE_PARAMS is shrunk to the client
				// area. The other two are written back unchanged.
				NCCALCSIZE_PARAMS ncp = (NCCALCSIZE_PARAMS)Marshal.PtrToStructure(msg.LParam, typeof(NCCALCSIZE_PARAMS));
				Rectangle r1 = ncp.r1.ToRectangle();
				Rectangle r2 = ncp.r2.ToRectangle();
				Rectangle r3 = ncp.r3.ToRectangle();
				GetClientAreaInWindow(ref r1);
				ncp.r1 = (RECT)r1;
				ncp.r2 = (RECT)r2;
				ncp.r3 = (RECT)r3;
				Marshal.StructureToPtr(ncp, msg.LParam, true);
				msg.Result = IntPtr.Zero;
			}
		}

		private void ProcessMessageWmNcPaint(ref Message msg) {
			// cr covers the whole control starting at 0,0; cg is the client part of it that the
			// painting must not touch.
			Rectangle cr = new Rectangle(0, 0, Width, Height), cg;
			RECT r;
			r = new RECT();
			if(!User32.GetWindowRect(Handle, ref r)) {
				System.Diagnostics.Debug.Fail("Unable to get window rectangle!");
				return;
			}
			Rectangle wr = new Rectangle(0, 0, r.Width, r.Height);
			IntPtr hdc = User32.GetWindowDC(Handle);
			// Paints off-screen: the current window image is copied into a compatible bitmap,
			// drawn on there, then copied back in one BitBlt to avoid flicker.
			IntPtr mdc = Gdi32.CreateCompatibleDC(hdc);
			IntPtr hbitmap = Gdi32.CreateCompatibleBitmap(hdc, wr.Width, wr.Height);
			IntPtr holdbitmap = Gdi32.SelectObject(mdc, hbitmap);
			Gdi32.BitBlt(mdc, 0, 0, wr.Width, wr.Height, hdc, 0, 0, TernaryRasterOperations.SRCCOPY);

			// copy rectangles
			cg = cr;
			GetClientAreaInWindow(ref cg);

			using(Graphics gfxcp = Graphics.FromHdc(mdc)) {
				gfxcp.ExcludeClip(cg);

				// effectively draw NC area
				OnNcPaint(gfxcp);
			}

			Gdi32.BitBlt(hdc, 0, 0, wr.Width, wr.Height, mdc, 0, 0, TernaryRasterOperations.SRCCOPY);
			// The old bitmap is selected back before the new one is deleted, and the window DC is
			// released last.
			Gdi32.SelectObject(mdc, holdbitmap);
			Gdi32.DeleteObject(hbitmap);
			Gdi32.DeleteDC(mdc);

			User32.ReleaseDC(Handle, hdc);

			msg.Result = new IntPtr(1);
		}

		private void ProcessMessageWmNcHitTest(ref Message msg) {
			base.WndProc(ref msg);
			// If the base reports HTNOWHERE (0), the point is reported as border (18) so the
			// non-client area still receives the mouse messages handled below.
			if(msg.Result == IntPtr.Zero)
				msg.Result = new IntPtr(18); // HTBORDER
		}

		private void ProcessMessageWmNcLButtonDown(ref Message msg) {
			Point pt = GetNcPosition(msg);
			OnNcLButtonDown(pt);
			msg.Result = IntPtr.Zero;
		}

		private void ProcessMessageWmNcLButtonUp(ref Message msg) {
			Point pt = GetNcPosition(msg);
			OnNcLButtonUp(pt);
			msg.Result = IntPtr.Zero;
		}

		private void ProcessMessageWmNcLButtonDblClk(ref Message msg) {
			Point pt = GetNcPosition(msg);
			OnNcLButtonDblClk(pt);
			msg.Result = IntPtr.Zero;
		}

		protected virtual void OnNcPaint(Graphics grfx) {
			// The clip excludes the client area, so this clears only the non-client area.
			grfx.Clear(BackColor);
			int bw = Scale(BorderWidth);
			if(bw > 0) {
				using(Pen pen = new Pen(mBorderColor, bw)) {
					SmoothingMode oldSM = grfx.SmoothingMode;
					Region oldClip = grfx.Clip;
					// A 1 px border is drawn 1 px smaller so its right and bottom edges stay
					// inside the window. For example, width 100 gives a rectangle of width 99.
					int offs = bw == 1 ? 1 : 0;
					Rectangle rect = new Rectangle(0, 0, Width - offs, Height - offs);
					pen.Alignment = PenAlignment.Inset;
					grfx.SmoothingMode = SmoothingMode.None;
					// The clip is temporarily replaced with an unrestricted region for the border,
					// then restored along with the smoothing mode.
					grfx.Clip = new Region();
					grfx.Clip.MakeInfinite();
					grfx.DrawRectangle(pen, rect);
					grfx.Clip = oldClip;
					grfx.SmoothingMode = oldSM;
				}
			}
		}

		protected virtual void OnNcLButtonDown(Point pt) {
			// Override in derived class
		}

		protected virtual void OnNcLButtonUp(Point pt) {
			// Override in derived class
		}

		protected virtual void OnNcLButtonDblClk(Point pt) {
			// Override in derived class
		}

		protected Point GetNcPosition(Message msg) {
			// LParam holds screen x in the low word and y in the high word. The result is relative
			// to the control's screen origin: screen (300,200) with the control at (250,180) gives
			// (50,20).
			int cx = (int)msg.LParam & 0xFFFF, cy = ((int)msg.LParam >> 16) & 0xFFFF;
			Point nc = Parent != null ? Parent.PointToScreen(Location) : Location;
			return new Point(cx - nc.X, cy - nc.Y);
		}

		protected virtual Padding GetNonClientArea() {
			// Uniform padding equal to the scaled border. Overrides can reserve a different
			// non-client area, which NCCALCSIZE and NCPAINT both use.
			return new Padding(Scale(BorderWidth));
		}

		protected void GetClientAreaInWindow(ref Rectangle rect) {
			Padding pad = GetNonClientArea();
			// Example: window rectangle 0,0,100,50 with padding 2 gives 2,2,96,46. Negative sizes
			// are clamped to 0.
			rect.X += pad.Left;
			rect.Y += pad.Top;
			rect.Width -= pad.Horizontal;
			if(rect.Width < 0) rect.Width = 0;
			rect.Height -= pad.Vertical;
			if(rect.Height < 0) rect.Height = 0;
		}

		protected void InvalidateNonClientArea() {
			if(SupportsNonClientArea) {
				// Resize the control to invoke the WM_NCCALCSIZE message.
				SWP flags = SWP.NOSIZE | SWP.NOMOVE | SWP.NOZORDER | SWP.NOACTIVATE | SWP.NOOWNERZORDER | SWP.NOREPOSITION | SWP.DRAWFRAME;
				// Uses Handle, so callers check Created first. SetWindowPos without moving or
				// resizing makes Windows send WM_NCCALCSIZE and repaint the frame.
				User32.SetWindowPos(Handle, IntPtr.Zero, 0, 0, 0, 0, flags);
			}
		}

		static DialogControl() {
		}
	}

}
