/*
 * Builds a configuration XML document in memory under a root named config and writes it to the
 * path from SetFilePath when SaveDocument is called. CreateDocument must come first. The simple
 * and vector Add methods append straight to the root, while the PCO section is built through
 * fields that hold the currently open elements, in this order: OpenPcoConfigTag, then for each PCO
 * OpenPcoTag, AddPcoConfig, its settings and modules, and ClosePcoTag. Each Close method attaches
 * its element to the parent at that moment, which fixes its place among siblings. Many elements
 * are preceded by a comment looked up by name in an optional comments.txt.
 */
using System;
using System.Collections.Generic;

namespace ConfigUtils
{
    public class clsXmlWriter: IclsXmlWriter
    {
        //Filepath
        private string m_filePath;

        //Document holder
        private System.Xml.XmlDocument m_doc;
        private System.Xml.XmlNode m_root;

        /// <summary>
        /// These hold the elements currently being built. The matching Open method must have run
        /// before any method that appends to or attaches one of them.
        /// </summary>
        private System.Xml.XmlNode m_PcoConfigTag;
        private System.Xml.XmlNode m_LightConfigTag;
        private System.Xml.XmlNode m_Pco;
        private System.Xml.XmlNode m_Setting;

        /// <summary>
        /// Maps an element name to its comment text; filled once by the constructor and read by
        /// AddComment.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> m_com;

        private bool m_enableLog;

        /// <summary>
        /// Reads comments.txt from the working directory if it exists. Each line is split on commas
        /// into a key and a text, and anything after a second comma is dropped. A line with no
        /// comma throws and is only written to the console, and a duplicate key also throws in Add,
        /// so the first entry wins. The log calls here write nothing because logging can only be
        /// enabled after construction.
        /// </summary>
        public clsXmlWriter()
        {
            m_filePath = "";
            m_enableLog = false;

                    string line = "";
        m_com = new Dictionary<string, string>();

        System.IO.FileInfo fi = new System.IO.FileInfo("comments.txt");

if(fi.Exists){
            using (System.IO.StreamReader file = new System.IO.StreamReader("comments.txt"))
            {
                line = file.ReadLine();

                while (line != null)
                {	
                try {
                    
                    string[] splittedLine = line.Split(',');
                    log(string.Format("Adding {0}={1}", splittedLine[0], splittedLine[1]));
                    m_com.Add(splittedLine[0], splittedLine[1]);
                } catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    
                }
                    line = file.ReadLine();
                }

                file.Close();
            }
        }
        }

        public void EnableLog(bool st) { m_enableLog = st; }

        /// <summary>
        /// Replaces any earlier document with one holding an XML declaration and an empty config
        /// root.
        /// </summary>
        public void CreateDocument()
        {
        
            m_doc = new System.Xml.XmlDocument();
            m_doc.AppendChild(m_doc.CreateNode(System.Xml.XmlNodeType.XmlDeclaration, "", ""));
            m_doc.AppendChild(m_doc.CreateElement("config"));

            //Get document root
            m_root = m_doc.DocumentElement;
            log("Document created");
        }

        /// <summary>
        /// Needs CreateDocument and SetFilePath to have run first; XmlDocument.Save overwrites an
        /// existing file.
        /// </summary>
        public void SaveDocument()
        {
            log(string.Format("Saving document to {0}", m_filePath));
            m_doc.Save(m_filePath);
        }

        /// <summary>
        /// Appends the comment to the parent before the caller appends the element, so in the
        /// output it sits directly above that element. The text is "name: comment", e.g. key IP
        /// gives &lt;!--IP: ...--&gt;, and a name without an entry adds nothing.
        /// </summary>
        private void AddComment(ref System.Xml.XmlNode parent, string name)
        {
            if (m_com.ContainsKey(name))
            {
                System.Xml.XmlNode y = m_doc.CreateNode(System.Xml.XmlNodeType.Comment, name, "");
                string comment;
                if (m_com.TryGetValue(name, out comment))
                {
                    y.InnerText = string.Format("{0}: {1}", name, comment);
                }
                parent.AppendChild(y);
            }
        }


