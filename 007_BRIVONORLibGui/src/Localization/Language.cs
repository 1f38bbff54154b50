using System;
using System.Windows.Forms;

namespace BRIVONOR.Lib.Gui.Localization
{
	/// <summary>
	/// Provides access to the global application language and notifies
	/// its subscribers about changes.
	/// </summary>
	public class Language : ILanguage
	{
		#region fields
		#region static
		/// <summary>
		/// Holds a reference to the Language instance.
		/// </summary>
		static private ILanguage sLanguage;
		#endregion

		private System.Collections.Generic.Dictionary<string, string> mKeyTranslationMap;
		private string[] mAvailableLanguages;
		private string mLoadedLanguage = "default";
		private string mLanguageFilePath;
		#endregion

		#region construction
		/// <summary>
		/// Initializes the Language class.
		/// </summary>
		static Language()
		{
			// get language files path
			System.IO.FileInfo fileInfo = new System.IO.FileInfo(Application.ExecutablePath);
			string languageFilePath = fileInfo.DirectoryName + @"\language";

			// create language instance
			sLanguage = new Language(languageFilePath);
		}

		/// <summary>
		/// Initializes a new instance of the Language class.
		/// </summary>
		/// <param name="path">The path of the language directory.</param>
		private Language(string path)
		{
			mKeyTranslationMap = new System.Collections.Generic.Dictionary<string, string>();
			mLanguageFilePath = path;
			// The constructor already scans and loads the default language name, which fills the
			// map only if some file declares that name.
			RescanLanguages();
		}
		#endregion

		#region properties
		/// <summary>
		/// Gets a instance supporting basic language accessing and change notitfying.
		/// </summary>
		public static ILanguage Instance
		{
			get
			{
				return sLanguage;
			}
		}

		/// <summary>
		/// Gets or sets the language files path.
		/// </summary>
		public string LanguageFilePath
		{
			get
			{
				return mLanguageFilePath;
			}
			set
			{
				mLanguageFilePath = value;
				RescanLanguages();
			}
		}

		/// <summary>
		/// Gets the currently available languages.
		/// </summary>
		public string[] AvailableLanguages
		{
			get
			{
				return mAvailableLanguages;
			}
		}

		/// <summary>
		/// Gets the currently loaded language.
		/// Sets a new language.
		/// </summary>
		public string SelectedLanguage
		{
			get
			{
				return mLoadedLanguage;
			}
			set
			{
				// A reload and the change event happen only when Helper.SetString reports a
				// change.
				if(Helper.SetString(ref mLoadedLanguage, value))
				{
					LoadLanguage(value);
					OnLanguageChanged(new LanguageChangedEventArgs(value));
				}
			}
		}
		#endregion

		#region methods
		#region ILanguage members
		public event System.EventHandler<LanguageChangedEventArgs> LanguageChanged;		

		/// <summary>
		/// The index property of the ILanguage interface
		/// </summary>
		public string this[string key]
		{
			get
			{
				return this[key, false];
			}
		}

		/// <summary>
		/// The index property of the ILanguage interface
		/// </summary>
		public string this[string key, bool translateIfPossible]
		{
			get
			{
				string ret;				
				if(mKeyTranslationMap.TryGetValue(key, out ret))
				{
					return ret;
				}
				else
				{
					// Despite its name, translateIfPossible returns the plain key when no
					// translation exists; otherwise the key is marked as "??key??".
					if(translateIfPossible)
					{
						return key;
					}
					else
					{
						return "??" + key + "??";
					}
				}
			}
		}

		/// <summary>
		/// Sets the text property of a control with the translated text.
		/// </summary>
		/// <param name="ctrl">The text of this control will be set with the translations.</param>
		/// <param name="key">The name of the key</param>
		public void SetControlText(Control ctrl, string key)
		{
			string ret;
			if(mKeyTranslationMap.TryGetValue(key, out ret))
			{
				ctrl.Text = ret;
			}
			else
			{
				ctrl.Text = "??" + key + "??";
			}
		}

		/// <summary>
		/// Sets the text property of a control with the translated text.
		/// </summary>
		/// <param name="ctrl">The text of this control will be set with the translations.</param>
		/// <param name="key">The name of the key.</param>
		/// <param name="def">the value that shall be used if no translation could be found.</param>
		public void SetControlText(Control ctrl, string key, string def)
		{
			string ret;
			if(mKeyTranslationMap.TryGetValue(key, out ret))
			{
				ctrl.Text = ret;
			}
			else
			{				
				ctrl.Text = def;
			}
		}

