/*
 * Lazily loads three cursors from resources embedded in the assembly, each looked up through the
 * Cursors type so the resource name is resolved relative to that type's namespace. Each property
 * builds its cursor on first access and then returns the same cached static instance.
 */
using System.Windows.Forms;
using System.Resources;

namespace BRIVONOR.Lib.Gui
{	
	public class Cursors
	{
		/// <summary>
		/// The only instance, used just to obtain the Cursors type for resource lookup; the private
		/// constructor keeps other code from creating more.
		/// </summary>
		static Cursors sDummy;

		Cursors()
		{
		}
		
		static Cursors()
		{
			sDummy = new Cursors();
		}
		
		public static Cursor DefaultCursor
		{
			get
			{
				if(sDefaultCursor == null) 
				{
					sDefaultCursor = new Cursor(sDummy.GetType(), "Resources.DefaultCursor.cur");
				}
				return sDefaultCursor;
			}
		}

		static Cursor sDefaultCursor;
		
		public static Cursor SelectingCursor
		{
			get
			{
				sDummy.GetType();
				if(sSelectingCursor == null) 
				{
					sSelectingCursor = new Cursor(sDummy.GetType(), "Resources.SelectingCursor.cur");
				}
				return sSelectingCursor;
			}
		}

		static Cursor sSelectingCursor;

		public static Cursor DeselectingCursor
		{

			get
			{
				if(sDeselectingCursor == null) 
				{
					sDeselectingCursor = new Cursor(sDummy.GetType(), "Resources.DeselectingCursor.cur");
				}
				return sDeselectingCursor;
			}
		}

		static Cursor sDeselectingCursor;
	}
}
