/*
 * Wraps the Win32 private-profile functions from kernel32 to read and write one INI file whose
 * path is set once in the constructor and passed to every call. Values are written and read one
 * key at a time. GetKeys lists the key names of a section. IniWriteSpace bypasses the API and
 * appends a blank line directly to the file so that sections stay visually separated.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace BRIVONOR.Product.Lector.Business
{
    public class IniFile
    {
    public string path;

    [DllImport("kernel32") ]
    private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
    [DllImport("kernel32")]
    private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
    [DllImport("kernel32.dll")]
    private static extern int GetPrivateProfileSection(string lpAppName, byte[] lpszReturnBuffer, int nSize, string lpFileName);

    /// <summary>
    /// Returns the key names of a section in file order. The section is read as one zero-separated
    /// block of "key=value" lines and each line is cut at its first '='. For example,
    /// "Syncmode=GEAR_ONLY\0CodemarkMode=DYNAMICMARK\0\0" yields Syncmode and CodemarkMode, and
    /// "10001 none=" yields "10001 none".
    /// </summary>
    public List<string> GetKeys(string category)
    {

        byte[] buffer = new byte[2048];

        GetPrivateProfileSection(category, buffer, 2048, path);
        // Trim removes the zero padding left in the unused part of the 2048-byte buffer, so Split
        // produces no trailing empty entries; lines without '=' are skipped below.
        string[] tmp = Encoding.ASCII.GetString(buffer).Trim('\0').Split('\0');

        List<string> result = new List<string>();

        foreach (string entry in tmp)
            if (entry != null)

            if (!string.IsNullOrWhiteSpace(entry) && entry.IndexOf("=") >= 0)

            result.Add(entry.Substring(0, entry.IndexOf("=")) );

        return result;
    }

    /**
    * INIPath : INI file name
    */
    public IniFile(string INIPath) 
    {
        path = INIPath;
    }
    
    /**
    * Section : Section Name
    * Key : Key Name
    * Value : Write string value
    */
    public void IniWriteValue(string Section, string Key, string Value)
    {
        WritePrivateProfileString(Section, Key, Value, this.path);
    }

    /// <summary>
    /// Opens the file in append mode, so the empty line lands after whatever section was written
    /// last.
    /// </summary>
    public void IniWriteSpace()
    {
        using(StreamWriter inifile = new StreamWriter(path, true))
        {
            inifile.WriteLine("");
        }
    }
    /**
    * Section : Section Name
    * Key : Key Name
    * Value : Read string value
    */
    public string IniReadValue(string Section, string Key)
    {
        // The 255-character buffer limits how much of a value comes back, and a missing key
        // returns the empty default.
        StringBuilder outBuffer = new StringBuilder(255);
        GetPrivateProfileString(Section, Key, "", outBuffer, 255, path);
        return outBuffer.ToString();
    }
}
}