		public void RescanLanguages()
		{
			System.Collections.Generic.List<string> availableLanguages = new System.Collections.Generic.List<string>();

			if(System.IO.Directory.Exists(mLanguageFilePath))
			{
				string[] translationFiles = System.IO.Directory.GetFiles(mLanguageFilePath, "*.translation");
				// One KeyFile and one TranslationFile are reused for every file, since each Load
				// replaces the earlier content.
				KeyFile keyFile = new KeyFile();
				TranslationFile tmpTransFile = new TranslationFile();
				string keyFilePath;

				foreach(string transFilePath in translationFiles)
				{	
					try
					{
						tmpTransFile.Load(transFilePath);
					}
					catch(LanguageException)
					{
						// skip this file if the loading fails
						continue;						
					}

					// A language is listed only if both its translation file and its referenced
					// key file load successfully.
					keyFilePath = mLanguageFilePath + @"\" + tmpTransFile.KeyFileName;
					try
					{
						keyFile.Load(keyFilePath);
					}
					catch(LanguageException)
					{
						// skip this file if the loading fails
						continue;
					}

					if(!availableLanguages.Contains(tmpTransFile.Language))
					{
						availableLanguages.Add(tmpTransFile.Language);
					}
				}
			}
			availableLanguages.Sort();
			mAvailableLanguages = availableLanguages.ToArray();
			// After a rescan the current language is loaded again, so the map matches the new
			// directory contents.
			LoadLanguage(mLoadedLanguage);
		}
		#endregion
		#endregion
		#region internal and private methods

		private void LoadLanguage(string language)
		{	
			mKeyTranslationMap.Clear();
			// The selection is stored even when no file provides it; the map then stays empty.
			mLoadedLanguage = language;

			if(language == null || language.Length == 0)
			{
				return;
			}

			if(System.IO.Directory.Exists(mLanguageFilePath))
			{
				string[] translationFiles = System.IO.Directory.GetFiles(mLanguageFilePath, "*.translation");
				KeyFile keyFile = new KeyFile();
				TranslationFile transFile = new TranslationFile();
			
				string translation;
				string keyFilePath;

				foreach(string transFilePath in translationFiles)
				{	
					try
					{
						transFile.Load(transFilePath);
					}
					catch(LanguageException)
					{
						// skip this file if the loading fails
						continue;
					}

					// Several translation files can share one language, and all of them are
					// merged.
					if(transFile.Language == language)
					{
						keyFilePath = mLanguageFilePath + @"\" + transFile.KeyFileName;
						try
						{
							keyFile.Load(keyFilePath);
						}
						catch(LanguageException)
						{
							// skip this file if the loading fails
							continue;
						}

						foreach(	System.Collections.Generic.KeyValuePair<string, int> pair in keyFile)
						{
							if(transFile.TryGetTranslation(pair.Value, out translation))
							{							
								try
								{
									// When a key appears more than once, the first translation
									// wins and later duplicates are ignored.
									mKeyTranslationMap.Add(pair.Key, translation);
								}
								catch(ArgumentException)
								{
								}
							}
						}
					}
				}
			}            
		}
		#endregion

		#region public overrides
		/// <summary>
		/// Overrides the ToString() method and returns a string containing all currently available
		/// translations.
		/// </summary>
		/// <returns>A string containing all currently available translations.</returns>
		public override string ToString()
		{
			string s = "";
			foreach(System.Collections.Generic.KeyValuePair<string, string> pair in mKeyTranslationMap)
			{
				// Repeated string concatenation makes this quadratic in the number of entries.
				s = s + pair.Key + " => " + pair.Value + System.Environment.NewLine;
			}

			return s;
		}
		#endregion

		#region protected
		/// <summary>
		/// Raises the LanguageChanged event.
		/// </summary>
		/// <param name="e">LanguageChangedEventArgs containing the newly selected language.</param>
		protected virtual void OnLanguageChanged(LanguageChangedEventArgs e)
		{
			if(LanguageChanged != null)
			{
				LanguageChanged(this ,e);
			}
		}
		#endregion
	}
}
