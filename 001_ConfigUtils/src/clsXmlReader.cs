/*
 * Reads a configuration XML document from disk and turns named sections into typed arrays for the
 * caller. LoadDocument must run first. Every getter then checks the shared document through
 * CheckDoc, takes the first element anywhere in the document with the requested tag name, and
 * walks its children by name. Any slot whose child is missing is left at zero or null. The child
 * names matched here (PCO_1-2, PCO1, TOL_HIG, I_n, SET_n, VAL_n, PCO_n/SETTING_n/MOD_n) are the
 * ones clsXmlWriter produces, so the two classes must change together. Load failures and a missing
 * document are reported through message boxes, while parse errors in the numeric getters propagate
 * to the caller.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace ConfigUtils
{
    public class clsXmlReader : IclsXmlReader
    {
        //Document holder
        private System.Xml.XmlDocument m_doc;
        private System.Xml.XmlNode m_root;

        /// <summary>
        /// Set when the last LoadDocument failed; CheckDoc reads it so the user is not shown a
        /// second message box for the same problem.
        /// </summary>
        private bool m_fileNotFountError;
        private bool m_enableLog;

        public clsXmlReader()
        {
            m_fileNotFountError = false;
            m_enableLog = false;
        }

        public void EnableLog(bool st) { m_enableLog = st; }

        /// <summary>
        /// Appends one line to a fixed log file on the C drive, opening and closing it on each
        /// call, and only after EnableLog(true); by default nothing is written.
        /// </summary>
        private void log(string text)
        {
            if (m_enableLog)
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter("C:\\xmlLogWrite.txt", true))
                {
                    sw.WriteLine(text);
                    sw.Close();
                }
        }

        private bool CheckDoc()
        {
            // After a failed load, m_doc still holds the empty document created before Load threw.
            // In that case this check passes and the getters simply find no tags.
            if (m_doc == null)
            {
                if (!m_fileNotFountError)
                    MessageBox.Show("No XML config file open!!", "XML config error");

                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// risValid is set to 1 and then dropped to 0 when there is no document or no element with
        /// that name. This lets a caller tell a missing tag (null, 0) from an empty one ("", 1).
        /// Only the first match in document order is read, at any depth, and InnerText joins all
        /// descendant text, e.g. &lt;A&gt;&lt;B&gt;1&lt;/B&gt;&lt;C&gt;2&lt;/C&gt;&lt;/A&gt; gives
        /// "12".
        /// </summary>
        public string GetTagValue(string name, ref int risValid)
        {
            risValid = 1;

            if (!CheckDoc())
            {
                risValid = 0;
                return null;
            }

            //Gets tag
            System.Xml.XmlNode n = m_doc.GetElementsByTagName(name).Item(0);

            if (n != null)
            {
                //Returns inner value
                return n.InnerText;
            }

            risValid = 0;
            return null;
        }

        /// <summary>
        /// Always returns two values (PCO_1-2 and PCO_2-3); a missing child leaves 0. If the tag is
        /// absent, null is returned.
        /// </summary>
        public double[] GetSovrapLen(string name)
        {
             if (!CheckDoc())
                return null;

             log(string.Format("-> looking for {0}", name));

            //Gets tag 
            System.Xml.XmlNode n = m_doc.GetElementsByTagName(name).Item(0);

            if (n == null)
                return null;

            double[] val = new double[2];

            int i = 0;

            System.Xml.XmlNode cn = null;

            // Walks the children by index until Item returns null. Unknown names are skipped, and
            // a repeated name overwrites the earlier value.
            do
            {
                cn = n.ChildNodes.Item
                    (i);

                i++;

                if (cn != null)
                {


                    if (string.Compare("PCO_1-2", cn.Name) == 0)
                    {
                        // double.Parse uses the current culture, which matches the current-culture
                        // string.Format used by the writer when both run with the same settings.
                        val[0] = double.Parse(cn.InnerText);
                    }
                    else if (string.Compare("PCO_2-3", cn.Name) == 0)
                    {
                        val[1] = double.Parse(cn.InnerText);
                    }
                }

            } while (cn != null);

            return val;
        }

        /// <summary>
        /// Unlike the other getters, a missing tag does not return null here; the caller gets {0,
        /// 0, 0}.
        /// </summary>
        public int[] GetStaticOffset(string name)
        {
            if (!CheckDoc())
                return null;

            log(string.Format("-> looking for vector {0}", name));

            //Gets tag
            System.Xml.XmlNode n = m_doc.GetElementsByTagName(name).Item(0);
            int [] val = new int[3];

            for (int j = 0; j < 3; j++)
            {
                val[j] = 0;
            }

            // Only the first three child nodes are inspected, so a PCOn child in fourth position
            // or later is not read; each child is tested against all three names.
            for (int i = 0; i < 3; i++)
            {

                if (n != null)
                {
                    System.Xml.XmlNode cn = n.ChildNodes.Item(i);

                    if (cn != null)
                    {


                        if (string.Compare("PCO1", cn.Name) == 0)
                        {

                             val[0] = int.Parse(cn.InnerText);
                        }
                        if (string.Compare("PCO2", cn.Name) == 0)
                        {

                             val[1] = int.Parse(cn.InnerText);
                        }
                        if (string.Compare("PCO3", cn.Name) == 0)
                        {

                            val[2] = int.Parse(cn.InnerText);
                        }
                    }
                }

            }
            return val;
        }


        /// <summary>
        /// Slot 0 is high, 1 medium and 2 low. The array starts with default structs, so an absent
        /// TOL_ child leaves all its fields at zero, and a repeated one overwrites the earlier.
        /// </summary>
        public VAL_TOL[] GetValoriTolleranze(string name)
        {
            if (!CheckDoc())
                return null;

            //Gets tag
            System.Xml.XmlNode n = m_doc.GetElementsByTagName(name).Item(0);

            if (n == null)
                return null;

            VAL_TOL[] val = new VAL_TOL[3];

            for (System.Xml.XmlNode cn = n.FirstChild; cn != null; cn = cn.NextSibling)
            {
                if (string.Compare(cn.Name, "TOL_HIG") == 0)
                    SetValoriTolleranze(ref val[0], ref cn);
                else if (string.Compare(cn.Name, "TOL_MED") == 0)
                    SetValoriTolleranze(ref val[1], ref cn);
                else if (string.Compare(cn.Name, "TOL_LOW") == 0)
                    SetValoriTolleranze(ref val[2], ref cn);
            }

            return val;
        }

        /// <summary>
        /// Fills the caller's array element in place through ref; the node ref is only read.
        /// Unknown children are ignored, the two _Cont fields are parsed as double and the other
        /// six as int.
        /// </summary>
        private void SetValoriTolleranze(ref VAL_TOL val, ref System.Xml.XmlNode n)
        {
            if (!CheckDoc())
                return;

            for (System.Xml.XmlNode cn = n.FirstChild; cn != null; cn = cn.NextSibling)
            {
                if (string.Compare(cn.Name, "Soglia_Bordo_Reguniforme") == 0)
                    val.Soglia_Bordo_Reguniforme = int.Parse(cn.InnerText);
                else if (string.Compare(cn.Name, "Soglia_Bordo_Reguniforme_Max") == 0)
                    val.Soglia_Bordo_Reguniforme_Max = int.Parse(cn.InnerText);
                else if (string.Compare(cn.Name, "Soglia_Bordo_Scritte") == 0)
                    val.Soglia_Bordo_Scritte = int.Parse(cn.InnerText);
                else if (string.Compare(cn.Name, "Soglia_Bordo_Scritte_Max") == 0)
                    val.Soglia_Bordo_Scritte_Max = int.Parse(cn.InnerText);
                else if (string.Compare(cn.Name, "Soglia_Reguniforme") == 0)
                    val.Soglia_Reguniforme = int.Parse(cn.InnerText);
                else if (string.Compare(cn.Name, "Soglia_Reguniforme_Cont") == 0)
                    val.Soglia_Reguniforme_Cont = double.Parse(cn.InnerText);
                else if (string.Compare(cn.Name, "Soglia_Scritte") == 0)
                    val.Soglia_Scritte = int.Parse(cn.InnerText);
                else if (string.Compare(cn.Name, "Soglia_Scritte_Cont") == 0)
                    val.Soglia_Scritte_Cont = double.Parse(cn.InnerText);
            }
        }

        /// <summary>
        /// pco, setting and module are zero-based and become one-based names. For example, pco 0,
        /// setting 1, module 2 looks for PCO_1/SETTING_2/MOD_3. The result is [enabled, value],
        /// which stays zeros when any level is missing; null is returned only for no document or no
        /// tag.
        /// </summary>
        public int[] GetLightVal(string name, int pco, int setting, int module)
        {
            if (!CheckDoc())
                return null;

            int[] val = new int[2];

            System.Xml.XmlNode n = m_doc.GetElementsByTagName(name).Item(0);

            if (n == null)
                return null;

            // One node variable is reused for all levels. After descending into a match and
            // exhausting the children, n is null, which ends every outer loop too. So only the
            // first matching PCO_ and SETTING_ are searched, and a matching PCO without the wanted
            // SETTING stops the search without trying later PCO siblings.
            n = n.FirstChild;
            while (n != null)
            {
                string str = string.Format("PCO_{0}", pco + 1);
                if (string.Compare(n.Name, str) == 0)
                {
                    n = n.FirstChild;
                    while (n != null)
                    {
                        str = string.Format("SETTING_{0}", setting + 1);
                        if (string.Compare(n.Name, str) == 0)
                        {
                            n = n.FirstChild;
                            while (n != null)
                            {
                                str = string.Format("MOD_{0}", module + 1);
                                if (string.Compare(n.Name, str) == 0)
                                {
                                    n = n.FirstChild;
                                    for (; n != null; n = n.NextSibling)
                                    {
                                        if (string.Compare(n.Name, "enabled") == 0)
                                            val[0] = int.Parse(n.InnerText);
                                        else if (string.Compare(n.Name, "value") == 0)
                                            val[1] = int.Parse(n.InnerText);
                                    }
                                }
                                // The null checks are needed because a descent may already have
                                // left n null.
                                if (n != null)
                                    n = n.NextSibling;
                            }
                        }
                        if (n != null)
                            n = n.NextSibling;
                    }
                }
                if (n != null)
                    n = n.NextSibling;
            }

            return val;
        }

        /// <summary>
        /// Each child name is split on '_' and its second part is used as a zero-based slot, e.g.
        /// I_3 fills val[3]. Numbers outside 0..7 are ignored, names without '_' are skipped, and a
        /// non-numeric second part makes int.Parse throw.
        /// </summary>
        public int[] GetSignalInputDuration(string name)
        {
            if (!CheckDoc())
                return null;

            int[] val = new int[8];

            System.Xml.XmlNode n = m_doc.GetElementsByTagName(name).Item(0);

            if (n == null)
                return null;

            for (n = n.FirstChild; n != null; n = n.NextSibling)
            {
                if (n.Name.Contains("_"))
                {
                    string str = n.Name;
                    string[] splittedString;
                    splittedString = str.Split('_');
                    int num = int.Parse(splittedString[1]);
                    if (num >= 0 && num < 8)
                    {
                        val[num] = int.Parse(n.InnerText);
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// Child numbers are one-based and shifted down: SET_1 fills val[0] and SET_4 fills val[3],
        /// while SET_0 or SET_5 fall outside 0..3 and are ignored.
        /// </summary>
        public int[] GetWaHCalibSettings(string name)
        {
            if (!CheckDoc())
                return null;

            int[] val = new int[4];

            System.Xml.XmlNode n = m_doc.GetElementsByTagName(name).Item(0);

            if (n == null)
                return null;

            for (n = n.FirstChild; n != null; n = n.NextSibling)
            {
                if (n.Name.Contains("_"))
                {
                    string str = n.Name;
                    string[] splittedString;
                    splittedString = str.Split('_');
                    int num = int.Parse(splittedString[1])-1;
                    if (num >= 0 && num < 4)
                    {
                        val[num] = int.Parse(n.InnerText);
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// Child numbers are zero-based: VAL_0 goes to val[0] and VAL_1 to val[1], and any other
        /// number is ignored.
        /// </summary>
        public int[] GetRGBlineDistance(string name)
        {
            if (!CheckDoc())
                return null;

            int[] val = new int[2];

            System.Xml.XmlNode n = m_doc.GetElementsByTagName(name).Item(0);

            if (n == null)
                return null;

            for (n = n.FirstChild; n != null; n = n.NextSibling)
            {
                if (n.Name.Contains("_"))
                {
                    string str = n.Name;
                    string[] splittedString;
                    splittedString = str.Split('_');
                    int num = int.Parse(splittedString[1]);

                    if (num >= 0 && num < 2)
                    {
                        val[num] = int.Parse(n.InnerText);
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// The raw strings are returned in slots 0..4 as IP, ExePath, WorkPath, Type and
        /// ScanLineLength, and a missing child leaves its slot null. pco is zero-based, so pco 0
        /// reads PCO_1.
        /// </summary>
        public string[] GetPcoConfig(string name, int pco)
        {
            if (!CheckDoc())
                return null;

            try
            {
                string[] val = new string[5];

                System.Xml.XmlNode n = m_doc.GetElementsByTagName(name).Item(0);

                if (n == null)
                    return null;

                string str = string.Format("PCO_{0}", pco + 1);

                n = n.FirstChild;
                while (n != null)
                {
                    // After the matching PCO's children are walked, n is null and the outer loop
                    // ends, so a later duplicate PCO_ element is never read.
                    if (string.Compare(str, n.Name) == 0)
                    {
                        for (n = n.FirstChild; n != null; n = n.NextSibling)
                        {
                            if (n.Name.CompareTo("IP") == 0)
                            {
                                val[0] = n.InnerText;
                            }
                            else if (n.Name.CompareTo("ExePath") == 0)
                            {
                                val[1] = n.InnerText;
                            }
                            else if (n.Name.CompareTo("WorkPath") == 0)
                            {
                                val[2] = n.InnerText;
                            }
                            else if (n.Name.CompareTo("Type") == 0)
                            {
                                val[3] = n.InnerText;
                            }
                            else if (n.Name.CompareTo("ScanLineLength") == 0)
                            {
                                val[4] = n.InnerText;
                            }
                        }
                    }
                    if (n != null)
                        n = n.NextSibling;
                }

                return val;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            
            return null;
        }

        public void LoadDocument(string path)
        {
            // The flag is cleared first so that a failure from an earlier load does not keep
            // CheckDoc silent.
            m_fileNotFountError = false;
            try
            {
                //Open xml file
                m_doc = new System.Xml.XmlDocument();
                // With no resolver, Load does not fetch external resources such as DTDs or
                // external entities.
                m_doc.XmlResolver = null;
                m_doc.Load(path);

                //Get document root
                m_root = m_doc.DocumentElement;
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("Error opening XML config file ({0})", e.Message), "XML configuration error");
                m_fileNotFountError = true;
            }
        }

        public void CloseDocument()
        {

        }
    }
}
