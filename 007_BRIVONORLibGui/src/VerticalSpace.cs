using System;

namespace BRIVONOR.Lib.Gui
{
	/// <summary>
	/// This dialog block provides vertical space with a given height.
	/// </summary>
	public class VerticalSpace : DialogBlock
	{
		#region Fields

		/// <summary>
		/// Unscaled minimum height in pixels. GetActualMinHeight applies the dialog scale.
		/// </summary>
		private int mMinHeight;
		/// <summary>
		/// Share used to distribute extra height when the area is taller than the minimum.
		/// </summary>
		private float mVariableHeight;

		#endregion

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="VerticalSpace"/> class.
		/// </summary>
		public VerticalSpace()
		  : this(0, 0F)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VerticalSpace"/> class with a fixed height.
		/// </summary>
		/// <param name="minHeight">Minimum height.</param>
		public VerticalSpace(int minHeight)
		  : this(minHeight, 0F)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VerticalSpace"/> class.
		/// </summary>
		/// <param name="minHeight">Minimum height.</param>
		/// <param name="varHeight">Variable height.</param>
		public VerticalSpace(int minHeight, float varHeight)
		{
			// The default constructor passes 0 and 0F, giving a block with no height that takes no
			// extra space.
			mMinHeight = minHeight;
			mVariableHeight = varHeight;
		}

		#endregion

		#region Class properties

		/// <summary>
		/// Specifies whether the parent dialog resizes this block's size automatically to fit the contents.
		/// When this property is set to false, the parent dialog couldn't resize this block's size.
		/// Vertical spaces do not support auto sizing. Therefore this propert always countains false.
		/// </summary>
		/// <value>False.</value>
		public override bool AutoSize
		{
			get
			{
				// Always false; the setter ignores values so the parent dialog never auto-sizes
				// this block.
				return false;
			}
			set
			{
				// Nothing to do
			}
		}

		/// <summary>
		/// Gets or sets the minimum width in pixels.
		/// </summary>
		/// <value>Zero.</value>
		public override int MinWidth
		{
			get
			{
				return 0;
			}
			set
			{
				// A vertical space has no width of its own, so any write is rejected rather than
				// silently ignored.
				throw new NotSupportedException("Vertical dialog space has no width.");
			}
		}

		/// <summary>
		/// Gets or sets the minimal height in pixels.
		/// </summary>
		/// <value>The minimum height in pixels.</value>
		public override int MinHeight
		{
			get
			{
				return mMinHeight;
			}
			set
			{
				// Invalidates only on a real change to avoid needless layout passes.
				if (mMinHeight != value)
				{
					mMinHeight = value;
					InvalidateLayout();
				}
			}
		}

		/// <summary>
		/// Gets the actual scaled minimal width relating to the scale factor of the dialog (read only).
		/// </summary>
		/// <returns>The actual minimal width of the dialog.</returns>
		public override int GetActualMinWidth()
		{
			return 0;
		}

		/// <summary>
		/// Gets the actual minimal height in pixels (read only).
		/// </summary>
		/// <returns>The minimal height in pixels.</returns>
		public override int GetActualMinHeight()
		{
			// Scaled so the gap keeps its proportion to scaled controls.
			return Scale(mMinHeight);
		}

		/// <summary>
		/// Gets or sets the variable width which is used to proportionate the width of this dialog
		/// control if the area is bigger than this control.
		/// </summary>
		/// <value>Returns always 1.</value>
		public override float VariableWidth
		{
			get
			{
				// Fixed at 1 and read-only; setting it throws.
				return 1;
			}
			set
			{
				throw new NotSupportedException("Vertical dialog space has no width.");
			}
		}

		/// <summary>
		/// Gets or sets the variable height which is used to proportionate the height of this dialog
		/// control if the area is bigger than this control.
		/// </summary>
		/// <value>The variable height in pixels.</value>
		public override float VariableHeight
		{
			get
			{
				return mVariableHeight;
			}
			set
			{
				// Same change check as MinHeight; layout is invalidated only when the value
				// differs.
				if (mVariableHeight != value)
				{
					mVariableHeight = value;
					InvalidateLayout();
				}
			}
		}

		#endregion

		#region Class methods

		/// <summary>
		/// Gets called when the parent dialog was changed.
		/// </summary>
		/// <param name="parentControl">Parent dialog.</param>
		public override void OnParentControlChanged(DialogControl parentControl)
		{
		}

		#endregion
	}
}
