#region Using directives

using System;
using System.Windows.Forms;
using System.Drawing;

using BRIVONOR.Lib.Gui.Localization;
using BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard;

#endregion

namespace BRIVONOR.Lib.Gui
{
   /// <summary>
   /// A dialog block that wraps a standard control object.
   /// </summary>
   public class StandardControlWrapper : DialogBlock
   {
      // Auto size
      private bool mAutoSize;
      // Zero size if non-visible
      private bool mZeroSizeIfNotVisible;
      // Minimal width
      private int mMinWidth;
      // Minimal height
      private int mMinHeight;
      // Maximum minimal width in use with AutoSize.
      private int mMaxAutoMinWidth;
      // Maximum minimal height in use with AutoSize.
      private int mMaxAutoMinHeight;
      // Variability with horizontal extension.
      private float mVariableWidth;
      // Variability with vertical extension.
      private float mVariableHeight;
      // Control of this wrapper.
      private Control mControl;
      // The font.
      private Font mFont;
      // Language dependent text.
      private string mKeyText;
      // Whether mSoftKeyboard is used.
      private bool mUseSoftKeyboard;
      // An alternative soft keyboard. Used if and only if not null.
      private BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard.IKeyboardForm mSoftKeyboard;
      // Caption text of soft keyboard
      private string mSoftKeyboardCaptionText;
      // Caption language dependent text of sofr keyboard.
      private string mSoftKeyboardCaptionKeyText;


      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="control">A control to be wrapped in this block.</param>
      public StandardControlWrapper(Control control) :
         this(control, 0, 0, 0, 0)
      {
      }

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="control">A control to be wrapped in this block.</param>
      /// <param name="minWidth">Minimal width.</param>
      /// <param name="minHeight">Minimal height.</param>
      public StandardControlWrapper(Control control, int minWidth, int minHeight) : 
         this(control, minWidth, minHeight, 0, 0)
      {
      }

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="control">A control to be wrapped in this block.</param>
      /// <param name="minWidth">Minimal width.</param>
      /// <param name="minHeight">Minimal height.</param>
      /// <param name="varWidth">Variability with horizontal extension.</param>
      /// <param name="varHeight">Variability with vertical extension.</param>
      public StandardControlWrapper(Control control, int minWidth, int minHeight, float varWidth, float varHeight)
      {
         if (control == null)
         {
            throw new ArgumentNullException("control");
         }
         this.mControl = control;
         this.mMinWidth = minWidth;
         this.mMinHeight = minHeight;
         this.mVariableWidth = varWidth;
         this.mVariableHeight = varHeight;
         // The control's Tag is pointed back at this wrapper so code holding only the control can
         // reach its block. Any earlier Tag value is overwritten.
         this.mControl.Tag = this;

         // AutoSize must not be set in form element directly. That would results in 
         // an overlapping of the Form's and the StandardControlWrapper's auto layout mechanism
         this.mControl.AutoSize = false;
         // Buttons are set to GrowAndShrink so that GetPreferredSize reports their content size
         // instead of never dropping below their current size.
         if (control is System.Windows.Forms.Button)
         {
            (control as System.Windows.Forms.Button).AutoSizeMode = AutoSizeMode.GrowAndShrink;
         }

         // Set useKeyboard to true by default, in case of the wrapped control is a TextBox
         if (control is TextBox)
         {
            this.mUseSoftKeyboard = true;
         }

         // Check whether auto size shall be used. Might be changed by using Width and Height property.
         this.AutoSize = (minWidth == 0) && (varWidth == 0) && (minHeight == 0) && (varHeight == 0);

         // The wrapper subscribes only if a language instance exists at construction time. An
         // instance assigned later does not update this wrapper's text.
         if (DialogControl.LanguageInstance != null)
         {
            DialogControl.LanguageInstance.LanguageChanged += Language_Changed;
            this.mControl.Disposed += delegate
            {
               if (DialogControl.LanguageInstance != null)
               {
                  DialogControl.LanguageInstance.LanguageChanged -= Language_Changed;
               }
            };
         }

         this.mControl.MouseDown += Control_MouseDown;
         this.mControl.AutoSizeChanged += Control_AutoSizeChanged;
         this.mControl.TextChanged += Control_TextChanged;
         this.mControl.FontChanged += Control_LayoutBasisChanged;
         this.mControl.PaddingChanged += Control_LayoutBasisChanged;
         this.mControl.StyleChanged += Control_LayoutBasisChanged;
      }
      
