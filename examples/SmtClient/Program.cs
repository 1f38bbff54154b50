// Example of the SMT client library (013, with the forms of 015): it does the calling window's
// part. The window implements ISmtFeedback: it shows the images in an ImageView, writes the
// reports, answers each user intervention with OK, returns the GUI parameters, and shows
// SystemInfoForm and DownloadSettingsForm when the controller asks (the settings dialog's Download
// button is pressed after two seconds, as an operator would; SystemInfoForm's Exit is
// pressed after five updates). The server addresses come
// from DHCP-Server-Config.xml beside the program: the OCO is 127.0.0.1, PCO 1 is 127.0.0.2, where
// the SMT server of 014 is to run.
//
// usage: SmtClientExample.exe [JOB ...]   (JobType names; all jobs when none is given)
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using BRIVONOR.ImageProcessing;
using BRIVONOR.ImageProcessing.Controls;
using BRIVONOR.Smt.Client;

class SmtWindow : Form, ISmtFeedback
{
    readonly ImageView mView = new ImageView { Dock = DockStyle.Fill };
    readonly TextBox mLog = new TextBox { Dock = DockStyle.Right, Width = 420, Multiline = true, ScrollBars = ScrollBars.Vertical };
    readonly SystemInfoForm mSystemInfo = new SystemInfoForm();
    readonly SmtController mController;
    readonly GuiParams mParams = new GuiParams();

    public SmtWindow(List<JobType> jobs)
    {
        Text = "SMT client example";
        Width = 1000;
        Height = 600;
        SmtToolbar toolbar = new SmtToolbar { Dock = DockStyle.Top, ImgView = mView };
        Controls.Add(mView);
        Controls.Add(mLog);
        Controls.Add(toolbar);

        mParams.ServerIPs = SmtController.GetServerIPs();
        mParams.SelectedServers = new int[] { 1 };
        mParams.IlluminationType = IlluminationType.DarkField;
        mParams.DesiredLevel = 80;
        mParams.ImageHeight = 64;
        mParams.LedCurrentPercent = 100;
        mParams.FilterReference = true;
        mParams.FileName = Path.Combine(Configuration.FilePath, "icm-software.bin");

        mController = new SmtController(this, mParams.ServerIPs.Length, Path.Combine(Configuration.FilePath, "hsi.log"));
        mParams.DiagnosticTests = new DiagnosticTest[] {
            new DiagnosticTest("Network", mController.NetworkDiagnostics),
            new DiagnosticTest("Basic Hardware", mController.BasicHardwareDiagnostics),
            new DiagnosticTest("Disk C", mController.CheckDiskCDiagnostics),
            new DiagnosticTest("System Software", mController.SystemSoftwareDiagnostics),
            new DiagnosticTest("Application Software", mController.ApplicationSoftwareDiagnostics),
            new DiagnosticTest("Dr Watson", mController.DrWatsonDiagnostics),
            new DiagnosticTest("SMT", mController.SmtDiagnostics),
            new DiagnosticTest("SMT Images", mController.SmtImagesDiagnostics),
            new DiagnosticTest("Frame Grabber", mController.FrameGrabberDiagnostics),
            new DiagnosticTest("ICM", mController.IcmDiagnostics),
            new DiagnosticTest("Sync IO", mController.SyncIoDiagnostics),
        };
        mController.Jobs.AddRange(jobs);
        Shown += delegate { mController.DoJobs(true); };
    }

    void OnWindow(MethodInvoker action)
    {
        if (InvokeRequired)
            Invoke(action);
        else
            action();
    }

    public GuiParams GetGuiParams()
    {
        return mParams;
    }

    public void EnableAbort(bool enable)
    {
    }

    public void Report(string msg, MessageType type)
    {
        string text = type == MessageType.Error ? "ERROR: " + msg : msg;
        Console.Write(text);
        OnWindow(() => mLog.AppendText(text.Replace("\n", Environment.NewLine)));
    }

    public void UserIntervention(string msg)
    {
        Report("[operator] " + msg + " -> OK\n", MessageType.UserIntervention);
    }

    public void SettingDialog(SystemInfo info)
    {
        OnWindow(delegate
        {
            using (DownloadSettingsForm dialog = new DownloadSettingsForm(info))
            {
                Timer accept = new Timer { Interval = 2000 };
                accept.Tick += delegate { accept.Stop(); ((Button)dialog.Controls.Find("mDownloadBtn", true)[0]).PerformClick(); };
                accept.Start();
                Console.WriteLine("DownloadSettingsForm: {0}", dialog.ShowDialog(this));
            }
        });
    }

    int mSystemInfoUpdates;

    public bool UpdateSystemInfo(SystemInfo info, bool init)
    {
        bool more = false;
        OnWindow(delegate
        {
            mSystemInfo.Owner = this;
            mSystemInfo.Show();
            // The operator reads a few updates of the state, then presses Exit.
            if (!init && ++mSystemInfoUpdates == 5)
                ((Button)mSystemInfo.Controls.Find("mExitBtn", true)[0]).PerformClick();
            more = mSystemInfo.Update(info, init);
        });
        if (init || !more)
            Console.WriteLine("SystemInfoForm {0}", init ? "shown" : "closed by Exit after " + mSystemInfoUpdates + " updates");
        return more;
    }

    public void AddImage(BrivonorImage img, int moduloWidth, bool clear)
    {
        Console.WriteLine("Image '{0}': {1} x {2}", img.Title, img.SizeX, img.SizeY);
        OnWindow(delegate { mView.AddImage(img); mView.ShowImage(mView.Count - 1); });
    }

    public void UpdateImage()
    {
        // Showing the image again has the view resize it from its new data.
        OnWindow(() => mView.ShowImage(mView.ImageIndex));
    }

    public void AddVectors(BrivonorVector[] vectors)
    {
        Console.WriteLine("{0} reference vectors", vectors.Length);
    }

    public void JobFinished(bool success)
    {
        Console.WriteLine("Jobs finished: {0}", success ? "success" : "failure");
        OnWindow(delegate
        {
            Timer close = new Timer { Interval = 1000 };
            close.Tick += delegate { close.Stop(); Close(); };
            close.Start();
        });
    }
}

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        List<JobType> jobs = new List<JobType>();
        foreach (string arg in args)
            jobs.Add((JobType)Enum.Parse(typeof(JobType), arg));
        if (jobs.Count == 0)
            jobs.AddRange((JobType[])Enum.GetValues(typeof(JobType)));
        Application.Run(new SmtWindow(jobs));
    }
}
