namespace BRIVONOR.Smt.Server
{
	/// <summary>
	/// Remote access to the ICM camera head through its serial link.
	/// </summary>
	public interface IIcmCom
	{
		string Name { get; set; }
		bool IsOK { get; }
		bool OpenSerialInterface(int com);
		void CloseSerialInterface();
		bool LoadSerialInterfacePar();
		bool ResetSerialInterface();
		/// <summary>Sends a command frame; returns the answer frame, or null when the transfer
		/// failed.</summary>
		ushort[] SendCommand(ushort[] cmd);
		/// <summary>Progress of the running command in percent.</summary>
		int GetProgess();
	}
}