      #region Properties

      /// <summary>
      /// Gets or sets whether the last arranged width and height shall be kept as minima
      /// during layouting.
      /// </summary>
      public override bool AutoSize
      {
         get
         {
            return mAutoSize;
         }
         set
         {
            if (mAutoSize != value)
            {
               mAutoSize = value;
               InvalidateLayout();
            }
         }
      }

      /// <summary>
      /// Gets or sets whether the next siblings' sizes depend on the visibility of this block.
      /// </summary>
      public bool ZeroSizeIfNotVisible
      {
         get
         {
            return mZeroSizeIfNotVisible;
         }
         set
         {
            if (mZeroSizeIfNotVisible != value)
            {
               mZeroSizeIfNotVisible = value;
               InvalidateLayout();
            }
         }
      }

      /// <summary>
      /// Gets or sets visibility of underlying control.
      /// Note that setting this to false still takes up the whole
      /// space of the control if <see cref="ZeroSizeIfNotVisible"/> is not <see langword="true"/>.
      /// </summary>
      public bool Visible
      {
         get
         {
            return mControl.Visible;
         }
         set
         {
            mControl.Visible = value;
         }
      }


      /// <summary>
      /// Gets or sets the minimal width.
      /// </summary>
      public override int MinWidth
      {
         get 
         { 
            return mMinWidth; 
         }  
         set 
         {
            if (mMinWidth != value)
            {
               mMinWidth = value;
               InvalidateLayout();
            }
         }
      }

      /// <summary>
      /// Gets or sets the minimal height.
      /// </summary>
      public override int MinHeight
      {
         get 
         { 
            return mMinHeight; 
         }  
         set 
         {
            if (mMinHeight != value)
            {
               mMinHeight = value;
               InvalidateLayout();
            }
         }
      }

      /// <summary>
      /// Maximum minimal width. If zero no maximum is set.
      /// </summary>
      public int MaxAutoMinWidth
      {
         get
         {
            return mMaxAutoMinWidth;
         }
         set
         {
            if (mMaxAutoMinWidth != value)
            {
               mMaxAutoMinWidth = value;
               InvalidateLayout();
            }
         }
      }

      /// <summary>
      /// Maximum minimal height. If zero no maximum is set.
      /// </summary>
      public int MaxAutoMinHeight
      {
         get
         {
            return mMaxAutoMinHeight;
         }
         set
         {
            if (mMaxAutoMinHeight != value)
            {
               mMaxAutoMinHeight = value;
               InvalidateLayout();
            }
         }
      }

      #endregion
      
      #region Methods