        /// <summary>
        /// The element is created detached and only becomes part of the document at
        /// ClosePcoConfigTag.
        /// </summary>
        public void OpenPcoConfigTag(string name)
        {
            m_PcoConfigTag = m_doc.CreateElement(name);
        }

        public void ClosePcoConfigTag()
        {
            // Root entries added between the open and the close end up before this element.
            AddComment(ref m_root, m_PcoConfigTag.Name);
            m_root.AppendChild(m_PcoConfigTag);
        }


        /// <summary>
        /// num is zero-based, so 0 gives PCO_1, matching the reader's pco + 1.
        /// </summary>
        public void OpenPcoTag(int num)
        {
            log(string.Format("Opening Pco tag (PCO_{0})...", num + 1));
            m_Pco = m_doc.CreateElement(string.Format("PCO_{0}", num + 1));
        }

        public void ClosePcoTag()
        {
            log("Closing Pco tag...");
            // Needs OpenPcoConfigTag first. The PCO element itself gets no comment.
            m_PcoConfigTag.AppendChild(m_Pco);
        }

        /// <summary>
        /// Writes the five children in the order the reader maps to slots 0..4, each preceded by
        /// its comment if one exists. The integers are written as decimal text, and the reader
        /// returns them as strings.
        /// </summary>
        public void AddPcoConfig(string ip, string exe, string work, int type, int scanLineLength)
        {
            System.Xml.XmlNode n = m_doc.CreateElement("IP");
            n.InnerText = ip;
            AddComment(ref m_Pco, n.Name);
            m_Pco.AppendChild(n);

            n = m_doc.CreateElement("ExePath");
            n.InnerText = exe;
            AddComment(ref m_Pco, n.Name);
            m_Pco.AppendChild(n);

            n = m_doc.CreateElement("WorkPath");
            n.InnerText = work;
            AddComment(ref m_Pco, n.Name);
            m_Pco.AppendChild(n);

            n = m_doc.CreateElement("Type");
            n.InnerText = string.Format("{0}", type);
            AddComment(ref m_Pco, n.Name);
            m_Pco.AppendChild(n);

            n = m_doc.CreateElement("ScanLineLength");
            n.InnerText = string.Format("{0}", scanLineLength);
            AddComment(ref m_Pco, n.Name);
            m_Pco.AppendChild(n);
        }

        public void OpenLightConfigTag()
        {
            m_LightConfigTag = m_doc.CreateElement("LightConfig");
        }

        public void CloseLightConfigTag()
        {
            // Attached to the current PCO element.
            AddComment(ref m_Pco, m_LightConfigTag.Name);
            m_Pco.AppendChild(m_LightConfigTag);
        }



        public void OpenSettingTag(int num)
        {
            log(string.Format("Opening Setting tag (SETTING_{0})...", num + 1));
            m_Setting = m_doc.CreateElement(string.Format("SETTING_{0}", num + 1));
        }

        public void CloseSettingTag()
        {
            log("Closing Setting tag...");
            // Attached to the current PCO element.
            AddComment(ref m_Pco, m_Setting.Name);
            m_Pco.AppendChild(m_Setting);
        }

        /// <summary>
        /// modNum is zero-based, so 0 gives MOD_1. The module is appended at once to the current
        /// setting, so OpenSettingTag must have run before it. GetLightVal later parses enabled and
        /// value as int.
        /// </summary>
        public void AddModule(int modNum, int enabled, int val)
        {
            log(string.Format("-> adding module {0}, enabled:{1}, value:{2}", modNum + 1, enabled, val));
            System.Xml.XmlNode mod = m_doc.CreateElement(string.Format("MOD_{0}", modNum + 1));

            System.Xml.XmlNode n = m_doc.CreateElement("enabled");
            n.InnerText = string.Format("{0}", enabled);
            mod.AppendChild(n);

            n = m_doc.CreateElement("value");
            n.InnerText = string.Format("{0}", val);
            mod.AppendChild(n);

            AddComment(ref m_Setting, mod.Name);
            m_Setting.AppendChild(mod);
        }

