using System;

namespace BRIVONOR.Smt.Server
{
	/// <summary>
	/// Every field is static, so all remote clients see the same name, resources and acquisition
	/// pointers regardless of which instance they hold.
	/// </summary>
	public unsafe class ImgAcq : MarshalByRefObject, IImgAcq, IDisposable
	{
		#region constructors

		unsafe static ImgAcq()
		{
		}
		public ImgAcq()
		{
			// Readiness is set on every construction and shared by all instances, so once any
			// instance exists IsOK reads true.
			sOK = true;
		}
		#endregion

		#region private method
		void	Initialize()
		{
		}
		#endregion

		#region public method
		public virtual string	GetResources()		{ return mResources; }

		public virtual string	Name { set { mName = value; } get { return mName; } }
		public virtual bool		IsOK { get { return sOK; } }
		protected virtual void	Dispose(bool disposing)
		{
		}
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		#region member variables
		static string				mName;
		static bool					sOK;
		static string				mResources;

		static unsafe sbyte*				mBoardName = null;
		static unsafe sbyte*				mConfigFile = null;
		static int								mResourceIndex = 0;
		static unsafe SapAcquisition*		mAcq = null;
		static unsafe SapBuffer*			mBuffer = null;
		static unsafe SapTransfer*			mXfer = null;
		#endregion
	}
}
