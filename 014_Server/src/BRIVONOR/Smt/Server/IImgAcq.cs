namespace BRIVONOR.Smt.Server
{
	/// <summary>
	/// Remote access to the frame grabber.
	/// </summary>
	public interface IImgAcq
	{
		string Name { get; set; }
		bool IsOK { get; }
		void OpenAcqHardware(string board, string ccf);
		void SetImageSize(int width, int height);
		/// <summary>Grabs one frame, packed 32 bits a pixel.</summary>
		byte[] SnapImage(int timeoutMs, int retries);
		void CloseAcqHardware();
		string GetSerialNumber();
		string GetResources();
		bool IsPixelClockPresent();
		bool IsLineValidPresent();
	}
}
