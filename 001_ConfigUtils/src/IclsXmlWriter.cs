namespace ConfigUtils
{
    /// <summary>
    /// Calls must be nested: OpenPcoConfigTag, then per PCO OpenPcoTag, AddPcoConfig, optional
    /// settings or light blocks, ClosePcoTag, then ClosePcoConfigTag before SaveDocument.
    /// CreateDocument must come first.
    /// </summary>
    public interface IclsXmlWriter
    {
        //Document path
        void SetFilePath(string path);

        //Create document
        void CreateDocument();

        //Add simple tag
        void AddSimpleEntry(string name, string val);

        //Add signal input duration
        void AddInputSignalDuration(string name, int valCount, int[] vals);

        //Add overlap lenght
        void AddSovrapLen(string name, int valCount, double[] vals);

        //Add valori tolleranze
        void AddValoriTolleranze(string name, VAL_TOL high, VAL_TOL med, VAL_TOL low);

        //Add static offset
        void AddStaticOffset(string name, int valCount, int[] vals);

        //Add tRGBlineDistance
        void AddRGBlineDistance(string name, int val0, int val1);

        //Add WaHCalibSettings
        void AddWaHCalibSettings(string name, int v1, int v2, int v3, int v4);

        // open tags
        void OpenPcoConfigTag(string name);
        void ClosePcoConfigTag();

        /// <summary>
        /// num is zero-based; the written tag is PCO_{num+1}.
        /// </summary>
        void OpenPcoTag(int num);
        void ClosePcoTag();

        void OpenLightConfigTag();
        void CloseLightConfigTag();

        void OpenSettingTag(int num);
        void CloseSettingTag();

        /// <summary>
        /// modNum is zero-based and goes into the setting currently open; CloseSettingTag attaches
        /// that setting to the current PCO.
        /// </summary>
        void AddModule(int modNum, int enabled, int value);

        void AddPcoConfig(string ip, string exe, string work, int type, int scanLineLength);

        //Save document
        void SaveDocument();

        void EnableLog(bool st);
    }
}
