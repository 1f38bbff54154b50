using System;
using System.Threading;
using System.IO;

using BRIVONOR.Smt.Server;
using BRIVONOR.ImageProcessing;

namespace BRIVONOR.Smt.Client
{
    /// <summary>
    /// Client interface to control and acquire image data from HSI-Sensor
    /// </summary>
    public class Hsi
    {
        public const ushort HeaderLength = 5;
        static StreamWriter sLogFile;
        ISmtFeedback mFeedback;
        IIcmCom[] mIcmCom;
        ushort[][] mResponse;
        int mError;
        int mIcmIndex;

        /// <summary>
        /// Initializes this instance
        /// </summary>
        public Hsi(ISmtFeedback feedback, string logfile)
        {
            mFeedback = feedback;
            if (sLogFile == null)
            {
                try
                {
                    sLogFile = File.CreateText(logfile);
                }
                catch
                {
                    sLogFile = new StreamWriter(Stream.Null);
                }
            }
        }

        /// <summary>
        /// Select desired set of ICMs
        /// </summary>
        public void SelectIcms(IIcmCom[] icmcom, int[] usedIcms)
        {
            mIcmCom = new IIcmCom[usedIcms.Length];
            mResponse = new ushort[usedIcms.Length][];
            for (int i = 0; i < mIcmCom.Length; i++)
            {
                mIcmCom[i] = icmcom[usedIcms[i]];
            }
        }

        /// <summary>
        /// Open communication and send command to enable heartbeat control
        /// </summary>
        public void OpenSerialInterface(int com)
        {
            OpenSerialInterface(com, null);
        }

        /// <summary>
        /// Open communication and send command to enable heartbeat control
        /// </summary>
        public void OpenSerialInterface(int com, SmtController.LogErrorDelegate logerror)
        {
            for (int i = 0; i < mIcmCom.Length; i++)
            {
                if (!mIcmCom[i].OpenSerialInterface(com))
                {
                    string msg = "Open serial interface failed on ";
                    if (logerror == null) { throw new SmtException(i, msg); }
                    logerror(i, msg);
                }
                else
                {
                    if (logerror != null)
                    {
                        // start heartbeat:
                        ushort[] cmd = new ushort[] { 0x5253, 0x0001, 0x0000, 0x0000, 0x0000, 0x5254 };
                        ushort[] rspV = mIcmCom[i].SendCommand(cmd);
                        if (rspV == null) { logerror(i, "Send command failed on "); }
                    }
                }
            }
        }

        /// <summary>
        /// Close serial interface at PC interface
        /// </summary>
        public void CloseSerialInterface()
        {
            for (int i = 0; i < mIcmCom.Length; i++)
            {
                CloseSerialInterface(i);
            }
        }
        public void CloseSerialInterface(int index)
        {
            try { mIcmCom[index].CloseSerialInterface(); }
            catch { }
        }

        /// <summary>
        /// Reload serial interface parameter
        /// </summary>
        public void LoadSerialInterfacePar()
        {
            for (int i = 0; i < mIcmCom.Length; i++)
            {
                if (!mIcmCom[i].LoadSerialInterfacePar())
                { throw new SmtException(i, "Load serial interface parameter failed on "); }
            }
        }

        /// <summary>
        /// Resets the serial interface module.
        /// </summary>
        public void ResetSerialInterface()
        {
            for (int i = 0; i < mIcmCom.Length; i++)
            {
                if (!mIcmCom[i].ResetSerialInterface())
                { throw new SmtException(i, "Reset serial interface failed on "); }
            }
        }

        /// <summary>
        /// Sets the command string length and checksum in command header
        /// </summary>
        public static void InsertCmdChecksum(ushort[] cmd)
        {
            int n = cmd.Length;
            cmd[1] = (ushort)(n - HeaderLength); // set length
            // set checksum:
            ushort sum = 0;
            for (int i = 0; i < n - 1; i++)
            {
                sum += cmd[i];
            }
            cmd[n - 1] = sum; // checksum
        }

        /// <summary>
        /// Send command with specified 16-bit 2-Character command code casted from 2 chars.
        /// </summary>
        /// <param name="code1">First command character (upper)</param>
        /// <param name="code2">Second command character (lower)</param>
        /// <param name="data">Command data (length is inserted automatically)</param>
        public void SendCommand(char code1, char code2, params ushort[] data)
        {
            ushort[] params1 = new ushort[HeaderLength + data.Length + 1];
            params1[0] = (ushort)(256 * code1 + code2);
            Array.Copy(data, 0, params1, HeaderLength, data.Length);
            SendCommand(params1);
        }

