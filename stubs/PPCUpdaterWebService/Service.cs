// Stand-in for the update web service that the proxy in src/PPCUpdaterWebService/Updater.cs calls:
// SOAP 1.1 document/literal in http://tempuri.org/ on localhost, with GetFileInventory and GetBinaries only.
// Usage: mono PPCUpdaterWebService.exe [port (1202)] [served folder (served beside the exe)].
// The served folder holds the files and inventory.xml: <root><file name=".." destination=".." action=".." />...</root>.
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace PPCUpdaterWebService
{
	public class Service
	{
		private const string SOAP="http://schemas.xmlsoap.org/soap/envelope/";
		private static string folder;

		static void Main(string[] args)
		{
			folder= args.Length>1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "served");
			HttpListener listener= new HttpListener();
			listener.Prefixes.Add("http://localhost:"+(args.Length>0 ? args[0] : "1202")+"/");
			listener.Start();
			while(true)
			{
				HttpListenerContext context= listener.GetContext();
				try
				{
					XmlDocument request= new XmlDocument();
					request.Load(context.Request.InputStream);
					XmlNode call= request.GetElementsByTagName("Body", SOAP)[0].FirstChild;
					string result;
					switch(call.LocalName)
					{
						case "GetFileInventory":
							result= Inventory().OuterXml;
							break;
						case "GetBinaries":
							result= Binaries(call.InnerText);
							break;
						default:
							throw new Exception("Unknown operation: "+call.LocalName);
					}
					Answer(context, 200, "<"+call.LocalName+"Response xmlns=\"http://tempuri.org/\"><"+call.LocalName+"Result>"+
						SecurityElement.Escape(result)+"</"+call.LocalName+"Result></"+call.LocalName+"Response>");
				}
				catch(Exception e)
				{
					Answer(context, 500, "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>"+SecurityElement.Escape(e.Message)+"</faultstring></soap:Fault>");
				}
			}
		}

		// The inventory, each file dated by its last write in the served folder.
		private static XmlDocument Inventory()
		{
			XmlDocument inventory= new XmlDocument();
			inventory.Load(Path.Combine(folder, "inventory.xml"));
			foreach(XmlElement file in inventory.DocumentElement.ChildNodes)
				file.SetAttribute("date", File.GetLastWriteTime(Path.Combine(folder, file.GetAttribute("name"))).ToString("s"));
			return inventory;
		}

		private static string Binaries(string FileListXml)
		{
			XmlDocument list= new XmlDocument();
			list.LoadXml(FileListXml);
			XmlDocument inventory= Inventory();
			XmlDocument result= new XmlDocument();
			result.LoadXml("<root/>");
			foreach(XmlElement file in list.DocumentElement.ChildNodes)
			{
				XmlElement served= null;
				foreach(XmlElement entry in inventory.DocumentElement.ChildNodes)
				{
					if(entry.GetAttribute("name")==file.GetAttribute("name"))
						served= entry;
				}
				if(served==null)
					throw new Exception("File not served: "+file.GetAttribute("name"));
				XmlElement binary= result.CreateElement("file");
				binary.SetAttribute("destination", served.GetAttribute("destination"));
				binary.SetAttribute("value", Convert.ToBase64String(File.ReadAllBytes(Path.Combine(folder, served.GetAttribute("name")))));
				result.DocumentElement.AppendChild(binary);
			}
			return result.OuterXml;
		}

		private static void Answer(HttpListenerContext context, int status, string body)
		{
			byte[] bytes= Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\""+SOAP+"\"><soap:Body>"+body+"</soap:Body></soap:Envelope>");
			context.Response.StatusCode= status;
			context.Response.ContentType= "text/xml; charset=utf-8";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}
}
