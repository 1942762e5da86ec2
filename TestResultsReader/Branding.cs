/*
 * Loads an encrypted XML branding file once, when the class is first used, and exposes its
 * contents through static read-only properties. The static constructor decrypts
 * CttData/ctt.exe.brand under the application startup folder with Rijndael, using a 128-bit key
 * and block size, and keeps the parsed document in one shared field. Any failure leaves that field
 * null. Each property then queries direct children of the root element, returning an empty string
 * or null when the document or the element is absent, so callers can check BrandingFilePresent
 * first.
 */
namespace TestResultsReader
{
	using System;
	using System.Windows.Forms;
	using System.IO;
	using System.Drawing;
	using System.Text;
	using System.Xml;
	using System.Collections.Specialized;
	using System.Security.Cryptography;

	public class Branding
	{
		/// <summary>
		/// Parsed branding document shared by every property; null means the file was missing or
		/// could not be decrypted or parsed.
		/// </summary>
		private static XmlDocument _doc = null;

		static Branding()
		{
			try
			{
				UTF8Encoding utf8Encoding = new UTF8Encoding();
				// Key and IV are the UTF-8 bytes of fixed strings, and their lengths must fit the
				// 128-bit key and block sizes set below, or creating the decryptor throws and
				// branding stays disabled.
				byte[] iv = utf8Encoding.GetBytes("BRANDING_IV_HERE");
				byte[] key = utf8Encoding.GetBytes("BRANDINGKEY_HERE");
				using (Stream fileStream = File.OpenRead(Application.StartupPath + @"/CttData/ctt.exe.brand"))
				{
					RijndaelManaged rijndael = new RijndaelManaged();
					rijndael.KeySize = 128;
					rijndael.BlockSize = 128;
					// The XML is decrypted as Load reads from the stream, so a wrong key or a
					// corrupt file shows up as an exception that the catch below handles.
					CryptoStream cryptoStream = new CryptoStream(fileStream, rijndael.CreateDecryptor(key, iv), CryptoStreamMode.Read);
					_doc = new XmlDocument();
					_doc.Load(cryptoStream);
					cryptoStream.Close();
				}
			}
			catch
			{
				// Catching everything, including a missing file, keeps a failure out of type
				// initialization and leaves the class in its no-branding state.
				_doc = null;
			}

		}		

		public static bool BrandingFilePresent
		{
			get{ return (_doc != null);}
		}

		public static string ApplicationTitle
		{
			get
			{
				if (_doc != null)
				{
					// Only a direct child of the root matches, and an absent element yields an
					// empty string, the same result as having no branding file.
					XmlNode node = _doc.DocumentElement.SelectSingleNode("appTitle");

					if (node != null)
						return node.InnerText;

					return "";
				}

				return "";
			}
		}

		public static string DialogTitle
		{
			get
			{
				if (_doc != null)
				{
					XmlNode node = _doc.DocumentElement.SelectSingleNode("dlgTitle");

					if (node != null)
						return node.InnerText;

					return "";
				}

				return "";
			}
		}


		public static string Copyright
		{
			get
			{
				if (_doc != null)
				{
					XmlNode node = _doc.DocumentElement.SelectSingleNode("copyright");

					if (node != null)
						return node.InnerText;

					return "";
				}

				return "";
			}
		}

		public static string Version
		{
			get
			{
				if (_doc != null)
				{
					XmlNode node = _doc.DocumentElement.SelectSingleNode("version");

					if (node != null)
						return node.InnerText;

					return "";
				}

				return "";
			}
		}

		public static StringDictionary ExtProperties
		{
			get
			{
				if (_doc != null)
				{
					StringDictionary dict = null;
					// Returns null rather than an empty dictionary when there are no extProperty
					// elements; the same happens when there is no document.
					XmlNodeList nodeList = _doc.DocumentElement.SelectNodes("extProperty");

					if (nodeList != null && nodeList.Count > 0)
					{
						dict = new StringDictionary();

						foreach(XmlNode curNode in nodeList)
						{
							string key = "";

							try
							{
								// A missing name attribute makes GetNamedItem return null and the
								// Value access throw; the empty catch leaves the key empty, so
								// that element is skipped.
								key = curNode.Attributes.GetNamedItem("name").Value;
							}
							catch
							{
							}

							if (key != null && key != "")
							{
								string value = curNode.InnerText;

								// A name that appears again later overwrites the earlier value, so
								// the last extProperty with a given name wins.
								if (dict.ContainsKey(key))
									dict[key] = value;
								else
									dict.Add(key, value);
							}
						}
					}

					return dict;
				}

				return null;
			}
		}

		public static Icon AppIcon
		{
			get
			{
				if (_doc != null)
				{
					Icon icon = null;
					// An embedded base64 icon element takes precedence; iconRef, read as a file
					// path, is tried only when there is no icon element, and a path that does not
					// exist gives null.
					XmlNode node = _doc.DocumentElement.SelectSingleNode("icon");

					if (node != null)
					{
						string iconBase64String = node.InnerText;
						byte[] icoByteArray = Convert.FromBase64String(iconBase64String);
						MemoryStream strm = new MemoryStream(icoByteArray);

						icon = new Icon(strm);
						strm.Close();
					}
					else
					{
						node = _doc.DocumentElement.SelectSingleNode("iconRef");

						if (node != null)
						{
							string iconRefString = node.InnerText;

							if (File.Exists(iconRefString))
							{
								using (Stream strm = File.OpenRead(iconRefString))
								{
									icon = new Icon(strm);
								}
							}
						}
					}

					return icon;
				}

				return null;
			}
		}

		public static string GetExtProperty(string key)
		{
			StringDictionary properties = ExtProperties;

			if (properties == null)
				return null;

			// StringDictionary stores its keys in lower case, so lowering the lookup key makes the
			// match case-insensitive; an unknown key returns null.
			return properties[key.ToLower()];	 
		}


	}
}