      /// <summary>
      /// Gets the minimal width within context of the whole dialog consideration scale factors.
      /// </summary>
      /// <returns></returns>
      public override int GetActualMinWidth()
      {
         // This check comes before the cache, so a hidden zero-size block reports 0 even when a
         // nonzero width is cached.
         if (!this.Visible && this.ZeroSizeIfNotVisible)
         {
            return 0;
         }

         // A cached value of -1 means the width has not been computed yet.
         if (CachedMinWidth != -1)
         {
            return CachedMinWidth;
         }

         int actualMinWidth;
         int scaledMinWidth = this.Scale(mMinWidth);
         if (AutoSize)
         {
            // The preferred size is measured unconstrained. The scaled MinWidth then acts as a
            // floor, and MaxAutoMinWidth as a ceiling applied last, so the ceiling wins. Example
            // at scale 1.5: preferred 120, MinWidth 50 gives 75, MaxAutoMinWidth 60 gives 90,
            // result 90.
            actualMinWidth = mControl.GetPreferredSize(Size.Empty).Width;
            if (scaledMinWidth > actualMinWidth)
            {
               actualMinWidth = scaledMinWidth;
            }
            if (this.MaxAutoMinWidth > 0)
            {
               actualMinWidth = Math.Min(actualMinWidth, this.Scale(this.MaxAutoMinWidth));
            }
         }
         else
         {
            // Without AutoSize the control's content is ignored and only the scaled minimum
            // counts.
            actualMinWidth = scaledMinWidth;
         }

         CachedMinWidth = actualMinWidth;
         
         return actualMinWidth;
      }

      /// <summary>
      /// Gets the minimal height within context of the whole dialog consideration scale factors.
      /// </summary>
      /// <returns></returns>
      public override int GetActualMinHeight()
      {
         if (!this.Visible && this.ZeroSizeIfNotVisible)
         {
            return 0;
         }

         if (CachedMinHeight != -1)
         {
            return CachedMinHeight;
         }

         int actualMinHeight;
         int scaledMinHeight = this.Scale(mMinHeight);
         if (AutoSize)
         {
            // Same floor-then-ceiling order as for the width.
            actualMinHeight = mControl.GetPreferredSize(Size.Empty).Height;
            if (scaledMinHeight > actualMinHeight)
            {
               actualMinHeight = scaledMinHeight;
            }
            if (this.MaxAutoMinHeight > 0)
            {
               actualMinHeight = Math.Min(actualMinHeight, this.Scale(this.MaxAutoMinHeight));
            }
         }
         else
         {
            actualMinHeight = scaledMinHeight;
         }

         CachedMinHeight = actualMinHeight;

         return actualMinHeight;
      }

      /// <summary>
      /// Gets or sets variability with horizontal extension.
      /// </summary>
      public override float VariableWidth
      {
         get
         {
            // A hidden zero-size block claims no share of the extra space.
            if (!this.Visible && this.ZeroSizeIfNotVisible)
            {
               return 0;
            }

            return this.mVariableWidth;
         }
         set
         {
            if (mVariableWidth != value)
            {
               mVariableWidth = value;
               InvalidateLayout();
            }
         }
      }

      /// <summary>
      /// Gets or sets variability with vertical extension.
      /// </summary>
      public override float VariableHeight
      {
         get
         {
            if (!this.Visible && this.ZeroSizeIfNotVisible)
            {
               return 0;
            }

            return this.mVariableHeight;
         }
         set
         {
            if (mVariableHeight != value)
            {
               mVariableHeight = value;
               InvalidateLayout();
            }
         }
      }

      /// <summary>
      /// Gets the control of this wrapper.
      /// </summary>
      public Control Control
      {
         get
         {
            return mControl;
         }
      }

      /// <summary>
      /// Gets called whenever the block is installed in a container control or
      /// removed from a container control.
      /// </summary>
      /// <param name="parentControl"></param>
      public override void OnParentControlChanged(DialogControl parentControl)
      {
         //  Set parent
         this.mControl.Parent = parentControl;
         // Scaling happens only once the block is attached, because UpdateScaledFont needs a
         // parent to read the factor from.
         if (parentControl != null)
         {
            this.OnScaleChanged();
         }
      }

      /// <summary>
      /// Gets called when the list of activated parameters' values was changed.
      /// </summary>
      public override void OnScaleChanged()
      {
         // The font is updated first, then direct children that are DialogControls are rescaled.
         this.UpdateScaledFont();
         
         base.OnScaleChanged();

         // Scale underlying control tree
         foreach (Control child in this.mControl.Controls)
         {
            // Only direct children of type DialogControl are reached. Plain controls nested deeper
            // are not visited by this loop.
            DialogControl di = child as DialogControl;
            if (di != null)
            {
               di.OnScaleChanged();
            }
         }
      }

