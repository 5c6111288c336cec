/*
 * Checks a web service for newer versions of files on the device, installs them, then starts a
 * configured parent application. A button click fetches the server's XML file inventory.
 * GetUpdateList compares it with a locally saved inventory and the files on disk to build a list
 * of needed files. DownloadAndInstall requests those files and writes them, renaming existing
 * files to backups first and putting them back if any write fails. Each finishing path starts the
 * parent application through native CreateProcess and exits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;
using PPCUpdater.PPCUpdaterWebService;

namespace PPCUpdater
{
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox txtStatus;
		private System.Windows.Forms.Button btnCheckForUpdates;
		private PPCUpdater.PPCUpdaterWebService.Updater upd;
		private System.Windows.Forms.MainMenu mainMenu1;

		/// <summary>
		/// Native process creation from the Windows CE core library, used only to start the parent
		/// application named in the settings file.
		/// </summary>
		[DllImport("coredll.Dll", EntryPoint="CreateProcess")]
		private static extern int CreateProcess(string strImageName, string strCmdLine, IntPtr pProcessAttributes, IntPtr pThreadAttributes,
			int bInheritsHandle, int dwCreationFlags, IntPtr pEnvironment,
			IntPtr pCurrentDir, byte[] bArray, ProcessInfo oProc);

		private XmlDocument XmlServerFileInventory= new XmlDocument();
		private XmlDocument XmlLocalFileInventory= new XmlDocument();
		/// <summary>
		/// Holds bare file elements, one per file to fetch; GetUpdateList rebuilds it, and it gets
		/// a root element only just before the download request.
		/// </summary>
		private StringBuilder sbUpdateList=new StringBuilder();
		private clsConfig config= new clsConfig();
		private ProcessInfo pi= new ProcessInfo();
		/// <summary>
		/// Local copy of the server inventory, written after a successful install and compared
		/// against on the next check.
		/// </summary>
		private const string LOCALFILEINVENTORY="FileInventory.txt";

		/// <summary>
		/// Sequential layout lets the marshaller fill these four fields from the native process
		/// information structure in declared order.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private class ProcessInfo
		{
			public int Process=0;
			public int Thread=0;
			public int ProcessID=0;
			public int ThreadID=0;
			public ProcessInfo(){}
		}


		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.txtStatus = new System.Windows.Forms.TextBox();
			this.btnCheckForUpdates = new System.Windows.Forms.Button();
			// 
			// txtStatus
			// 
			this.txtStatus.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular);
			this.txtStatus.Location = new System.Drawing.Point(8, 8);
			this.txtStatus.Multiline = true;
			this.txtStatus.Size = new System.Drawing.Size(224, 224);
			this.txtStatus.Text = "";
			// 
			// btnCheckForUpdates
			// 
			this.btnCheckForUpdates.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.btnCheckForUpdates.Location = new System.Drawing.Point(48, 240);
			this.btnCheckForUpdates.Size = new System.Drawing.Size(136, 24);
			this.btnCheckForUpdates.Text = "Check For Updates";
			this.btnCheckForUpdates.Click += new System.EventHandler(this.btnCheckForUpdates_Click);
			// 
			// MainForm
			// 
			this.Controls.Add(this.btnCheckForUpdates);
			this.Controls.Add(this.txtStatus);
			this.Menu = this.mainMenu1;
			this.Text = "Updater";
			this.Load += new System.EventHandler(this.MainForm_Load);

		}
		#endregion

		static void Main() 
		{
			Application.Run(new MainForm());
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			upd = new PPCUpdater.PPCUpdaterWebService.Updater();
			upd.Url=config.webserviceurl;
		}
		private void btnCheckForUpdates_Click(object sender, System.EventArgs e)
		{
			this.CheckForUpdates();
		}
		
		private void CheckForUpdates()
		{
			try
			{
				Cursor.Current= Cursors.WaitCursor;
				//Now get the file inventory from the web service
				XmlServerFileInventory.XmlResolver=null;
				XmlServerFileInventory.LoadXml(upd.GetFileInventory());

				//Now attempt to get the update list
				this.GetUpdateList();
			}
			catch(System.Exception e)
			{ MessageBox.Show(e.Message);}
			finally
			{Cursor.Current= Cursors.Default;}
		}

		private void GetUpdateList()
		{
			this.sbUpdateList= new StringBuilder();
			bool Flag=true;
			bool bNoFile=false;
			// On the first run the server inventory becomes the local one, and bNoFile forces
			// every listed file to be fetched.
			if(!File.Exists(LOCALFILEINVENTORY))
			{
				XmlServerFileInventory.Save(LOCALFILEINVENTORY);
				bNoFile=true;
			}
			XmlLocalFileInventory.Load(LOCALFILEINVENTORY);
			foreach(XmlNode xNodeServer in XmlServerFileInventory.DocumentElement.ChildNodes)
			{
				Flag=false;
				// A file missing from disk is always fetched, whatever its action attribute says.
				if(File.Exists(xNodeServer.Attributes.GetNamedItem("destination").Value) && !bNoFile)
				{
					switch(xNodeServer.Attributes.GetNamedItem("action").Value)
					{
						case "current":
							// A "current" file is fetched only when a local entry with the same
							// destination has an older date than the server's; a destination with
							// no local entry is not fetched.
							foreach(XmlNode xNodeLocal in XmlLocalFileInventory.DocumentElement.ChildNodes)
							{
								if(xNodeServer.Attributes.GetNamedItem("destination").Value==xNodeLocal.Attributes.GetNamedItem("destination").Value &&
									Convert.ToDateTime(xNodeLocal.Attributes.GetNamedItem("date").Value) <
									Convert.ToDateTime(xNodeServer.Attributes.GetNamedItem("date").Value))
								{
									Flag=true;
									// The new date goes only into the in-memory local inventory
									// and reaches disk only if DownloadAndInstall succeeds.
									xNodeLocal.Attributes.GetNamedItem("date").Value=xNodeServer.Attributes.GetNamedItem("date").Value;
									break;
								}
							}
							break;
						case "replace":
							Flag=true;
							break;
						default:
							Flag=false;
							break;
					}
				}
				else
					Flag=true;
				
				if(Flag)
				{
					this.sbUpdateList.Append("<file ");
					this.sbUpdateList.Append("name=\"");
					// Escaping keeps quotes, ampersands and angle brackets in values from breaking
					// the request XML.
					this.sbUpdateList.Append(System.Security.SecurityElement.Escape(xNodeServer.Attributes.GetNamedItem("name").Value));
					this.sbUpdateList.Append("\" ");
					this.sbUpdateList.Append("date=\"");
					this.sbUpdateList.Append(System.Security.SecurityElement.Escape(xNodeServer.Attributes.GetNamedItem("date").Value));
					this.sbUpdateList.Append("\" ");
					this.sbUpdateList.Append("destination=\"");
					this.sbUpdateList.Append(System.Security.SecurityElement.Escape(xNodeServer.Attributes.GetNamedItem("destination").Value));
					this.sbUpdateList.Append("\" />");
				}
			}
			if(this.sbUpdateList.Length>0)
			{
				if(MessageBox.Show("Updates are available. Would you like to automatically install them?", "", MessageBoxButtons.YesNo, 
					MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)==DialogResult.Yes)
					this.DownloadAndInstall();
				else
				{
					// Declining leaves every file untouched and hands over to the parent
					// application.
					CreateProcess(config.parentappexe,"", IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero,
						new Byte[128], this.pi);
					Application.Exit();
				}
			}
			else
			{
				MessageBox.Show("There are no new updates.");
				CreateProcess(config.parentappexe,"", IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero,
					new Byte[128], this.pi);
				Application.Exit();
			}
		}
		
		private void DownloadAndInstall()
		{
			XmlDocument xDoc= new XmlDocument();
			xDoc.XmlResolver=null;
			string fn="";
			// Suffix for backup names: a long time string of "3:45:12 PM" becomes "34512PM", so
			// "app.exe" is backed up as "app.exe.34512PM".
			string dtPrefix= DateTime.Now.ToLongTimeString().Replace("/","").Replace(":","").Replace(" ","");
			Hashtable files=new Hashtable();
			bool bRestore= false;
			this.sbUpdateList.Insert(0,"<root>");
			this.sbUpdateList.Append("</root>");

			// This request is outside the try, so its failure reaches the handler in
			// CheckForUpdates before any file has been moved.
			xDoc.LoadXml(upd.GetBinaries(this.sbUpdateList.ToString()));
			try
			{
				foreach(XmlNode xNode in xDoc.DocumentElement.ChildNodes)
				{
					fn= xNode.Attributes.GetNamedItem("destination").Value;
					if(File.Exists(fn))
					{
						// Maps backup name to original path; a repeated destination makes Add
						// throw, which sends control to the restore path.
						files.Add(fn+"."+dtPrefix,fn);
						File.Move(fn, fn+"."+dtPrefix);
					}
					txtStatus.Text+= "Updated: "+ this.GetFileFromBase64String(xNode.Attributes.GetNamedItem("value").Value, fn)+"\r\n";
				}
			}
			catch
			{ bRestore=true;}
			finally
			{
				if(bRestore)
				{
					// Each recorded backup replaces whatever was written at its original path.
					foreach(string f in files.Keys)
					{
						if(File.Exists(f))
						{
							File.Delete(files[f].ToString());
							File.Move(f,files[f].ToString());
						}
					}
					MessageBox.Show("An Unexpected error has occured while trying to update. Please perform a soft reset on the device, and try again.");
					Application.Exit();
				}
				else
				{
					// On success the backups are removed and the updated local inventory is saved.
					foreach(string f in files.Keys)
					{
						if(File.Exists(f))
							File.Delete(f);
					}
					XmlLocalFileInventory.Save(LOCALFILEINVENTORY);
					MessageBox.Show("Update is successful.");
					CreateProcess(config.parentappexe,"", IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero,
						new Byte[128], this.pi);
					Application.Exit();
				}
			}
		}

		public string GetFileFromBase64String(string Base64String, string FileName)
		{
			// Missing folders on the destination path are created before writing.
			if(!Directory.Exists(Path.GetDirectoryName(FileName)))
				Directory.CreateDirectory(Path.GetDirectoryName(FileName));
			
			// Decode the Base64 input into binary data.
			byte[] decbuff = Convert.FromBase64String(Base64String);

			FileStream oFileStream = File.Create(FileName, decbuff.Length);

			// Write the decoded output to the file.
			oFileStream.Write(decbuff, 0, decbuff.Length);

			// Close the file.
			oFileStream.Close();
			
			return Path.GetFileName(FileName);
		}
	}
}
