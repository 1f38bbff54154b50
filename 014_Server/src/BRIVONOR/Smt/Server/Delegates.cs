namespace BRIVONOR.Smt.Server
{
	// The calls a client makes on several servers at once, through BeginInvoke.
	public delegate ushort[] SendCommandDelegate(IIcmCom icmCom, ushort[] cmd);
	public delegate byte[] SnapImageDelegate(IImgAcq imgAcq);
	public delegate WmiObject[] WmiQueryDelegate(SysInfo sysInfo, string scope, string query);
	public delegate byte[] ReadFileDelegate(SysInfo sysInfo, string path);
	public delegate string ExecuteCommandDelegate(SysInfo sysInfo, string command, string args, int timeoutMs, bool failOnExitCode);
	public delegate string ReadRegistryDelegate(SysInfo sysInfo, string key, string value);
}
