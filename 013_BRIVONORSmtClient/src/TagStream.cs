/*
 * Reads, edits and rebuilds tag streams: arrays of 16-bit words, one per ICM, where each entry is
 * a tag word carrying a 13-bit tag number and a 3-bit format, followed by its value words. Both
 * constructors load the words and call BuildDictionary, which scans each stream once and records
 * the word offset of each nonzero tag in mOffset. All indexers and getters then go through
 * GetOffset and read or write the words in place. Setters flag the offset as dirty in mOffset, and
 * BuildCommand(onlyDirty, ...) turns the flagged tags, or all of them, back into command arrays.
 * BuildCommandFile adds a burn-setting tag and turns the command into little-endian bytes that the
 * file constructor can load again; tags inside LED groups are keyed with the group number in their
 * upper 16 bits, the same keys LedTags produces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BRIVONOR.Smt.Client
{
    #region enums

    /// <summary>
    /// List of all HSI tags in current firmware
    /// </summary>
    public enum HsiTag
    {
        /// <summary>
        /// Every value here is a bare tag number below 0x2000, so it fits in TagMask; keys for tags
        /// inside LED groups 0x341 to 0x344 add the group number in the upper 16 bits.
        /// </summary>
        ActiveSetting = 0x241,
        ActualGains = 0x1c0,
        ActualIntegrationTimeNanosec = 0x290,
        BurnSetting = 0x240,
        CurrentSpeedMode = 0x27b,
        CurrentTransportSpeed = 0x393,
        DesiredWhiteLevel = 0x1c2,
        ExtendedSyncMode = 0x279,
        ExternalInputs = 0x245,
        FirmwareVersion = 0x109,
        FirstValidPixel = 0x232,
        FirstWhiteRefPixel = 0x223,
        HorizontalWrefStart = 0x2a1,
        FpgaVersion = 0x255,
        FrameCounter = 0x291,
        GammaMultByTen = 0x229,
        InitialGains = 0x267,
        IntegrationTimeNanosec = 0x24a,
        LedCurrent = 0x345,
        LedOnMode = 0x34a,
        LedStatus = 0x362,
        LedTemperature = 0x363,
        LedVersion = 0x364,
        LineLength = 0x233,
        LinearizationTableDescription = 0x398,
        MirrorLine = 0x246,
        PhysResolutionVertical = 0x244,
        RgbLineDelay = 0x239,
        RgbLineDistance = 0x319,
        ScanDirection = 0x23a,
        SelectFilterHor = 0x316,
        SelectRefDataBlack = 0x280,
        SelectRefDataShading = 0x281,
        SensorType = 0x212,
        SerialNumber1 = 0x262,
        SerialNumber2 = 0x263,
        SyncModeSpeedRange = 0x29e,
        TempBoard = 0x337,
        TempFpga = 0x336,
        TestPattern = 0x222,
        TimePerPixel = 0x253,
        UpdateInitialGains = 0x268,
        UseBlackLevelCorrection = 0x22b,
        UseEncoder = 0x23b,
        UseLinearizationTable = 0x397,
        UseShadingCorrection = 0x22a,
        UseWhiteControl = 0x200,
        UseExposureCorrection = 0x221,
        VideoCorrection = 0x315,
        VoltAnaloge = 0x330,
        VoltCcd = 0x334,
        VoltCore = 0x331,
        VoltIn = 0x335,
        VoltSupply1 = 0x332,
        VoltSupply2 = 0x333,
        WhiteControlMode = 0x24c,
        SetAverageMode = 0x228,
    }

    #endregion enums

    /// <summary>
    /// Represents a command/response in a tag stream (legacy)
    /// </summary>
    public class TagStream
    {
        /// <summary>
        /// Format codes sit in bits 13 to 15 of a tag word, above the 13-bit tag number: Short
        /// IntegrationTimeNanosec is 0x4000 | 0x24a = 0x424a. Bool and False are both 0.
        /// </summary>
        public const ushort Bool = 0 << 13;
        public const ushort False = 0x0 << 13;
        public const ushort True = 0x1 << 13;
        public const ushort Short = 0x2 << 13;
        public const ushort Long = 0x3 << 13;
        public const ushort Var = 0x4 << 13;
        public const ushort Cont = 0x5 << 13;

        /// <summary>
        /// TagMask and FormatMask split a tag word. OffsetMask takes the low 16 bits of an mOffset
        /// entry, and DirtyMask takes its bit 31, which marks a tag for BuildCommand(true, ...).
        /// </summary>
        private const int TagMask = (1 << 13) - 1;
        private const int FormatMask = (int)(0x7 << 13);
        private const int DirtyMask = unchecked((int)(1 << 31));
        private const int OffsetMask = (1 << 16) - 1;

        /// <summary>
        /// One word stream per ICM; every read and write changes these arrays in place.
        /// </summary>
        private ushort[][] mData;
        /// <summary>
        /// Per ICM, maps a tag key to the offset of its tag word in mData, with bit 31 as the dirty
        /// flag.
        /// </summary>
        private Dictionary<HsiTag, int>[] mOffset;

        /// <summary>
        /// Load file containing tags.
        /// Only one ICM assumed
        /// </summary>
        /// <param name="filename"></param>
        public TagStream(string filename)
        {
            byte[] a = File.ReadAllBytes(filename);
            // An odd byte count would leave half a word, so it is rejected before any conversion.
            if (a.Length % 2 != 0)
            {
                throw new Exception("Number of bytes in file must be even");
            }
            ushort[] b = new ushort[a.Length / 2];
            for (int i = 0; i < b.Length; ++i)
            {
                // Low byte first: bytes 0x32 then 0x4B give the word 0x4B32.
                b[i] = (ushort)(a[2 * i] + (a[2 * i + 1] << 8));
            }
            // A file yields exactly one stream, so IcmCount is 1 for this instance.
            mData = new ushort[][] { b };
            // A setting file is a command, as BuildCommandFile writes it, so the command word
            // 0x4B32 follows the header before the first tag.
            BuildDictionary(Hsi.HeaderLength + 1);
        }

        /// <summary>
        /// Create TagStream from ushort[] array
        /// </summary>
        /// <param name="data"></param>
        public TagStream(ushort[][] data)
        {
            // Clone copies only the outer array, so the inner word arrays are shared with the
            // caller and setters here also change the caller's data. In these streams the first
            // tag is expected directly after the header, with no command word.
            mData = (ushort[][])data.Clone();
            BuildDictionary(Hsi.HeaderLength);
        }

        /// <summary>
        /// Return tag vector for LED controller
        /// </summary>
        /// <param name="illum"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public static HsiTag[] LedTags(IlluminationType illum, HsiTag tag)
        {
            // Each result combines the bare tag with an LED group number 0x341 to 0x344 in its
            // upper 16 bits, the same keys BuildDictionary makes for tags inside groups 833 to
            // 836. For BrightField and LedCurrent (0x345) the result is 0x03430345. DarkField
            // spans two groups and so yields two tags, while Oblique yields an empty array.
            switch (illum)
            {
                case IlluminationType.DarkField:
                    return new HsiTag[] { tag | (HsiTag)(0x341 << 16), tag | (HsiTag)(0x342 << 16) };
                case IlluminationType.BrightField:
                    return new HsiTag[] { tag | (HsiTag)(0x343 << 16) };
                case IlluminationType.BackLight:
                    return new HsiTag[] { tag | (HsiTag)(0x344 << 16) };
                case IlluminationType.Oblique:
                    return new HsiTag[0];
                default:
                    throw new Exception("Invalid illumination type");
            }
        }

        /// <summary>
        /// Return number of streams
        /// </summary>
        public int IcmCount
        {
            // Number of word streams given to the constructor, one per ICM.
            get { return mData.Length; }
        }

        /// <summary>
        /// Access tag array
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public int[] this[HsiTag tag]
        {
            get
            {
                // Returns one value per stream, in stream order; a tag missing from any stream
                // makes the whole read throw through GetOffset.
                int[] a = new int[IcmCount];
                for (int i = 0; i < IcmCount; ++i)
                {
                    a[i] = this[i, tag];
                }
                return a;
            }
            set
            {
                // If the tag is missing from a later stream, the earlier streams have already been
                // changed by the time the exception is thrown.
                if (value.Length != IcmCount)
                {
                    throw new Exception("Value array length does not match number of ICMs");
                }

                for (int i = 0; i < IcmCount; ++i)
                {
                    this[i, tag] = value[i];
                }
            }
        }

        /// <summary>
        /// Access tag value
        /// </summary>
        /// <param name="icm"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public int this[int icm, HsiTag tag]
        {
            get
            {
                // o points at the tag word, and its top three bits select how the value words
                // after it are read.
                int o = GetOffset(icm, tag);
                int t = mData[icm][o] & FormatMask;
                switch (t)
                {
                    case False:
                        return 0;
                    case True:
                        return 1;
                    case Short:
                        return mData[icm][o + 1];
                    case Long:
                        // Long keeps the low half first: words 0x0001 and 0x0002 give 0x00020001 =
                        // 131073. A high word of 0x8000 or more yields a negative int.
                        return mData[icm][o + 1] + (mData[icm][o + 2] << 16);
                    // Var and Cont entries, and the two undefined formats, do not hold a single
                    // number.
                    default:
                        throw new Exception("Operation only allowed on scalar tags");
                }
            }
            set
            {
                int o = GetOffset(icm, tag);
                int t = mData[icm][o] & FormatMask;
                switch (t)
                {
                    case False:
                    case True:
                        // Boolean tags carry their value in the format bits alone: the tag number
                        // is kept, and the format becomes True for any nonzero value and False for
                        // zero.
                        mData[icm][o] = (ushort)((mData[icm][o] & TagMask) | (value == 0 ? False : True));
                        break;
                    case Short:
                        // The format never changes, so a Short keeps only the low 16 bits: 70000
                        // is stored as 4464.
                        mData[icm][o + 1] = (ushort)value;
                        break;
                    case Long:
                        // OffsetMask here simply takes the low 16 bits of the value.
                        mData[icm][o + 1] = (ushort)(value & OffsetMask);
                        mData[icm][o + 2] = (ushort)(value >> 16);
                        break;
                    default:
                        throw new Exception("Operation only allowed on scalar tags");
                }
                // o came from GetOffset without the dirty bit, so this stores the same offset
                // again with bit 31 set, for BuildCommand(true, ...).
                mOffset[icm][tag] = o | DirtyMask;
            }
        }

        /// <summary>
        /// Access var-array
        /// </summary>
        /// <param name="icm"></param>
        /// <param name="tag"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public int this[int icm, HsiTag tag, int pos]
        {
            get
            {
                // A Var entry is the tag word, then a count word, then count value words; pos
                // indexes those values.
                int o = GetOffset(icm, tag);
                int t = mData[icm][o] & FormatMask;
                if (t != Var)
                {
                    throw new Exception("Operation only allowed on var tags");
                }
                // The count word bounds pos, so positions 0 to count - 1 are allowed.
                if (pos < 0 || pos >= mData[icm][o + 1])
                {
                    throw new Exception("Position out of range");
                }
                return mData[icm][o + 2 + pos];
            }
            set
            {
                int o = GetOffset(icm, tag);
                int t = mData[icm][o] & FormatMask;
                if (t != Var)
                {
                    throw new Exception("Operation only allowed on var tags");
                }
                if (pos < 0 || pos >= mData[icm][o + 1])
                {
                    throw new Exception("Position out of range");
                }
                // The value is cut to 16 bits, and the element count stays fixed.
                mData[icm][o + 2 + pos] = (ushort)value;
                mOffset[icm][tag] = o | DirtyMask;
            }
        }

        /// <summary>
        /// Get var-array length
        /// </summary>
        /// <param name="icm"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public int GetVarLength(int icm, HsiTag tag)
        {
            int o = GetOffset(icm, tag);
            int t = mData[icm][o] & FormatMask;
            if (t != Var)
            {
                throw new Exception("Operation only allowed on var tags");
            }
            // This is the count word after the tag word, so the entry itself takes two more words
            // than this.
            return mData[icm][o + 1];
        }

        /// <summary>
        /// Get var-array data
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public int[][] GetVarData(HsiTag tag)
        {
            int[][] a = new int[IcmCount][];
            for (int i = 0; i < IcmCount; ++i)
            {
                a[i] = GetVarData(i, tag);
            }
            return a;
        }

        /// <summary>
        /// Get var-array data
        /// </summary>
        /// <param name="icm"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public int[] GetVarData(int icm, HsiTag tag)
        {
            int o = GetOffset(icm, tag);
            int t = mData[icm][o] & FormatMask;
            if (t != Var)
            {
                throw new Exception("Operation only allowed on var tags");
            }
            // Values are copied into a new int array, so changing that array leaves the stream
            // unchanged.
            int l = mData[icm][o + 1];
            int[] a = new int[l];
            o += 2;
            for (int i = 0; i < l; ++i)
            {
                a[i] = mData[icm][o + i];
            }
            return a;
        }

        /// <summary>
        /// Get string from ushort var-array packed as 2 chars per ushort
        /// </summary>
        /// <param name="icm"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public string GetString(int icm, HsiTag tag)
        {
            int o = GetOffset(icm, tag);
            int t = mData[icm][o] & FormatMask;
            if (t != Var)
            {
                throw new Exception("Operation only allowed on var tags");
            }
            // Each word holds two 8-bit characters, low byte first: 0x4241 gives 0x41 and then
            // 0x42.
            ushort[] m = mData[icm];
            int l = m[o + 1];
            o += 2;
            StringBuilder s = new StringBuilder();
            for (int i = o; i < o + l; ++i)
            {
                char c = (char)(m[i] & 0xff);
                // Zero bytes are dropped wherever they appear rather than ending the string, so
                // characters after a zero byte are still read.
                if (c != '\0')
                {
                    s.Append(c);
                }
                c = (char)(m[i] >> 8);
                if (c != '\0')
                {
                    s.Append(c);
                }
            }
            return s.ToString();
        }

        /// <summary>
        /// Get RGB line distance, supports old/new firmware versions
        /// </summary>
        /// <returns></returns>
        public int GetRgbLineDistance(int icm)
        {
            try
            {
                // Any exception from the newer tag, including a missing tag reported by GetOffset,
                // falls back to RgbLineDelay: a delay of 3 gives (3 + 1) * 1024 = 4096. If
                // RgbLineDelay is missing too, that exception reaches the caller.
                return this[icm, HsiTag.RgbLineDistance];
            }
            catch
            {
                return (this[icm, HsiTag.RgbLineDelay] + 1) * 1024;
            }
        }

        /// <summary>
        /// Set RGB line distance, supports old/new firmware versions
        /// </summary>
        /// <param name="icm"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public void SetRgbLineDistance(int icm, int value)
        {
            try
            {
                this[icm, HsiTag.RgbLineDistance] = value;
            }
            catch
            {
                // This inverts the getter using integer division: 4096 gives 3, and 5000 also
                // gives 3, so any remainder below 1024 is lost.
                this[icm, HsiTag.RgbLineDelay] = value / 1024 - 1;
            }
        }

        /// <summary>
        /// Return true if tag exists
        /// </summary>
        /// <param name="icm"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public bool Exists(int icm, HsiTag tag)
        {
            int o;
            // Only the exact key counts: a bare tag number and its LED-group key from LedTags are
            // separate entries.
            return mOffset[icm].TryGetValue(tag, out o);
        }

        /// <summary>
        /// Remove tag from all ICMs
        /// </summary>
        /// <param name="tag"></param>
        public void RemoveTag(HsiTag tag)
        {
            for (int icm = 0; icm < IcmCount; ++icm)
            {
                int o;
                if (mOffset[icm].TryGetValue(tag, out o))
                {
                    // Only the tag number bits are cleared. The format and value words stay, so
                    // the stream length is unchanged, and BuildDictionary skips the entry as tag 0
                    // on a later scan.
                    mData[icm][o & OffsetMask] &= FormatMask;
                    // Once the key is gone, getters throw for this tag and BuildCommand no longer
                    // emits it.
                    mOffset[icm].Remove(tag);
                }
            }
        }

        /// <summary>
        /// Set DIRTY bit
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="dirty"></param>
        public void MarkDirty(HsiTag tag, bool dirty)
        {
            for (int icm = 0; icm < IcmCount; ++icm)
            {
                // GetOffset throws if the tag is missing from any stream; by then the streams
                // before it have already been updated.
                int o = GetOffset(icm, tag);
                if (dirty)
                {
                    o |= DirtyMask;
                }
                else
                {
                    o &= int.MaxValue;
                }
                mOffset[icm][tag] = o;
            }
        }

        /// <summary>
        /// Build command to set tag to value in all icms
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ushort[][] BuildCommand(HsiTag tag, int[] value)
        {
            // Builds one single-stream command per value, each in the Short form (len 1); the
            // number of commands follows value.Length, not IcmCount.
            int n = value.Length;
            ushort[][] s = new ushort[n][];
            for (int i = 0; i < n; ++i)
            {
                s[i] = BuildCommand(tag, 1, value[i]);
            }
            return s;
        }

        /// <summary>
        /// Build command to set tag to value
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="len"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ushort[] BuildCommand(HsiTag tag, int len, int value)
        {
            // The upper 16 bits of the tag hold an LED group, as built by LedTags; zero means the
            // tag has no group.
            int group = (int)tag >> 16;
            int o = 6;
            // The array holds 6 header words, 2 group words when grouped, the tag's own words, and
            // one trailing word left zero. For len 1 without a group that is 6 + 1 + 2 = 9 words,
            // used up to index 7.
            ushort[] s = new ushort[o + (group == 0 ? 0 : 2) + len + 2 + (len > 2 ? 1 : 0)];
            // Index 0 and the command word at index 5 match the stream-wide BuildCommand, and
            // words 1 to 4 stay zero.
            s[0] = 19787;
            s[5] = 19250;
            if (group != 0)
            {
                s[o++] = (ushort)(Cont | group);                //group
                // For the scalar forms, len + 1 is the tag word plus its value words, which is how
                // BuildDictionary finds the end of the group.
                s[o++] = (ushort)(len + 1);                     //length
            }
            switch (len)
            {
                case 0: // Scalar Bool
                    // value is OR-ed in unchanged, so it must be the format constant False or
                    // True; passing 1 would change the tag number instead. The (ushort) cast drops
                    // the group bits of tag.
                    s[o] = (ushort)(value | (int)tag);
                    break;
                case 1: // Scalar Short
                    s[o] = (ushort)(Short | (int)tag);
                    s[o + 1] = (ushort)value;
                    break;
                case 2: // Scalar Long
                    s[o] = (ushort)(Long | (int)tag);
                    s[o + 1] = (ushort)(value & OffsetMask);
                    s[o + 2] = (ushort)(value >> 16);
                    break;
                default:
                    // Cases 0 to 2 are handled above, so only a negative len can be below 2 here.
                    if (len < 2)
                    {
                        throw new Exception("Illegal len in BuildCommand");
                    }
                    s[o] = (ushort)(Var | (int)tag);
                    s[o + 1] = (ushort)len;
                    // Every element of the Var array gets the same value, cut to 16 bits.
                    for (int i = 0; i < len; ++i)
                    {
                        s[o + 2 + i] = (ushort)value;
                    }
                    break;
            }
            return s;
        }

        /// <summary>
        /// Build commands from all (dirty) tags
        /// </summary>
        /// <param name="onlyDirty"></param>
        /// <param name="clearDirtyBits"></param>
        /// <returns></returns>
        public ushort[][] BuildCommand(bool onlyDirty, bool clearDirtyBits)
        {
            ushort[][] cmds = new ushort[IcmCount][];
            for (int icm = 0; icm < IcmCount; ++icm)
            {
                // Each command is built in a fixed 4096-word buffer, so tags whose words go past
                // it make the array writes throw.
                ushort[] cmd = new ushort[4096];
                cmd[0] = 19787;
                cmd[5] = 19250;
                int j = 6;
                // Selected tags are collected here and their dirty bits are cleared after the
                // loop, so the dictionary is not changed while it is being enumerated.
                List<KeyValuePair<HsiTag, int>> dirtyTags = new List<KeyValuePair<HsiTag, int>>();
                // Tags are emitted in dictionary enumeration order, which Dictionary does not
                // promise to match stream order.
                foreach (var kvp in mOffset[icm])
                {
                    if (!onlyDirty || (kvp.Value & DirtyMask) != 0)
                    {
                        int offset = kvp.Value & OffsetMask;
                        dirtyTags.Add(new KeyValuePair<HsiTag, int>(kvp.Key, offset));

                        int group = (int)kvp.Key >> 16;
                        int format = mData[icm][offset] & FormatMask;
                        int len;
                        switch (format)
                        {
                            case False:
                            case True:
                                len = 1;
                                break;
                            case Short:
                                len = 2;
                                break;
                            case Long:
                                len = 3;
                                break;
                            case Var:
                                // len counts every word of the entry, so a Var with count 4 takes
                                // 6 words.
                                len = mData[icm][offset + 1] + 2;
                                break;
                            default:
                                throw new Exception("Illegal tag format in BuildCommand");
                        }
                        // Tags keyed with an LED group are wrapped again in a Cont word and a
                        // length word that holds len.
                        if (group != 0)
                        {
                            cmd[j++] = (ushort)(Cont | group);  // group
                            cmd[j++] = (ushort)(len);           // length
                        }
                        for (int k = 0; k < len; ++k)
                        {
                            cmd[j++] = mData[icm][offset + k];
                        }
                    }
                }
                if (clearDirtyBits)
                {
                    foreach (var kvp in dirtyTags)
                    {
                        // Clear dirty flags
                        mOffset[icm][kvp.Key] = kvp.Value;
                    }
                }
                // One word past the last tag is kept and left zero: a single dirty Short tag
                // without a group ends at j = 8, giving 9 words.
                System.Array.Resize(ref cmd, j + 1);
                // Return commands
                cmds[icm] = cmd;
            }
            return cmds;
        }

        /// <summary>
        /// Build command file for saving all tags (not only dirty)
        /// </summary>
        /// <param name="setting">Setting to save</param>
        /// <returns>Command file</returns>
        public byte[][] BuildCommandFile(int setting)
        {
            // These removals change this instance for good, so later reads of the serial numbers
            // or ActiveSetting throw because their keys are gone.
            RemoveTag(HsiTag.SerialNumber1);
            RemoveTag(HsiTag.SerialNumber2);
            RemoveTag(HsiTag.ActiveSetting);    // will be set by command, no need to include in burn file

            byte[][] cmds = new byte[IcmCount][];
            // Takes all tags, not only dirty ones, and leaves the dirty flags as they are.
            ushort[][] c = BuildCommand(false, false);
            for (int icm = 0; icm < IcmCount; ++icm)
            {
                // Two words are added: the old trailing word at j - 3 becomes the BurnSetting
                // Short tag word, j - 2 holds the setting, and j - 1 is the new trailing word. A
                // 9-word command grows to 11, with the tag at index 8.
                int j = c[icm].Length + 2;
                System.Array.Resize(ref c[icm], j);
                c[icm][j - 3] = (ushort)(Short | (int)HsiTag.BurnSetting);
                c[icm][j - 2] = (ushort)setting;
                // The checksum step runs only once every word, including BurnSetting, is in place.
                Hsi.InsertCmdChecksum(c[icm]);

                // Convert to byte array
                cmds[icm] = new byte[j * 2];
                // Low byte first, the same order in which the file constructor reads the words
                // back.
                for (int i = 0; i < j; ++i)
                {
                    cmds[icm][2 * i] = (byte)c[icm][i];
                    cmds[icm][2 * i + 1] = (byte)(c[icm][i] / 256);
                }
            }
            return cmds;
        }

        /// <summary>
        /// Build tag dictionary
        /// </summary>
        private void BuildDictionary(int firstTag)
        {
            mOffset = new Dictionary<HsiTag, int>[IcmCount];
            for (int icm = 0; icm < IcmCount; ++icm)
            {
                ushort[] data = mData[icm];
                mOffset[icm] = new Dictionary<HsiTag,int>();
                // group holds the Cont tag number of the group being scanned, and groupEnd the
                // index just past that group's contents.
                int group = 0;
                int groupEnd = 0;
                // Scanning starts at the first tag and stops before the last word, which is never
                // read as a tag.
                for (int i = firstTag; i < data.Length - 1; )
                {
                    // Once the scan leaves a group's range, tags are treated as ungrouped again.
                    if (i >= groupEnd)
                    {
                        group = 0;
                    }
                    int t = data[i] & TagMask;
                    int f = data[i] & FormatMask;
                    if (f == Cont)
                    {
                        group = t;
                        // The length word counts the words inside the group: a Cont at 10 with
                        // length 3 gives groupEnd 15, covering words 12 to 14.
                        groupEnd = i + data[i + 1] + 2;
                    }
                    else if (t != 0)
                    {
                        // Only groups 833 to 836 (0x341 to 0x344) put their number into the key.
                        // Tags in any other group are keyed by the bare number, and a later entry
                        // with the same key replaces the earlier offset.
                        if (group >= 833 && group <= 836)   // LED 1..4
                        {
                            t |= group << 16;
                        }
                        // Tag number 0 marks an entry removed by RemoveTag; it gets no key but is
                        // still stepped over below.
                        mOffset[icm][(HsiTag)t] = i;
                    }
                    switch (f)
                    {
                        case False:
                        case True:
                            i += 1;
                            break;
                        case Short:
                            i += 2;
                            break;
                        case Long:
                            i += 3;
                            break;
                        case Var:
                            i += data[i + 1] + 2;
                            break;
                        case Cont:
                            // Cont steps past only its own two words, so the group's tags are
                            // scanned next.
                            i += 2;
                            break;
                        // Formats 6 and 7 are not defined, and either one stops the scan.
                        default:
                            throw new Exception("Illegal tag format in tag stream");
                    }
                }
            }
        }

        /// <summary>
        /// Returns offset in stream of tag
        /// </summary>
        /// <param name="icm"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        private int GetOffset(int icm, HsiTag tag)
        {
            int o;
            if (!mOffset[icm].TryGetValue(tag, out o))
            {
                // Only the low 16 bits are kept for the message, so an LED-group tag is reported
                // by its bare number.
                tag &= (HsiTag)OffsetMask; // Try to remove any long address if exists 
                throw new SmtException(icm, string.Format("Read {0} failed on ", tag));
            }
            // The dirty flag in bit 31 is stripped, so callers get a plain word offset.
            return o & OffsetMask;
        }
    }
}
