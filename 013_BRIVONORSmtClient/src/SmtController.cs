/*
 * Runs calibration, image acquisition, download and diagnostic jobs for the ICMs of the local host
 * (server number 0, named OCO) and the remote hosts (PCOn). mUsedServers lists the server numbers
 * in use. Small accessors turn a position in that list into the per-server remoting proxies, IP
 * address and names, and the Use* methods rebuild the list and hand it to the Hsi serial link.
 * DoJobs reads the GUI parameters and runs the selected jobs in a fixed order. Each job connects,
 * opens the serial interface, does its work and closes its resources, while ExceptionHandler
 * reports failures and clears the job list so later jobs are skipped. Diagnostics gathers per-host
 * text in mLog buffers, selected by mIndex, and writes it to files in DiagnosticsPath together
 * with a summary of all errors.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Management;
using System.Diagnostics;
using BRIVONOR.ImageProcessing;
using BRIVONOR.ImageProcessing.Ipp;
using BRIVONOR.Smt.Server;
using System.Drawing.Imaging;

namespace BRIVONOR.Smt.Client
{
    /// <summary>
    /// Its methods share mutable state: the used-server list, the log position and the success and
    /// diagnostic flags. DoJobs runs the jobs one after another, and DoJobs(true) only moves that
    /// same sequence onto a thread-pool thread.
    /// </summary>
    public class SmtController
    {
        /// <summary>
        /// The proxy and log arrays are sized by serverCount and indexed by server number, so
        /// serverCount must be larger than the highest server number used. The three dictionaries
        /// map an illumination to its working setting (10-12), to the source setting read by
        /// CalibrationValuesCopy (3, 5, 7) and to its reference data set (1-3). Oblique is added to
        /// mSettingDict only by IcmDiagnostics. The log StringBuilders themselves are created in
        /// Diagnostics, not here.
        /// </summary>
        public SmtController(ISmtFeedback feedback, int serverCount, string hsilog)
        {
            mConfig = Configuration.Instance;
            mFeedback = feedback;
            mHsi = new Hsi(mFeedback, hsilog);

            mSysInfo = new SysInfo[serverCount];
            mIcmCom = new Server.IIcmCom[serverCount];
            mImgAcq = new Server.IImgAcq[serverCount];

            mLog = new StringBuilder[serverCount];

            mSettingDict = new Dictionary<IlluminationType, int>();
            mWuhSettingDict = new Dictionary<IlluminationType, int>();
            mReferenceSetDict = new Dictionary<IlluminationType, int>();

            mSettingDict[IlluminationType.DarkField] = 10;
            mSettingDict[IlluminationType.BackLight] = 11;
            mSettingDict[IlluminationType.BrightField] = 12;

            mWuhSettingDict[IlluminationType.DarkField] = 3;
            mWuhSettingDict[IlluminationType.BackLight] = 5;
            mWuhSettingDict[IlluminationType.BrightField] = 7;

            mReferenceSetDict[IlluminationType.DarkField] = 1;
            mReferenceSetDict[IlluminationType.BackLight] = 2;
            mReferenceSetDict[IlluminationType.BrightField] = 3;

            try
            {
                // Removes the exception log from an earlier run, so ExceptionHandler appends only
                // this session's entries; any error while deleting is ignored.
                File.Delete(Configuration.FilePath + StackTrace);
            }
            catch
            {
            }
        }

        public List<JobType> Jobs
        {
            get { return mJobs; }
        }

        /// <summary>
        /// Counts the servers in use now, not the serverCount passed to the constructor. It changes
        /// whenever a Use* method, UnuseFailedServers or ConnectToServers rewrites mUsedServers.
        /// </summary>
        public int ServerCount
        {
            get { return mUsedServers.Length; }
        }

        /// <summary>
        /// Position in mUsedServers whose log buffer the Log* methods write to. SyncIoDiagnostics
        /// also uses ServerCount itself as an extra slot for counter-board output, which is flushed
        /// under the OCO name.
        /// </summary>
        private int Index
        {
            get { return mIndex; }
            set { mIndex = value; }
        }

        /// <summary>
        /// Maps a position to a host name: server 0 gives "OCO" and server 3 gives "PCO3". A
        /// position past the end also gives "OCO", which is how the extra log slot at ServerCount
        /// gets its file name.
        /// </summary>
        private string HostName(int index)
        {
            if (index >= mUsedServers.Length)
                return "OCO";
            int srv = mUsedServers[index];
            if (srv == 0)
                return "OCO";
            return "PCO" + srv;
        }

        /// <summary>
        /// Unlike HostName, server 0 gives "ICM0" here; only a position past the end gives "OCO".
        /// </summary>
        private string IcmName(int index)
        {
            if (index >= mUsedServers.Length)
                return "OCO";
            int srv = mUsedServers[index];
            return "ICM" + srv;
        }

        /// <summary>
        /// Message suffix used only in sequential mode, where a single PCO is in use, e.g. " for
        /// ICM2"; otherwise it is empty.
        /// </summary>
        private string SequenceIcmName(int index)
        {
            if (!mGuiParams.SequentialMode) return "";
            return " for " + IcmName(index);
        }

        /// <summary>
        /// The accessors below turn a position in mUsedServers into the server number that indexes
        /// ServerIPs and the proxy arrays. With the used list {0, 2}, position 1 reads entry 2.
        /// </summary>
        private string ServerIp(int index)
        {
            return mGuiParams.ServerIPs[mUsedServers[index]];
        }

        private SysInfo SysInfo(int index)
        {
            return mSysInfo[mUsedServers[index]];
        }

        private Server.IIcmCom IcmCom(int index)
        {
            return mIcmCom[mUsedServers[index]];
        }

        private Server.IImgAcq ImgAcq(int index)
        {
            return mImgAcq[mUsedServers[index]];
        }

        /// <summary>
        /// Each Use* method replaces mUsedServers and then calls SelectIcms, so the serial link
        /// addresses the same set of ICMs. Here index is a server number, not a position.
        /// </summary>
        private void UsePco(int index)
        {
            mUsedServers = new int[] { index };
            mHsi.SelectIcms(mIcmCom, mUsedServers);
        }

        private void UseOco()
        {
            mUsedServers = new int[] { 0 };
            mHsi.SelectIcms(mIcmCom, mUsedServers);
        }

        private void UsePcos()
        {
            // Cloned, so that later in-place pruning of mUsedServers by UnuseFailedServers or
            // ConnectToServers leaves the GUI's SelectedServers array unchanged.
            mUsedServers = (int[]) mGuiParams.SelectedServers.Clone();
            mHsi.SelectIcms(mIcmCom, mUsedServers);
        }

        private void UseOcoAndPcos()
        {
            // The local host comes first and the selected PCOs follow in their order: selected {1,
            // 3} gives {0, 1, 3}.
            mUsedServers = new int[mGuiParams.SelectedServers.Length + 1];
            mUsedServers[0] = 0;
            mGuiParams.SelectedServers.CopyTo(mUsedServers, 1);
            mHsi.SelectIcms(mIcmCom, mUsedServers);
        }

        /// <summary>
        /// Compacts mUsedServers in place and keeps the order, dropping each server whose proxy
        /// named in rsc reports not OK. toIndex never passes i, so no entry is overwritten before
        /// it is read. Example: {1, 2, 3} with ICM 2 failing becomes {1, 3}. The Hsi selection is
        /// then refreshed to match.
        /// </summary>
        private void UnuseFailedServers(Resource rsc)
        {
            int toIndex = 0;
            // The bound stays fixed during the loop because ServerCount reads mUsedServers.Length,
            // which changes only at Array.Resize.
            for (int i = 0; i < ServerCount; i++)
            {
                if ((rsc & Resource.IcmCom) != 0 && !IcmCom(i).IsOK) continue;
                if ((rsc & Resource.ImgAcq) != 0 && !ImgAcq(i).IsOK) continue;
                mUsedServers[toIndex++] = mUsedServers[i];
            }
            Array.Resize(ref mUsedServers, toIndex);

            mHsi.SelectIcms(mIcmCom, mUsedServers);
        }

        /// <summary>
        /// The four Report helpers differ only in the MessageType they pass to the feedback sink.
        /// </summary>
        private void Report(string msg)
        {
            mFeedback.Report(msg, MessageType.Standard);
        }

        private void ReportHeadline(string msg)
        {
            mFeedback.Report(msg, MessageType.Headline);
        }

        private void ReportError(string msg)
        {
            mFeedback.Report(msg, MessageType.Error);
        }

        private void ReportResult(string msg)
        {
            mFeedback.Report(msg, MessageType.Result);
        }

        /// <summary>
        /// Reads the required server IP addresses from the DHCP server config file.
        /// </summary>
        public static string[] GetServerIPs()
        {
            RegistryKey regkey;
            string file = Configuration.FilePath + "DHCP-Server-Config.xml";
            // If the registry holds a ConfigFilePath value, it overrides the default file in
            // Configuration.FilePath; if the key is absent, the default stays.
            regkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\BRIVONOR International GmbH\DHCP Server", false);
            if (regkey != null)
            {
                file = (string)regkey.GetValue("ConfigFilePath", file);
                regkey.Close();
            }
            global::BRIVONOR.DHCPServer.DHCPServer.Configuration cfg =
                new global::BRIVONOR.DHCPServer.DHCPServer.Configuration();

            cfg.Load(file);

            // One entry per configured server, in configuration order. ServerIp indexes this array
            // by server number, so entry k is the address used for server k. Each server
            // contributes the start address of its first range, so a server without ranges makes
            // ranges[0] throw.
            string[] ips = new string[cfg.Servers.Count];
            for (int i = 0; i < ips.Length; i++)
            {
                global::BRIVONOR.DHCPServer.DHCPServer.Configuration.Server server = cfg.Servers[i];
                List<global::BRIVONOR.DHCPServer.IPAddressRange> ranges = (List<global::BRIVONOR.DHCPServer.IPAddressRange>) server[global::BRIVONOR.DHCPServer.DHCPServer.Cfg.IPAddressRanges];
                ips[i] = ranges[0].Beginning.ToString();
            }
            return ips;
        }

        /// <summary>
        /// Strict form: the first server that cannot be reached or connected throws and ends the
        /// calling job.
        /// </summary>
        private void ConnectToServers()
        {
            ConnectToServers(false);
        }

        /// <summary>
        /// Clears every proxy, then for each used server pings it (1000 ms timeout) and creates its
        /// remoting proxies. mUsedServers is compacted to the servers that passed. A failed server
        /// is also removed from SelectedServers, so later UsePcos calls skip it. With log false the
        /// first failure throws; with log true each failure is logged and the loop goes on. Index
        /// is set to 0 first, so all log lines land in the buffer of position 0.
        /// </summary>
        private void ConnectToServers(bool log)
        {
            Index = 0;

            for (int i = 0; i < mSysInfo.Length; i++)
            {
                mSysInfo[i] = null;
                mIcmCom[i] = null;
                mImgAcq[i] = null;
            }

            Ping ping = new Ping();
            int usedCount = 0;
            for (int i = 0; i < ServerCount; i++)
            {
                int server = mUsedServers[i];
                PingReply reply = ping.Send(ServerIp(i), 1000);
                if (reply.Status == IPStatus.Success)
                {
                    if (log && server != 0)
                    {
                        LogLine(ServerIp(i) + ":  Ping successful");
                    }
                }
                else
                {
                    mGuiParams.SelectedServers = Tools.RemoveFromArray(mGuiParams.SelectedServers, server);
                    string msg = "Could not reach host " + ServerIp(i) + ":   " + reply.Status;
                    if (!log)
                    {
                        throw new Exception(msg);
                    }
                    else
                    {
                        LogError(msg);
                        continue;
                    }
                }
                try
                {
                    // The local host only gets a local SysInfo. It has no ICM or grabber proxies,
                    // so mIcmCom[0] and mImgAcq[0] stay null.
                    if (server == 0) // oco itself
                    {
                        mSysInfo[server] = new SysInfo();
                        SysInfo(i).Name = HostName(i);
                    }
                    else // opc
                    {
                        string url = "tcp://" + ServerIp(i) + ":" + mConfig.TcpPort;
                        // Activator.GetObject only builds a proxy. The Name setter is the first
                        // remote call, so a server that cannot be reached fails there and is
                        // caught below.
                        mSysInfo[server] = (SysInfo) Activator.GetObject(typeof (SysInfo),
                            url + "/Smt.SysInfo", WellKnownObjectMode.Singleton);
                        SysInfo(i).Name = HostName(i);

                        mIcmCom[server] = (IIcmCom) Activator.GetObject(typeof (IIcmCom),
                            url + "/Smt.IcmCom", WellKnownObjectMode.Singleton);
                        IcmCom(i).Name = IcmName(i);

                        mImgAcq[server] = (IImgAcq) Activator.GetObject(typeof (IImgAcq),
                            url + "/Smt.ImgAcq", WellKnownObjectMode.Singleton);
                        ImgAcq(i).Name = IcmName(i);
                    }
                    // usedCount never exceeds i, so this in-place write never overwrites an entry
                    // the loop has not visited yet.
                    mUsedServers[usedCount++] = server;
                    if (log && server != 0)
                    {
                        LogLine(ServerIp(i) + ":  Connection to SMT server successful");
                    }
                }
                catch (Exception e)
                {
                    mGuiParams.SelectedServers = Tools.RemoveFromArray(mGuiParams.SelectedServers, server);
                    string msg = ServerIp(i) + ":  Connection to SMT server failed - " + e.Message;
                    if (!log)
                    {
                        throw new RemotingException(msg);
                    }
                    else
                    {
                        LogError(msg);
                    }
                }
            }
            // Shrinks the list to the servers that connected and updates the ICM selection of the
            // serial link.
            Array.Resize(ref mUsedServers, usedCount);
            mHsi.SelectIcms(mIcmCom, mUsedServers);
        }

        /// <summary>
        /// Iteratively adjusts the LED currents of the selected illumination until the
        /// ICM gains reach the target gain. Afterwards the results are checked:
        /// - the coloration of the illumination must not be too high (MaxAllowedGainColor)
        /// - the current must not be too high (MaxAllowedLedCurrent)
        /// - the target gain must be reached (TargetGainTolerance)
        /// The initial gains are updated and the working setting is burned.
        /// </summary>
        public void WhiteBalance()
        {
            int icmcount = ServerCount;
            IlluminationType illu = mGuiParams.IlluminationType;

            // All arrays are indexed by position in mUsedServers. factor starts at 1, so the first
            // pass applies InitialLedCurrent unchanged.
            int[] ledcurrents_new = new int[icmcount];
            double[] factor = new double[icmcount];
            double[] gainavg = new double[icmcount];
            double[] gaincolor = new double[icmcount];

            int itercount = mConfig.WhiteBalanceIterations;
            // WhiteBalanceWaitTime is scaled by 1000 into milliseconds for Thread.Sleep, e.g. 2.5
            // becomes 2500.
            int sleeptime = Convert.ToInt32(1000.0d * mConfig.WhiteBalanceWaitTime);

            string seq_output = SequenceIcmName(0);
            string operation = illu + " White Balance" + seq_output;
            // Working setting and reference set of the selected illumination, e.g. BackLight gives
            // setting 11 and reference set 2.
            int workset = mSettingDict[illu];
            int refset = mReferenceSetDict[illu];

            for (int iii = 0; iii < icmcount; iii++)
            {
                ledcurrents_new[iii] = mConfig.InitialLedCurrent;
                factor[iii] = 1.0;
            }

            ReportHeadline(operation + "\n");
            try
            {
                mFeedback.EnableAbort(true);
                // Blocks until the operator confirms. In sequential mode the prompt names the
                // single ICM being balanced.
                mFeedback.UserIntervention("Mount the " + illu + " Reference" + seq_output 
                    + " before continuing ...");
                Report("Connecting to PCOs\n");
                ConnectToServers();

                Report("Opening serial interface\n");
                mHsi.OpenSerialInterface(mConfig.ComPort);

                Report("Loading setting " + workset + "\n");
                mHsi.LoadSetting(workset);

                // Converts the percentage to the integer level sent to the ICM with truncating
                // integer division: 80 % gives 80*470/100 = 376.
                int desiredlevelint = mGuiParams.DesiredLevel * 470 / 100;
                Report("Setting desired white reference level: " +
                    mGuiParams.DesiredLevel + "%" + "\n");
                mHsi.SendCommand(TagStream.BuildCommand(HsiTag.DesiredWhiteLevel, 6, desiredlevelint));

                Report("Switching lights\n");
                mHsi.SwitchAllLights(illu, true);

                Report("Encoder off\n");
                mHsi.WriteTag(HsiTag.UseEncoder, false);
                Report("Exposure correction off\n");
                mHsi.WriteTag(HsiTag.UseExposureCorrection, false);
                Report("White control on\n");
                mHsi.WriteTag(HsiTag.UseWhiteControl, true);

                bool allOK;
                do
                {
                    Report("\nSetting LED currents\n");
                    for (int iii = 0; iii < icmcount; iii++)
                    {
                        // Each pass scales the current by the factor from the previous pass and
                        // caps it at 1000. Example: 500 × 1.141 gives 570, because the cast
                        // truncates.
                        ledcurrents_new[iii] = (int) (ledcurrents_new[iii] * factor[iii]);
                        if (ledcurrents_new[iii] > 1000) ledcurrents_new[iii] = 1000;
                        Report("   " + IcmName(iii) + ": ");
                        ReportResult(ledcurrents_new[iii] + "\n");
                    }
                    mHsi.SetLedCurrent(illu, ledcurrents_new);
                    Report("Waiting for white control to settle ...\n");
                    Thread.Sleep(sleeptime);

                    Report("Reading gains:\n");
                    int[][] gains;
                    // Each ICM gets one row. The coloration below reads entries 0-5, so every row
                    // needs at least six gain values.
                    mHsi.ReadActualGains(out gains);
                    allOK = true;
                    for (int iii = 0; iii < icmcount; iii++)
                    {
                        Report("   " + IcmName(iii) + ": ");
                        gainavg[iii] = 0.0;
                        foreach (int t in gains[iii])
                        {
                            gainavg[iii] += t;
                            ReportResult(" " + t + ", ");
                        }
                        // Each of the three value pairs gives g = exp(-sum/388). color = sqrt(1 −
                        // (gx·gy + gx·gz + gy·gz)/(gx² + gy² + gz²)). Equal g values make the
                        // ratio 1 and the coloration 0; the more they differ, the lower the ratio
                        // and the higher the coloration.
                        double gx = Math.Exp(-(gains[iii][0] + gains[iii][1]) / 388.0);
                        double gy = Math.Exp(-(gains[iii][2] + gains[iii][3]) / 388.0);
                        double gz = Math.Exp(-(gains[iii][4] + gains[iii][5]) / 388.0);
                        gaincolor[iii] = Math.Sqrt(1.0 - (gx*gy + gx*gz + gy*gz)/(gx*gx + gy*gy + gz*gz));

                        gainavg[iii] /= gains[iii].Length;
                        // Scale factor for the next pass: 2^((avg − target)/105). Example: target
                        // 200 and avg 220 give 2^(20/105) ≈ 1.141, which raises the current; an
                        // avg below target gives a factor below 1.
                        factor[iii] = Math.Pow(2.0, (gainavg[iii] - mConfig.TargetGain) / 105.0);
                        // Checks the relative deviation: with tolerance 0.05, an avg of 220
                        // against 200 deviates by 0.10 and fails. A failing ICM still counts as
                        // done when its current is already at the 1000 cap and the factor asks for
                        // more, because the loop cannot raise it further.
                        if (Math.Abs(gainavg[iii]/mConfig.TargetGain - 1.0) > mConfig.TargetGainTolerance)
                        {
                            if (ledcurrents_new[iii] < 1000 || factor[iii] < 1.0)
                            {
                                allOK = false;
                            }
                        }

                        ReportResult(string.Format("   average={0:f0}", gainavg[iii]));
                        // allOK is shared by all ICMs of a pass. Once one ICM fails, the ICMs
                        // after it in the same pass print no color value.
                        if (allOK)
                        {
                            ReportResult(string.Format("      color={0:f1}%", 100.0*gaincolor[iii]));
                        }
                        Report("\n");
                    }
                    // The loop stops when every ICM is within tolerance or capped, or after
                    // WhiteBalanceIterations passes.
                    itercount--;
                }
                while (!allOK && itercount > 0);
                Report("\n");

                bool success = true;
                // Final check per ICM. Each failing check replaces err, so when several fail, the
                // last one ('Target gain not reached') is reported. This target check has no
                // exemption for capped currents, so an ICM that stopped the loop at 1000 still
                // fails here.
                for (int iii = 0; iii < icmcount; iii++)
                {
                    string err = "";
                    if (gaincolor[iii] > mConfig.MaxAllowedGainColor)
                    {
                        err = "White balance coloration too high" + "\n";
                    }
                    if (ledcurrents_new[iii] > mConfig.MaxAllowedLedCurrent)
                    {
                        err = "Necessary LED current too high" + "\n";
                    }
                    if (Math.Abs(gainavg[iii]/mConfig.TargetGain - 1.0) > mConfig.TargetGainTolerance)
                    {
                        err = "Target gain not reached" + "\n";
                    }
                    if (err.Length > 0)
                    {
                        Report(IcmName(iii) + " not OK: " + err);
                        success = false;
                    }
                }

                // These steps run even if an ICM failed the checks; success only changes the
                // closing headline from 'completed' to 'successful'.
                Report("White control off\n");
                mHsi.WriteTag(HsiTag.UseWhiteControl, false);
                Report("Updating initial gains\n");
                mHsi.WriteTag(HsiTag.UpdateInitialGains, true);
                Report("Select shading reference " + refset + "\n");
                // mReferenceSetDict holds 1-based set numbers, while these tags take a 0-based
                // index: set 2 becomes 1.
                mHsi.WriteTag(HsiTag.SelectRefDataBlack, refset-1);
                mHsi.WriteTag(HsiTag.SelectRefDataShading, refset-1);
                Report("Burning setting " + workset + "\n");
                mHsi.BurnSetting(workset);

                ReportHeadline(operation + (success ? " successful" : " completed") + "\n");
                mFeedback.EnableAbort(false);
            }
            catch (Exception e)
            {
                ExceptionHandler(e, operation);
            }

            // Cleanup runs after success and after failure. Errors here are ignored, so closing
            // the serial interface is still attempted.
            try { mHsi.SwitchAllLights(illu, false); }
            catch {}
            try { mHsi.CloseSerialInterface(); }
            catch {}

            Report("\n");
        }

        /// <summary>
        /// DoJobs runs this once with all selected PCOs before the per-ICM shading loop. It loads
        /// the working setting on every ICM and sets the lights, encoder, average mode and exposure
        /// correction. It then closes the serial interface but does not switch the lights back off.
        /// </summary>
        public void PrepareSequentialReferenceAcquisition(ShadingType shadingType)
        {
            IlluminationType illu = mGuiParams.IlluminationType;
            int workset = mSettingDict[illu];
            string operation = "Preparing ICMs for sequential " + illu + " " + shadingType + " Reference Acquisition";

            ReportHeadline(operation + "\n");
            try
            {
                mFeedback.EnableAbort(true);
                Report("Connecting to PCOs\n");
                ConnectToServers();

                Report("Opening serial interface\n");
                mHsi.OpenSerialInterface(mConfig.ComPort);

                Report("Loading setting " + workset + "\n");
                mHsi.LoadSetting(workset);

                Report("Switching lights\n");
                // Lights are on only for a shading reference; a black reference is taken in the
                // dark.
                mHsi.SwitchAllLights(illu, shadingType == ShadingType.Shading);

                Report("Encoder off\n");
                mHsi.WriteTag(HsiTag.UseEncoder, false);
                Report("Set average mode\n");
                mHsi.WriteTag(HsiTag.SetAverageMode, 1);
                Report("Exposure correction off\n");
                mHsi.WriteTag(HsiTag.UseExposureCorrection, false);

                mFeedback.EnableAbort(false);
            }
            catch (Exception e)
            {
                ExceptionHandler(e, operation);
            }

            try { mHsi.CloseSerialInterface(); }
            catch {}

            Report("\n");
        }

        /// <summary>
        /// Acquires a black or shading reference image on all used ICMs, checks the
        /// reference values and downloads the reference data to the ICMs.
        /// </summary>
        public void ReferenceAcquisition(ShadingType shadingType)
        {
            IlluminationType illu = mGuiParams.IlluminationType;
            int workset = mSettingDict[illu];
            int refset = mReferenceSetDict[illu];
            int icmCount = ServerCount;

            // Filtering applies only to shading references, and only when the GUI asks for it.
            bool filter = mGuiParams.FilterReference && shadingType == ShadingType.Shading;

            string seq_output = shadingType == ShadingType.Shading ? SequenceIcmName(0) : "";
            string operation = illu + " " + shadingType + " Reference Acquisition" + seq_output;

            ReportHeadline(operation + "\n");
            try
            {
                mFeedback.EnableAbort(true);
                if (shadingType == ShadingType.Shading)
                {
                    // The operator is asked to mount the reference unless a white balance in this
                    // run already prompted for it. In sequential mode every ICM gets its own
                    // prompt.
                    if (!mJobs.Contains(JobType.WhiteBalance) || mGuiParams.SequentialMode)
                    {
                        mFeedback.UserIntervention("Mount the " + illu + " Reference" + seq_output 
                            + " before continuing ...");
                    }
                }
                Report("Connecting to PCOs\n");
                ConnectToServers();

                Report("Opening serial interface\n");
                mHsi.OpenSerialInterface(mConfig.ComPort);

                Report("Preparing reference image acquisition using setting " + workset + "\n");
                mHsi.PrepareShading(shadingType, workset);
                if (shadingType == ShadingType.Shading)
                {
                    Report("Desired white reference level: " + mGuiParams.DesiredLevel + "%" + "\n");
                    Report("Shading clip threshold: " + mConfig.ShadingClipThreshold + "\n");
                }

                Report("Switching lights\n");
                mHsi.SwitchAllLights(illu, shadingType == ShadingType.Shading);

                Report("Encoder off\n");
                mHsi.WriteTag(HsiTag.UseEncoder, false);
                Report("Set average mode\n");
                mHsi.WriteTag(HsiTag.SetAverageMode, 1);
                Report("Exposure correction off\n");
                mHsi.WriteTag(HsiTag.UseExposureCorrection, false);

                int[] lineLen;
                BrivonorImage img;
                // Opens the grabbers and creates a composite image as wide as all ICM lines
                // together and ReferenceImageHeight lines high.
                PrepareImageAcquisition(out img, out lineLen, mConfig.ReferenceImageHeight);
                img.Title = illu + " " + shadingType + " Ref";

                Thread.Sleep(3000); // wait 3 seconds for fans and LEDs to settle down
                // Uses a 1000 ms timeout, mirrors each part and saves each ICM's part as a JPEG
                // file.
                SnapImages(img, lineLen, 1000, true, true);
                img.Title += seq_output;
                mFeedback.UpdateImage();

                int planecount = img.NumPlanes;
                BrivonorVector[] vec = new BrivonorVector[planecount];
                // Gives one column-mean vector per color plane of the composite image, so each
                // vector holds one averaged value for every pixel of all ICMs side by side.
                Img.MeanVertical(img, vec);

                float[,] regCoeffs = null;
                if (filter)
                {
                    Report("Applying reference filter, radius=" + mConfig.RefFilterRadius + '\n');
                    regCoeffs = Vec.CalcQuadraticRegressionCoefficients(mConfig.RefFilterRadius);
                }

                // left is where the current ICM's slice starts in the composite vectors. It moves
                // on by that ICM's line length at the end of each pass.
                int left = 0;
                bool allOK = true;
                BrivonorVector[][] rVec = new BrivonorVector[icmCount][];
                for (int ii = 0; ii < icmCount; ii++)
                {
                    rVec[ii] = new BrivonorVector[planecount];

                    // Starting values that the first plane's real values replace; min and max are
                    // then tracked over all planes of this ICM.
                    float globalMin = 999;
                    float globalMax = -1;
                    int minTop = 0;
                    int minLeft = 0;
                    int maxTop = 0;
                    int maxLeft = 0;

                    int minIndex = 0;
                    int maxIndex = 0;
                    float min = 0;
                    float max = 0;

                    for (int planescanned = 0; planescanned < planecount; planescanned++)
                    {
                        rVec[ii][planescanned] = new BrivonorVector();
                        // Copies this ICM's slice: lineLen[ii] values starting at left.
                        Vec.Copy(vec[planescanned], rVec[ii][planescanned], left, lineLen[ii]);

                        if (filter)
                        {
                            BrivonorVector pe = new BrivonorVector();
                            BrivonorVector po = new BrivonorVector();
                            // Odd and even pixels are filtered separately with the quadratic
                            // regression kernel, values below 1.0 are thresholded, and the two
                            // halves are joined again. The result is also copied back into vec, so
                            // AddVectors later shows the filtered profile.
                            Vec.SplitOddEven(rVec[ii][planescanned], pe, po);
                            Vec.FilterQuadraticRegression(pe, pe, regCoeffs);
                            Vec.Threshold(pe, pe, 1.0f, IppCmpOp.Less);
                            Vec.FilterQuadraticRegression(po, po, regCoeffs);
                            Vec.Threshold(po, po, 1.0f, IppCmpOp.Less);
                            Vec.JoinOddEven(pe, po, rVec[ii][planescanned]);
                            Vec.Copy(rVec[ii][planescanned], vec[planescanned], left);
                        }

                        // Min and max are found before the shading scaling below, so the limits
                        // checked later apply to the unscaled means.
                        Vec.MinMaxIndex(rVec[ii][planescanned], out min, out minIndex, out max, out maxIndex);
                        if (max > globalMax)
                        {
                            globalMax = max;
                            // The position is counted from the far end of the slice: lineLen 4000
                            // and index 10 give 3989. maxLeft records the plane for ColorName.
                            maxTop = lineLen[ii] - 1 - maxIndex;
                            maxLeft = planescanned;
                        }
                        if (min < globalMin)
                        {
                            globalMin = min;
                            minTop = lineLen[ii] - 1 - minIndex;
                            minLeft = planescanned;
                        }
                        if (shadingType == ShadingType.Shading)
                        {
                            // Scale vector to specified desired level
                            var f = 100.0f/(float) mGuiParams.DesiredLevel;
                            // Example: a desired level of 80 % gives f = 1.25, so a mean of 100
                            // becomes 125.
                            Vec.MulConstant(rVec[ii][planescanned], rVec[ii][planescanned], f);
                        }
                    }

                    BrivonorVector vecnum = new BrivonorVector();
                    // Coloration: per pixel, vecnum is r²+g²+b² and vecden is rg+rb+gb, and the
                    // two are divided element-wise. For equal planes both sums are equal, the
                    // ratio is 1 and cLoss is 0. Vec.Min over the whole line enters cLoss. The
                    // code reads planes 0-2, so the image needs at least three planes.
                    Vec.Mul(rVec[ii][0], rVec[ii][0], vecnum);
                    Vec.MulAcc(rVec[ii][1], rVec[ii][1], vecnum);
                    Vec.MulAcc(rVec[ii][2], rVec[ii][2], vecnum);
                    BrivonorVector vecden = new BrivonorVector();
                    Vec.Mul(rVec[ii][0], rVec[ii][1], vecden);
                    Vec.MulAcc(rVec[ii][0], rVec[ii][2], vecden);
                    Vec.MulAcc(rVec[ii][1], rVec[ii][2], vecden);
                    Vec.Div(vecnum, vecden, vecden);
                    double cLoss = Math.Sqrt(1f - Vec.Min(vecden));

                    ReportResult(IcmName(ii)
                        + ":    min=" + Tools.FormatFloat(globalMin, 3, 0)
                        + " at " + img.ColorName(minLeft) + "[" + minTop + "]"
                        + ",    max=" + Tools.FormatFloat(globalMax, 3, 0)
                        + " at " + img.ColorName(maxLeft) + "[" + maxTop + "]");
                    if (shadingType == ShadingType.Shading)
                    {
                        ReportResult("      color=" + (100.0*cLoss).ToString("f1") + "%");
                    }
                    Report("\n");

                    string err = "";
                    // Shading fails on a color above MaxAllowedShadingColor, a minimum below
                    // MinAllowedShadingValue or a maximum above 128, and the last failing check
                    // names the error. A black reference fails only if its maximum is above 20.
                    if (shadingType == ShadingType.Shading)
                    {
                        if (cLoss > mConfig.MaxAllowedShadingColor)
                        {
                            err = "Shading coloration too high" + "\n";
                        }
                        if (globalMin < mConfig.MinAllowedShadingValue)
                        {
                            err = "Minimum shading value too low" + "\n";
                        }
                        if (globalMax > 128.0f)
                        {
                            err = "Maximum shading value too high" + "\n";
                        }
                    }
                    else if (globalMax > 20.0f)
                    {
                        err = "Maximum black level too high" + "\n";
                    }
                    if (err.Length > 0)
                    {
                        Report(IcmName(ii) + " not OK: " + err);
                        allOK = false;
                    }
                    if (shadingType == ShadingType.Shading)
                    {
                        // Clipping runs after the checks and changes only rVec, which is the data
                        // downloaded below.
                        ClipReference(rVec[ii], mConfig.ShadingClipThreshold);
                    }

                    left += lineLen[ii]; // get ready for next server
                }
                // The profiles are shown only when filtering ran, because only then was vec
                // changed.
                if (filter)
                {
                    mFeedback.AddVectors(vec);
                }
                Report("Downloading reference data set " + refset + " ...\n");
                // Every ICM's vectors are downloaded even if a check failed; allOK only picks the
                // word in the headline.
                mHsi.DownloadShading(shadingType, refset, rVec);

                ReportHeadline(operation + (allOK ? " successful" : " completed") + "\n");
                mFeedback.EnableAbort(false);
            }
            catch (Exception e)
            {
                ExceptionHandler(e, operation);
            }

            // In sequential mode the lights stay on for the next ICM; DoJobs switches them off
            // with LightsOff after the last one.
            try { if (!mGuiParams.SequentialMode) mHsi.SwitchAllLights(illu, false); }
            catch {}
            try { mHsi.CloseSerialInterface(); }
            catch {}
            // Closes the grabbers opened by PrepareImageAcquisition, also after an exception.
            CloseAcquisitionHardware();

            Report("\n");
        }

        /// <summary>
        /// Marks unusable pixels: if any plane at pixel i is below threshold, every plane at i is
        /// set to 0x80. Example with threshold 30: planes (25, 60, 70) become (128, 128, 128),
        /// while (40, 60, 70) stay as they are. Every vector must be at least as long as vec[0].
        /// </summary>
        private unsafe void ClipReference(BrivonorVector[] vec, float threshold)
        {
            for (int i = 0; i < vec[0].Length; i++)
            {
                bool clip = false;
                for (int p = 0; p < vec.Length; p++)
                {
                    if (vec[p].Data[i] < threshold)
                    {
                        clip = true;
                    }
                }
                if (clip)
                {
                    for (int p = 0; p < vec.Length; p++)
                    {
                        vec[p].Data[i] = 0x80;
                    }
                }
            }
        }

        /// <summary>
        /// Grabs one image, or keeps grabbing while ContinuesGrab stays set. LED currents are
        /// scaled by the GUI percentage and corrections are set as chosen, and the GUI parameters
        /// are read again before every frame.
        /// </summary>
        public void Snap()
        {
            IlluminationType illu = mGuiParams.IlluminationType;
            int workset = mSettingDict[illu];
            int icmcount = ServerCount;

            string operation = illu + (mGuiParams.ContinuesGrab ? " Grab" : " Snap");

            ReportHeadline(operation + "\n");
            try
            {
                mFeedback.EnableAbort(true);
                Report("Connecting to PCOs\n");
                ConnectToServers();

                Report("Opening serial interface\n");
                mHsi.OpenSerialInterface(mConfig.ComPort);

                Report("Loading setting " + workset + "\n");
                mHsi.LoadSetting(workset);

                Report("Reading LED currents:  ");
                // The base currents are those stored in the working setting, and scaled values are
                // capped at 1000: 600 at 150 % gives 900, and at 200 % gives 1000. The
                // multiplication comes before the integer division.
                int[] ledcurrents = mHsi.GetLedCurrent(illu);
                int[] ledcurrents_new = new int[icmcount];
                for (int i = 0; i < icmcount; i++)
                {
                    Report(ledcurrents[i] + "  ");
                    ledcurrents_new[i] = Math.Min(ledcurrents[i]*mGuiParams.LedCurrentPercent/100, 1000);
                }
                Report("\n");
                mHsi.SetLedCurrent(illu, ledcurrents_new);

                mHsi.SwitchAllLights(illu, true);
                mHsi.WriteTag(HsiTag.UseEncoder, mGuiParams.UseEncoder);
                if (!mGuiParams.UseEncoder)
                {
                    mHsi.WriteTag(HsiTag.SetAverageMode, 1);
                }
                mHsi.WriteTag(HsiTag.UseBlackLevelCorrection, mGuiParams.BlackCorrection);
                mHsi.WriteTag(HsiTag.UseShadingCorrection, mGuiParams.ShadingCorrection);
                mHsi.WriteTag(HsiTag.MirrorLine, true);

                int[] lineLen;
                BrivonorImage img;
                PrepareImageAcquisition(out img, out lineLen, mGuiParams.ImageHeight);
                img.Title = operation;
                do
                {
                    // A null return ends the loop.
                    GuiParams tmpGuiParams = mFeedback.GetGuiParams();
                    if (tmpGuiParams == null) break;
                    // A height of 0 means the height is unchanged.
                    if (tmpGuiParams.ImageHeight == 0) tmpGuiParams.ImageHeight = mGuiParams.ImageHeight;
                    // A new height needs new grabber image sizes and a new composite image, which
                    // replaces the displayed one in the feedback.
                    if (tmpGuiParams.ImageHeight != mGuiParams.ImageHeight)
                    {
                        for (int i = 0; i < icmcount; i++)
                        {
                            ImgAcq(i).SetImageSize(lineLen[i], tmpGuiParams.ImageHeight);
                        }
                        img = new BrivonorImage(img.SizeX, tmpGuiParams.ImageHeight, PixelType.Byte, 3);
                        img.Title = operation;
                        mFeedback.AddImage(img, -lineLen[0], true);
                    }
                    // Only parameters that differ from the previous frame are sent. Currents are
                    // always scaled from the originals read above, not from the last scaled
                    // values.
                    if (tmpGuiParams.LedCurrentPercent != mGuiParams.LedCurrentPercent)
                    {
                        for (int i = 0; i < icmcount; i++)
                        {
                            ledcurrents_new[i] = Math.Min(ledcurrents[i]*tmpGuiParams.LedCurrentPercent/100, 1000);
                        }
                        mHsi.SetLedCurrent(illu, ledcurrents_new);
                    }
                    if (tmpGuiParams.UseEncoder != mGuiParams.UseEncoder)
                    {
                        mHsi.WriteTag(HsiTag.UseEncoder, tmpGuiParams.UseEncoder);
                        // Average mode is 1 without encoder and 0 with it, matching the setup
                        // before the loop.
                        mHsi.WriteTag(HsiTag.SetAverageMode, tmpGuiParams.UseEncoder ? 0 : 1);
                    }
                    if (tmpGuiParams.BlackCorrection != mGuiParams.BlackCorrection)
                    {
                        mHsi.WriteTag(HsiTag.UseBlackLevelCorrection, tmpGuiParams.BlackCorrection);
                    }				
                    if (tmpGuiParams.ShadingCorrection != mGuiParams.ShadingCorrection)
                    {
                        mHsi.WriteTag(HsiTag.UseShadingCorrection, tmpGuiParams.ShadingCorrection);
                    }
                    // The new parameters become the baseline for the next frame's comparison.
                    mGuiParams = tmpGuiParams;
                    // Uses a 10 s timeout and no mirroring. Part images are saved as JPEG only for
                    // a single snap, not during continuous grabbing.
                    SnapImages(img, lineLen, 10*1000, false, !mGuiParams.ContinuesGrab);
                    mFeedback.UpdateImage();
                } while (mGuiParams.ContinuesGrab);

                ReportHeadline("Done\n");
                mFeedback.EnableAbort(false);
            }
            catch (Exception e)
            {
                ExceptionHandler(e, operation);
            }

            try { mHsi.SwitchAllLights(illu, false); }
            catch {}
            try { mHsi.CloseSerialInterface(); }
            catch {}
            CloseAcquisitionHardware();

            Report("\n");
        }

        /// <summary>
        /// Reads each ICM's line length over the serial link, then opens and sizes every grabber.
        /// It returns a byte image with three planes whose width is the sum of the line lengths;
        /// e.g. lengths 3000 and 3500 give 6500 columns. The negative first line length passed to
        /// AddImage is the same offset that Snap passes when it replaces the image.
        /// </summary>
        private void PrepareImageAcquisition(out BrivonorImage compimg, out int[] linelen, int numlines)
        {
            int icmcount = ServerCount;
            int lineLenSum = 0;

            Report("ICM line length:  ");
            mHsi.ReadLineLength(out linelen);
            for (int i = 0; i < icmcount; i++)
            {
                Report(linelen[i] + "  ");
                lineLenSum += linelen[i];
            }
            Report("\n");

            Report("Opening frame grabber\n");
            for (int i = 0; i < icmcount; i++)
            {
                Index = i;
                ImgAcq(i).OpenAcqHardware("X64-CL_Express_1", "smt.ccf");
                ImgAcq(i).SetImageSize(linelen[i], numlines);
            }

            compimg = new BrivonorImage(lineLenSum, numlines, PixelType.Byte, 3);
            mFeedback.AddImage(compimg, -linelen[0], false);

            Report(string.Format("Aquiring image:  {0} lines\n", numlines));
        }

        /// <summary>
        /// Starts every ICM's acquisition at once through asynchronous delegate calls, so all
        /// grabbers capture in parallel. It then collects the buffers in order and places each
        /// ICM's part to the right of the previous one. Buffers are packed 32-bit RGB, so a row
        /// holds lineLen×4 bytes. An EndInvoke rethrows the remote call's exception, which ends the
        /// collection.
        /// </summary>
        private void SnapImages(BrivonorImage compimg, int[] linelen, int timeout, bool mirror, bool save)
        {
            int icmcount = ServerCount;
            IAsyncResult[] ias = new IAsyncResult[icmcount];
            SnapImageDelegate[] snapper = new SnapImageDelegate[icmcount];
            for (int i = 0; i < icmcount; i++)
            {
                Index = i;
                // The lambda receives the proxy as its argument and captures only timeout; each
                // ICM gets its own delegate, whose IAsyncResult is kept in ias.
                snapper[i] = imgacq => imgacq.SnapImage(timeout, 5);
                ias[i] = snapper[i].BeginInvoke(ImgAcq(i),  null, null);
            }
            int left = 0;
            BrivonorImage tmpImg = new BrivonorImage();
            for (int i = 0; i < icmcount; i++)
            {
                Index = i;
                byte[] buffer = snapper[i].EndInvoke(ias[i]);
                // The height is taken from the composite image, so every ICM must return that
                // number of lines.
                tmpImg.LoadFromPackedRGB32Buffer(buffer, linelen[i]*4, linelen[i], compimg.SizeY);
                tmpImg.Title = IcmName(i) + " " + compimg.Title;
                if (save)
                {
                    tmpImg.StoreToFile(Configuration.FilePath + tmpImg.Title + ".jpg", ImageFormat.Jpeg);
                }
                if (mirror)
                {
                    // Each part is flipped about its vertical axis before it is placed, so only
                    // the order inside an ICM's part changes, not the order of the parts.
                    Img.Mirror(tmpImg, tmpImg, IppiAxis.Vertical);
                }
                Img.Copy(tmpImg, compimg, left, 0);
                left += tmpImg.SizeX;
            }
        }

        /// <summary>
        /// Closes every used grabber and ignores failures, so one bad server does not keep the
        /// others open.
        /// </summary>
        private void CloseAcquisitionHardware()
        {
            for (int i = 0; i < ServerCount; i++)
            {
                try
                {
                    ImgAcq(i).CloseAcqHardware();
                }
                catch
                {
                }
            }
        }

        // delegate for logging errors with a given index with respect to ServerCount.
        public delegate void LogErrorDelegate(int index, string format, params object[] objs);

        /// <summary>
        /// Tries to reach the local host and every selected PCO, logging each ping and connection
        /// instead of stopping at the first failure. Hosts that fail are removed from
        /// SelectedServers, so the diagnostics that follow address only hosts that answered.
        /// ConnectToServers logs to position 0 and UseOco leaves one server before the flush, so
        /// the log is written under the OCO name.
        /// </summary>
        public void ConnectDiagnostics()
        {
            try
            {
                mLogName = "connect";

                UseOcoAndPcos();
                ConnectToServers(true);
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
            UseOco();
            FlushLog(mLogName);
        }

        /// <summary>
        /// Logs, per host, each network adapter that has a connection ID, with its status, MAC
        /// address and first IP address and subnet, followed by the host's network shares. Adapters
        /// are sorted by connection ID.
        /// </summary>
        public void NetworkDiagnostics()
        {
            try
            {
                mLogName = "network";

                UseOcoAndPcos();
                WmiObject[][] cards = WmiQuery("select * from Win32_NetworkAdapter " +
                                               "where AdapterType=\"Ethernet 802.3\" or NetConnectionID>\"\"",
                                               "NetConnectionID");

                WmiObject[][] shares = WmiQuery("select Name,Path,Status from Win32_Share", null);

                // cards and shares both have one entry per used host, so ii is also the log
                // position.
                for (int ii = 0; ii < cards.Length; ii++)
                {
                    Index = ii;
                    foreach (WmiObject card in cards[ii])
                    {
                        if (card["NetConnectionID"] != null)
                        {
                            LogLine(card["NetConnectionID"]);
                            Log("  Status:       ");
                            // Status codes 0, 2 and 7 map to the first three texts; any other
                            // value takes the last one, 'error'.
                            LogEnum(card["NetConnectionStatus"], new[] { 0, 2, 7 }, new[] { "deactivated", "connected", "cable unplugged", "error" });
                            LogLine();
                            LogLine("  Adapter:      {0}", card["Name"]);
                            LogLine("  MAC address:  {0}", card["MACAddress"]);
                            WmiObject config = card.GetOneRelated("Win32_NetworkAdapterConfiguration");
                            if (config == null)
                            {
                                LogError("WMI network adapter configuration not found for " + card["NetConnectionID"]);
                            }
                            else
                            {
                                string[] ips = config["IPAddress"] as string[];
                                string[] masks = config["IPSubnet"] as string[];
                                // Only the first IP address and subnet mask are logged; a missing
                                // array prints '-'.
                                LogLine("  IP address:   {0}", ips == null ? "-" : ips[0]);
                                LogLine("  Subnet mask:  {0}", masks == null ? "-" : masks[0]);
                                LogLine("  DHCP:         {0}", config["DHCPEnabled"]);
                            }
                            LogLine();
                        }
                    }
                    LogLine();
                    LogLine("Network Shares");
                    LogLine();
                    foreach (WmiObject share in shares[ii])
                    {
                        LogLine("{0,-30} -> {1,-20} {2}", share["Path"], share["Name"], share["Status"]);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
            FlushLog(mLogName);
        }

        /// <summary>
        /// Writes three logs, each cleared by the flush before the next: devices with a non-empty
        /// status other than Degraded, disk drives with their write-cache state and partition
        /// sizes, and memory totals. It then copies a temperature log from every host.
        /// </summary>
        public void BasicHardwareDiagnostics()
        {
            try
            {
                mLogName = "devices";

                UseOcoAndPcos();
                WmiObject[][] devices = WmiQuery("select Name,Status from Win32_PnPEntity " +
                                                 "where Status!=\"\" and Status!=\"Degraded\"", "Name");

                for (int ii = 0; ii < devices.Length; ii++)
                {
                    Index = ii;
                    foreach (WmiObject device in devices[ii])
                    {
                        // Only devices whose status is exactly 'Error' are flagged and added to
                        // the summary.
                        LogLine("Error".Equals(device["Status"]),
                                               "{0,-7} {1}", device["Status"], device["Name"]);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
            FlushLog(mLogName);

            try
            {
                mLogName = "hdd";

                UseOcoAndPcos();
                WmiObject[][] hdds = WmiQuery("select * from Win32_DiskDrive", "Name");

                for (int ii = 0; ii < hdds.Length; ii++)
                {
                    Index = ii;
                    foreach (WmiObject hdd in hdds[ii])
                    {
                        bool err = false;
                        string s = string.Format("{0} Drive   {1}     Write cache ",
                                                 hdd["InterfaceType"], hdd["Caption"]);
                        try
                        {
                            // An enabled write cache counts as an error. If the query throws, the
                            // line is logged with the failure text and without the error flag.
                            err = hdd.IsWriteCacheEnabled();
                            s += err ? "on   =>   ERROR" : "off   =>   OK ";
                        }
                        catch (Exception e)
                        {
                            s += "query failed: " + e.Message;
                        }
                        LogLine(err, s);

                        WmiObject[] parts = hdd.GetRelated("Win32_DiskPartition");
                        double szc = 0.0;
                        // szdp starts at double.MaxValue, so without a drive D the swap check
                        // never fires; it fires when drive C is larger than drive D.
                        double szdp = double.MaxValue;
                        foreach (WmiObject part in parts)
                        {
                            WmiObject logi = part.GetOneRelated("Win32_LogicalDisk");
                            if (logi == null)
                            {
                                LogError("WMI logical disk not found for " + hdd["Caption"]);
                            }
                            else
                            {
                                double sz = 0.0;
                                double fr = 0.0;
                                logi.GetDriveInfo(ref sz, ref fr);
                                if (logi["Name"].ToString() == "C")
                                {
                                    szc = sz;
                                }
                                if (logi["Name"].ToString() == "D")
                                {
                                    szdp = sz;
                                }
                                LogLine("  {0}   Size = {1:g4} GB   Free = {2:g4} GB",
                                        logi["Name"], sz, fr);
                            }
                        }
                        if (szc > szdp)
                        {
                            LogError("Error: drive C and D are swapped.");
                        }
                        LogLine();
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
            FlushLog(mLogName);

            try
            {
                mLogName = "ram";

                UseOcoAndPcos();
                WmiObject[][] query1 = WmiQuery("select TotalPhysicalMemory from Win32_ComputerSystem", null);
                WmiObject[][] query2 = WmiQuery("select FreePhysicalMemory from Win32_OperatingSystem", null);

                for (int i = 0; i < ServerCount; i++)
                {
                    Index = i;
                    // TotalPhysicalMemory is in bytes and FreePhysicalMemory in kilobytes, so the
                    // factors 1e-9 and 1e-6 both give GB: 8 000 000 000 bytes gives 8 GB.
                    double sz = Convert.ToDouble(query1[i][0]["TotalPhysicalMemory"])*1e-9;
                    double fr = Convert.ToDouble(query2[i][0]["FreePhysicalMemory"])*1e-6;
                    LogLine("Total physical memory:   {0:g4} GB", sz);
                    LogLine("Free physical memory:    {0:g4} GB", fr);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
            FlushLog(mLogName);

            // The file is saved per host as <host>-temperature.log.txt, because .log is not among
            // the extensions FlushLog keeps.
            UseOcoAndPcos();
            CopyFile(@"C:\temperature.log");
        }

        /// <summary>
        /// Runs a disk check of C: on every host and collects each host's output through CopyFile
        /// under the name chkdsk-c.txt.
        /// </summary>
        public void CheckDiskCDiagnostics()
        {
            try
            {
                UseOcoAndPcos();
                string log = @"c:\chkdsk-c.txt";
                // "start /MIN /WAIT" runs chkdsk in its own minimised window, sends its output to
                // the log file and waits for it. The timeout is int.MaxValue because a check can
                // run for a long time. The file is then copied.
                ExecuteCommand("cmd", "/c start \"SDT - Check Disk C:\" /MIN /WAIT cmd /c \"chkdsk c: > " + log + '"',
                               int.MaxValue, false);
                CopyFile(log);
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
        }

        public void CheckDiskDDiagnostics()
        {
            try
            {
                // Drive D is checked on the local host only.
                UseOco();
                string log = @"c:\chkdsk-d.txt";
                ExecuteCommand("cmd", "/c start \"SDT - Check Disk D:\" /MIN /WAIT cmd /c \"chkdsk d: > " + log + '"',
                               int.MaxValue, false);
                CopyFile(log);
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
        }

        /// <summary>
        /// Copies startup, DHCP, version and tool configuration files from the hosts that have
        /// them, and records the output of fbwfmgr /displayconfig. It then writes per-host logs of
        /// filtered error events, DHCP-related events and running processes.
        /// </summary>
        public void SystemSoftwareDiagnostics()
        {
            try
            {
                UseOco();
                CopyFile(@"C:\G11\Scripts\pcostart.bat");
                // The path comes from the registry of the local host. An empty result, which
                // ReadRegistry also returns on failure, falls back to the bare file name.
                string config = ReadRegistry(@"HKEY_LOCAL_MACHINE\SOFTWARE\BRIVONOR International GmbH\DHCP Server", "ConfigFilePath")[0];
                if (config == "")
                    config = @"DHCP-Server-Config.xml";
                CopyFile(config);

                UsePcos();
                CopyFile(@"c:\Program Files\BRIVONOR\System tools\rcc.log");

                UseOcoAndPcos();
                CopyFile(@"C:\ImageVersion.txt");
                CopyFile(@"C:\Program Files\BRIVONOR\BRIVONOR Startup Tool\BrivonorStartupTool.ini");
                ExecuteCommand("fbwfmgr", "/displayconfig", 20000, false, "fbwf");
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
            // Clears the buffers without writing them, because each CopyFile and ExecuteCommand
            // above has already flushed its own files.
            FlushLog(null);

            try
            {
                mLogName = "eventlogerr";

                UseOcoAndPcos();
                // Event queries pass no sort property, so entries keep the order WMI returns.
                WmiObject[][] query = WmiQuery("select Type,TimeGenerated,SourceName,Message " +
                                               "from Win32_NTLogEvent where EventType=1", null);
                for (int i = 0; i < query.Length; i++)
                {
                    Index = i;
                    foreach (WmiObject obj in query[i])
                    {
                        LogEvent(obj);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
            FlushLog(mLogName);

            try
            {
                mLogName = "dhcplog";

                UseOcoAndPcos();
                WmiObject[][] query = WmiQuery("select Type,TimeGenerated,SourceName,Message from Win32_NTLogEvent " +
                                               "where SourceName=\"BRIVONOR DHCP Server\" or SourceName=\"Dhcp\"", null);
                for (int i = 0; i < query.Length; i++)
                {
                    Index = i;
                    foreach (WmiObject obj in query[i])
                    {
                        LogEvent(obj);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
            FlushLog(mLogName);

            try
            {
                mLogName = "process";

                UseOcoAndPcos();
                WmiObject[][] query = WmiQuery("select Name from Win32_Process", "Name");
                for (int i = 0; i < query.Length; i++)
                {
                    Index = i;
                    foreach (WmiObject obj in query[i])
                    {
                        LogLine(obj["Name"]);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
            FlushLog(mLogName);
        }

        /// <summary>
        /// Collects data from the local host only: one registry subtree, several startup logs and
        /// configuration files, all text and data files of some directories, and directory
        /// listings. Each item is saved as its own file in the diagnostics folder.
        /// </summary>
        public void ApplicationSoftwareDiagnostics()
        {
            try
            {
                UseOco();
                ReadRegistryKeysLocal(Registry.LocalMachine, @"Software\BRIVONOR\G11");
                CopyFile(@"C:\G11_GUI_StartupLog.txt");
                CopyFile(@"C:\G11\G11_GUI_exe\camConfig.txt");
                CopyFile(@"C:\G11\G11_PCO_exe\StartupLog_PCO.txt");
                CopyFile(@"C:\G11\G11_PCO_exe\Chromasens.ccf");
                CopyFile(@"C:\G11\G11_PCO_exe\Chromasens2.ccf");
                CopyFile(@"C:\G11\G11_PCO_exe\Chromasens2_4064.ccf");
                CopyFile(@"D:\log\log.xml");
                // CopyFilesLocal lists the local directory and then reads each file through the
                // local host's SysInfo, which is the only used server here.
                CopyFilesLocal(@"C:\G11\G11_PCOstart_exe", "*.txt");
                CopyFilesLocal(@"C:\G11\PCOerrLogs", "*.*");
                CopyFilesLocal(@"D:\config", "*.dat");
                ExecuteCommand("cmd", "/c dir /s c:\\g11", 20000, true, "dir-g11");
                ExecuteCommand("cmd", @"/c dir d:\report\reports", 20000, true, "dir-reports");
                ExecuteCommand("cmd", @"/c dir d:\jobpath", 20000, true, "dir-jobpath");
                ExecuteCommand("cmd", @"/c dir d:\working", 20000, true, "dir-working");
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
        }

        /// <summary>
        /// Copies the crash log and the user dump from the common application data folder of every
        /// host. Files ending in .dmp keep their extension when saved.
        /// </summary>
        public void DrWatsonDiagnostics()
        {
            try
            {
                UseOcoAndPcos();
                string dr = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                    + @"\Microsoft\Dr Watson\";
                CopyFile(dr + "drwtsn32.log");
                CopyFile(dr + @"user.dmp");
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
        }

        /// <summary>
        /// Copies this program's configuration and log from Configuration.FilePath on the local
        /// host; the .rtf extension is kept.
        /// </summary>
        public void SmtDiagnostics()
        {
            try
            {
                UseOco();
                string dr = Configuration.FilePath;
                CopyFile(dr + "smtcfg.xml");
                CopyFile(dr + "smtlog.rtf");
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
        }

        /// <summary>
        /// Copies the JPEG parts saved by SnapImages into the diagnostics folder with a shell copy
        /// run through the local host's SysInfo.
        /// </summary>
        public void SmtImagesDiagnostics()
        {
            try
            {
                UseOco();
                ExecuteCommand("cmd", "/c copy " + Configuration.FilePath + "*.jpg " + DiagnosticsPath,
                               60000, false);
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
        }

        /// <summary>
        /// For each PCO, creates and logs the frame-grabber driver's device report, opens the
        /// grabber, and logs its serial number, resources and whether the pixel clock is present.
        /// With no PCO in use it returns before any log is written.
        /// </summary>
        public void FrameGrabberDiagnostics()
        {
            try
            {
                mLogName = "framegrabber";

                UsePcos();
                if (ServerCount == 0)
                    return;

                // The install directory is read from every PCO's registry, but only the first
                // PCO's value builds the paths used for all of them.
                string[] gin = ReadRegistry(@"HKEY_LOCAL_MACHINE\SOFTWARE\DALSA\X64-CL Express Device Driver",
                                            "InstallDir");
                string report = gin[0] + @"\Bin\report.txt";
                // The old report is deleted first, so a report left from an earlier run is not
                // logged as new output.
                ExecuteCommand("cmd", @"/c del """ + report + '"', 20000, false);
                string[] cdm = ExecuteCommand(gin[0] + @"\Bin\CorDeviceManager.exe", @"/bCorX64Exprex /u /s", 20000, false);
                byte[][] rep = ReadFile(report);
                for (int ii = 0; ii < ServerCount; ii++)
                {
                    Index = ii;
                    if (cdm[ii] == null)
                    {
                        LogError("CorDeviceManager.exe could not create frame grabber report");
                    }
                    else
                    {
                        LogBytes(rep[ii]);
                        LogLine();
                        LogLine();
                    }

                    bool opened = false;
                    try
                    {
                        ImgAcq(ii).OpenAcqHardware("X64-CL_Express_1", "smt.ccf");
                        LogLine("Open frame grabber succeeded");
                        opened = true;
                    }
                    catch (Exception e)
                    {
                        LogError(e.Message);
                    }
                    // The serial number is queried even if opening the grabber failed.
                    LogLine("Serial Number: {0}", ImgAcq(ii).GetSerialNumber());
                    if (opened)
                    {
                        LogLine(ImgAcq(ii).GetResources());
                        bool pcp = ImgAcq(ii).IsPixelClockPresent();
                        LogLine(!pcp, "Pixel clock is " + (pcp ? "OK" : "missing!"));
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
            FlushLog(mLogName);
        }

        /// <summary>
        /// Reads each ICM over the serial link and logs its state, versions, voltages,
        /// temperatures, LED controllers and the main values of every setting. It then saves each
        /// setting as a command file per ICM. Errors from opening the serial link are written to
        /// the logs, which are flushed before the ICMs that failed are dropped.
        /// </summary>
        public void IcmDiagnostics()
        {
            try
            {
                mLogName = "icm";

                UsePcos();
                if (ServerCount == 0)
                    return;
                // LogError matches LogErrorDelegate, so Hsi can report errors per ICM together
                // with its position.
                mHsi.OpenSerialInterface(mConfig.ComPort, LogError);

                FlushLog(mLogName);
                UnuseFailedServers(Resource.IcmCom);
                // Adds Oblique with setting 1 so it can be loaded below; the entry stays in the
                // dictionary afterwards.
                mSettingDict[IlluminationType.Oblique] = 1;

                IlluminationType[] illumis = { IlluminationType.Oblique,
                                               IlluminationType.DarkField,
                                               IlluminationType.BackLight,
                                               IlluminationType.BrightField };
                int illumiCount = illumis.Length;

                TagStream[] tagsets = new TagStream[illumiCount];
                TagStream state = null;
                TagStream env = null;
                for (int ii = 0; ii < illumiCount; ii++)
                {
                    // Each setting is loaded in turn and its tags are cached. Sensor state and
                    // environment are read while the DarkField setting is loaded and the encoder
                    // is on.
                    mHsi.LoadSetting(mSettingDict[illumis[ii]]);
                    tagsets[ii] = mHsi.GetSettingTagStream();
                    if (illumis[ii] == IlluminationType.DarkField)
                    {
                        mHsi.WriteTag(HsiTag.UseEncoder, true);
                        state = mHsi.GetSensorStateTagStream();
                        env = mHsi.GetEnvironmentTagStream();
                    }
                }
                // Lights are switched off after the loop, while the last loaded setting,
                // BrightField, is active.
                mHsi.SwitchAllLights(IlluminationType.DarkField, false);

                const string logfmt = "{0,-30}{1}";
                for (int ii = 0; ii < ServerCount; ii++)
                {
                    Index = ii;
                    Log(logfmt, "ICM state:", "");
                    LogEnum(mHsi.ReadCameraState()[ii],
                            new[] { 0, 1, 2, 3, 4, 5, 6 },
                            new[] { "Power on", "Idle", "Download", "Scan idle", "Ready for scan", "Scanning", "Power save", "Unknown"});
                    LogLine();

                    // Bits of ExternalInputs: bit 16 set means Slave, bit 32 set means LED
                    // disabled, and bit 2 set means frame counter reset inactive.
                    LogLine(logfmt, "Sync configuration:",
                            (state[ii, HsiTag.ExternalInputs] & 16) == 0 ? "Master" : "Slave");
                    LogLine(logfmt, "ICM serial number:",
                            tagsets[0][ii, HsiTag.SerialNumber1] + "-" + tagsets[0][ii, HsiTag.SerialNumber2]);
                    LogLine(logfmt, "Firmware version:", tagsets[0].GetString(ii, HsiTag.FirmwareVersion));
                    LogLine(logfmt, "FPGA version:", tagsets[0].GetString(ii, HsiTag.FpgaVersion));
                    try
                    {
                        LogLine(logfmt, "Linearization table:", tagsets[0].GetString(ii, HsiTag.LinearizationTableDescription));
                    }
                    catch
                    {
                        LogLine(logfmt, "Linearization table:", "Not supported");
                    }
                    tagsets[0][ii, HsiTag.SensorType, 0] = 0x2020;
                    LogLine(logfmt, "Sensor type:", tagsets[0].GetString(ii, HsiTag.SensorType).Remove(0, 2));
                    LogLine(logfmt, "LED enable:", (state[ii, HsiTag.ExternalInputs] & 32) == 0 ? "OK" : "Disabled");
                    LogLine(logfmt, "Frame counter reset:", (state[ii, HsiTag.ExternalInputs] & 2) == 0 ? "Active" : "Inactive");
                    LogLine(logfmt, "Frame counter:", state[ii, HsiTag.FrameCounter]);
                    LogLine(logfmt, "Actual integration time [µs]:", String.Format("{0:f3}", state[ii, HsiTag.ActualIntegrationTimeNanosec] / 1000.0f));
                    int sdm = state[ii, HsiTag.CurrentSpeedMode];
                    // Speed mode n is shown as 1/2^n, so 3 gives '1/8'; values above 14 are shown
                    // as 'Invalid'.
                    if (sdm <= 14)
                    {
                        LogLine(logfmt, "Speed mode:", String.Format("1/{0}", (1 << sdm)));
                    }
                    else
                    {
                        LogLine(logfmt, "Speed mode:", "Invalid");
                    }
                    // Uses the vertical resolution of the DarkField setting (tagsets[1]) and the
                    // actual integration time from the sensor state. A negative integration time
                    // gives a negative result, which prints 'Invalid'.
                    var vts = Math.Round(1524.0 / (tagsets[1][ii, HsiTag.PhysResolutionVertical] * Hsi.GetActualIntegrationTime(state, ii)));
                    LogLine(logfmt, "Web speed [m/min]:", vts < 0 ? "Invalid" : vts.ToString() );
                    LogLine(logfmt, "Input voltage [mV]:", env[ii, HsiTag.VoltIn]);
                    LogLine(logfmt, "Supply voltage 1 [mV]:", env[ii, HsiTag.VoltSupply1]);
                    LogLine(logfmt, "Supply voltage 2 [mV]:", env[ii, HsiTag.VoltSupply2]);
                    LogLine(logfmt, "Analoge voltage [mV]:", env[ii, HsiTag.VoltAnaloge]);
                    LogLine(logfmt, "Core voltage [mV]:", env[ii, HsiTag.VoltCore]);
                    LogLine(logfmt, "CCD voltage [mV]:", env[ii, HsiTag.VoltCcd]);
                    LogLine(logfmt, "FPGA temperature [°C]:", env[ii, HsiTag.TempFpga]);
                    LogLine(logfmt, "Board temperature [°C]:", env[ii, HsiTag.TempBoard]);
                    LogLine();
                    LogLine("LED controller");
                    // Goes through every IlluminationType, Oblique included, and each LED tag it
                    // has. LED status 0, 1 and 2 map to the first three texts and anything else to
                    // 'Unknown'; temperatures are stored in hundredths of a degree (×0.01).
                    foreach (IlluminationType ilt in Enum.GetValues(typeof(IlluminationType)))
                    {
                        for (int jj = 0; jj < TagStream.LedTags(ilt, HsiTag.LedStatus).Length; jj++)
                        {
                            LogLine("---------- {0} {1} ----------", ilt.ToString(), jj);
                            Log(logfmt, "Status", "");
                            LogEnum(tagsets[0][ii, TagStream.LedTags(ilt, HsiTag.LedStatus)[jj]],
                                    new[] { 0, 1, 2 },
                                    new[] { "Not responding", "Ready", "Failure", "Unknown"});
                            LogLine();
                            LogLine(logfmt, "Temperature [°C]",
                                    0.01*tagsets[0][ii, TagStream.LedTags(ilt, HsiTag.LedTemperature)[jj]]);
                            LogLine(logfmt, "Firmware",
                                    tagsets[0].GetString(ii, TagStream.LedTags(ilt, HsiTag.LedVersion)[jj]));
                        }
                    }
                    LogLine();
                    // Generation 4 is detected by the presence of the HorizontalWrefStart tag;
                    // otherwise the ICM counts as generation 3.
                    LogLine("ICM generation:   {0}",
                            tagsets[0].Exists(ii, HsiTag.HorizontalWrefStart) ? 4 : 3);
                    LogLine("Firmware supports fractional RGB line delays:   {0}",
                            tagsets[0].Exists(ii, HsiTag.RgbLineDistance));
                    for (int jj = 0; jj < illumiCount; jj++)
                    {
                        IlluminationType illumi = illumis[jj];
                        int set = mSettingDict[illumi];

                        LogLine();
                        LogLine("---------- Setting {0} ({1}) ----------", set, illumi);
                        LogLine(logfmt, "First valid pixel:", tagsets[jj][ii, HsiTag.FirstValidPixel]);
                        LogLine(logfmt, "Line length [pixel]:", tagsets[jj][ii, HsiTag.LineLength]);
                        // On generation 3 ICMs the white reference start is stored in units of 8
                        // pixels, so 50 is shown as 400.
                        int multi = tagsets[jj].Exists(ii, HsiTag.HorizontalWrefStart) ? 1 : 8;
                        LogLine(logfmt, "First white reference pixel:", tagsets[jj][ii, HsiTag.FirstWhiteRefPixel] * multi);
                        // The line distance in 1/1024 lines is rounded to 1/1000 lines: 1536 gives
                        // (1 536 000 + 512)/1024 = 1500.
                        LogLine(logfmt, "RGB delay [1/1000 lines]:", (tagsets[jj].GetRgbLineDistance(ii) * 1000 + 512)/1024);
                        // Integer division: a resolution of 600 gives 25 400 000/600 = 42 333.
                        LogLine(logfmt, "Vertical resolution [µm]:", 25400000 / tagsets[jj][ii, HsiTag.PhysResolutionVertical]);
                        LogLine(logfmt, "Integration time [µs]:", tagsets[jj][ii, HsiTag.IntegrationTimeNanosec] / 1000);
                        LogLine(logfmt, "Nominal speed [mm/s]:", tagsets[jj][ii, HsiTag.SyncModeSpeedRange, 4]);
                        // Two 16-bit words form one 32-bit value: low 100 and high 1 give 100 + 65
                        // 536 = 65 636.
                        LogLine(logfmt, "Encoder resolution [nm]:", tagsets[jj][ii, HsiTag.ExtendedSyncMode, 0] +
                                         (tagsets[jj][ii, HsiTag.ExtendedSyncMode, 1] << 16));
                        LogLine(logfmt, "Scan direction:", tagsets[jj][ii, HsiTag.ScanDirection]);
                        // Index 0 is Oblique, for which no LED currents or gains are listed.
                        if (jj > 0)
                        {
                            Log(logfmt, "LED current:", "");
                            HsiTag[] tags = TagStream.LedTags(illumi, HsiTag.LedCurrent);
                            for (int kk = 0; kk < tags.Length; kk++)
                            {
                                Log("{0} ", tagsets[jj][ii, tags[kk]]);
                            }
                            LogLine();
                            Log(logfmt, "Gains:", "");
                            foreach (int i in tagsets[jj].GetVarData(ii, HsiTag.InitialGains))
                            {
                                Log("{0} ", i);
                            }
                            LogLine();
                        }
                    }
                }
                
                // Turns each cached setting into a command file per ICM, e.g.
                // <diagnostics>icm2-setting11.mk; write errors are ignored.
                for (int jj = 0; jj < illumiCount; jj++)
                {
                    int set = mSettingDict[illumis[jj]];
                    byte[][] cmds = tagsets[jj].BuildCommandFile(set);
                    for (int i = 0; i < ServerCount; i++)
                    {
                        Index = i;
                        string filename = string.Format("{0}{1}-setting{2}.mk", DiagnosticsPath, IcmName(i).ToLower(), set);
                        try
                        {
                            File.WriteAllBytes(filename, cmds[i]);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
            FlushLog(mLogName);
        }

        /// <summary>
        /// Measures sync signals for about acqTime seconds. A counter board counts encoder clocks
        /// and format pulses while every ICM acquires an 8-pixel-wide image whose info pixels carry
        /// the integration time and a format counter. The ICMs' frame counters are read before the
        /// measurement, after it, and after a reset pulse. Counter-board results go to the extra
        /// log slot at ServerCount, which FlushLog(..., true) writes as the OCO file.
        /// </summary>
        public void SyncIoDiagnostics()
        {
            const int acqTime = 12; // seconds
            const int lineLen = 8; // px

            try
            {
                mLogName = "sync";

                UsePcos();
                mHsi.OpenSerialInterface(mConfig.ComPort, LogError);

                for (int i = 0; i < ServerCount; i++)
                {
                    Index = i;
                    try
                    {
                        ImgAcq(i).OpenAcqHardware("X64-CL_Express_1", "smt.ccf");
                    }
                    catch (Exception e)
                    {
                        LogError(e.Message);
                    }
                }
                FlushLog(mLogName);
                // Only ICMs with a working serial link and grabber stay in use; any grabber open
                // error has already been logged.
                UnuseFailedServers(Resource.IcmCom | Resource.ImgAcq);

                int icmcount = ServerCount;
                // Working setting 10 (DarkField) with the line length changed to 8 pixels.
                mHsi.LoadSetting(10);
                mHsi.WriteTag(HsiTag.LineLength, lineLen);
                mHsi.SwitchAllLights(IlluminationType.DarkField, false);
                TagStream setting = mHsi.GetSettingTagStream();
                TagStream state = mHsi.GetSensorStateTagStream();

                Index = ServerCount;
                LogLine("Counter Board Sync Analysis");
                LogLine();
                LogLine("Measurements may be inaccurate.");
                LogLine();

                int cBoardIndex = CounterBoard.FindBoard("PCI-CTR05");
                // The error flag is raised for any board number other than 1, which is the board
                // initialised next.
                LogLine(cBoardIndex != 1, "Found counter board number:  {0}", cBoardIndex >= 0 ? cBoardIndex.ToString() : "None");
                try
                {
                    CounterBoard.Init(1);
                }
                catch (Exception e)
                {
                    LogError("Initialize counter board #1 failed:   " + e.Message);
                }
                // Pulsing FrameCounterReset true and then false resets the ICMs' frame counters
                // before the measurement; the same pulse is used for the reset test at the end.
                CounterBoard.FrameCounterReset = true;
                CounterBoard.FrameCounterReset = false;

                IAsyncResult[] ias = new IAsyncResult[icmcount];
                SnapImageDelegate[] snapper = new SnapImageDelegate[icmcount];
                for (int i = 0; i < icmcount; i++)
                {
                    Index = i;
                    LogLine("ICM Sync Analysis (based on image info pixels)");
                    LogLine();
                    LogLine("Measurements are invalid if actual number of encoder phases does not match calibrated number of phases.");
                    LogLine();

                    try
                    {
                        double itm = Hsi.GetActualIntegrationTime(state, i);
                        // A negative integration time skips this ICM; its ias entry stays null, so
                        // it is also skipped when results are collected.
                        if (itm < 0)
                        {
                            LogError("Invalid ICM speed");
                            continue;
                        }
                        // Number of lines for acqTime seconds: an integration time of 0.0001 gives
                        // 12/0.0001 = 120 000 lines. The timeout is 1300 × 12 + 1000 = 16 600 ms.
                        int ctm = (int) (acqTime/itm);
                        ImgAcq(i).SetImageSize(lineLen, ctm);
                        snapper[i] = imgacq => imgacq.SnapImage(1300 * acqTime + 1000, 1);
                        ias[i] = snapper[i].BeginInvoke(ImgAcq(i), null, null);
                    }
                    catch (Exception e)
                    {
                        LogError(e.Message);
                    }
                }

                BrivonorImage tmpImg = new BrivonorImage();
                byte[][] buffer = new byte[icmcount][];
                // Frame counters before the measurement; fc2 is read after it and fc3 after a
                // further reset pulse.
                int[] fc1 = mHsi.GetSensorStateTagStream()[HsiTag.FrameCounter];

                GC.Collect();

                Index = ServerCount;
                // The counter board measures while EndInvoke waits for the acquisitions, so the
                // measurement window lasts as long as the slowest ICM. Without ICMs, a fixed sleep
                // of acqTime seconds takes its place.
                CounterBoard.StartFormatMeasurement(1024);
                for (int i = 0; i < icmcount; i++)
                {
                    Index = i;
                    try
                    {
                        if (ias[i] != null)
                        {
                            buffer[i] = snapper[i].EndInvoke(ias[i]);
                        }
                    }
                    catch (Exception e)
                    {
                        LogError(e.Message);
                    }
                }
                if (icmcount == 0)
                {
                    Thread.Sleep(1000 * acqTime);
                }

                Index = ServerCount;
                CounterBoard.StopFormatMeasurement();
                int encclk = CounterBoard.ReadCounterLong(2);
                LogLine(encclk == 0, "Received encoder clocks:     {0}", encclk);
                int formatPulsesCB = CounterBoard.ReadCounter(5);
                LogLine(formatPulsesCB == 0, "Received format pulses:      {0}", formatPulsesCB);
                // The word pair of ICM 0 times 4e-6: 250 000 gives 1.0 per clock. It is 0 when no
                // ICM remains, and AnalyseSyncCounters then reports in clocks.
                double mmPerEncClock = ServerCount == 0 ? 0.0 : 4.0e-6 * (setting[0, HsiTag.ExtendedSyncMode, 0] +
                    (setting[0, HsiTag.ExtendedSyncMode, 1] << 16));
                int[] fc2 = mHsi.GetSensorStateTagStream()[HsiTag.FrameCounter];
                CounterBoard.FrameCounterReset = true;
                CounterBoard.FrameCounterReset = false;
                int[] fc3 = mHsi.GetSensorStateTagStream()[HsiTag.FrameCounter];

                AnalyseSyncCounters(CounterBoard.FormatLenEncClk, mmPerEncClock);
                LogLine("Digital inputs:              0x{0:X2}", CounterBoard.DigitalInput);
                // A value of 0xFF on all digital inputs is reported as a possibly missing IO-board
                // connection.
                if (CounterBoard.DigitalInput == 0xFF)
                {
                    LogError("Connection of IO-board to counter board is possibly missing");
                }
                for (int i = 0; i < icmcount; i++)
                {
                    Index = i;
                    // 25 400 / vertical resolution: 600 gives 42.3. It is passed to
                    // AnalyseSyncImage as its per-line length factor. us_px is TimePerPixel ×
                    // 1e-5, e.g. 100 gives 0.001.
                    double px_mm = 25400.0/setting[i, HsiTag.PhysResolutionVertical];
                    double us_px = setting[i, HsiTag.TimePerPixel]*10.0e-6;
                    if (buffer[i] != null)
                    {
                        // The height is recovered from the buffer size: a row is 8 pixels × 4
                        // bytes, so 3 840 000 bytes give 120 000 rows.
                        tmpImg.LoadFromPackedRGB32Buffer(buffer[i], lineLen*4, lineLen, buffer[i].Length/(lineLen*4));
                        // Encoder clocks implied by the image: rows × px_mm ÷ mmPerEncClock; the
                        // mono-phase figure is twice that.
                        Log("Received encoder clocks (img):     {0}", Math.Round(tmpImg.SizeY*px_mm/mmPerEncClock));
                        LogLine("     (mono-phase: {0})", Math.Round(2*tmpImg.SizeY*px_mm/mmPerEncClock));
                        AnalyseSyncImage(tmpImg, us_px, px_mm);
                    }
                    int rx = fc1[i];
                    // Format pulses the ICM counted between fc1 and fc2; zero is flagged as an
                    // error.
                    int fp1 = fc2[i] - rx;
                    LogLine(fp1 == 0, "Received format pulses (state):    {0}", fp1);
                    int fp3 = fc3[i];
                    // After the reset pulse a counter lower than fc2 passes. A value that is not
                    // lower and not zero fails, and 0 together with fc2 = 0 logs nothing.
                    if (fp3 < fc2[i])
                        LogLine("Frame Counter Reset Test:          OK");
                    else if (fp3 != 0)
                        LogError("Frame Counter Reset Test:          Failed");
                }
            }
            catch (Exception e)
            {
                // Stops a running counter measurement before the error is handled, and ignores a
                // second failure.
                try { CounterBoard.StopFormatMeasurement(); }
                catch {}
                ExceptionHandler(e);
            }
            // addOco also writes the extra slot at ServerCount, which holds the counter-board
            // lines.
            FlushLog(mLogName, true);
        }

        /// <summary>
        /// Logs the range of format lengths measured by the counter board, in encoder clocks or
        /// converted to mm when mmPerEncClock is known, and flags a spread above 2 %: 1000..1025
        /// clocks gives 1.025 &gt; 1.02, an error. A null array logs nothing, and an empty one logs
        /// only the count.
        /// </summary>
        private void AnalyseSyncCounters(int[] formatLen, double mmPerEncClock)
        {
            if (formatLen == null)
                return;
            int fmin = Int32.MaxValue;
            int fmax = Int32.MinValue;
            foreach (int len in formatLen)
            {
                if (len < fmin) fmin = len;
                if (len > fmax) fmax = len;
            }
            LogLine("Analyzed formats:            {0}", formatLen.Length);
            if (formatLen.Length > 0)
            {
                string unit = mmPerEncClock == 0.0 ? "clk" : "mm";
                // Without a scale the values stay in clocks, because the factor becomes 1.
                if (mmPerEncClock == 0)
                    mmPerEncClock = 1.0;
                Log("Format length:               {0:g4} {1} .. {2:g4} {3}", fmin*mmPerEncClock, unit, fmax*mmPerEncClock, unit);
                LogLine("     (mono-phase: {0:g4} {1} .. {2:g4} {3})", 0.5*fmin*mmPerEncClock, unit, 0.5*fmax*mmPerEncClock, unit);
                if (fmax > 1.02*fmin)
                    LogError("Format length variations measured by counter board too large (1:{0:g3})", (double)fmax/(double)fmin);
            }
        }

        /// <summary>
        /// Decodes per-line info pixels from planes 1 and 2 of the acquired image. It logs the
        /// number of format pulses, the spread of format lengths, the range of integration times
        /// and the largest line-to-line change. It flags a format spread above 2 %, an integration
        /// spread above 20 % and a line-to-line change above 10 %.
        /// </summary>
        private void AnalyseSyncImage(BrivonorImage img, double usPerPixel, double mmPerLine)
        {
            int fcount = 0;
            int tmin = Int32.MaxValue;
            int tmax = Int32.MinValue;
            int prevint = 0;
            double deltamax = 0.0;
            int fmin = Int32.MaxValue;
            int fmax = Int32.MinValue;
            int prevfmt = 0;
            int firstfmt = -1;
            unsafe
            {
                byte*** imptr = img.BytePixel;
                for (int y = 0; y < img.SizeY; y++)
                {
                    // Per line, pixel 0 of plane 1 is a shift. Pixel 2 of planes 1 and 2 gives the
                    // low and high byte of the integration value, and pixel 1 gives those of a
                    // format counter. Example: low 50, high 1 and shift 2 give (50 + 256) << 2 =
                    // 1224.
                    int shift = *(*(*(imptr + 1) + y) + 0);
                    int iHi = *(*(*(imptr + 1) + y) + 2) + (*(*(*(imptr + 2) + y) + 2) << 8);
                    int fmt = *(*(*(imptr + 1) + y) + 1) + (*(*(*(imptr + 2) + y) + 1) << 8);
                    iHi <<= shift;
                    if (iHi < tmin) tmin = iHi;
                    if (iHi > tmax) tmax = iHi;
                    // The first line seeds the previous values, so its delta is 0 and it never
                    // counts as a format pulse.
                    if (y == 0)
                    {
                        prevint = iHi;
                        prevfmt = fmt;
                    }
                    double delta = Math.Abs((double) iHi/(double) prevint - 1.0);
                    prevint = iHi;
                    if (delta > deltamax) deltamax = delta;
                    // A rise of the counter marks a format pulse. The number of lines since the
                    // previous rise gives one format length, so n pulses give n−1 lengths, and a
                    // spread needs at least two pulses.
                    if (fmt > prevfmt)
                    {
                        if (firstfmt > -1)
                        {
                            int d = y - firstfmt;
                            if (d < fmin) fmin = d;
                            if (d > fmax) fmax = d;
                        }
                        firstfmt = y;
                        fcount++;
                    }
                    prevfmt = fmt;
                }
            }
            LogLine(fcount == 0, "Received format pulses (img):      {0}", fcount);
            if (fcount >= 2)
            {
                LogLine("Format length:                     {0:g4} mm .. {1:g4} mm",
                    fmin * mmPerLine, fmax * mmPerLine);
                if (fmax > 1.02 * fmin)
                {
                    LogError("Format length variations measured by ICM too large (1:{0:g3})", (double)fmax / (double)fmin);
                }
            }
            // Integration value × 4 × µs per pixel: 1224 × 4 × 0.001 ≈ 4.9 µs.
            LogLine("Line integration time:             {0:g4} us .. {1:g4} us",
                    tmin * 4 * usPerPixel,
                    tmax * 4 * usPerPixel);
            if (tmax > 1.2 * tmin)
            {
                LogError("Integration time variations on ICM too large (1:{0:g3})", (double)tmax / (double)tmin);
            }
            LogLine("Max line to line change:           {0:g3}%", deltamax * 100.0);
            if (deltamax > 0.1)
            {
                LogError("Line to line change of integration time on ICM too large ({0:g3}%)", deltamax*100.0);
            }
        }

        /// <summary>
        /// Stores the loaded setting's tags and each ICM's name in info, and warns for each ICM
        /// that lacks the RgbLineDistance tag.
        /// </summary>
        public void ReadIcmSetting(SystemInfo info)
        {
            info.SettingTags = mHsi.GetSettingTagStream();
            for (int i = 0; i < ServerCount; i++)
            {
                info.IcmName[i] = IcmName(i);
                if (!info.SettingTags.Exists(i, HsiTag.RgbLineDistance))
                {
                    ReportError("This ICM software version supports only integer RGB line delays\n");
                }
            }
        }

        /// <summary>
        /// Refreshes the sensor state, environment and camera state in info; SystemInformation
        /// calls it in its polling loop.
        /// </summary>
        public void ReadIcmState(SystemInfo info)
        {
            info.StateTags = mHsi.GetSensorStateTagStream();
            info.EnvTags = mHsi.GetEnvironmentTagStream();
            info.IcmState = mHsi.ReadCameraState();
        }
        /// <summary>
        /// Reads each used grabber's serial number once into info, by position.
        /// </summary>
        public void ReadFrameGrabberInfo(SystemInfo info)
        {
            for (int i = 0; i < ServerCount; i++)
            {
                Index = i;
                info.GrabberSerialNumber[i] = ImgAcq(i).GetSerialNumber();
            }
        }

        /// <summary>
        /// Polled by SystemInformation: stores, per position, whether pixel clock and line valid
        /// are present.
        /// </summary>
        public void ReadFrameGrabberState(SystemInfo info)
        {
            for (int i = 0; i < ServerCount; i++)
            {
                Index = i;
                info.PixelClockPresent[i] = ImgAcq(i).IsPixelClockPresent();
                info.LineValidPresent[i] = ImgAcq(i).IsLineValidPresent();
            }
        }

        /// <summary>
        /// Queries WMI of all used PCs.
        /// </summary>
        /// <returns>Always returns an array of the same length as used PCs. Element 'i' is the
        /// result of the query for the i'th used PC. If the query failed or the result is empty,
        /// the result for the i'th query is a non null array of length 0.</returns>
        private WmiObject[][] WmiQuery(string query, string sort)
        {
            return WmiQuery(@"\root\cimv2", query, sort);
        }

        /// <summary>
        /// Sends the query to every used host at once through asynchronous delegate calls, then
        /// collects the results in order. A failure logs the message, scope and query to that
        /// host's log and yields an empty array. With sort set, each host's results are ordered by
        /// that property through IComparable.
        /// </summary>
        private WmiObject[][] WmiQuery(string scope, string query, string sort)
        {
            WmiObject[][] objs = new WmiObject[ServerCount][];
            IAsyncResult[] ias = new IAsyncResult[ServerCount];
            WmiQueryDelegate[] wqd = new WmiQueryDelegate[ServerCount];
            for (int i = 0; i < ServerCount; i++)
            {
                wqd[i] = (si, sc, qu) => si.WmiQuery(sc, qu);
                ias[i] = wqd[i].BeginInvoke(SysInfo(i), scope, query, null, null);
            }
            for (int i = 0; i < ServerCount; i++)
            {
                Index = i;
                try
                {
                    objs[i] = wqd[i].EndInvoke(ias[i]);
                }
                catch (Exception e)
                {
                    objs[i] = new WmiObject[0];
                    LogError(string.Format("{0}   {1}: {2}", e.Message, scope, query));
                }
            }
            if (sort != null)
            {
                Comparison<WmiObject> cmp = null;
                for (int i = 0; i < objs.Length; i++)
                {
                    Index = i;
                    WmiObject[] o = objs[i];
                    if (cmp == null)
                        cmp = (a, b) =>
                            {
                                // Null objects and missing properties sort after present ones. Two
                                // present values must be comparable with each other, or CompareTo
                                // throws.
                                if (a == b) return 0;
                                if (a == null || a[sort] == null) return 1;
                                if (b == null || b[sort] == null) return -1;
                                IComparable v1 = a[sort] as IComparable;
                                IComparable v2 = b[sort] as IComparable;
                                return v1.CompareTo(v2);
                            };
                    Array.Sort(o, cmp);
                }
            }
            return objs;
        }

        /// <summary>
        /// Reads the file on every used host in parallel. A failing host gets an empty array and a
        /// logged error, so callers can index every entry.
        /// </summary>
        private byte[][] ReadFile(string filename)
        {
            byte[][] data = new byte[ServerCount][];
            IAsyncResult[] ias = new IAsyncResult[ServerCount];
            ReadFileDelegate[] rfd = new ReadFileDelegate[ServerCount];
            for (int i = 0; i < ServerCount; i++)
            {
                rfd[i] = (si, fn) => si.ReadFile(fn);
                ias[i] = rfd[i].BeginInvoke(SysInfo(i), filename, null, null);
            }
            for (int i = 0; i < ServerCount; i++)
            {
                Index = i;
                try
                {
                    data[i] = rfd[i].EndInvoke(ias[i]);
                }
                catch(Exception e)
                {
                    data[i] = new byte[0];
                    LogError(e.Message);
                }
            }
            return data;
        }

        /// <summary>
        /// Same pattern for a remote command: a failing host yields an empty string and a logged
        /// error. timeoutms and failOnExitCode are passed on unchanged.
        /// </summary>
        private string[] ExecuteCommand(string command, string args, int timeoutms, bool failOnExitCode)
        {
            string[] output = new string[ServerCount];
            IAsyncResult[] ias = new IAsyncResult[ServerCount];
            ExecuteCommandDelegate[] ecd = new ExecuteCommandDelegate[ServerCount];
            for (int i = 0; i < ServerCount; i++)
            {
                ecd[i] = (si, cm, ar, tms, fail) => si.ExecuteCommand(cm, ar, tms, fail);
                ias[i] = ecd[i].BeginInvoke(SysInfo(i), command, args, timeoutms, failOnExitCode, null, null);
            }
            for (int i = 0; i < ServerCount; i++)
            {
                Index = i;
                try
                {
                    output[i] = ecd[i].EndInvoke(ias[i]);
                }
                catch (Exception e)
                {
                    output[i] = "";
                    LogError(e.Message);
                }
            }
            return output;
        }

        /// <summary>
        /// Same pattern for a registry value on every host, with the key path including its hive
        /// name; a failing host yields an empty string.
        /// </summary>
        private string[] ReadRegistry(string key, string value)
        {
            string[] v = new string[ServerCount];
            IAsyncResult[] ias = new IAsyncResult[ServerCount];
            ReadRegistryDelegate[] rrd = new ReadRegistryDelegate[ServerCount];
            for (int i = 0; i < ServerCount; i++)
            {
                rrd[i] = (si, ky, va) => si.ReadRegistry(ky, va);
                ias[i] = rrd[i].BeginInvoke(SysInfo(i), key, value, null, null);
            }
            for (int i = 0; i < ServerCount; i++)
            {
                Index = i;
                try
                {
                    v[i] = rrd[i].EndInvoke(ias[i]);
                }
                catch (Exception e)
                {
                    v[i] = "";
                    LogError(e.Message);
                }
            }
            return v;
        }

        /// <summary>
        /// Saves the named file from every used host as &lt;host&gt;-&lt;name&gt;, with the
        /// lower-cased file name as log name: C:\ImageVersion.txt gives pco1-imageversion.txt, and
        /// an extension such as .ini gets .txt appended. A host where reading failed gets an empty
        /// file.
        /// </summary>
        private void CopyFile(string path)
        {
            try
            {
                mLogName = Path.GetFileName(path).ToLower();

                byte[][] data = ReadFile(path);
                for (int i = 0; i < ServerCount; i++)
                {
                    Index = i;
                    LogBytes(data[i]);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
            FlushLog(mLogName);
        }

        /// <summary>
        /// Lists the matching files, top level only, in a directory of the machine running this
        /// code, and passes each file to CopyFile. Every CopyFile resets mLogName, so the directory
        /// name serves as log name only when listing fails.
        /// </summary>
        private void CopyFilesLocal(string path, string pattern)
        {
            try
            {
                mLogName = Path.GetFileName(path);
                DirectoryInfo dir = new DirectoryInfo(path);
                FileInfo[] info = dir.GetFiles(pattern, SearchOption.TopDirectoryOnly);
                foreach (FileInfo fi in info)
                {
                    CopyFile(fi.FullName);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
                FlushLog(mLogName);
            }
        }

        /// <summary>
        /// Dumps the values of a key in the local registry and of its direct subkeys, one level
        /// deep, into log position 0. The log name comes from the path, e.g. Software\A\B gives
        /// reg-software-a-b. A missing key becomes an error through ExceptionHandler.
        /// </summary>
        private void ReadRegistryKeysLocal(RegistryKey hive, string path)
        {
            RegistryKey key = null;
            try
            {
                Index = 0;
                mLogName = "reg-" + path.Replace('\\', '-').ToLower();

                key = hive.OpenSubKey(path);
                if (key == null)
                {
                    throw new Exception("Could not open registry key " + path);
                }
                foreach (string vname in key.GetValueNames())
                {
                    LogLine("{0,-40} {1}", vname, key.GetValue(vname));
                }
                foreach (string kname in key.GetSubKeyNames())
                {
                    LogLine();
                    LogLine(kname);
                    RegistryKey sub = key.OpenSubKey(kname);
                    try
                    {
                        if (sub != null)
                        {
                            foreach (string vname in sub.GetValueNames())
                            {
                                LogLine("{0,-40} {1}", vname, sub.GetValue(vname));
                            }
                        }
                    }
                    finally
                    {
                        if (sub != null)
                            sub.Close();
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
            FlushLog(mLogName);

            // The key is closed only after the flush, and also when an exception was handled.
            if (key != null)
                key.Close();
        }

        /// <summary>
        /// Runs the command on every used host and writes each host's output as
        /// &lt;host&gt;-&lt;logname&gt;.txt; a null output is logged as abnormal termination.
        /// </summary>
        private void ExecuteCommand(string command, string args, int timeoutms, bool failOnExitCode, string logname)
        {
            try
            {
                mLogName = logname;
                string[] output = ExecuteCommand(command, args, timeoutms, failOnExitCode);
                for (int i = 0; i < ServerCount; i++)
                {
                    Index = i;
                    if (output[i] == null)
                    {
                        LogError(command + " " + args + " did not terminate normally");
                    }
                    else
                    {
                        LogLine(output[i]);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
            FlushLog(mLogName);
        }

        /// <summary>
        /// Every Log* method writes to mLog[mIndex]; callers set Index first so each line lands in
        /// the buffer of the host being handled.
        /// </summary>
        private void Log(string format, params object[] objs)
        {
            mLog[mIndex].AppendFormat(format, objs);
        }

        /// <summary>
        /// text must hold one entry more than choices, and an id not in choices selects that last
        /// entry. Example: with choices {0, 2, 7}, id 2 gives text[1] and id 5 gives text[3].
        /// </summary>
        private void LogEnum(object id, int[] choices, string[] text)
        {
            int i = Array.IndexOf(choices, Convert.ToInt32(id));
            if (i < 0 || i >= choices.Length)
                i = choices.Length;
            mLog[mIndex].Append(text[i]);
        }

        private void LogLine()
        {
            mLog[mIndex].AppendLine();
        }

        /// <summary>
        /// A null object adds nothing, not even a line break.
        /// </summary>
        private void LogLine(object obj)
        {
            if (obj != null)
                mLog[mIndex].AppendLine(obj.ToString());
        }

        private void LogLine(string format, params object[] objs)
        {
            LogLine(false, format, objs);
        }

        /// <summary>
        /// Has the signature of LogErrorDelegate: it switches to the given position and appends
        /// that ICM's name to the message.
        /// </summary>
        private void LogError(int index, string format, params object[] objs)
        {
            mIndex = index;
            format += IcmName(index);
            LogLine(true, format, objs);
        }

        private void LogError(string format, params object[] objs)
        {
            LogLine(true, format, objs);
        }

        /// <summary>
        /// Every line goes into the current host's buffer. Error lines are also added to the
        /// summary with the host name and reported to the feedback; the extra space after OCO lines
        /// it up with four-character names such as PCO1. format always goes through string.Format,
        /// so literal braces in it must be doubled.
        /// </summary>
        private void LogLine(bool error, string format, params object[] objs)
        {
            string text = string.Format(format, objs);
            if (error)
            {
                mSummaryLog.Append(HostName(mIndex) + ":   ");
                if (mIndex >= mUsedServers.Length || mUsedServers[mIndex] == 0)
                    mSummaryLog.Append(' ');
                mSummaryLog.AppendLine(text);
                ReportError(HostName(mIndex) + ":   " + text + "\n");
            }
            mLog[mIndex].AppendLine(text);
        }

        /// <summary>
        /// Each byte becomes the char with the same code, 0-255, so single-byte text keeps its
        /// characters and multi-byte encodings are not decoded.
        /// </summary>
        private void LogBytes(byte[] data)
        {
            foreach (byte b in data)
            {
                mLog[mIndex].Append((char) b);
            }
        }

        /// <summary>
        /// Converts the WMI timestamp to a DateTime and puts the message on its own lines, each
        /// indented by four spaces: "A\r\nB" becomes "\r\n    A\r\n    B".
        /// </summary>
        private void LogEvent(WmiObject obj)
        {
            DateTime tme = ManagementDateTimeConverter.ToDateTime(obj["TimeGenerated"] as string);
            string type = (obj["Type"] as string).ToUpperInvariant();
            Regex regex = new Regex("\\r\\n");
            string msg = regex.Replace("\r\n" + obj["Message"], "\r\n    ");
            mLog[mIndex].AppendFormat("{0}   {1:u}    {2}{3}", 
                type, tme, obj["SourceName"], msg);
            mLog[mIndex].AppendLine();
        }

        private void FlushLog(string name)
        {
            FlushLog(name, false);
        }

        /// <summary>
        /// Writes buffers 0..ServerCount−1, plus one more with addOco, to
        /// &lt;DiagnosticsPath&gt;&lt;host&gt;-&lt;name&gt;, e.g. pco2-icm.txt. It adds .txt unless
        /// the name already ends in .txt, .rtf, .dat or .dmp, then clears every buffer, including
        /// unused ones. A null name only clears, and write errors are ignored.
        /// </summary>
        private void FlushLog(string name, bool addOco)
        {
            if (name != null)
            {
                int topIndex = ServerCount;
                if (addOco)
                    topIndex++;
                for (int i = 0; i < topIndex; i++)
                {
                    string file = string.Format("{0}{1}-{2}", DiagnosticsPath, HostName(i).ToLower(), name);
                    string ext = Path.GetExtension(file);
                    if (ext != ".txt" && ext != ".rtf" && ext != ".dat" && ext != ".dmp")
                    {
                        file += ".txt";
                    }
                    try
                    {
                        File.WriteAllText(file, mLog[i].ToString());
                    }
                    catch { }
                }
            }
            for (int i = 0; i < mLog.Length; i++)
            {
                mLog[i].Length = 0;
            }
        }

        /// <summary>
        /// Runs the selected diagnostic tests into a freshly emptied diagnostics folder. In
        /// diagnostic mode ExceptionHandler logs errors and goes on, except for
        /// OperationCanceledException, which it rethrows so the abort ends all remaining tests
        /// here. mDiagnosticMode stays set until the next DoJobs call.
        /// </summary>
        public void Diagnostics()
        {
            mDiagnosticMode = true;

            // Creates a buffer for every server slot; this must happen before any Log call.
            for (int i = 0; i < mLog.Length; i++)
            {
                mLog[i] = new StringBuilder();
            }
            mSummaryLog = new StringBuilder();

            string operation = "Diagnostics started";
            ReportHeadline(operation + "\n");

            // Creates the folder if it is missing, then deletes old files one by one and skips any
            // that cannot be removed.
            Directory.CreateDirectory(DiagnosticsPath);
            try
            {
                string[] files = Directory.GetFiles(DiagnosticsPath);
                foreach (string file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch { }
                }
            }
            catch { }

            mFeedback.EnableAbort(true);
            try
            {
                Report("Connecting to PCOs\n");
                mSummaryLog.AppendLine("------- Connecting to PCOs -------");
                ConnectDiagnostics();

                foreach (DiagnosticTest test in mGuiParams.DiagnosticTests)
                {
                    string header = test + " Diagnostics";
                    Report(header + "\n");
                    mSummaryLog.AppendLine("------- " + header + " -------");
                    // Each test runs its own diagnostic method, and the buffers are cleared
                    // afterwards whatever the test left in them.
                    test.Execute();
                    FlushLog(null);
                }
            }
            catch (OperationCanceledException e)
            {
                mSummaryLog.AppendLine(e.Message);
                mFeedback.EnableAbort(false);
                ReportError(e.Message + "\n");
            }
            try
            {
                File.WriteAllText(DiagnosticsPath + "!summary.txt", mSummaryLog.ToString());
            }
            catch { }

            mFeedback.EnableAbort(false);
            // Cleanup: selects all PCOs and drops those whose ICM link failed before the
            // lights-off command, then selects all PCOs again to close the serial interface and
            // the grabbers.
            UsePcos();
            UnuseFailedServers(Resource.IcmCom);
            try { mHsi.SwitchAllLights(IlluminationType.DarkField, false);  } catch {}
            UsePcos();
            try { mHsi.CloseSerialInterface(); } catch {}
            CloseAcquisitionHardware();
        }

        /// <summary>
        /// Opens the serial link and the grabbers, and reads the settings and grabber serial
        /// numbers once. It then keeps refreshing the state while the feedback's UpdateSystemInfo
        /// returns true; the first call, with true, can decline before any polling starts.
        /// </summary>
        public void SystemInformation()
        {
            // icmcount is taken before ConnectToServers. In strict mode that call throws rather
            // than drop a server, so the count still matches afterwards.
            int icmcount = ServerCount;
            IlluminationType illu = mGuiParams.IlluminationType;
            int workset = mSettingDict[illu];

            string operation = "System Information";
            ReportHeadline(operation + "\n");
            try
            {
                mFeedback.EnableAbort(true);
                Report("Connecting to PCOs\n");
                ConnectToServers();

                Report("Opening serial interface\n");
                mHsi.OpenSerialInterface(mConfig.ComPort);

                Report("Opening frame grabber\n");
                for (int ii = 0; ii < icmcount; ii++)
                {
                    ImgAcq(ii).OpenAcqHardware("X64-CL_Express_1", "smt.ccf");
                }

                SystemInfo info = new SystemInfo(icmcount);

                Report("Reading information ...\n");
                mHsi.LoadSetting(workset);
                mHsi.SwitchAllLights(IlluminationType.DarkField, false);
                ReadIcmSetting(info);
                ReadFrameGrabberInfo(info);
                mHsi.WriteTag(HsiTag.UseEncoder, true);
                if (mFeedback.UpdateSystemInfo(info, true))
                {
                    do
                    {
                        ReadIcmState(info);
                        ReadFrameGrabberState(info);
                    }
                    while (mFeedback.UpdateSystemInfo(info, false));
                }

                ReportHeadline("Done\n");
                mFeedback.EnableAbort(false);
            }
            catch (Exception e)
            {
                ExceptionHandler(e, operation);
            }

            try { mHsi.CloseSerialInterface(); }
            catch {}
            CloseAcquisitionHardware();

            Report("\n");
        }

        /// <summary>
        /// Rewrites the working setting of every illumination from a master command file.
        /// Calibration tags are stripped from the master, and each ICM's geometry and timing values
        /// are read from setting 10 and edited in SettingDialog. Speed values are taken from the
        /// master, and each working setting is written and burned.
        /// </summary>
        public void DownloadSettings()
        {
            int icmcount = ServerCount;

            string operation = "Setting Download";
            ReportHeadline(operation + "\n");
            try
            {
                mFeedback.EnableAbort(true);
                Report("Connecting to PCOs\n");
                ConnectToServers();

                Report("Opening serial interface\n");
                mHsi.OpenSerialInterface(mConfig.ComPort);

                Report("Reading master setting 'brivonor-master-setting.mk'\n");
                TagStream opc = new TagStream(Configuration.FilePath + "brivonor-master-setting.mk");
                Report("Removing LED currents from master\n");
                // LED currents, initial gains and reference selections stay per ICM, so they are
                // removed from the master before it is written. The burn tag is removed as well,
                // since each setting is burned explicitly below.
                foreach (IlluminationType ilt in Enum.GetValues(typeof(IlluminationType)))
                {
                    foreach (HsiTag tg in TagStream.LedTags(ilt, HsiTag.LedCurrent))
                    {
                        opc.RemoveTag(tg);
                    }
                }
                Report("Removing initial gains from master\n");
                opc.RemoveTag(HsiTag.InitialGains);
                Report("Removing shading reference from master\n");
                opc.RemoveTag(HsiTag.SelectRefDataBlack);
                opc.RemoveTag(HsiTag.SelectRefDataShading);
                opc.RemoveTag(HsiTag.BurnSetting);

                Report("Reading geometric and timing values from setting 10\n");
                mHsi.LoadSetting(10);
                SystemInfo info = new SystemInfo(icmcount);
                ReadIcmSetting(info);
                for (int i = 0; i < icmcount; i++)
                {
                    Report(string.Format("{0} generation:   {1}\n",
                        IcmName(i), info.SettingTags.Exists(i, HsiTag.HorizontalWrefStart) ? 4 : 3));
                }
                mFeedback.SettingDialog(info);

                for (int ii = 0; ii < icmcount; ii++)
                {
                    // Speed range entries 0-2 come from the master's first ICM, for every ICM.
                    for (int v = 0; v < 3; v++)
                    {
                        info.SettingTags[ii, HsiTag.SyncModeSpeedRange, v] = opc[0, HsiTag.SyncModeSpeedRange, v];
                    }
                }
                // Taken from ICM 0 only: when it is a generation 4 ICM, the linearization table is
                // switched off in all settings.
                bool oddLineSpeed950Tags = info.SettingTags.Exists(0, HsiTag.HorizontalWrefStart);
                for (int ii = 0; ii < icmcount; ii++)
                {
                    // ExtendedSyncMode entries 0 and 1, the per-ICM 32-bit value logged as encoder
                    // resolution, are kept; entries from 2 on come from the master.
                    for (int v = 2; v < info.SettingTags.GetVarLength(ii, HsiTag.ExtendedSyncMode); v++)
                    {
                        info.SettingTags[ii, HsiTag.ExtendedSyncMode, v] = opc[0, HsiTag.ExtendedSyncMode, v];
                    }
                }
                foreach (IlluminationType ilt in Enum.GetValues(typeof(IlluminationType)))
                {
                    // Oblique light has no working setting and reference set of its own.
                    if (!mReferenceSetDict.ContainsKey(ilt)) continue;
                    Report("\n");
                    int set = mSettingDict[ilt];
                    int used = mReferenceSetDict[ilt];

                    Report("Loading setting " + set + "\n");
                    mHsi.LoadSetting(set);

                    Report("Writing master values\n");
                    // Master values, then per-ICM geometry and timing, then the illumination's
                    // lights and linearization flag are written into the loaded setting in this
                    // order before it is burned.
                    mHsi.SendCommand(opc.BuildCommand(false, false)[0]);

                    Report("Writing geometric and timing values\n");
                    mHsi.SendCommand(info.SettingTags.BuildCommand(true, false));

                    Report("Writing illumination specific values\n");
                    mHsi.SwitchAllLights(ilt, true);
                    Report("Writing UseLinearizationTable=" + !oddLineSpeed950Tags + "\n");
                    mHsi.WriteTag(HsiTag.UseLinearizationTable, !oddLineSpeed950Tags);

                    Report("Burning setting " + set + "\n");
                    mHsi.BurnSetting(set);
                }
                ReportHeadline(operation + " successful" + "\n");
                mFeedback.EnableAbort(false);
            }
            catch (Exception e)
            {
                ExceptionHandler(e, operation);
            }

            try { mHsi.SwitchAllLights(IlluminationType.DarkField, false); }
            catch {}
            try { mHsi.CloseSerialInterface(); }
            catch {}

            Report("\n");
        }

        /// <summary>
        /// Copies LED currents, initial gains and shading reference selection of the selected
        /// illumination from its source setting (3, 5 or 7) into its working setting (10, 11 or 12)
        /// and burns that setting. The tag stream read from the source is kept; after the working
        /// setting is loaded, the wanted tags are marked dirty and the command built from the
        /// stream is sent.
        /// </summary>
        public void CalibrationValuesCopy()
        {
            int icmcount = ServerCount;
            IlluminationType illu = mGuiParams.IlluminationType;

            string operation = illu + " Calibration Values Copy";
            ReportHeadline(operation + "\n");
            try
            {
                mFeedback.EnableAbort(true);
                Report("Connecting to PCOs\n");
                ConnectToServers();

                Report("Opening serial interface\n");
                mHsi.OpenSerialInterface(mConfig.ComPort);

                int workset = mSettingDict[illu];
                int wuhset = mWuhSettingDict[illu];

                Report("Loading setting " + wuhset + "\n");
                mHsi.LoadSetting(wuhset);
                TagStream tags = mHsi.GetSettingTagStream();

                Report("Reading LED currents:\n");
                HsiTag[] ledcurrenttags = TagStream.LedTags(illu, HsiTag.LedCurrent);
                for (int ii = 0; ii < icmcount; ii++)
                {
                    Report("   " + IcmName(ii) + ": ");
                    foreach (HsiTag tg in ledcurrenttags)
                    {
                        ReportResult("  " + tags[ii, tg]);
                    }
                    Report("\n");
                }
                Report("Reading initial gains:\n");
                for (int i = 0; i < icmcount; i++)
                {
                    Report("   " + IcmName(i) + ": ");
                    int[] vars = tags.GetVarData(i, HsiTag.InitialGains);
                    for (int ii = 0; ii < vars.Length; ii++)
                    {
                        ReportResult("  " + vars[ii]);
                    }
                    Report("\n");
                }

                Report("Loading setting " + workset + "\n");
                mHsi.LoadSetting(workset);
                Report("Writing LED currents\n");
                foreach (HsiTag tg in ledcurrenttags)
                {
                    tags.MarkDirty(tg, true);
                }
                Report("Writing initial gains\n");
                tags.MarkDirty(HsiTag.InitialGains, true);
                Report("Writing shading references\n");
                tags.MarkDirty(HsiTag.SelectRefDataBlack, true);
                tags.MarkDirty(HsiTag.SelectRefDataShading, true);
                mHsi.SendCommand(tags.BuildCommand(true, false));
                Report("Burning setting " + workset + "\n");
                mHsi.BurnSetting(workset);

                ReportHeadline(operation + " successful" + "\n");
                mFeedback.EnableAbort(false);
            }
            catch (Exception e)
            {
                ExceptionHandler(e, operation);
            }

            try {  mHsi.SwitchAllLights(illu, false); }
            catch {  }
            try { mHsi.CloseSerialInterface(); }
            catch { }

            Report("\n");
        }

        /// <summary>
        /// Sends a file as 16-bit words over the serial link and then resets the ICMs. Bytes are
        /// paired little-endian, so 0x34, 0x12 gives 0x1234; an odd byte count is rejected before
        /// anything is sent.
        /// </summary>
        public void DownloadSoftware()
        {
            string operation = "Software Download";
            string filename = mGuiParams.FileName;

            ReportHeadline(operation + "\n");
            try
            {
                mFeedback.EnableAbort(true);
                Report("Connecting to PCOs\n");
                ConnectToServers();

                Report("Opening serial interface\n");
                mHsi.OpenSerialInterface(mConfig.ComPort);

                Report("Reading file '" + filename + "'\n");
                byte[] data = File.ReadAllBytes(filename);
                if (data.Length % 2 != 0)
                {
                    throw new Exception("Number of bytes in file must be even");
                }
                ushort[] cmd = new ushort[data.Length/2];
                for (int i = 0; i < cmd.Length; i++)
                {
                    cmd[i] = (ushort)(data[2*i] + 256*data[2*i+1]);
                }

                Report("Downloading file ...\n");
                mHsi.SendCommand(cmd);
                Report("Resetting ICMs\n");
                mHsi.ResetIcm();

                ReportHeadline(operation + " successful" + "\n");
                mFeedback.EnableAbort(false);
            }
            catch (Exception e)
            {
                ExceptionHandler(e, operation);
            }

            try { mHsi.CloseSerialInterface(); }
            catch {}

            Report("\n");
        }

        /// <summary>
        /// With async true, the same method runs on a thread-pool thread through BeginInvoke, and
        /// OnDoJobsComplete catches whatever escapes. Otherwise it reads the GUI parameters (a null
        /// result ends without JobFinished), uses all selected PCOs and runs the selected jobs in a
        /// fixed order. ExceptionHandler clears mJobs, so after a failure every later Contains test
        /// fails and the sequential loops skip their remaining ICMs.
        /// </summary>
        public void DoJobs(bool async)
        {
            if (async)
            {
                DoJobsDelegate doJobsDelegate = DoJobs;
                doJobsDelegate.BeginInvoke(false, OnDoJobsComplete, doJobsDelegate);
            }
            else
            {
                mSuccess = true;
                mDiagnosticMode = false;

                mGuiParams = mFeedback.GetGuiParams();
                if (mGuiParams == null) return;
                UsePcos();
                if (mJobs.Contains(JobType.WhiteBalance))
                {
                    if (mGuiParams.SequentialMode)
                    {
                        foreach (int server in mGuiParams.SelectedServers)
                        {
                            UsePco(server);
                            if (mJobs.Count == 0) continue;
                            WhiteBalance();
                        }
                        UsePcos();
                    }
                    else
                    {
                        WhiteBalance();
                    }
                }
                if (mJobs.Contains(JobType.BlackReference))
                {
                    ReferenceAcquisition(ShadingType.Black);
                }
                if (mJobs.Contains(JobType.ShadingReference))
                {
                    if (mGuiParams.SequentialMode)
                    {
                        // Sequential shading: all ICMs are prepared and lit once, then each is
                        // acquired alone, and finally the lights are switched off for all.
                        PrepareSequentialReferenceAcquisition(ShadingType.Shading);
                        foreach (int server in mGuiParams.SelectedServers)
                        {
                            UsePco(server);
                            if (mJobs.Count == 0) continue;
                            ReferenceAcquisition(ShadingType.Shading);
                        }
                        UsePcos();
                        LightsOff();
                    }
                    else
                    {
                        ReferenceAcquisition(ShadingType.Shading);
                    }
                }
                if (mJobs.Contains(JobType.Snap))
                {
                    Snap();
                }
                if (mJobs.Contains(JobType.DownloadSoftware))
                {
                    DownloadSoftware();
                }
                if (mJobs.Contains(JobType.DownloadSetting))
                {
                    DownloadSettings();
                }
                if (mJobs.Contains(JobType.CalibrationCopy))
                {
                    CalibrationValuesCopy();
                }
                if (mJobs.Contains(JobType.SystemInfo))
                {
                    SystemInformation();
                }
                if (mJobs.Contains(JobType.Diagnostics))
                {
                    Diagnostics();
                }
                mFeedback.JobFinished(mSuccess);
            }
        }

        private delegate void DoJobsDelegate(bool async);
        /// <summary>
        /// Jobs to run, filled through the Jobs property; ExceptionHandler clears the list after
        /// any failure.
        /// </summary>
        private List<JobType> mJobs = new List<JobType>();

        /// <summary>
        /// Switches off the selected illumination on all used ICMs in its own connect, open and
        /// close cycle. DoJobs calls it after sequential shading, where ReferenceAcquisition leaves
        /// the lights on.
        /// </summary>
        public void LightsOff()
        {
            IlluminationType illu = mGuiParams.IlluminationType;
            try
            {
                mFeedback.EnableAbort(true);
                ConnectToServers();
                mHsi.OpenSerialInterface(mConfig.ComPort);
                mHsi.SwitchAllLights(illu, false);
                mFeedback.EnableAbort(false);
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
            try { mHsi.CloseSerialInterface(); }
            catch {}
            Report("\n");
        }

        /// <summary>
        /// EndInvoke rethrows any exception that escaped DoJobs; it is reported and the job ends as
        /// failed. On normal completion DoJobs has already called JobFinished itself.
        /// </summary>
        private void OnDoJobsComplete(IAsyncResult asres)
        {
            DoJobsDelegate doJobsDelegate = (DoJobsDelegate) asres.AsyncState;
            try
            {
                doJobsDelegate.EndInvoke(asres);
            }
            catch (Exception e)
            {
                ExceptionHandler(e, "Operation");
                mFeedback.JobFinished(false);
            }
        }

        /// <summary>
        /// Builds a message from the exception, its inner message and, for SmtException, the ICM
        /// name, and adds a prefix for socket and WMI errors. Types are compared exactly, so
        /// subclasses get no prefix. The message and stack trace are appended to the stack-trace
        /// file, the run is marked failed and the job list is cleared. In diagnostic mode
        /// cancellation is rethrown, while other errors are logged to the current host and abort is
        /// enabled again; otherwise the error and an 'aborted' line are reported.
        /// </summary>
        private void ExceptionHandler(Exception e, string headline = null)
        {
            mFeedback.EnableAbort(false);
            Type t = e.GetType();
            string msg = e.Message;
            if (e.InnerException != null)
            {
                msg += e.InnerException.Message;
            }
            SmtException se = e as SmtException;
            if (se != null)
            {
                // Points logging at the ICM named by the exception.
                Index = se.Index;
                msg += IcmName(se.Index);
            }
            if (t == typeof(System.Net.Sockets.SocketException))
            {
                msg = "Connection to SMT server lost:   " + msg;
            }
            if (t == typeof(ManagementException))
            {
                msg = "WMI Error:   " + msg;
            }
            try
            {
                File.AppendAllText(Configuration.FilePath + StackTrace, msg 
                    + Environment.NewLine + e.StackTrace + Environment.NewLine);
            }
            catch
            {
            }
            mSuccess = false;
            mJobs.Clear();
            if (mDiagnosticMode)
            {
                if (t == typeof(OperationCanceledException))
                {
                    throw e;
                }
                LogError(msg);
                mFeedback.EnableAbort(true);
            }
            else
            {
                ReportError(msg + "\n");
                if (headline != null) ReportError(headline + " aborted!\n");
            }
        }
        
        public string[] GetDiagnosticsFiles()
        {
            return Directory.GetFiles(DiagnosticsPath);
        }

        /// <summary>
        /// Diagnostic files go to a subfolder of Configuration.FilePath; GetDiagnosticsFiles lists
        /// that folder.
        /// </summary>
        public static string DiagnosticsPath = Configuration.FilePath + @"diagnostics\";
        private GuiParams mGuiParams;
        private Configuration mConfig;
        private ISmtFeedback mFeedback;
        private Hsi mHsi;

        private readonly Dictionary<IlluminationType, int> mSettingDict;
        private readonly Dictionary<IlluminationType, int> mWuhSettingDict;
        private readonly Dictionary<IlluminationType, int> mReferenceSetDict;

        private int mIndex;
        /// <summary>
        /// Server numbers in use, with 0 for the local host. Their order defines the positions used
        /// by every accessor and every log buffer.
        /// </summary>
        private int[] mUsedServers;
        /// <summary>
        /// This array and the two below are indexed by server number, not by position.
        /// </summary>
        private SysInfo[] mSysInfo;
        private Server.IIcmCom[] mIcmCom;
        private Server.IImgAcq[] mImgAcq;
        private string mLogName;
        /// <summary>
        /// One buffer per server slot, selected by mIndex; the buffers are created in Diagnostics.
        /// </summary>
        private StringBuilder[] mLog;
        private StringBuilder mSummaryLog;
        /// <summary>
        /// Set to true by DoJobs, cleared by ExceptionHandler and passed to JobFinished.
        /// </summary>
        private bool mSuccess;
        private bool mDiagnosticMode;
        private const string StackTrace = "stacktrace.txt";
    }
}
