/*
 * Gives access to MarkDefinitions.ini in the configuration folder through one lazily created
 * instance. The private constructor seeds the file only when it does not exist yet. It writes an
 * AvailableMarks section whose keys name the marks, with empty values, then one section per mark,
 * named exactly like its key. Each section holds Syncmode and, for code marks, CodemarkMode and
 * numbered Issue entries. DefinitionList and GetAllSectionElements read key names from the file on
 * every call, so edits to the file appear without a restart; values are read through the public
 * IniFile.
 */
using System;
using System.Collections.Generic;
using BRIVONOR.Lib.Configuration;
using System.IO;

namespace BRIVONOR.Product.Lector.Business
{
    public class MarkDefinitions
    {
        public IniFile IniFile;

        /// <summary>
        /// Returns names such as "10001 none", which are also the section names to pass to
        /// GetAllSectionElements.
        /// </summary>
        public List<string> DefinitionList
        {
            get
            {
                List<String> keys = IniFile.GetKeys("AvailableMarks");
                return keys;
            }
        }

        /// <summary>
        /// Returns only the key names of the section, such as Syncmode, CodemarkMode and Issue1 to
        /// Issue8 for the seeded spectral code mark; read their values with IniFile.IniReadValue.
        /// </summary>
        public List<string> GetAllSectionElements(string section)
        {
            return IniFile.GetKeys(section);
        }

        private static MarkDefinitions sInstance;
        public static MarkDefinitions Instance
        {
            get
            {
                // Created on first access, so the file check and seeding run once per process.
                if (sInstance == null)
                {
                    sInstance = new MarkDefinitions();
                }
                return sInstance;
            }
        }