        public void AddSimpleEntry(string name, string val)
        {
            log(string.Format("-> adding {0} with value {1}", name, val));

            System.Xml.XmlNode n = m_doc.CreateElement(name);
            n.InnerText = val;
            AddComment(ref m_root, n.Name);
            m_root.AppendChild(n);
        }

        /// <summary>
        /// Writes children I_0..I_(valCount-1) from vals, so valCount must not exceed vals.Length.
        /// The reader keeps only indices 0..7.
        /// </summary>
        public void AddInputSignalDuration(string name, int valCount, int[] vals)
        {
            log(string.Format("-> adding vector {0}", name));

            System.Xml.XmlNode n = m_doc.CreateElement(name);

            for (int i = 0; i < valCount; i++)
            {
                log(string.Format("-> adding value {0}, {1} values", i, vals[i]));

                System.Xml.XmlNode ns = m_doc.CreateElement(string.Format("I_{0}", i));
                ns.InnerText = string.Format("{0}", vals[i]);
                n.AppendChild(ns);
            }

            AddComment(ref m_root, n.Name);
            m_root.AppendChild(n);
        }


        /// <summary>
        /// Child names pair consecutive PCOs, so valCount 2 gives PCO_1-2 and PCO_2-3, the only two
        /// names GetSovrapLen reads. Values use current-culture formatting.
        /// </summary>
        public void AddSovrapLen(string name, int valCount, double[] vals)
        {
            log(string.Format("-> adding vector {0}", name));

            System.Xml.XmlNode n = m_doc.CreateElement(name);

            for (int i = 0; i < valCount; i++)
            {
                log(string.Format("-> adding value {0}, {1} values", i, vals[i]));

                System.Xml.XmlNode ns = m_doc.CreateElement(string.Format("PCO_{0}-{1}", i + 1, i + 2));
                ns.InnerText = string.Format("{0}", vals[i]);
                n.AppendChild(ns);
            }

            AddComment(ref m_root, n.Name);
            m_root.AppendChild(n);
        }

        /// <summary>
        /// Children are PCO1, PCO2 and so on. GetStaticOffset reads only the first three of them.
        /// </summary>
        public void AddStaticOffset(string name, int valCount, int[] vals)
        {
            log(string.Format("-> adding vector {0}", name));

            System.Xml.XmlNode n = m_doc.CreateElement(name);

            for (int i = 0; i < valCount; i++)
            {
                log(string.Format("-> adding value {0}, {1} values", i, vals[i]));

                System.Xml.XmlNode ns = m_doc.CreateElement(string.Format("PCO{0}", i + 1));
                ns.InnerText = string.Format("{0}", vals[i]);
                n.AppendChild(ns);
            }

            AddComment(ref m_root, n.Name);
            m_root.AppendChild(n);
        }

        /// <summary>
        /// The two fixed children VAL_0 and VAL_1 map to reader slots 0 and 1.
        /// </summary>
        public void AddRGBlineDistance(string name, int val0, int val1)
        {
            log(string.Format("-> adding vector {0}", name));

            System.Xml.XmlNode n = m_doc.CreateElement(name);

            System.Xml.XmlNode ns = m_doc.CreateElement("VAL_0");
            ns.InnerText = string.Format("{0}", val0);
            n.AppendChild(ns);

            System.Xml.XmlNode ns2 = m_doc.CreateElement("VAL_1");
            ns2.InnerText = string.Format("{0}", val1);
            n.AppendChild(ns2);


            AddComment(ref m_root, n.Name);
            m_root.AppendChild(n);
        }

