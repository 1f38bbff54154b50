/*
 * Drives a frame grabber through native acquisition, buffer and transfer objects kept in static
 * fields, so all instances share one open board. The steps build on each other. OpenAcqHardware
 * creates the acquisition object, SetImageSize then creates a buffer and a transfer bound to both,
 * and SnapImage uses that transfer. SetImageSize and SnapImage throw InvalidOperationException
 * when the step before has not run. CloseAcqHardware tears the objects down, newest first, and
 * nulls each field, so a second close does nothing.
 */
using System;

namespace BRIVONOR.Smt.Server
{
	public unsafe class ImgAcq : MarshalByRefObject, IImgAcq, IDisposable
	{
		#region constructors

		unsafe static ImgAcq()
		{
		}
		public ImgAcq()
		{
			sOK = true;
		}
		#endregion

		#region private method
		void	Initialize()
		{
		}

		/// <summary>
		/// The transfer was created over the buffer, so it is destroyed first.
		/// </summary>
		void DestroyTransfer()
		{
			if (mXfer != null)
			{
				Module1.SapTransferDestroy(mXfer);
				mXfer = null;
			}
			if (mBuffer != null)
			{
				Module1.SapBufferDestroy(mBuffer);
				mBuffer = null;
			}
		}
		#endregion

		#region public method
		/// <summary>
		/// Opens the board's first acquisition resource with the camera file; throws when the
		/// board or file cannot be used.
		/// </summary>
		public virtual void OpenAcqHardware(string board, string ccf)
		{
			CloseAcqHardware();
			// Only the previous board name is freed here. CloseAcqHardware leaves the name
			// allocated, which keeps it available to GetSerialNumber.
			System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)mBoardName);
			mBoardName = (sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(board);
			mConfigFile = (sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(ccf);
			// The location exists only for this call and is destroyed as soon as the acquisition
			// object has been created from it.
			SapLocation* location = stackalloc SapLocation[1];
			Module1.SapLocationInit(location, mBoardName, mResourceIndex);
			mAcq = Module1.SapAcquisitionCreate(location, mConfigFile);
			SapLocation.__dtor(location);
			if (mAcq == null)
				throw new InvalidOperationException(string.Format("Cannot open acquisition resource {0} of {1} with {2}", mResourceIndex, board, ccf));
			// mResources is only updated after a successful create.
			mResources = Module1.SapResources(mBoardName);
		}

		public virtual void SetImageSize(int width, int height)
		{
			if (mAcq == null)
				throw new InvalidOperationException("Acquisition hardware is not open");
			DestroyTransfer();
			mBuffer = Module1.SapBufferCreate(width, height);
			mXfer = Module1.SapTransferCreate(mAcq, mBuffer);
		}

		/// <summary>
		/// Grabs one frame, waiting up to timeoutMs for it, as often as retries allows.
		/// </summary>
		public virtual byte[] SnapImage(int timeoutMs, int retries)
		{
			if (mXfer == null)
				throw new InvalidOperationException("No image size set");
			// Math.Max guarantees one attempt even for 0 or negative retries. With retries 3,
			// there are up to three snap-and-wait rounds.
			for (int i = 0; i < Math.Max(1, retries); i++)
			{
				Module1.SapTransferSnap(mXfer);
				if (Module1.SapTransferWait(mXfer, timeoutMs))
				{
					// Four bytes per pixel, so a 640 by 480 buffer gives 1,228,800 bytes copied
					// from its data pointer.
					byte[] image = new byte[4 * mBuffer->Width * mBuffer->Height];
					System.Runtime.InteropServices.Marshal.Copy((IntPtr)mBuffer->Data, image, 0, image.Length);
					return image;
				}
			}
			throw new TimeoutException("No image from the frame grabber");
		}

		public virtual void CloseAcqHardware()
		{
			DestroyTransfer();
			if (mAcq != null)
			{
				Module1.SapAcquisitionDestroy(mAcq);
				mAcq = null;
			}
			System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)mConfigFile);
			mConfigFile = null;
		}

		/// <summary>
		/// The serial number of the board last opened, also when opening failed.
		/// </summary>
		public virtual string GetSerialNumber()	{ return mBoardName == null ? "" : Module1.SapSerialNumber(mBoardName); }
		public virtual bool IsPixelClockPresent()	{ return mAcq != null && Module1.SapAcquisitionSignalPresent(mAcq, 0); }
		public virtual bool IsLineValidPresent()	{ return mAcq != null && Module1.SapAcquisitionSignalPresent(mAcq, 1); }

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
		/// <summary>
		/// This is never reassigned, so OpenAcqHardware always uses resource 0.
		/// </summary>
		static int								mResourceIndex = 0;
		static unsafe SapAcquisition*		mAcq = null;
		static unsafe SapBuffer*			mBuffer = null;
		static unsafe SapTransfer*			mXfer = null;
		#endregion
	}
}