      /// <summary>
      /// Updates the scaled font.
      /// </summary>
      private void UpdateScaledFont()
      {
         DialogControl p = this.ParentControl;
         if (p == null)
         {
            return;
         }

         float factor = p.ScaleFactor;
         // At factor 1 the stored font is applied unscaled. With no stored font the parent's font
         // is taken below at factor 1, so a font scaled earlier does not stay.
         if (factor == 1.0f && this.mFont != null)
         {
            this.mControl.Font = this.mFont;
         }
         else
         {
            // The base is the stored font or the parent's font, never the control's current font,
            // so repeated calls do not compound. Example: factor 1.25 on 8 pt gives 10 pt.
            Font f = (this.mFont != null) ? this.mFont : p.Font;
            float sz = factor * f.Size;
            // Skipping an equal size avoids creating a Font and raising FontChanged, which would
            // invalidate layout again.
            if (this.mControl.Font.Size != sz)
            {
               this.mControl.Font = new Font(f.FontFamily, sz, f.Style, f.Unit, f.GdiCharSet, f.GdiVerticalFont);
            }
         }
      }

      /// <summary>
      /// If set, the font of this wrapper is scaled irrespective of the font property of the 
      /// underlying control.
      /// </summary>
      public Font Font
      {
         get
         {
            return this.mFont;
         }
         set
         {
            if (!value.Equals(this.mFont))
            {
               // Setting the control's font to null lets it fall back to its ambient font before
               // UpdateScaledFont applies the new one. Without a parent it stays ambient.
               this.mControl.Font = null;
               this.mFont = value;
               this.UpdateScaledFont();
               this.InvalidateLayout();
            }
         }
      }
   
      /// <summary>
      /// Resets the font.
      /// </summary>
      public void ResetFont()
      {
         this.mFont = null;
         // After the reset the control shows its ambient font, unless UpdateScaledFont rescales it
         // because the factor is not 1.
         this.mControl.ResetFont();
         UpdateScaledFont();
         this.InvalidateLayout();
      }

      /// <summary>
      /// Implementation of block layouting.
      /// </summary>
      public override void OnLayouting(Rectangle bounds)
      {
         // Defensive setting
         this.mControl.AutoSize = false;

         base.OnLayouting(bounds);
         // The bounds are assigned after the base layout step.
         this.mControl.Bounds = bounds;
      }

      /// <summary>
      /// Indicates boundaries suitable for debugging purpose. 
      /// This gets called after boundaries have been determined.
      /// </summary>
      /// <param name="graphics"></param>
      public override void OnDebugPaint(Graphics graphics)
      {
         this.mControl.BackColor = Color.RosyBrown;
      }
      
      /// <summary>
      /// Gets called when the wrapped control changes its auto size flag. Must not happen.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void Control_AutoSizeChanged(object sender, EventArgs e)
      {
         // Throwing here makes any attempt to enable AutoSize on the wrapped control fail at the
         // assignment itself.
         if (mControl.AutoSize)
         {
            throw new InvalidOperationException("AutoSize of control must be off. Use AutoSize of the StandardControlWrapper instead.");
         }
      }

      /// <summary>
      /// Gets called when text of the control changes.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void Control_TextChanged(object sender, EventArgs e)
      {
         // Text affects the size only when it is measured, that is under AutoSize.
         if (this.AutoSize)
         {
            this.InvalidateLayout();
         }
      }

      /// <summary>
      /// Gets called when the fonts and anything else that might influence layout basis changes.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void Control_LayoutBasisChanged(object sender, EventArgs e)
      {
         this.InvalidateLayout();
      }

      #endregion

      #region Language dependency

