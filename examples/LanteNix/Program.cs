// One short example of LanteNix (011): installs the PdfReporter of this build where DoReport looks
// for it, has it turn a report into a PDF, then hands the PDF to PrintReport. Run it as root: the
// install writes to the root folder.
using System;
using System.Diagnostics;
using System.IO;
using LanteNix;

class Program
{
    const string InstallFolder = "/G11/G11_OCO_exe/PdfReporter";

    /// <summary>
    /// DoReport looks for C:\G11\G11_OCO_exe\PdfReporter\PdfReporter.exe. On this host Mono's
    /// process launcher reads that as /G11/G11_OCO_exe/PdfReporter/PdfReporter.exe (drive letter
    /// dropped), while the file check and the started runtime take the name as it stands, a file
    /// in the working folder, whose libraries are then looked for in that folder too; PdfReporter
    /// itself finds its language and images folders below C:/G11/G11_OCO_exe/PdfReporter there.
    /// So the install copies PdfReporter to /G11/G11_OCO_exe/PdfReporter, gives it the name as
    /// written and a C: that is the root folder, and DoReport runs in that folder.
    /// </summary>
    static void Install(string buildFolder)
    {
        Directory.CreateDirectory(InstallFolder);
        foreach (string file in Directory.GetFiles(buildFolder, "*", SearchOption.AllDirectories)) {
            string target = Path.Combine(InstallFolder, file.Substring(buildFolder.Length).TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target, true);
        }
        Link("/", InstallFolder + "/C:");
        Link("PdfReporter.exe", InstallFolder + "/C:\\G11\\G11_OCO_exe\\PdfReporter\\PdfReporter.exe");
        Environment.CurrentDirectory = InstallFolder;
        // PdfReporter opens its own files by backslash paths.
        Environment.SetEnvironmentVariable("MONO_IOMAP", "all");
    }

    static void Link(string target, string name)
    {
        Process ln = Process.Start(new ProcessStartInfo("ln", "-sfn '" + target + "' '" + name + "'") { UseShellExecute = false });
        ln.WaitForExit();
    }

    static int Main(string[] args)
    {
        string folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
        string report = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(folder, "sample", "report_001.xml"));
        string pdf = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "lantenix report.pdf"));
        bool rangeOnly = args.Length > 2 && args[2] == "/rangeonly";

        Install(folder);
        Console.WriteLine("PdfReporter installed in {0}", InstallFolder);

        File.Delete(pdf);
        ClsLanteNix lanteNix = new ClsLanteNix();
        bool started = lanteNix.DoReport(report, pdf, "English", "jobstart", rangeOnly, false);
        Console.WriteLine("DoReport returned {0}; still generating: {1}", started, lanteNix.IsStillGenerating());
        Console.WriteLine(File.Exists(pdf) ? "PDF written: " + pdf + " (" + new FileInfo(pdf).Length + " bytes)" : "No PDF at " + pdf);

        try {
            lanteNix.PrintReport(pdf);
            Console.WriteLine("PrintReport handed the PDF to the desktop's handler");
        } catch (Exception e) {
            Console.WriteLine("PrintReport: {0}: {1}", e.GetType().Name, e.Message);
        }
        return File.Exists(pdf) ? 0 : 1;
    }
}
