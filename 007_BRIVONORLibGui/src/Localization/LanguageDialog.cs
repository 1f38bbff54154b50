using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using BRIVONOR.Lib.Serialization;

namespace BRIVONOR.Lib.Gui.Localization
{
	/// <summary>
	/// This class manages lists of key-strings and their assigned id's.
	/// </summary>
	public class KeyFile : System.Collections.IEnumerable
	{
		#region Private fields

		/// <summary>
		/// Maps each key text to its numeric id. Load keeps both keys and ids unique; Add only
		/// rejects duplicate keys.
		/// </summary>
		private Dictionary<string, int> m_Keys;
		private string m_FilePath;

		/*******************************************************************************************/

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="BRIVONOR.Lib.Gui.Localization.KeyFile" /> class.
		/// </summary>
		public KeyFile()
		{
			// Starts empty; FilePath stays null until Load(path), Save(path) or the setter assigns
			// it.
			m_Keys = new Dictionary<string, int>();
		}

		/*******************************************************************************************/

		#endregion

		#region Public properties

		/// <summary>
		/// Gets or sets the file path.
		/// </summary>
		/// <value>The file path.</value>
		public string FilePath
		{
			get { return m_FilePath; }
			set { m_FilePath = value; }
		}

		/*******************************************************************************************/

		#endregion

		#region Public Methods

		/// <summary>
		/// Adds the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="nId">The n id.</param>
		public void Add(string key, int nId)
		{
			// The dictionary throws on a duplicate key. Unlike Load, this does not check whether
			// the id is already in use.
			m_Keys.Add(key, nId);
		}

		/// <summary>
		/// Tries the get id.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="nId">The n id.</param>
		/// <returns></returns>
		public bool TryGetId(string key, out int nId)
		{
			// On a miss this returns false and nId is 0.
			return m_Keys.TryGetValue(key, out nId);
		}

		/// <summary>
		/// Resets this instance.
		/// </summary>
		public void Reset()
		{
			m_Keys.Clear();
		}

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
		/// </returns>
		public System.Collections.IEnumerator GetEnumerator()
		{
			// Yields KeyValuePair<string, int> entries in dictionary order, not sorted by id.
			return m_Keys.GetEnumerator() as System.Collections.IEnumerator;
		}


		/// <summary>
		/// Loads the specified file path.
		/// </summary>
		/// <param name="path">The path.</param>
		public void Load(string path)
		{
			// The path is stored before loading, so a later parameterless Save() writes back to
			// the same file.
			m_FilePath = path;
			Load();
		}