      /// <summary>
      /// Gets or sets a key text.
      /// </summary>
      public virtual string KeyText
      {
         get
         {
            return mKeyText;
         }
         set
         {
            if (mKeyText != value)
            {
               mKeyText = value;

               // Set Control.Text propoerty. Bind occurs later in Language_Changed.
               if (mKeyText != null)
               {
                  // Text is translated immediately and refreshed later by Language_Changed. A null
                  // key leaves the current Text untouched.
                  this.mControl.Text = this.GetTranslation(mKeyText);
               }
            }
         }
      }

      /// <summary>
      /// Gets translation by referring to global LanguageInstance.
      /// </summary>
      /// <param name="text"></param>
      /// <returns></returns>
      private string GetTranslation(string text)
      {
         if (DialogControl.LanguageInstance == null)
         {
            return text;
         }
         else
         {
            return DialogControl.LanguageInstance[text];
         }
      }

      /// <summary>
      /// Gets called whenever the language instance changes the acitve language.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void Language_Changed(object sender, LanguageChangedEventArgs e)
      {
         // Controls without a key text keep their literal text across language changes.
         if (mKeyText != null)
         {
            this.mControl.Text = this.GetTranslation(mKeyText);
         }
      }

      #endregion

      #region Soft keyboard related methods.

      /// <summary>
      /// Gets or sets wether this control will uses a soft keyboard. 
      /// </summary>
      public bool UseSoftKeyboard
      {
         get
         {
            return mUseSoftKeyboard;
         }
         set
         {
            mUseSoftKeyboard = value;
         }
      }

      /// <summary>
      /// Gets or sets an individual <see cref="IKeyboardForm"/> instance for this control.
      /// If not set, <see cref="DialogControl.DefaultSoftKeyboard"/> will be applied.
      /// This property should not stored in XML files. 
      /// <remarks>A subclass might allow storage and reconstruction of this property</remarks>
      /// </summary>
      public IKeyboardForm SoftKeyboard
      {
         get
         {
            return mSoftKeyboard;
         }
         set
         {
            mSoftKeyboard = value;
         }
      }

      /// <summary>
      /// Caption text of soft keyboard.
      /// </summary>
      public string SoftKeyboardCaptionText
      {
         get
         {
            return mSoftKeyboardCaptionText;
         }
         set
         {
            mSoftKeyboardCaptionText = value;
         }
      }

      /// <summary>
      /// Language dependent caption text of soft keyboard.
      /// </summary>
      public string SoftKeyboardCaptionKeyText
      {
         get
         {
            return mSoftKeyboardCaptionKeyText;
         }
         set
         {
            mSoftKeyboardCaptionKeyText = value;
         }
      }

      /// <summary>
      /// Gets called when the mouse is pressed down on e.g. a text box.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void Control_MouseDown(object sender, MouseEventArgs e)
      {
         // The keyboard opens only on a left click when both the per-wrapper flag and the global
         // flag are set. A per-wrapper keyboard takes precedence over the default.
         if ((e.Button == MouseButtons.Left) && (UseSoftKeyboard == true) && (DialogControl.UseSoftKeyboard))
         {
            // Soft keyboard availability
            BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard.IKeyboardForm sk =
               this.mSoftKeyboard != null ? 
                  this.mSoftKeyboard : DialogControl.DefaultSoftKeyboard;

            if (sk != null)
            {
               // Set caption text
               if (this.mSoftKeyboardCaptionKeyText != null)
               {
                  // A caption key text takes precedence over the plain caption text.
                  sk.CaptionText = this.GetTranslation(this.mSoftKeyboardCaptionKeyText);
               }
               else
               {
                  sk.CaptionText = mSoftKeyboardCaptionText;
               }

               // Set text to be modified
               sk.InputFieldText = this.mControl.Text;

               // Show soft keyboard
               System.Windows.Forms.DialogResult r = sk.ShowDialog();

               // Check result
               if (r == DialogResult.OK)
               {
                  // Apply new value
                  this.mControl.Text = sk.InputFieldText;
               }
            }
         }
      }

      #endregion
   }
   
}
