// Stand-in for the ICM camera head on the far end of the serial link (a device; see the README).
// It keeps the setting tags it is sent, answers reads from them, and its actual gains follow its
// LED currents. Burning a setting keeps the current tags as that setting; loading a setting brings
// its tags back (a setting never burned holds the tags the head started with). Commands and answers are 16-bit word frames: word 0 the two-character command,
// word 1 the length after the five header words, the data, and a checksum word last.
using System;
using System.Collections.Generic;

internal class IcmDevice
{
    const int HeaderLength = 5;
    const ushort Bool = 0, True = 1 << 13, Short = 2 << 13, Long = 3 << 13, Var = 4 << 13, Cont = 5 << 13;
    const int TagMask = (1 << 13) - 1, FormatMask = 7 << 13;
    const int LineLength = 0x233, ActualGains = 0x1c0, LedCurrent = 0x345, LedOnMode = 0x34a, ActiveSetting = 0x241, BurnSetting = 0x240;

    /// <summary>The camera head this server's ICM is connected to.</summary>
    public static readonly IcmDevice Current = new IcmDevice(2048);

    /// <summary>One setting: its tag word(s) exactly as they stand in a tag stream.</summary>
    readonly SortedDictionary<int, ushort[]> mSettings = new SortedDictionary<int, ushort[]>();
    /// <summary>The settings burned, by number, and the tags the head started with.</summary>
    readonly Dictionary<int, SortedDictionary<int, ushort[]>> mBurned = new Dictionary<int, SortedDictionary<int, ushort[]>>();
    readonly SortedDictionary<int, ushort[]> mStartTags;
    readonly object mLock = new object();
    public int Progress;

    IcmDevice(int lineLength)
    {
        Set(0, new ushort[] { Var | 0x212, 5, 0x3A53, 0x5254, 0x3449, 0x3930, 0x0036 });  // SensorType "S:TRI4096"
        Set(0, new ushort[] { Var | 0x109, 2, 0x2E31, 0x0030 });                      // FirmwareVersion "1.0"
        Set(0, new ushort[] { Var | 0x255, 2, 0x2E31, 0x0032 });                      // FpgaVersion "1.2"
        Set(0, new ushort[] { Var | 0x398, 2, 0x696C, 0x006E });                      // LinearizationTableDescription "lin"
        Set(0, new ushort[] { Short | 0x223, 8 });                                    // FirstWhiteRefPixel
        Set(0, new ushort[] { Short | 0x23a, 0 });                                    // ScanDirection
        Set(0, new ushort[] { Short | 0x253, 25 });                                   // TimePerPixel
        Set(0, new ushort[] { Var | 0x29e, 5, 100, 200, 300, 400, 250 });            // SyncModeSpeedRange
        Set(0, new ushort[] { Var | 0x279, 4, 250, 0, 3, 1 });                        // ExtendedSyncMode
        Set(0, new ushort[] { Var | 0x267, 6, 200, 200, 200, 200, 200, 200 });       // InitialGains
        Set(0, new ushort[] { Short | 0x280, 0 });                                    // SelectRefDataBlack
        Set(0, new ushort[] { Short | 0x281, 0 });                                    // SelectRefDataShading
        Set(0, new ushort[] { Short | 0x262, 0x1234 });                               // SerialNumber1
        Set(0, new ushort[] { Short | 0x263, 0x5678 });                               // SerialNumber2
        Set(0, new ushort[] { Short | LineLength, (ushort)lineLength });
        Set(0, new ushort[] { Short | 0x232, 16 });                                   // FirstValidPixel
        Set(0, new ushort[] { Short | 0x24a, 50000 });                                // IntegrationTimeNanosec
        Set(0, new ushort[] { Long | 0x244, 0xE030, 0x0003 });                        // PhysResolutionVertical 254000
        Set(0, new ushort[] { Var | 0x1c2, 6, 200, 200, 200, 200, 200, 200 });       // DesiredWhiteLevel
        Set(0, new ushort[] { Short | 0x319, 4096 });                                 // RgbLineDistance
        Set(0, new ushort[] { Short | ActiveSetting, 0 });
        Set(0, new ushort[] { Var | ActualGains, 6, 0, 0, 0, 0, 0, 0 });
        // LED controllers 1 to 4: dark field (two), bright field, back light.
        for (int group = 0x341; group <= 0x344; group++) {
            Set(group, new ushort[] { Short | LedCurrent, 100 });
            Set(group, new ushort[] { Bool | LedOnMode });
            Set(group, new ushort[] { Short | 0x362, 1 });                           // LedStatus: ready
            Set(group, new ushort[] { Short | 0x363, 3500 });                        // LedTemperature
            Set(group, new ushort[] { Var | 0x364, 2, 0x2E32, 0x0030 });             // LedVersion "2.0"
        }
        UpdateGains();
        mStartTags = new SortedDictionary<int, ushort[]>(mSettings);
    }

    void Set(int group, ushort[] tag)
    {
        int tagNumber = tag[0] & TagMask;
        if (group == 0 && tagNumber == BurnSetting)
            mBurned[tag[1]] = new SortedDictionary<int, ushort[]>(mSettings);
        else if (group == 0 && tagNumber == ActiveSetting && mStartTags != null) {
            SortedDictionary<int, ushort[]> stored;
            if (!mBurned.TryGetValue(tag[1], out stored))
                stored = mStartTags;
            mSettings.Clear();
            foreach (KeyValuePair<int, ushort[]> entry in stored)
                mSettings[entry.Key] = entry.Value;
        }
        if (tagNumber != BurnSetting)
            mSettings[(group << 16) | tagNumber] = tag;
    }