        /// <summary>
        /// Sends command for all selected ICMs
        /// </summary>
        public void SendCommand(ushort[] cmd)
        {
            ushort[][] cmd2 = new ushort[mIcmCom.Length][];
            for (int i = 0; i < mIcmCom.Length; i++)
            {
                cmd2[i] = cmd;
            }
            SendCommand(cmd2);
        }

        /// <summary>
        /// Send command to every ICM.
        /// </summary>
        public void SendCommand(ushort[][] cmd)
        {
            SendCommandDelegate[] sender = new SendCommandDelegate[mIcmCom.Length];
            IAsyncResult[] async = new IAsyncResult[mIcmCom.Length];
            try
            {
                for (int i = 0; i < mIcmCom.Length; i++)
                {
                    int n = cmd[i].Length;
                    mResponse[i] = null;
                    InsertCmdChecksum(cmd[i]);
                    sLogFile.Write(mIcmCom[i].Name + "> send command: ");
                    for (int j = 0; j < n; j++) { sLogFile.Write("{0:x04} ", cmd[i][j]); }
                    sLogFile.WriteLine();

                    sender[i] = new SendCommandDelegate(
                        delegate(IIcmCom icom, ushort[] cm) { return icom.SendCommand(cm); });

                    async[i] = sender[i].BeginInvoke(mIcmCom[i], cmd[i], null, null);
                }

                bool done;
                do
                {
                    done = true;
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    for (int i = 0; i < mIcmCom.Length; i++)
                    {
                        if (!async[i].IsCompleted) { done = false; }
                        int progess = mIcmCom[i].GetProgess();
                        if (progess > 0) { sb.AppendFormat("{0}: {1}%               ", mIcmCom[i].Name, progess); }
                    }
                    if (!done && (sb.Length > 0))
                    {
                        mFeedback.Report(sb.ToString(), MessageType.Progress);
#if !PocketPC
                        Thread.Sleep(100);
#endif
                    }
                } while (!done);

                for (int i = 0; i < mIcmCom.Length; i++)
                {
                    mIcmIndex = i;
                    mError = 0;
                    mResponse[i] = sender[i].EndInvoke(async[i]);
                    if (mResponse[i] == null) { throw new SmtException(i, "Send command failed on "); }
                    if (mResponse[i].Length == 0) { throw new SmtException(i, "No command response from "); }
                    ushort[] response = mResponse[i];
                    sLogFile.Write(mIcmCom[i].Name + "> length of response: {0}\nreceived data: ", response.Length);
                    for (int j = 0; j < response.Length; j++) { sLogFile.Write("{0:x04} ", response[j]); }
                    sLogFile.WriteLine("\n");
                    mError = response[0];
                    if (mError != (cmd[i][0] | 0x2020)) // Nak Code    ("`")
                    {
                        string msg = "Error ";
                        if (mError == 0x6665) // Nak Code Extension ("ef") ->Failure Details
                        {
                            msg += String.Format("code {0:X}-{1:X}-{2:X} ",
                                response[6] & 0xFF, response[6] >> 8, response[7] & 0xFF);
                        }
                        msg += "in command response from ";
                        throw new SmtException(i, msg);
                    }
                }
            }
            finally
            {
                sLogFile.Flush(); mFeedback.Report("", MessageType.Progress);
            }
        }

        /// <summary>
        /// Write a tag to TagStream
        /// </summary>
        public void WriteTag(HsiTag tag, bool value)
        {
            SendCommand(TagStream.BuildCommand(tag, 0, value ? 0x2000 : 0));
        }

        /// <summary>
        /// Write a tag to TagStream
        /// </summary>
        public void WriteTag(HsiTag tag, int value)
        {
            SendCommand(TagStream.BuildCommand(tag, 1, value));
        }

        #region Read TagStream
        public TagStream GetSettingTagStream()
        {
            SendCommand('P', 'K');
            return new TagStream(mResponse);
        }

        public TagStream GetSensorStateTagStream()
        {
            SendCommand('M', 'S', 0x4B32);
            return new TagStream(mResponse);
        }

        public TagStream GetEnvironmentTagStream()
        {
            SendCommand('M', 'S', 0x4B32, 0x292);
            return new TagStream(mResponse);
        }

        /// <summary>
        /// Read icm state
        /// </summary>
        public int[] ReadCameraState()
        {
            SendCommand('R', 'S');
            int[] result = new int[mIcmCom.Length];
            for (int i = 0; i < mIcmCom.Length; i++)
            {
                result[i] = mResponse[i][5] & 0xff;
            }
            return result;
        }