		/// <summary>
		/// Loads this instance.
		/// </summary>
		public void Load()
		{
			// Cleared first so a load replaces the current keys instead of merging with them. The
			// old keys are gone even if the load then fails.
			m_Keys.Clear();
			XmlDocument xDoc = new XmlDocument();
			
			// Load Xml Document.
			try
			{
				// Read and parse errors are wrapped in a LanguageException that names the file.
				xDoc.Load(m_FilePath);
			}
			catch (Exception e)
			{
				throw new LanguageException(string.Format("An error occurred while processing the xml file ({0})", m_FilePath), e);
			}
			
			// DocumentElement's name should be "Keys"!
			XmlElement xRoot = xDoc.DocumentElement;
			// Only a document element named "Keys" is accepted. Its children are read as Key
			// elements.
			if (xRoot.Name != "Keys")
			{
				throw new LanguageException(string.Format("Root node in file ({0}) has unexpected name, expected \"Keys\", aborting...", m_FilePath));
			}
			
			// select each key!
			for (XmlNode xNode = xRoot.FirstChild; xNode != null; xNode = xNode.NextSibling)
			{
				try
				{
					if (xNode.Name == "Key")
					{
						// Each Key must carry an "id" attribute that parses as an int.
						XmlNode idAttribute = xNode.Attributes["id"];
						if (idAttribute != null)
						{
							int id = 0;
							try
							{ id = int.Parse(idAttribute.InnerText); }
							catch (System.FormatException)
							{
								throw new LanguageException(string.Format("Invalid id ({0}) in key file ({1})!", idAttribute.InnerText, m_FilePath));
							}
							
							// The element text is the key itself, so an empty text cannot be
							// looked up and is rejected.
							if (xNode.InnerText.Length == 0)
							{
								throw new LanguageException(string.Format("Key with id ({0}) in key file ({1}) has zero-length!", id, m_FilePath));
							}
							else if (m_Keys.ContainsKey(xNode.InnerText))
							{
								throw new LanguageException(string.Format("Key ({0}) with id ({1}) in key file ({2}) was already defined!", xNode.InnerText, id, m_FilePath));
							}
							else if(m_Keys.ContainsValue(id))
							{
								throw new LanguageException(string.Format("Id ({0}) in key file ({1}) was already defined!", id, m_FilePath));
							}
							else
							{
								// Reached only when both the key text and the id are still unused.
								m_Keys.Add(xNode.InnerText, id);
							}
						}
						else
						{
							throw new LanguageException(string.Format("Missing attribute \"id\" in key file ({0})!", m_FilePath));
						}
					}
					else
					{
						throw new LanguageException(string.Format("Unknown element in key file ({0})", m_FilePath));
					}
				}
				catch(Exception)
				{
				}
			}
		}

		/// <summary>
		/// Saves the specified file path.
		/// </summary>
		/// <param name="path">The path.</param>
		public void Save(string path)
		{
			m_FilePath = path;
			Save();
		}

		/// <summary>
		/// Saves this instance.
		/// </summary>
		public void Save()
		{
			XmlDocument xDoc = new XmlDocument();
			// The declaration is appended before the root, so it comes first in the written file.
			xDoc.AppendChild(xDoc.CreateXmlDeclaration("1.0", "Unicode", null));
			XmlElement xRoot = xDoc.CreateElement("Keys");
			xDoc.AppendChild(xRoot);
			XmlElement xKey;
			XmlText xKeyValue;

			// Keys are written in dictionary enumeration order, one Key element each, with the id
			// as an attribute and the key as the text.
			foreach (KeyValuePair<string, int> pair in m_Keys)
			{
				xKey = xDoc.CreateElement("Key");
				xKey.SetAttribute("id", pair.Value.ToString());
				xKeyValue = xDoc.CreateTextNode(pair.Key);
				xKey.AppendChild(xKeyValue);

				xDoc.DocumentElement.AppendChild(xKey);
			}
			
			// Only '\\' counts as a separator. For "C:\\lang\\keys.xml" the index is 7, so
			// "C:\\lang" is created. A bare file name (-1) or a leading separator (0) skips
			// directory creation.
			int separatorIndex = m_FilePath.LastIndexOf('\\');
			if (separatorIndex > 0)
			{
				string path = m_FilePath.Substring(0, separatorIndex);
				// Creating an existing directory does nothing, so repeated saves are fine.
				Directory.CreateDirectory(path);
			}
			xDoc.Save(m_FilePath);
		}

		#endregion
	}

	/// <summary>
	/// Provides data for the event that is raised when the language changes.
	/// </summary>
	public class LanguageChangedEventArgs : EventArgs
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="LanguageChangedEventArgs"/> class.
		/// </summary>
		/// <param name="language">The language.</param>
		public LanguageChangedEventArgs(string language)
		{
			// Holds the name of the newly selected language.
			mLanguage = language;
		}

		/*******************************************************************************************/

		#endregion

		#region Private fields

		private string mLanguage;

		/*******************************************************************************************/

		#endregion

		#region Public properties

		/// <summary>
		/// Gets the new language.
		/// </summary>
		public string Language
		{
			get { return mLanguage; }
		}

		/*******************************************************************************************/

		#endregion


	}
}
