using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace LanteNix
{
    /// <summary>
    /// Starts the external PdfReporter tool for report generation and printing.
    /// </summary>
    public class ClsLanteNix : ILanteNix
    {
        private bool m_enableLog;
         
        public ClsLanteNix()
        {
            m_enableLog = false;   // logging is disabled by default
        }

        public bool DoReport(string inPath, string outPath, string language, string from, bool rangeonly, bool asynchronous)
        {
            string pathToExe = "C:\\G11\\G11_OCO_exe\\PdfReporter\\PdfReporter.exe";
            string pathToExeAltern = "C:\\Program Files\\BRIVONOR\\PdfReporter\\PdfReporter.exe";
            string realExe = "";
            FileInfo fExe = new FileInfo(pathToExe);

            // The first install location wins, and the second is tried only when the first file is
            // missing.
            if (!fExe.Exists)
            {
                log(String.Format("Exe {0} was not found, looking for alternative",pathToExe));
                fExe = new FileInfo(pathToExeAltern);
                if (!fExe.Exists)
                {
                    log(String.Format("Exe {0} was not found, cannot proceed", pathToExeAltern));
                    // Shows a message box, so a missing tool blocks the caller until the user
                    // dismisses it.
                    MessageBox.Show(String.Format("PdfReporter doesn't seem to be installed, please, install it to {0} or {1}",pathToExe,pathToExeAltern));
                    return false;
                }
                else
                {
                    realExe = pathToExeAltern;
                }
            }
            else
            {
                realExe = pathToExe;
            }

            log(String.Format("Exe {0} found, proceeding to generate pdf",realExe));
          
            Process myOCO = new Process();
            myOCO.StartInfo.FileName = realExe;
            // Every value goes through QuoteArgValue so paths with spaces stay one argument each.
            myOCO.StartInfo.Arguments = String.Format("/in={0} /out={1} /language={2} /from={3}",QuoteArgValue(inPath),QuoteArgValue(outPath),
                                                QuoteArgValue(language),QuoteArgValue(from));

            if (rangeonly)
            {
                myOCO.StartInfo.Arguments += " /rangeonly";
            }

            log(String.Format("Arguments set to {0}", myOCO.StartInfo.Arguments));

            myOCO.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            log("Starting process...");
            // A failure to start is thrown, not reported as false.
            myOCO.Start();
            if (!asynchronous)
            {
                log("Waiting for process to terminate...");
                // Blocks until the tool exits, and its exit code is never checked, so true means
                // only that it ran.
                myOCO.WaitForExit();
            }
            else
            {
                log("Asynchronous call, so returning without waiting the process to terminate...");
            }

            log("Returning...");

            return true;
        }

        private static string QuoteArgValue(string value)
        {
            // A null value becomes an empty quoted argument so the switch is still passed.
            if (value == null) return "\"\"";
            // Embedded double quotes are removed, not escaped, so a value cannot split into extra
            // switches.
            string clean = value.Replace("\"", "");
            // Counts the backslashes at the end, because a backslash run just before the closing
            // quote would otherwise escape that quote.
            int trailing = clean.Length - clean.TrimEnd('\\').Length;
            // Doubling the trailing backslashes keeps the quote closing, so "C:\out\" is passed as
            // "C:\out\\" and still reads back as C:\out\.
            return "\"" + clean + new string('\\', trailing) + "\"";
        }

        public bool IsStillGenerating()
        {
            return false;
        }

        public void EnableLog(bool st)
        {
            m_enableLog = st;
        }

        private void log(string text)
        {
            // Nothing is written while logging is off, which is the default.
            if (m_enableLog == false) return;

            string logFile = "D:\\Log\\LanteNixDll.log";

            // Opens in append mode for each message, so the log keeps growing across runs.
            using (StreamWriter sw = new StreamWriter(logFile, true))
            {
                sw.WriteLine(text);
                sw.Close();
            }
        }

        public void PrintReport(string path)
        {
            Process pr = new Process();
            pr.StartInfo.FileName = path;
            // Printing goes through the shell verb, so the path must have a print handler
            // registered.
            pr.StartInfo.Verb = "Print";
            pr.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            pr.Start();
        }
    }
}