    int Get(int group, int tag)
    {
        ushort[] t;
        if (!mSettings.TryGetValue((group << 16) | tag, out t))
            return 0;
        int format = t[0] & FormatMask;
        return format == Short ? t[1] : format == Long ? t[1] | t[2] << 16 : format == True ? 1 : 0;
    }

    /// <summary>The gains the head needs for its white level with the LEDs it has on, two per
    /// colour: 200 with 1000 mA of white light, 105 less for each doubling of the light.</summary>
    void UpdateGains()
    {
        double light = LitCurrent();
        ushort[] gains = new ushort[] { Var | ActualGains, 6, 0, 0, 0, 0, 0, 0 };
        double[] channel = { 1.0, 0.9, 1.15 };
        for (int c = 0; c < 6; c++)
            gains[2 + c] = (ushort)Math.Max(0, Math.Min(470, Math.Round(light > 0 ? 200 - 105 * Math.Log(light * channel[c / 2] / 1000, 2) : 470)));
        Set(0, gains);
    }

    /// <summary>The head runs at 1/64 of its full line rate.</summary>
    public const ushort SpeedMode = 6;

    static readonly System.Diagnostics.Stopwatch sWeb = System.Diagnostics.Stopwatch.StartNew();

    /// <summary>Format pulses of the print seen since the head started: eight a second.</summary>
    public static int FrameCounter
    {
        get { return (int)(sWeb.ElapsedMilliseconds / 125); }
    }

    /// <summary>Seconds per line: the integration time at the current speed mode.</summary>
    public double LinePeriod
    {
        get { lock (mLock) return (Get(0, 0x24a) << SpeedMode) * 1e-9; }
    }

    /// <summary>The white level the head's white control holds (0 to 470), one per gain; the
    /// first stands for all.</summary>
    public int WhiteLevel
    {
        get { lock (mLock) return mSettings[0x1c2][2]; }
    }

    /// <summary>Sum of the currents of the LEDs that are on.</summary>
    public double LitCurrent()
    {
        double light = 0;
        for (int group = 0x341; group <= 0x344; group++)
            if (Get(group, LedOnMode) != 0)
                light += Get(group, LedCurrent);
        return light;
    }

    /// <summary>Answers one command frame.</summary>
    public ushort[] Transfer(ushort[] cmd)
    {
        lock (mLock) {
            ushort sum = 0;
            for (int i = 0; i < cmd.Length - 1; i++)
                sum += cmd[i];
            if (cmd.Length < HeaderLength + 1 || cmd[cmd.Length - 1] != sum || cmd[1] != cmd.Length - HeaderLength)
                return Answer(0x6665, 0, 0x0101, 0);               // "ef": checksum or length wrong
            ushort ack = (ushort)(cmd[0] | 0x2020);
            switch (cmd[0]) {
                case 0x4D4B:                                        // "MK": write tags
                    Write(cmd, HeaderLength + 1, cmd.Length - 1);
                    return Answer(ack);
                case 0x504B:                                        // "PK": read the setting tags
                    return Answer(ack, Stream());
                case 0x5253:                                        // "RS": read the camera state
                    return Answer(ack, 0x0001);
                case 0x4D53:                                        // "MS": sensor state and environment
                    return Answer(ack, 0x4000 | 0x291, (ushort)FrameCounter, 0x4000 | 0x290, (ushort)Get(0, 0x24a), 0x4000 | 0x245, 0,
                        0x4000 | 0x27b, SpeedMode, 0x4000 | 0x336, 45, 0x4000 | 0x337, 38, 0x4000 | 0x335, 2400,
                        0x4000 | 0x330, 3300, 0x4000 | 0x331, 1200, 0x4000 | 0x332, 5000, 0x4000 | 0x333, 12000, 0x4000 | 0x334, 15000);
                default:                                            // everything else is done at once
                    return Answer(ack);
            }
        }
    }

    void Write(ushort[] data, int start, int end)
    {
        int group = 0, groupEnd = 0;
        for (int i = start; i < end; ) {
            if (i >= groupEnd)
                group = 0;
            int format = data[i] & FormatMask;
            int length = format == Bool || format == True ? 1 : format == Short ? 2 : format == Long ? 3 : format == Var ? data[i + 1] + 2 : 2;
            if (format == Cont) {
                group = data[i] & TagMask;
                groupEnd = i + data[i + 1] + 2;
            } else {
                ushort[] tag = new ushort[length];
                Array.Copy(data, i, tag, 0, length);
                Set(group, tag);
            }
            i += length;
        }
        UpdateGains();
    }

    ushort[] Stream()
    {
        List<ushort> words = new List<ushort>();
        foreach (KeyValuePair<int, ushort[]> setting in mSettings) {
            int group = setting.Key >> 16;
            if (group != 0) {
                words.Add((ushort)(Cont | group));
                words.Add((ushort)setting.Value.Length);
            }
            words.AddRange(setting.Value);
        }
        return words.ToArray();
    }

    static ushort[] Answer(ushort code, params ushort[] data)
    {
        ushort[] answer = new ushort[HeaderLength + data.Length + 1];
        answer[0] = code;
        answer[1] = (ushort)(data.Length + 1);
        data.CopyTo(answer, HeaderLength);
        ushort sum = 0;
        for (int i = 0; i < answer.Length - 1; i++)
            sum += answer[i];
        answer[answer.Length - 1] = sum;
        return answer;
    }
}
