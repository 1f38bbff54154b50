/*
 * Manages one native serial-transfer handle kept in static fields, so all instances share the same
 * port, status flag and name. OpenSerialInterface first closes any earlier handle and then opens
 * the requested port. The other calls check the handle first and answer null, 0 or false while it
 * is closed.
 */
using System;

namespace BRIVONOR.Smt.Server
{
	public class IcmCom : MarshalByRefObject, IIcmCom, IDisposable
	{
		#region constructors
		public IcmCom()
		{
		}
		#endregion

		#region member variables
		static string sName;
		static bool sOK;
		static unsafe CSerTransfer* sSerTrans = null;
		#endregion

		#region private method
		void Initialize()
		{
		}
		#endregion

		#region public method
		unsafe public virtual bool	OpenSerialInterface(int com)
		{
			CloseSerialInterface();
			sSerTrans = Module1.SerTransferOpen(com);
			// IsOK reflects whether this open produced a handle, and closing resets it to false.
			sOK = sSerTrans != null;
			return sOK;
		}

		unsafe public virtual void	CloseSerialInterface()
		{
			if (sSerTrans != null)
			{
				Module1.SerTransferClose(sSerTrans);
				sSerTrans = null;
			}
			sOK = false;
		}

		/// <summary>
		/// Answers null when the interface is closed or nothing came back.
		/// </summary>
		unsafe public virtual ushort[] SendCommand(ushort[] cmd)
		{
			if (sSerTrans == null)
				return null;
			// The native call gets this 4096-word array and its length, and returns the reply
			// length, so a count of 12 trims the array to 12 words.
			ushort[] answer = new ushort[4096];
			int count;
			fixed (ushort* c = cmd)
			fixed (ushort* a = answer)
				count = Module1.SerTransferSend(sSerTrans, c, cmd.Length, a, answer.Length);
			// A zero or negative count means no reply.
			if (count <= 0)
				return null;
			Array.Resize(ref answer, count);
			return answer;
		}

		unsafe public virtual int	GetProgess()
		{ return sSerTrans == null ? 0 : Module1.SerTransferProgress(sSerTrans); }

		unsafe public virtual bool	LoadSerialInterfacePar()
		{return sSerTrans != null && Module1.SerTransferLoadParameters(sSerTrans, 1) == 1; }

		unsafe public virtual bool	ResetSerialInterface()
		{ return sSerTrans != null && Module1.SerTransferReset(sSerTrans) == 1; }
		
		public virtual string		Name	{ set { sName = value; } get { return sName; } }
		public virtual bool			IsOK	{ get { return sOK; } }

		protected virtual void	Dispose(bool disposing)
		{
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