        private MarkDefinitions()
        {               
                string path = LectorSettings.GetConfigPath() + "\\MarkDefinitions.ini";
                // Both branches open the same path; the check only decides whether to seed
                // defaults. An existing file is used as it is, so sections or keys missing from it
                // are not restored.
                if (File.Exists(path))
                {
                     IniFile = new IniFile(LectorSettings.GetConfigPath() + "\\MarkDefinitions.ini");
                }
                else
                {
                    IniFile = new IniFile(LectorSettings.GetConfigPath() + "\\MarkDefinitions.ini");
                    // The mark name is the key and the value is empty; GetKeys cuts each line at
                    // '=', so the key text itself becomes the listed name.
                    IniFile.IniWriteValue("AvailableMarks", "10001 none", "");
                    IniFile.IniWriteValue("AvailableMarks", "10002 simple mark", "");
                    IniFile.IniWriteValue("AvailableMarks", "10003 codemark BRIVONOR spectral", "");
                    IniFile.IniWriteValue("AvailableMarks", "10004 codemark rotogravure foreward", "");
                    IniFile.IniWriteValue("AvailableMarks", "10005 codemark rotogravure backward", "");
                    IniFile.IniWriteValue("AvailableMarks", "10006 calibrationmark", "");
                    // These two keys start with ';', so their names differ from the sections 10007
                    // and 10008 written below, which have no ';'.
                    IniFile.IniWriteValue("AvailableMarks", ";10008 classic codemark backward", "");
                    IniFile.IniWriteValue("AvailableMarks", ";10007 classic codemark foreward", "");
                    // Blank lines are appended to the end of the file right after a section is
                    // complete, so they fall between sections. They must be written before the
                    // next section is created.
                    IniFile.IniWriteSpace();
                    IniFile.IniWriteSpace();

                    // Marks 10001, 10002 and 10006 get only a Syncmode key, with no CodemarkMode
                    // or Issue entries.
                    IniFile.IniWriteValue("10001 none", "Syncmode", "GEAR_ONLY");
                    IniFile.IniWriteSpace();
                    IniFile.IniWriteValue("10002 simple mark", "Syncmode", "ROBOUST_GEAR_RESET_MARKE");
                    IniFile.IniWriteSpace();

                    IniFile.IniWriteValue("10003 codemark BRIVONOR spectral", "Syncmode", "ROBOUST_GEAR_RESET_CODEMARKE");
                    IniFile.IniWriteValue("10003 codemark BRIVONOR spectral", "CodemarkMode", "DYNAMICMARK");
                    // Each Issue value is stored as text with five comma-separated fields, the
                    // last being Greater, Equal or Trigger, and nothing here checks it.
                    IniFile.IniWriteValue("10003 codemark BRIVONOR spectral", "Issue1", "0,1,6,10,Greater");
                    IniFile.IniWriteValue("10003 codemark BRIVONOR spectral", "Issue2", "1,3,6,10,Equal");
                    IniFile.IniWriteValue("10003 codemark BRIVONOR spectral", "Issue3", "2,4,6,10,Equal");
                    IniFile.IniWriteValue("10003 codemark BRIVONOR spectral", "Issue4", "3,7,13.5,10,Equal");
                    IniFile.IniWriteValue("10003 codemark BRIVONOR spectral", "Issue5", "4,8,13.5,10,Equal");
                    IniFile.IniWriteValue("10003 codemark BRIVONOR spectral", "Issue6", "7,9,6,10,Equal");
                    IniFile.IniWriteValue("10003 codemark BRIVONOR spectral", "Issue7", "1,9,25.5,20,Equal");
                    IniFile.IniWriteValue("10003 codemark BRIVONOR spectral", "Issue8", "8,10,6,20,Trigger");
                    IniFile.IniWriteSpace();

                    IniFile.IniWriteValue("10004 codemark rotogravure foreward", "Syncmode", "ROBOUST_GEAR_RESET_CODEMARKE");
                    IniFile.IniWriteValue("10004 codemark rotogravure foreward", "CodemarkMode", "DYNAMICMARK");
                    IniFile.IniWriteValue("10004 codemark rotogravure foreward", "Issue1", "0,1,20,20,Greater");
                    IniFile.IniWriteValue("10004 codemark rotogravure foreward", "Issue2", "1,3,4,10,Equal");
                    IniFile.IniWriteValue("10004 codemark rotogravure foreward", "Issue3", "2,4,5,10,Equal");
                    IniFile.IniWriteValue("10004 codemark rotogravure foreward", "Issue4", "3,5,6,10,Equal");
                    IniFile.IniWriteValue("10004 codemark rotogravure foreward", "Issue5", "4,6,7,20,Trigger");
                    // Issue6 to Issue12 repeat the same value, so this mark and 10005 each have
                    // twelve Issue keys, while 10003 has eight.
                    IniFile.IniWriteValue("10004 codemark rotogravure foreward", "Issue6", "15,15,0,00,Equal");
                    IniFile.IniWriteValue("10004 codemark rotogravure foreward", "Issue7", "15,15,0,00,Equal");
                    IniFile.IniWriteValue("10004 codemark rotogravure foreward", "Issue8", "15,15,0,00,Equal");
                    IniFile.IniWriteValue("10004 codemark rotogravure foreward", "Issue9", "15,15,0,00,Equal");
                    IniFile.IniWriteValue("10004 codemark rotogravure foreward", "Issue10", "15,15,0,00,Equal");
                    IniFile.IniWriteValue("10004 codemark rotogravure foreward", "Issue11", "15,15,0,00,Equal");
                    IniFile.IniWriteValue("10004 codemark rotogravure foreward", "Issue12", "15,15,0,00,Equal");
                    IniFile.IniWriteSpace();


                    IniFile.IniWriteValue("10005 codemark rotogravure backward", "Syncmode", "ROBOUST_GEAR_RESET_CODEMARKE");
                    IniFile.IniWriteValue("10005 codemark rotogravure backward", "CodemarkMode", "DYNAMICMARK");
                    IniFile.IniWriteValue("10005 codemark rotogravure backward", "Issue1", "0,1,20,20,Greater");
                    IniFile.IniWriteValue("10005 codemark rotogravure backward", "Issue2", "1,3,7,10,Equal");
                    IniFile.IniWriteValue("10005 codemark rotogravure backward", "Issue3", "2,4,6,10,Equal");
                    IniFile.IniWriteValue("10005 codemark rotogravure backward", "Issue4", "3,5,5,10,Equal");
                    IniFile.IniWriteValue("10005 codemark rotogravure backward", "Issue5", "4,6,4,20,Trigger");
                    IniFile.IniWriteValue("10005 codemark rotogravure backward", "Issue6", "15,15,0,00,Equal");
                    IniFile.IniWriteValue("10005 codemark rotogravure backward", "Issue7", "15,15,0,00,Equal");
                    IniFile.IniWriteValue("10005 codemark rotogravure backward", "Issue8", "15,15,0,00,Equal");
                    IniFile.IniWriteValue("10005 codemark rotogravure backward", "Issue9", "15,15,0,00,Equal");
                    IniFile.IniWriteValue("10005 codemark rotogravure backward", "Issue10", "15,15,0,00,Equal");
                    IniFile.IniWriteValue("10005 codemark rotogravure backward", "Issue11", "15,15,0,00,Equal");
                    IniFile.IniWriteValue("10005 codemark rotogravure backward", "Issue12", "15,15,0,00,Equal");
                    IniFile.IniWriteSpace();

                    IniFile.IniWriteValue("10006 calibrationmark", "Syncmode", "GEAR_RESET_MARKE");
                    IniFile.IniWriteSpace();
                    IniFile.IniWriteValue("10007 classic codemark foreward", "Syncmode", "ROBOUST_GEAR_RESET_CODEMARKE");
                    IniFile.IniWriteValue("10007 classic codemark foreward", "CodemarkMode", "C11MARKWITHBSTCLASSIC");
                    IniFile.IniWriteSpace();


                    // This is the last section written, and no blank line follows it.
                    IniFile.IniWriteValue("10008 classic codemark backward", "Syncmode", "ROBOUST_GEAR_RESET_CODEMARKE");
                    IniFile.IniWriteValue("10008 classic codemark backward", "CodemarkMode", "C11MARKWITHBSTCLASSIC");
                }
            }
    }
}
