/*
 * Loads a settings XML file from the executable's folder when constructed and exposes each setting
 * as a string property. Each property is backed by an attribute of the root element. Setters
 * change only the in-memory document until Save writes it out.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;
using System.IO;

namespace PPCUpdater
{
	/// <summary>
	/// Reads and writes the updater's settings file.
	/// </summary>
	public class clsConfig
	{
		private XmlDocument xDoc=new XmlDocument();
		private string configfile= Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PPCUpdaterconfig.txt");

		public clsConfig()
		{
			// A load failure is only reported, so the document stays empty and each later read
			// fails and yields "".
			try
			{ xDoc.Load(this.configfile);}
			catch(Exception e)
			{ MessageBox.Show("Error retrieving application variables: "+e.Message);}
		}

		public string deviceid
		{ get{ return GetValue("deviceid");}
			set{SetValue("deviceid",value);}
		}

		public string version
		{ get{ return GetValue("version");}
			set{SetValue("version",value);}
		}

		public string webserviceurl
		{ get{ return GetValue("webserviceurl");}
			set{SetValue("webserviceurl",value);}
		}

		public string userid
		{ get{ return GetValue("userid");}
			set{SetValue("userid",value);}
		}

		public string password
		{ get{ return GetValue("password");}
			set{SetValue("password",value);}
		}

		public string domain
		{ get{ return GetValue("domain");}
			set{SetValue("domain",value);}
		}

		public string parentappexe
		{ get{ return GetValue("parentappexe");}
			set{SetValue("parentappexe",value);}
		}

		/// <summary>
		/// Gets a value
		/// </summary>
		private string GetValue(string Key)
		{
			try
			{
				XmlNode xNode = xDoc.DocumentElement;
				// A missing attribute makes GetNamedItem return null, and the resulting exception
				// is caught and turned into an empty string.
				return xNode.Attributes.GetNamedItem(Key).Value;
			}
			catch(Exception e)
			{
				MessageBox.Show("Error retrieving config variables: " + Key + ":" + e.Message);
				return "";
			}
		}

		/// <summary>
		/// Sets a value
		/// </summary>
		private void SetValue(string Key, string Value)
		{
			try
			{
				XmlNode xNode = xDoc.DocumentElement;
				// Only existing attributes can be changed; a missing key is reported rather than
				// added.
				xNode.Attributes.GetNamedItem(Key).Value = Value;
			}
			catch(Exception e)
			{ MessageBox.Show("Error saving config variables: "+ e.Message);}
		}

		public void Save()
		{
			this.xDoc.Save(this.configfile);
			// Reloading makes the in-memory document match what was written.
			this.xDoc.Load(this.configfile);
		}
	}
}
