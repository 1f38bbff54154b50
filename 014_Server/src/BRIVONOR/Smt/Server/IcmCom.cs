using System;

namespace BRIVONOR.Smt.Server
{
	/// <summary>
	/// All state is static, so every instance created for remote clients shares one name, one
	/// readiness flag and one serial transfer pointer.
	/// </summary>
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
		unsafe public virtual bool	LoadSerialInterfacePar()
		{return sSerTrans != null && Module1.kt(sSerTrans, 1) == 1; }

		unsafe public virtual bool	ResetSerialInterface()
		{ return sSerTrans != null && Module1.kv(sSerTrans) == 1; }
		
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