        /// <summary>
        /// Written in the order high, medium, low under TOL_HIG, TOL_MED and TOL_LOW.
        /// </summary>
        public void AddValoriTolleranze(string name, VAL_TOL high, VAL_TOL med, VAL_TOL low)
        {
            log(string.Format("-> adding vector {0}", name));

            System.Xml.XmlNode n = m_doc.CreateElement(name);

            n.AppendChild(CreateValTolNode("TOL_HIG", high));
            n.AppendChild(CreateValTolNode("TOL_MED", med));
            n.AppendChild(CreateValTolNode("TOL_LOW", low));

            AddComment(ref m_root, n.Name);
            m_root.AppendChild(n);
        }

        /// <summary>
        /// Children are numbered from one, SET_1 to SET_4, which GetWaHCalibSettings shifts back to
        /// slots 0..3.
        /// </summary>
        public void AddWaHCalibSettings(string name, int v1, int v2, int v3, int v4)
        {
            log(string.Format("-> adding vector {0}", name));

            System.Xml.XmlNode n = m_doc.CreateElement(name);

            System.Xml.XmlNode ns = m_doc.CreateElement("SET_1");
            ns.InnerText = string.Format("{0}", v1);
            n.AppendChild(ns);

            ns = m_doc.CreateElement("SET_2");
            ns.InnerText = string.Format("{0}", v2);
            n.AppendChild(ns);

            ns = m_doc.CreateElement("SET_3");
            ns.InnerText = string.Format("{0}", v3);
            n.AppendChild(ns);

            ns = m_doc.CreateElement("SET_4");
            ns.InnerText = string.Format("{0}", v4);
            n.AppendChild(ns);

            AddComment(ref m_root, n.Name);
            m_root.AppendChild(n);
        }

        /// <summary>
        /// Builds a detached element with the eight children that SetValoriTolleranze matches by
        /// name. The two double thresholds use current-culture formatting, and the caller attaches
        /// the result.
        /// </summary>
        private System.Xml.XmlNode CreateValTolNode(string name, VAL_TOL v)
        {
            System.Xml.XmlNode v_tol = m_doc.CreateElement(name);

            System.Xml.XmlNode n = m_doc.CreateElement("Soglia_Bordo_Reguniforme");
            n.InnerText = string.Format("{0}", v.Soglia_Bordo_Reguniforme);
            v_tol.AppendChild(n);

            n = m_doc.CreateElement("Soglia_Bordo_Reguniforme_Max");
            n.InnerText = string.Format("{0}", v.Soglia_Bordo_Reguniforme_Max);
            v_tol.AppendChild(n);

            n = m_doc.CreateElement("Soglia_Bordo_Scritte");
            n.InnerText = string.Format("{0}", v.Soglia_Bordo_Scritte);
            v_tol.AppendChild(n);

            n = m_doc.CreateElement("Soglia_Bordo_Scritte_Max");
            n.InnerText = string.Format("{0}", v.Soglia_Bordo_Scritte_Max);
            v_tol.AppendChild(n);

            n = m_doc.CreateElement("Soglia_Reguniforme");
            n.InnerText = string.Format("{0}", v.Soglia_Reguniforme);
            v_tol.AppendChild(n);

            n = m_doc.CreateElement("Soglia_Reguniforme_Cont");
            n.InnerText = string.Format("{0}", v.Soglia_Reguniforme_Cont);
            v_tol.AppendChild(n);

            n = m_doc.CreateElement("Soglia_Scritte");
            n.InnerText = string.Format("{0}", v.Soglia_Scritte);
            v_tol.AppendChild(n);

            n = m_doc.CreateElement("Soglia_Scritte_Cont");
            n.InnerText = string.Format("{0}", v.Soglia_Scritte_Cont);
            v_tol.AppendChild(n);

            return v_tol;
        }

        /// <summary>
        /// Uses the same fixed log file as the reader and writes only after EnableLog(true).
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

        /// <summary>
        /// Stores a copy of the path, which SaveDocument uses; it can be called at any time before
        /// saving.
        /// </summary>
        public void SetFilePath(string path)
        {
            m_filePath = string.Copy(path);
            log(string.Format("file path set to {0}", m_filePath));
        }
    }
}
