/*
 * Declares the reading contract for the configuration XML and VAL_TOL, the record that carries one
 * tolerance level between clsXmlReader, clsXmlWriter and their callers.
 */
namespace ConfigUtils 
{
    /// <summary>
    /// Holds eight thresholds of one tolerance level. The two _Cont fields are doubles and the rest
    /// ints, and the reader leaves zero in any field whose element is absent.
    /// </summary>
    public struct VAL_TOL
    {
        public double Soglia_Scritte_Cont;
        public double Soglia_Reguniforme_Cont;
        public int Soglia_Reguniforme;
        public int Soglia_Bordo_Scritte;
        public int Soglia_Bordo_Scritte_Max;
        public int Soglia_Bordo_Reguniforme;
        public int Soglia_Bordo_Reguniforme_Max;
        public int Soglia_Scritte;
    }

    /// <summary>
    /// Implemented by clsXmlReader. LoadDocument must come before the getters, most of which return
    /// null when there is no document or no such tag.
    /// </summary>
    public interface IclsXmlReader
    {
        //Load document
        void LoadDocument(string path);

        /// <summary>
        /// Gets a Tag Value
        /// </summary>
        /// <param name="name">Tag name</param>
        /// <returns>string containing the value</returns>
        string GetTagValue(string name, ref int risValid);

        double[] GetSovrapLen(string name);

        int[] GetStaticOffset(string name);

        VAL_TOL[] GetValoriTolleranze(string name);

        int[] GetLightVal(string name, int pco, int setting, int module);

        int[] GetSignalInputDuration(string name);

        int[] GetWaHCalibSettings(string name);

        int[] GetRGBlineDistance(string name);

        string[] GetPcoConfig(string name, int pco);

        void CloseDocument();

        void EnableLog(bool st);
    }
}
