namespace LanteNix
{
    public interface ILanteNix
    {
        /// <summary>
        /// Generates a LanteNix
        /// </summary>
        /// <param name="inPath">Full path to input file</param>
        /// <param name="outPath">Full path to output file</param>
        /// <param name="language">Language to generate output</param>
        /// <param name="from">Origin of the report</param>
        /// <param name="rangeonly">Passes the range-only switch to the reporter</param>
        /// <param name="asynchronous">Synchronous or Asynchronous</param>
        /// <returns>true if the reporter was started, false if it was not found</returns>
        bool DoReport(string inPath,string outPath,string language,string from,bool rangeonly,bool asynchronous);

        /// <summary>
        /// Returns true if is still generating the report
        /// </summary>
        /// <returns>true if is still generating the report</returns>
        /// <remarks> NOT USED an ALWAYS returns false</remarks>
        bool IsStillGenerating() ;

        /// <summary>
        /// Sets LOG to debug the dll
        /// </summary>
        /// <param name="st">If true enable log, otherwise disables it</param>
        void EnableLog(bool st);
        /// <summary>
        /// Sends the file at path to the default printer through its associated application,
        /// without waiting.
        /// </summary>
        void PrintReport(string path);
    }
}
