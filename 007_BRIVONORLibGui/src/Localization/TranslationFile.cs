/*
 * Holds the id-to-text translations of one language and reads and writes them as XML: a
 * "Translations" root with "language" and "keyfile" attributes and "Translation" children carrying
 * an integer "id". Load resets the object, then parses the file. A bad file or header throws
 * LanguageException, which is what Language catches to skip the file. A bad child element is
 * dropped on its own. Language uses the Language and KeyFileName values read here to pick files
 * and locate the matching key file.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace BRIVONOR.Lib.Gui.Localization
{
	public class TranslationFile : IEnumerable
	{
		#region fields
		private Dictionary<int, string> m_Translations;
		private string m_Language;
		private string m_FilePath;
		private string m_KeyFileName;
		#endregion

		#region construction
		public TranslationFile()
		{
			m_Translations = new Dictionary<int, string>();
		}
		#endregion

		#region properties
		public string FilePath
		{
			get
			{
				return m_FilePath;
			}
			set
			{
				m_FilePath = value;
			}
		}

		public string Language
		{
			get
			{
				return m_Language;
			}
			set
			{
				m_Language = value;
			}
		}

		public string KeyFileName
		{
			get
			{
				return m_KeyFileName;
			}
			set	
			{
				m_KeyFileName = value;
			}
		}
		#endregion
		#region public methods
		/// <summary>
		/// Dictionary.Add, so a duplicate id throws ArgumentException here, unlike Load, which
		/// skips duplicates.
		/// </summary>
		public void Add(int nId, string translation)
		{
			m_Translations.Add(nId, translation);
		}

		/// <summary>
		/// Tries to get a translation from the table
		/// </summary>
		/// <param name="nId"></param>
		/// <param name="translation"></param>
		/// <returns>Returns false if the translation doesn't exist</returns>
		public bool TryGetTranslation(int nId, out string translation)
		{
			return m_Translations.TryGetValue(nId, out translation);
		}

		/// <summary>
		/// FilePath is kept so that a parameterless Load can follow a Reset.
		/// </summary>
		public void Reset()
		{
			m_Translations.Clear();
			m_Language = null;
			m_KeyFileName = null;
		}


		/// <summary>
		/// Items are the dictionary's KeyValuePair&lt;int, string&gt; entries, returned as object.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_Translations.GetEnumerator();
		}

		public void Load(string path)
		{
			m_FilePath = path;
			Load();
		}

		public void Load()
		{
			// Clearing first means that after a failed load no entries, language or key file name
			// remain from a file loaded earlier into the same instance.
			Reset();
			XmlDocument doc = new XmlDocument();
			// With no resolver, external DTDs or entities referenced by the file are not fetched.
			doc.XmlResolver = null;
			try
			{
				doc.Load(m_FilePath);
			}
			catch(Exception ex)
			{
				throw new LanguageException(String.Format("An error occurred while processing the translation file ({0})", m_FilePath), ex);
			}

			XmlElement root = doc.DocumentElement;
			if(root.Name != "Translations")
			{
				String s = String.Format("Root node in file ({0}) has unexpected name, expected \"Translations\", aborting...", m_FilePath);				
				throw new LanguageException(s);
			}

			XmlNode node;
	
			// set language
			node = root.Attributes["language"];
			// An empty attribute is treated the same as a missing one.
			if(node != null && node.InnerText.Length > 0)
			{
				m_Language = node.InnerText;
			}
			else
			{
				m_Language = null;
				String translationError = String.Format("Attribute \"language\" wasn't specified or is empty in translation file ({0}), aborting...", m_FilePath);
				throw new LanguageException(translationError);
			}

			// set keyfile
			node = root.Attributes["keyfile"];
			if(node != null && node.InnerText.Length > 0)
			{
				m_KeyFileName = node.InnerText;
			}
			else
			{
				m_KeyFileName = null;
				String translationError = String.Format("Attribute \"keyfile\" wasn't specified or is empty in translation file ({0}), aborting...", m_FilePath);
				throw new LanguageException(translationError);
			}

			// load translations
			for(node = root.FirstChild; node != null; node = node.NextSibling)
			{
				// Each child is checked in its own try, so a LanguageException thrown for it only
				// skips that node. For ids 1, "x", 1, 2, entries 1 (first text) and 2 are kept.
				// Comments and other non-"Translation" nodes are skipped the same way.
				try
				{
					if(node.Name == "Translation")
					{
						XmlNode sizeNode = node.Attributes["id"];
						
						if(sizeNode != null)
						{
							int id;
							try
							{
								id = Int32.Parse(sizeNode.InnerText);
							}
							catch(FormatException)
							{								
								String s = String.Format("Invalid id ({0}) in translation file ({1})!", sizeNode.InnerText, m_FilePath);
								throw new LanguageException(s);
							}

							if(m_Translations.ContainsKey(id))
							{
								String s = String.Format("Id ({0}) in translation file ({1}) was already defined!", id, m_FilePath);
								
								throw new LanguageException(s);
							}

							// InnerText joins all text inside the element, so nested markup is
							// flattened.
							m_Translations.Add(id, node.InnerText);
						}
						else
						{
							String s = String.Format("Missing attribute \"id\" in translation file ({0})!", m_FilePath);							
							throw new LanguageException(s);
						}
					}
					else
					{
						String s = String.Format("Unknown element in translation file ({0})", m_FilePath);
						throw new LanguageException(s);
					}
				}
				catch(LanguageException)
				{					
				}
			}
		}

		public void Save(string path)
		{
			m_FilePath = path;
			Save();
		}

		public void Save()
		{			
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "Unicode", null));

			XmlElement root = doc.CreateElement("Translations");
			// Without a language, neither header attribute is written, and Load would then reject
			// the saved file.
			if(m_Language != null  && m_Language.Length > 0)
			{
				XmlAttribute attrLanguage = doc.CreateAttribute("language");
				attrLanguage.InnerText = m_Language;
				root.Attributes.Append(attrLanguage);			
				XmlAttribute attrKeyFileName = doc.CreateAttribute("keyfile");
				attrKeyFileName.InnerText= m_KeyFileName;
				root.Attributes.Append(attrKeyFileName);

			}
			doc.AppendChild(root);

			foreach(KeyValuePair<int, string> pair in m_Translations)
			{
				XmlElement elem = doc.CreateElement("Translation");
				elem.SetAttribute("id", pair.Key.ToString());
				XmlText text = doc.CreateTextNode(pair.Value);
				elem.AppendChild(text);
				doc.DocumentElement.AppendChild(elem);
			}

			// The directory part ends at the last backslash, so "lang\de.translation" creates
			// "lang". A name with no backslash, or only a leading one, creates no directory.
			int index = m_FilePath.LastIndexOf('\\');
			if(index > 0)
			{
				string path = m_FilePath.Substring(0, index);
				Directory.CreateDirectory(path);
			}
			doc.Save(m_FilePath);
		}
		#endregion
	}
}
