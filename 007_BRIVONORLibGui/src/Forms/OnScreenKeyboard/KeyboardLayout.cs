/*
 * Describes an on-screen keyboard's geometry and styling as an XML-serializable object: caption,
 * input field and remark areas, default key styling, and a list of keys, each an outline polygon
 * with an optional font and colors. FromXml and Save round-trip it through XmlSerializer. Each
 * Color, Font, Rectangle and Point is exposed a second time through an Xml* wrapper property,
 * because the real property carries XmlIgnore. The copy constructor deep-copies the nested layouts
 * and keys, and GetZoomedLayout builds on it to produce a scaled copy. GetSize and GetKeyLayout
 * read the key list to give the overall extent and to look up keys by Id.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Drawing;
using System.Collections.Generic;

using BRIVONOR.Lib.Serialization.Xml;
using BRIVONOR.Lib.Gui.Styles;

namespace BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard
{
	[XmlRoot("KeyboardLayout")]
	public class KeyboardLayout
	{
		#region Operatoren + Initialisierung ======================================================================

		/// <summary>
		/// XmlSerializer calls this parameterless constructor, so sub-layouts absent from the file
		/// keep these defaults instead of being null.
		/// </summary>
		public KeyboardLayout()
		{
			mKeys = new List<KeyLayout>();

			mCaption		= new CaptionLayout();
			mInputField		= new InputFieldLayout();
			mRemark			= new RemarkLayout();
			mKeyDefault		= new KeyDefaultLayout();
		}

		/// <summary>
		/// Deep copy: the nested layouts and each KeyLayout are new objects, so the copy can be
		/// altered, as GetZoomedLayout does, without affecting this instance. The cached background
		/// image and its failure flag are not copied, so the copy loads its own image on first
		/// access. A null key list stays null.
		/// </summary>
		public KeyboardLayout( KeyboardLayout other )
		{
			if ( other == null )
				throw new ArgumentNullException( "other" );

			mName						= other.mName;
			mCaption					= other.mCaption == null ? null : new CaptionLayout( other.mCaption );
			mInputField					= other.mInputField == null ? null : new InputFieldLayout( other.mInputField );
			mRemark						= other.mRemark == null ? null : new RemarkLayout( other.mRemark );
			mKeyDefault					= other.mKeyDefault == null ? null : new KeyDefaultLayout( other.mKeyDefault );

			mBackgroundColor			= other.mBackgroundColor;
			mBackgroundImageFileName	= other.mBackgroundImageFileName;
			mBorderWidthRight			= other.mBorderWidthRight;
			mBorderWidthBottom			= other.mBorderWidthBottom;

			if ( other.mKeys != null )
			{
				mKeys = new List<KeyboardLayout.KeyLayout>();
				foreach ( KeyLayout other_key_layout in other.mKeys )
				{
					mKeys.Add( new KeyLayout( other_key_layout ) );
				}
			}
		}

		/// <summary>
		/// FileMode.Open throws if the file does not exist. The reader prohibits DTDs, so a file
		/// containing one makes reading throw, and it resolves no external resources. The stream is
		/// closed in finally whether or not deserialization throws, and serializer errors reach the
		/// caller.
		/// </summary>
		public static KeyboardLayout FromXml( string filename )
		{
			XmlSerializer ser;
			FileStream    fs;
			KeyboardLayout thiz;

			System.Type typeof_KeyboardLayout = typeof( KeyboardLayout );
			// The extra types tell the serializer about the wrapper types used by the Xml*
			// properties.
			ser = new XmlSerializer( typeof_KeyboardLayout,
				new System.Type[]{ typeof( System.String ),
				                   typeof( KeyDefaultLayout ),
				                   typeof( KeyLayout ),
				                   typeof( List<KeyboardLayout.KeyLayout> ),
				                   typeof( XmlColor ),
				                   typeof( XmlFont ),
				                   typeof( XmlRectangle ),
				                   typeof( XmlPoint ) } );

			fs = new FileStream( filename, FileMode.Open );
			try
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				using ( XmlReader reader = XmlReader.Create( fs, settings ) )
				{
					thiz = (KeyboardLayout) ser.Deserialize( reader );
				}
			}
			finally
			{
				fs.Close();
			}

			return thiz;
		}


		#endregion

		#region (private) Data Members
		private string					mName;

		private CaptionLayout			mCaption;
		
		private InputFieldLayout		mInputField;

		private RemarkLayout			mRemark;

		private KeyDefaultLayout		mKeyDefault;

		private List<KeyLayout>			mKeys;

		private Color					mBackgroundColor;

		private string					mBackgroundImageFileName;

		/// <summary>
		/// Cache filled lazily by BackgroundImage and reset whenever BackgroundImageFileName is
		/// assigned.
		/// </summary>
		private System.Drawing.Image	mBackgroundImage;

		/// <summary>
		/// Set after a failed load, so BackgroundImage stops retrying until the file name is
		/// assigned again.
		/// </summary>
		private bool					mLoadingBackgroundImageFailed;

		/// <summary>
		/// Extra space beyond the keys, added on the right and bottom by GetSize and scaled by
		/// GetZoomedLayout.
		/// </summary>
		private int						mBorderWidthRight;

		private int						mBorderWidthBottom;
		#endregion

		#region Properties ========================================================================================

		[XmlAttribute("name")]
		public string Name
		{
			get { return mName; }
			set { mName = value; }
		}

		[XmlElement("Caption")]
		public CaptionLayout Caption
		{
			get { return mCaption; }
			set { mCaption = value; }
		}

		[XmlElement("InputField")]
		public InputFieldLayout InputField
		{
			get { return mInputField; }
			set { mInputField = value; }
		}

		[XmlElement("Remark")]
		public RemarkLayout Remark
		{
			get { return mRemark; }
			set { mRemark = value; }
		}

		/// <summary>
		/// The serializer ignores this property; XmlBackgroundColor below converts the same field
		/// to and from XmlColor when reading and writing.
		/// </summary>
		[XmlIgnore]
		public Color BackgroundColor
		{
			get { return mBackgroundColor; }
			set { mBackgroundColor = value; }
		}

		[XmlElement("BackgroundColor")]
		public XmlColor XmlBackgroundColor
		{
			get { return new XmlColor( mBackgroundColor ); }
			set { mBackgroundColor = value.ToColor(); }
		}

		[XmlElement("BackgroundImage")]
		public string BackgroundImageFileName
		{
			get { return mBackgroundImageFileName; }

			// Assigning any name, even the current one, drops the cached image and clears the
			// failure flag, so the next BackgroundImage access tries to load again.
			set
			{
				mBackgroundImageFileName = value;
				mLoadingBackgroundImageFailed = false;
				mBackgroundImage = null;
			}
		}

		/// <summary>
		/// Loads the image on first access and caches it. Any exception from Image.FromFile is
		/// swallowed and recorded, after which this returns null without retrying. This property
		/// has only a getter, so XmlSerializer does not write it.
		/// </summary>
		public System.Drawing.Image BackgroundImage
		{
			get
			{
				if ( mBackgroundImage == null && !mLoadingBackgroundImageFailed )
				{
					try
					{
						mBackgroundImage     = null;
						mBackgroundImage = System.Drawing.Image.FromFile( mBackgroundImageFileName );
					}
					catch
					{
						mLoadingBackgroundImageFailed = true;
					}
				}
				
				return mBackgroundImage;
			}
		}

		/// <summary>
		/// Written as the border_right and border_bottom attributes on the root element.
		/// </summary>
		[XmlAttribute("border_right")]
		public int BorderWidthRight
		{
			get { return mBorderWidthRight; }
			set { mBorderWidthRight = value; }
		}

		[XmlAttribute("border_bottom")]
		public int BorderWidthBottom
		{
			get { return mBorderWidthBottom; }
			set { mBorderWidthBottom = value; }
		}

		[XmlElement("KeyDefaults")]
		public KeyDefaultLayout KeyDefaults
		{
			get { return mKeyDefault; }
			set { mKeyDefault = value; }
		}

		[XmlArray("Keys")]
		[XmlArrayItem("Key")]
		public List<KeyLayout> Keys
		{
			get { return mKeys; }
			set { mKeys = value; }
		}
		#endregion

		#region Methode(n) + Funktion(en) =========================================================================
		
		/// <summary>
		/// Returns a scaled deep copy and leaves this instance unchanged. Font sizes are multiplied
		/// by factor; polygon coordinates and border widths are multiplied and then truncated by
		/// the int cast. Example with factor 1.5: point (10, 21) becomes (15, 31), and a border
		/// width of 3 becomes 4. Each key's Rect follows automatically because it is computed from
		/// Poly.
		/// </summary>
		public KeyboardLayout GetZoomedLayout( float factor )
		{
			KeyboardLayout layout = new KeyboardLayout( this );
			if ( layout.mKeyDefault.Font != null )
			{
				// A new Font is created because a Font's size cannot be changed after
				// construction.
				layout.mKeyDefault.Font = new System.Drawing.Font(
					layout.mKeyDefault.Font.FontFamily,
					layout.mKeyDefault.Font.Size * factor,
					layout.mKeyDefault.Font.Style,
					layout.mKeyDefault.Font.Unit );
			}
			else
			{
				layout.mKeyDefault.Font = null;
			}

			foreach ( KeyLayout key_layout in layout.mKeys )
			{
				if ( key_layout.Poly != null )
				{
					Point[] new_points = new System.Drawing.Point[ key_layout.Poly.Length ];
					for ( int i = 0; i < new_points.Length; i++ )
					{
						new_points[i].X = (int)( key_layout.Poly[i].X * factor );
						new_points[i].Y = (int)( key_layout.Poly[i].Y * factor );
					}
					key_layout.Poly = new_points;
				}

				// The copied KeyLayout shares its Font object with the original, so assigning a
				// new one here leaves the original's font size intact.
				if ( key_layout.Font != null )
				{
					key_layout.Font = new System.Drawing.Font(
						key_layout.Font.FontFamily,
						key_layout.Font.Size * factor,
						key_layout.Font.Style,
						key_layout.Font.Unit );
				}
				else
				{
					key_layout.Font = null;
				}
			}

			layout.mBorderWidthRight  = (int)( factor * layout.mBorderWidthRight );
			layout.mBorderWidthBottom = (int)( factor * layout.mBorderWidthBottom );

			return layout;

		}

		
		/// <summary>
		/// Linear search that returns the first key with a matching Id, or null when no key
		/// matches.
		/// </summary>
		public KeyLayout GetKeyLayout( int nKeyId )
		{
			foreach ( KeyLayout key in mKeys )
			{
				if ( key.Id == nKeyId )
					return key;

			}

			return null;
		}

		/// <summary>
		/// Takes the furthest right and bottom edges over all key bounding boxes and adds the right
		/// and bottom borders. Example: keys reaching x 50 and y 60 with borders 5 and 4 give 55 x
		/// 64. With no keys the result is just the border widths; because both maxima start at
		/// zero, negative coordinates cannot shrink the size below that.
		/// </summary>
		public Size GetSize()
		{
			int max_x = 0;
			int max_y = 0;

			foreach ( KeyLayout key_layout in mKeys )
			{
				max_x = Math.Max( max_x, key_layout.Rect.X + key_layout.Rect.Width );
				max_y = Math.Max( max_y, key_layout.Rect.Y + key_layout.Rect.Height );
			}

			max_x += mBorderWidthRight;
			max_y += mBorderWidthBottom;

			return new Size( max_x, max_y );
		}

		/// <summary>
		/// FileMode.Create overwrites an existing file, and the stream is closed even if
		/// serialization throws.
		/// </summary>
		public void Save( string filename )
		{
			XmlSerializer ser;
			FileStream    fs;

			System.Type typeof_KeyboardLayout = typeof( KeyboardLayout );
			ser = new XmlSerializer( typeof_KeyboardLayout,
				new System.Type[]{
				                   typeof( KeyLayout ),
				                   typeof( List<KeyboardLayout.KeyLayout> ) ,
				                   typeof( XmlColor ),
				                   typeof( XmlFont ),
				                   typeof( XmlRectangle ),
				                   typeof( XmlPoint ) } );

			fs = new FileStream( filename, FileMode.Create );
			try
			{
				ser.Serialize( fs, this );
			}
			finally
			{
				fs.Close();
			}
		}

		#endregion

		#region Klasse(n) =========================================================================================

		/// <summary>
		/// Rectangle and font of the input-field area; a file without a Font element keeps the
		/// constructor's default font.
		/// </summary>
		[XmlRoot("InputFieldLayout")]
		public class InputFieldLayout
		{
			public InputFieldLayout()
			{
				mRect  = Rectangle.Empty;
				mFont  = BRIVONORFont.Bold.L;
			}

			/// <summary>
			/// The font is cloned, so the copy holds its own Font object.
			/// </summary>
			public InputFieldLayout( InputFieldLayout other )
			{
				if ( other == null )
					throw new ArgumentNullException( "other" );

				mRect  = other.mRect;
				mFont  = other.mFont == null ? null : (System.Drawing.Font) other.mFont.Clone();
			}

			[XmlIgnore]
			public Rectangle Rect
			{
				get { return mRect; }
				set { mRect = value; }
			}
			[XmlElement("Rect")]
			public XmlRectangle XmlRect
			{
				get { return new XmlRectangle( mRect ); }
				set { mRect = value.ToRectangle(); }
			}
			[XmlIgnore]
			public System.Drawing.Font Font
			{
				get { return mFont; }
				set { mFont = value; }
			}
			[XmlElement("Font")]
			public XmlFont XmlFont
			{
				// A null font produces no Font element, since XmlSerializer omits null values.
				// When the element is absent on reading, this setter is not called, so the
				// constructor's font remains.
				get { return mFont == null ? null : new XmlFont( mFont ); }
				set { mFont = value.ToFont(); }
			}

			Rectangle	mRect;
			System.Drawing.Font	mFont;
		}

		[XmlRoot("RemarkLayout")]
		public class RemarkLayout
		{
			public RemarkLayout()
			{
				mRect         = Rectangle.Empty;
				mFont         = BRIVONORFont.Bold.L;
				mRegularColor = Color.Black;
				mErrorColor   = Color.Red;
			}

			public RemarkLayout( RemarkLayout other )
			{
				if ( other == null )
					throw new ArgumentNullException( "other" );

				mRect         = other.mRect;
				mFont         = other.mFont == null ? null : (System.Drawing.Font) other.mFont.Clone();
				mRegularColor = other.mRegularColor;
				mErrorColor   = other.mErrorColor;
			}

			[XmlIgnore]
			public Rectangle Rect
			{
				get { return mRect; }
				set { mRect = value; }
			}
			[XmlElement("Rect")]
			public XmlRectangle XmlRect
			{
				get { return new XmlRectangle( mRect ); }
				set { mRect = value.ToRectangle(); }
			}
			[XmlIgnore]
			public System.Drawing.Font Font
			{
				get { return mFont; }
				set { mFont = value; }
			}
			[XmlElement("Font")]
			public XmlFont XmlFont
			{
				get { return mFont == null ? null : new XmlFont( mFont ); }
				set { mFont = value.ToFont(); }
			}

			[XmlIgnore]
			public Color RegularColor
			{
				get { return mRegularColor; }
				set { mRegularColor = value; }
			}
			[XmlElement("RegularColor")]
			public XmlColor XmlRegularColor
			{
				get { return new XmlColor( mRegularColor ); }
				set { mRegularColor = value.ToColor(); }
			}
			[XmlIgnore]
			public Color ErrorColor
			{
				get { return mErrorColor; }
				set { mErrorColor = value; }
			}
			[XmlElement("ErrorColor")]
			public XmlColor XmlErrorColor
			{
				get { return new XmlColor( mErrorColor ); }
				set { mErrorColor = value.ToColor(); }
			}

			Rectangle		mRect;
			System.Drawing.Font	mFont;
			Color			mRegularColor;
			Color			mErrorColor;
		}

		/// <summary>
		/// One key: an Id matched by GetKeyLayout, an outline polygon, and an optional font and
		/// colors, where a color left null is written as no element.
		/// </summary>
		[XmlRoot("KeyLayout")]
		public class KeyLayout
		{
			/// <summary>
			/// Leaves Poly null, so Rect reads as Rectangle.Empty until a polygon or rectangle is
			/// set.
			/// </summary>
			public KeyLayout()
			{
				mId = 0;
			}

			public KeyLayout( KeyLayout other )
			{
				if ( other == null )
					throw new ArgumentNullException( "other" );

				mId				= other.mId;
				// Point is a value type, so cloning the array fully copies the polygon; the Font
				// reference, by contrast, is shared with the source.
				mPoly			= other.mPoly == null ? null : (System.Drawing.Point[]) other.mPoly.Clone();
				mFont			= other.mFont;
				mUpBackColor	= other.mUpBackColor;
				mDownBackColor	= other.mDownBackColor;
				mShadowColor1	= other.mShadowColor1;
				mShadowColor2	= other.mShadowColor2;
				mTextColor		= other.mTextColor;
			}

			/// <summary>
			/// Stores the rectangle through the Rect setter, which turns it into a four-corner
			/// polygon.
			/// </summary>
			public KeyLayout( int id, Rectangle rect )
			{
				mId = id;
				Rect = rect;
			}

			public KeyLayout( int id, Point[] poly )
			{
				mId = id;
				mPoly = poly;
			}

			[XmlAttribute("Id")]
			public int Id
			{
				get { return mId; }
				set { mId = value; }
			}

			[XmlIgnore]
			public Point[] Poly
			{
				get { return mPoly; }
				set { mPoly = value; }
			}

			/// <summary>
			/// Converts between Point[] and XmlPoint[] element by element; a null polygon yields
			/// null, so no Poly element is written.
			/// </summary>
			[XmlArray("Poly")]
			public XmlPoint[] XmlPoly
			{
				get
				{
					if ( mPoly != null )
					{
						int len = mPoly.Length;
						XmlPoint[] result = new XmlPoint[len];
						for ( int i = 0; i < len; i++ )
						{
							result[i] = new XmlPoint( mPoly[i] );
						}

						return result;
					}

					return null;
					
				}

				set
				{
					if ( value != null )
					{
						int len = value.Length;
						Point[] result = new Point[len];
						for ( int i = 0; i < len; i++ )
						{
							result[i] = value[i].ToPoint();
						}

						mPoly = result;
					}
					else
					{
						mPoly = null;
					}
				}
			}

			[XmlIgnore]
			public Rectangle Rect
			{
				// Bounding box of the polygon, taken from the minimum and maximum of all points.
				// Example: (10,20), (50,20), (50,60), (10,60) gives X 10, Y 20, width 40 and
				// height 40. A null or empty polygon gives Rectangle.Empty.
				get
				{
					// Kompatibilitts-Code
					if ( mPoly != null && mPoly.Length > 0 )
					{
						int xmin = int.MaxValue, ymin = int.MaxValue;
						int xmax = int.MinValue, ymax = int.MinValue;
						foreach ( Point point in mPoly )
						{
							xmin = Math.Min( xmin, point.X );
							ymin = Math.Min( ymin, point.Y );
							xmax = Math.Max( xmax, point.X );
							ymax = Math.Max( ymax, point.Y );
						}

						return new Rectangle( xmin, ymin, xmax - xmin, ymax - ymin );
					}
					else
					{
						return Rectangle.Empty;
					}
				}

				// Replaces any existing polygon with the rectangle's four corners, clockwise from
				// top-left on screen. For a rectangle with non-negative width and height, reading
				// Rect back returns the same rectangle.
				set
				{
					// Kompatibilittscode
					mPoly = new Point[4];

					mPoly[0].X = value.X;
					mPoly[0].Y = value.Y;

					mPoly[1].X = value.X + value.Width;
					mPoly[1].Y = value.Y;

					mPoly[2].X = value.X + value.Width;
					mPoly[2].Y = value.Y + value.Height;

					mPoly[3].X = value.X;
					mPoly[3].Y = value.Y + value.Height;
				}
			}			

			[XmlIgnore]
			public System.Drawing.Font Font
			{
				get { return mFont; }
				set { mFont = value; }
			}
			[XmlElement("Font")]
			public XmlFont XmlFont
			{
				get { return mFont == null ? null : new XmlFont( mFont ); }
				set { mFont = value.ToFont(); }
			}

			[XmlIgnore]
			public ColorRef UpBackColor
			{
				get { return mUpBackColor; }
				set { mUpBackColor = value; }
			}
			[XmlElement("UpBackColor")]
			public XmlColor XmlUpBackColor
			{
				// Converts the ColorRef to Color for the wrapper and back when reading; a null
				// color writes no element and stays null when the element is absent.
				get { return mUpBackColor == null ? null : new XmlColor( (Color) mUpBackColor ); }
				set { mUpBackColor = (ColorRef) value.ToColor(); }
			}

			[XmlIgnore]
			public ColorRef DownBackColor
			{
				get { return mDownBackColor; }
				set { mDownBackColor = value; }
			}
			[XmlElement("DownBackColor")]
			public XmlColor XmlDownBackColor
			{
				get { return mDownBackColor == null ? null : new XmlColor( (Color) mDownBackColor ); }
				set { mDownBackColor = (ColorRef) value.ToColor(); }
			}

			[XmlIgnore]
			public ColorRef ShadowColor1
			{
				get { return mShadowColor1; }
				set { mShadowColor1 = value; }
			}
			[XmlElement("ShadowColor1")]
			public XmlColor XmlShadowColor1
			{
				get { return mShadowColor1 == null ? null : new XmlColor( (Color) mShadowColor1 ); }
				set { mShadowColor1 = (ColorRef) value.ToColor(); }
			}

			[XmlIgnore]
			public ColorRef ShadowColor2
			{
				get { return mShadowColor2; }
				set { mShadowColor2 = value; }
			}
			[XmlElement("ShadowColor2")]
			public XmlColor XmlShadowColor2
			{
				get { return mShadowColor2 == null ? null : new XmlColor( (Color) mShadowColor2 ); }
				set { mShadowColor2 = (ColorRef) value.ToColor(); }
			}

			[XmlIgnore]
			public ColorRef TextColor
			{
				get { return mTextColor; }
				set { mTextColor = value; }
			}
			[XmlElement("TextColor")]
			public XmlColor XmlTextColor
			{
				get { return mTextColor == null ? null : new XmlColor( (Color) mTextColor ); }
				set { mTextColor = (ColorRef) value.ToColor(); }
			}

			int							mId;
			System.Drawing.Point[]		mPoly;
			System.Drawing.Font			mFont;
			ColorRef					mUpBackColor;
			ColorRef					mDownBackColor;
			ColorRef					mShadowColor1;
			ColorRef					mShadowColor2;
			ColorRef					mTextColor;
		}

		[XmlRoot("CaptionLayout")]
		public class CaptionLayout
		{
			public CaptionLayout()
			{
				mRect		= Rectangle.Empty;
				mFont		= BRIVONORFont.Bold.L;
				mTextColor	= Color.Black;
				mBackColor	= SystemColors.Control;
			}

			public CaptionLayout( CaptionLayout other )
			{
				if ( other == null )
					throw new ArgumentNullException( "other" );

				mRect		= other.mRect;
				mFont		= other.mFont == null ? null :(System.Drawing.Font) other.mFont.Clone();
				mTextColor	= other.mTextColor;
				mBackColor	= other.mBackColor;
			}

			[XmlIgnore]
			public Rectangle Rect
			{
				get { return mRect; }
				set { mRect = value; }
			}
			[XmlElement("Rect")]
			public XmlRectangle XmlRect
			{
				get { return new XmlRectangle( mRect ); }
				set { mRect = value.ToRectangle(); }
			}
			[XmlIgnore]
			public System.Drawing.Font Font
			{
				get { return mFont; }
				set { mFont = value; }
			}
			[XmlElement("Font")]
			public XmlFont XmlFont
			{
				get { return mFont == null ? null : new XmlFont( mFont ); }
				set { mFont = value.ToFont(); }
			}

			[XmlIgnore]
			public Color TextColor
			{
				get { return mTextColor; }
				set { mTextColor = value; }
			}
			[XmlElement("TextColor")]
			public XmlColor XmlTextColor
			{
				get { return new XmlColor( mTextColor ); }
				set { mTextColor = value.ToColor(); }
			}

			[XmlIgnore]
			public Color BackColor
			{
				get { return mBackColor; }
				set { mBackColor = value; }
			}
			[XmlElement("BackColor")]
			public XmlColor XmlBackColor
			{
				get { return new XmlColor( mBackColor ); }
				set { mBackColor = value.ToColor(); }
			}

			Rectangle		mRect;
			System.Drawing.Font		mFont;
			Color			mTextColor;
			Color			mBackColor;
		}

		/// <summary>
		/// Key styling whose values all start as null, so any element missing from the file leaves
		/// that value null.
		/// </summary>
		[XmlRoot("DefaultKeyLayout")]
		public class KeyDefaultLayout
		{
			public KeyDefaultLayout()
			{
				mUpBackColor	= null;
				mDownBackColor	= null;
				mShadowColor1	= null;
				mShadowColor2	= null;
				mTextColor		= null;
				mFont			= null;
			}

			public KeyDefaultLayout( KeyDefaultLayout other )
			{
				if ( other == null )
					throw new ArgumentNullException( "other" );

				mUpBackColor	= other.mUpBackColor;
				mDownBackColor	= other.mDownBackColor;
				mShadowColor1	= other.mShadowColor1;
				mShadowColor2	= other.mShadowColor2;
				mTextColor		= other.mTextColor;
				// Only the font is cloned here.
				mFont			= other.mFont == null ? null : (System.Drawing.Font) other.Font.Clone();
			}

			[XmlIgnore]
			public ColorRef UpBackColor
			{
				get { return mUpBackColor; }
				set { mUpBackColor = value; }
			}
			[XmlElement("UpBackColor")]
			public XmlColor XmlUpBackColor
			{
				get { return mUpBackColor == null ? null : new XmlColor( (Color) mUpBackColor ); }
				set { mUpBackColor = (ColorRef) value.ToColor(); }
			}

			[XmlIgnore]
			public ColorRef DownBackColor
			{
				get { return mDownBackColor; }
				set { mDownBackColor = value; }
			}
			[XmlElement("DownBackColor")]
			public XmlColor XmlDownBackColor
			{
				get { return mDownBackColor == null ? null : new XmlColor( (Color) mDownBackColor ); }
				set { mDownBackColor = (ColorRef) value.ToColor(); }
			}

			[XmlIgnore]
			public ColorRef ShadowColor1
			{
				get { return mShadowColor1; }
				set { mShadowColor1 = value; }
			}
			[XmlElement("ShadowColor1")]
			public XmlColor XmlShadowColor1
			{
				get { return mShadowColor1 == null ? null : new XmlColor( (Color) mShadowColor1 ); }
				set { mShadowColor1 = (ColorRef) value.ToColor(); }
			}

			[XmlIgnore]
			public ColorRef ShadowColor2
			{
				get { return mShadowColor2; }
				set { mShadowColor2 = value; }
			}
			[XmlElement("ShadowColor2")]
			public XmlColor XmlShadowColor2
			{
				get { return mShadowColor2 == null ? null : new XmlColor( (Color) mShadowColor2 ); }
				set { mShadowColor2 = (ColorRef) value.ToColor(); }
			}

			[XmlIgnore]
			public ColorRef TextColor
			{
				get { return mTextColor; }
				set { mTextColor = value; }
			}
			[XmlElement("TextColor")]
			public XmlColor XmlTextColor
			{
				get { return mTextColor == null ? null : new XmlColor( (Color) mTextColor ); }
				set { mTextColor = (ColorRef) value.ToColor(); }
			}

			[XmlIgnore]
			public System.Drawing.Font Font
			{
				get { return mFont; }
				set { mFont = value; }
			}
			[XmlElement("Font")]
			public XmlFont XmlFont
			{
				get { return mFont == null ? null : new XmlFont( mFont ); }
				set { mFont = value.ToFont(); }
			}

			ColorRef	mUpBackColor;
			ColorRef	mDownBackColor;
			ColorRef	mShadowColor1;
			ColorRef	mShadowColor2;
			ColorRef	mTextColor;
			System.Drawing.Font	mFont;
		}
		#endregion
	}
}
