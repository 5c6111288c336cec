/*
 * Client proxy for the updater SOAP web service with two remote methods. GetFileInventory returns
 * the server's file list as an XML string. GetBinaries takes an XML list of wanted files and
 * returns the files as XML. Each method has a blocking call plus a Begin/End pair for asynchronous
 * use, and the IAsyncResult from Begin must be passed to the matching End.
 */
namespace PPCUpdater.PPCUpdaterWebService {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="UpdaterSoap", Namespace="http://tempuri.org/")]
    public class Updater : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public Updater() {
            // Default endpoint; MainForm replaces it with the configured URL when the form loads.
            this.Url = "http://localhost:1202/PPCUpdaterWebService/PPCUpdater.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetFileInventory", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetFileInventory() {
            // Invoke sends the SOAP request and returns the response values in an array, with the
            // string result as its first element.
            object[] results = this.Invoke("GetFileInventory", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetFileInventory(System.AsyncCallback callback, object asyncState) {
            // Returns at once; the result is read later by passing the returned IAsyncResult to
            // EndGetFileInventory.
            return this.BeginInvoke("GetFileInventory", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetFileInventory(System.IAsyncResult asyncResult) {
            // Blocks until the asynchronous call started by BeginGetFileInventory completes.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetBinaries", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetBinaries(string FileListXml) {
            // The single argument is the root-wrapped file list that MainForm builds from the
            // inventory comparison.
            object[] results = this.Invoke("GetBinaries", new object[] {
                        FileListXml});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetBinaries(string FileListXml, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetBinaries", new object[] {
                        FileListXml}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetBinaries(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
}