        /// <summary>
        /// Read actual gains
        /// </summary>
        public void ReadActualGains(out int[][] gains)
        {
            TagStream settings;
            settings = GetSettingTagStream();
            gains = settings.GetVarData(HsiTag.ActualGains);
        }
        #endregion // Read TagStream

        /// <summary>
        /// Read array with current line length per ICM
        /// </summary>
        public void ReadLineLength(out int[] length)
        {
            TagStream settings;
            settings = GetSettingTagStream();
            length = settings[HsiTag.LineLength];
        }

        /// <summary>
        /// Calculate the the current integration time in seconds for the specified ICM.
        /// </summary>
        /// <param name="state">State tag stream</param>
        /// <param name="index">ICM index</param>
        /// <returns>Actual integration time in seconds or -1 for error</returns>
        public static double GetActualIntegrationTime(TagStream state, int index)
        {
            int speedMode = state[index, HsiTag.CurrentSpeedMode];
            if (speedMode > 14)
            { return -1.0; }

            return ((long)state[index, HsiTag.ActualIntegrationTimeNanosec] << speedMode) * 1.0e-9;
        }

        /// <summary>
        /// ICM Reset: Reset all settings
        /// </summary>
        public void ResetIcm()
        {
            SendCommand('D', 'R');
            Thread.Sleep(6000);
        }

        /// <summary>
        /// Loads the setting.
        /// </summary>
        public void LoadSetting(int n)
        {
            WriteTag(HsiTag.ActiveSetting, n);
        }

        /// <summary>
        /// Burns the setting.
        /// </summary>
        public void BurnSetting(int n)
        {
            WriteTag(HsiTag.BurnSetting, n);
        }

        /// <summary>
        /// Reads the led current.
        /// </summary>
        public int[] GetLedCurrent(IlluminationType illum)
        {
            TagStream settings = GetSettingTagStream();
            return settings[TagStream.LedTags(illum, HsiTag.LedCurrent)[0]];
        }

        /// <summary>
        /// Sets the led current.
        /// </summary>
        public void SetLedCurrent(IlluminationType illum, int[] current)
        {
            foreach (HsiTag tag in TagStream.LedTags(illum, HsiTag.LedCurrent))
            {
                SendCommand(TagStream.BuildCommand(tag, current));
            }
        }

        /// <summary>
        /// Switches the lights on or off
        /// </summary>
        public void SwitchAllLights(IlluminationType illum, bool on)
        {
            int value;

            foreach (IlluminationType t in Enum.GetValues(typeof(IlluminationType)))
            {
                value = (t == illum && on != false) ? 0x2000 : 0;
                foreach (HsiTag tag in TagStream.LedTags(t, HsiTag.LedOnMode))
                {
                    SendCommand(TagStream.BuildCommand(tag, 0, value));
                }
            }
        }

        /// <summary>
        /// Sends the command to wait for white balance
        /// </summary>
        public bool WaitForWhiteBalance()
        {
            try { SendCommand('W', 'R', 0x4B32, 0x0001); }
            catch (Exception)
            { if (mError > 0) { return false; } throw; }
            return true;
        }

        /// <summary>
        /// Initialize auto shading aquisition
        /// </summary>
        public void PrepareShading(ShadingType type, int setting)
        {
            SendCommand('P', 'A', 0x491A, (ushort)setting, 0x491B, (ushort)(type == ShadingType.BlackAutoShading ? 2 : 4));
            SendCommand('D', 'E');
        }

        /// <summary>
        /// Download shading reference
        /// </summary>
        public void DownloadShading(ShadingType type, int refno, BrivonorVector[][] refdata)
        {
            ushort[][] cmd = new ushort[mIcmCom.Length][];
            ushort[] head = new ushort[] { 0x4453, 0x0000, 0x0000, 0x0000, 0x0000, 0x4B32, 0x0003, 0x0000, 0x0000, 0x0000, 0x0000 };
            head[7] = (ushort)(256 * (refno - 1) + (type == ShadingType.BlackAutoShading ? 0 : 1));
            for (int n = 0; n < mIcmCom.Length; n++)
            {
                int ln = refdata[n][0].Length;
                cmd[n] = new ushort[head.Length + 3 * ln + 1];
                head.CopyTo(cmd[n], 0);
                int k = head.Length;
                for (int i = 0; i < ln; i++)
                {
                    cmd[n][k + 3 * i + 0] = (ushort)(4 * refdata[n][2][ln - 1 - i]); //R
                    cmd[n][k + 3 * i + 1] = (ushort)(4 * refdata[n][1][ln - 1 - i]); //G
                    cmd[n][k + 3 * i + 2] = (ushort)(4 * refdata[n][0][ln - 1 - i]); //B
                }
            }
            SendCommand(cmd);
        }
    }
}
