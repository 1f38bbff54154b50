namespace BRIVONOR.Lib.Report
{
	/// <summary>
	/// Declares the possible types of data source.
	/// </summary>
	public enum ReportDataSourceType
	{
		/// <summary>
		/// Xml is the only data source type.
		/// </summary>
		Xml = 0,
	}

	/// <summary>
	/// Interface declaring DataSourceSettings; if implemented, a dialog box
	/// to edit the settings will be provided automatically.
	/// </summary>
	public interface IDataSourceSettings
	{
		/// <summary>
		/// Current DataSourceSettings for the implementing instance.
		/// </summary>
		DataSourceSettings DataSourceSettings { get; set; }
	}
}
