using System;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using BRIVONOR.Lib.Gui.Styles;

namespace BRIVONOR.Lib.Gui
{
	/// <summary>
	/// Paints two vertical lines and the product name box.
	/// </summary>
	public class ProductNameControl : DialogControl
	{
	    #region Fields
		private int mFirstLineWidth;
		private int mSecondLineWidth;
		private int mProductNameBoxOverlap;
		private int mProductNameBoxHeight;
		private int mDistanceFromTop;
		private Brush mFirstLineBrush;
		private Brush mSecondLineBrush;	
		private Brush mOwnFirstLineBrush;
		private Brush mOwnSecondLineBrush;
		private static PrivateFontCollection sPfc;
		private static FontFamily sFontFamily;
		private static Font sFont;
		#endregion
		
		#region Construction
		/// <summary>
		/// The product-name font is embedded in the assembly and loaded once for all instances.
		/// </summary>
		static ProductNameControl()
		{
			sPfc = new PrivateFontCollection();

			// A missing resource returns null, and the type then fails to initialise.
			System.IO.Stream fontStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("BRIVONOR.Lib.Gui.Controls.ProductNameControl.FRBI____.TTF");

			System.IntPtr data = Marshal.AllocCoTaskMem((int)fontStream.Length);
			Byte[] fontdata = new Byte[fontStream.Length];
			// A single Read call is assumed to return the whole stream.
			fontStream.Read(fontdata,0,(int)fontStream.Length);
			Marshal.Copy(fontdata, 0, data, (int)fontStream.Length);
			sPfc.AddMemoryFont(data, (int)fontStream.Length);

			fontStream.Close();
			// The unmanaged buffer must stay alive as long as the font collection uses it,
			// so it is freed only when the process exits.
			AppDomain.CurrentDomain.ProcessExit += delegate { Marshal.FreeCoTaskMem(data); };

			sFontFamily = sPfc.Families[0];
			// The size is fixed at 30 pixels, so it does not follow the system DPI setting.
			sFont = new Font(sFontFamily, 30, FontStyle.Italic, GraphicsUnit.Pixel);			
		}

		/// <summary>
		/// Initializes a new instance of the ProductNameControl class.
		/// </summary>
		public ProductNameControl()
		{
			FirstLineWidth = 52;
			SecondLineWidth = 21;
			ProductNameBoxOverlap = 26;
			DistanceFromTop = 75;
			ProductNameBoxHeight = 276;

			mOwnFirstLineBrush = new SolidBrush(BRIVONORColor.BRIVONORRed);
			mOwnSecondLineBrush = new SolidBrush(BRIVONORColor.Black);
			mFirstLineBrush = mOwnFirstLineBrush;
			mSecondLineBrush = mOwnSecondLineBrush;
			Font = sFont;

			// The setters call InvalidateLayout during construction, before the brushes exist.
			BorderWidth = 0;
		}
		#endregion
		#region UI Initialization
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ProuctNameControl
			// 
			this.Name = "ProductNameControl";
			this.ResumeLayout(false);

		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Only the brushes created by this control are disposed;
				// brushes passed in from outside stay with their owner.
				mOwnFirstLineBrush.Dispose();
				mOwnSecondLineBrush.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Properties
		/// <summary>
		/// Gets and sets the width of the first line.
		/// </summary>
		public int FirstLineWidth
		{
			get
			{
				return mFirstLineWidth;
			}
			set
			{ 
				mFirstLineWidth = value;
				InvalidateLayout();
			}
		}

		/// <summary>
		/// Gets and sets the width of the second line.
		/// </summary>
		public int SecondLineWidth
		{
			get
			{
				return mSecondLineWidth;
			}
			set
			{
				mSecondLineWidth = value;
				InvalidateLayout();
			}
		}

		/// <summary>
		/// Gets and sets the overlap of the productnamebox.
		/// </summary>
		public int ProductNameBoxOverlap
		{
			get
			{
				return mProductNameBoxOverlap;
			}
			set
			{
				mProductNameBoxOverlap = value;
				InvalidateLayout();
			}
		}

		/// <summary>
		/// Gets and sets the distance from the top.
		/// </summary>
		public int DistanceFromTop
		{
			get
			{
				return mDistanceFromTop;
			}
			set
			{
				mDistanceFromTop = value;
				InvalidateLayout();
			}
		}

		/// <summary>
		/// Gets and sets the height of the productnamebox.
		/// </summary>
		public int ProductNameBoxHeight
		{
			get
			{
				return mProductNameBoxHeight;
			}
			set
			{
				mProductNameBoxHeight = value;
				InvalidateLayout();
			}
		}

		/// <summary>
		/// Gets and sets the first line brush.
		/// </summary>
		public Brush FirstLineBrush
		{
			get
			{
				return mFirstLineBrush;
			}
			set
			{
				// The brush being replaced is not disposed here.
				mFirstLineBrush = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets and sets the second line brush.
		/// </summary>
		public Brush SecondLineBrush
		{
			get
			{
				return mSecondLineBrush;
			}
			set
			{
				mSecondLineBrush = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Returns the rectangle, which is build out of the different size properties.
		/// </summary>
		public Rectangle ProductNameBoxRect
		{
			get
			{
				// The box starts ProductNameBoxOverlap to the left of the first line's right edge
				// and spans the second line plus that overlap. With the defaults this gives X 26,
				// Y 75, width 47 and height 276, before scaling.
				return new Rectangle(Scale(FirstLineWidth - ProductNameBoxOverlap), 
					Scale(DistanceFromTop), 
					Scale(SecondLineWidth + ProductNameBoxOverlap), 
					Scale(ProductNameBoxHeight));
			}
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// overrided GetPreferredSize. Decides what size the control should be.
		/// </summary>
		/// <param name="proposedSize">
		/// The proposed size, which is ignored.
		/// </param>
		public override Size GetPreferredSize(Size proposedSize)
		{
			return new Size(Scale(FirstLineWidth + SecondLineWidth), 
				ProductNameBoxRect.Height);
		}
		#endregion
		#region Protected Methods
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics grfx = e.Graphics;
			SmoothingMode oldSmoothingMode = grfx.SmoothingMode;
			grfx.SmoothingMode = SmoothingMode.None;

			// The lines fill the full client height, regardless of the preferred size.
			grfx.FillRectangle(mFirstLineBrush, new Rectangle(0, 0, 				
				Scale(FirstLineWidth), ClientSize.Height));

			grfx.FillRectangle(mSecondLineBrush, new Rectangle(Scale(FirstLineWidth), 0, 
				Scale(SecondLineWidth), ClientSize.Height));
			
			grfx.FillRectangle(mSecondLineBrush, ProductNameBoxRect);

			grfx.SmoothingMode = oldSmoothingMode;
		}
		#endregion
	}
}
