using System.Diagnostics;
using System.Windows;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Web.Services;
using System.CodeDom.Compiler;
using System;
using System.Web.Services.Protocols;
using System.Threading;

namespace CheckReportClient.WebService
{
    /// <remarks/>
    [GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="CheckReportWebServiceSoap", Namespace="http://tempuri.org/")]
    public class CheckReportWebService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback AddToOperatorOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReadResultOperationCompleted;
        
        private static readonly string configuredUrl;
        
        /// <remarks>
        /// Адрес из App.config читается один раз, до первого конструктора SoapHttpClientProtocol:
        /// под Mono во вторичном домене приложения после него настройки приложения не читаются.
        /// </remarks>
        static CheckReportWebService() {
            configuredUrl = System.Configuration.ConfigurationManager.AppSettings["CheckReportWebServiceUrl"];
        }
        
        /// <remarks/>
        public CheckReportWebService() {
            this.Url = configuredUrl ?? "http://203.0.113.8:1001/CheckReportWebService.asmx";
        }
        
        /// <remarks/>
        public event AddToOperatorCompletedEventHandler AddToOperatorCompleted;
        
        /// <remarks/>
        public event ReadResultCompletedEventHandler ReadResultCompleted;
        
        /// <remarks/>
        [SoapDocumentMethod("http://tempuri.org/AddToOperator", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public bool AddToOperator([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] filebin) {
            object[] results = this.Invoke("AddToOperator", new object[] {
                        filebin});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginAddToOperator(byte[] filebin, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AddToOperator", new object[] {
                        filebin}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndAddToOperator(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void AddToOperatorAsync(byte[] filebin) {
            this.AddToOperatorAsync(filebin, null);
        }
        
        /// <remarks/>
        public void AddToOperatorAsync(byte[] filebin, object userState) {
            if ((this.AddToOperatorOperationCompleted == null)) {
                this.AddToOperatorOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAddToOperatorOperationCompleted);
            }
            this.InvokeAsync("AddToOperator", new object[] {
                        filebin}, this.AddToOperatorOperationCompleted, userState);
        }
        
        private void OnAddToOperatorOperationCompleted(object arg) {
            if ((this.AddToOperatorCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AddToOperatorCompleted(this, new AddToOperatorCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [SoapDocumentMethod("http://tempuri.org/ReadResult", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public byte[][] ReadResult(string guid) {
            object[] results = this.Invoke("ReadResult", new object[] {
                        guid});
            return ((byte[][])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginReadResult(string guid, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ReadResult", new object[] {
                        guid}, callback, asyncState);
        }
        
        /// <remarks/>
        public byte[][] EndReadResult(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((byte[][])(results[0]));
        }
        
        /// <remarks/>
        public void ReadResultAsync(string guid) {
            this.ReadResultAsync(guid, null);
        }
        
        /// <remarks/>
        public void ReadResultAsync(string guid, object userState) {
            if ((this.ReadResultOperationCompleted == null)) {
                this.ReadResultOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReadResultOperationCompleted);
            }
            this.InvokeAsync("ReadResult", new object[] {
                        guid}, this.ReadResultOperationCompleted, userState);
        }
        
        private void OnReadResultOperationCompleted(object arg) {
            if ((this.ReadResultCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReadResultCompleted(this, new ReadResultCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
    
    /// <remarks/>
    public delegate void AddToOperatorCompletedEventHandler(object sender, AddToOperatorCompletedEventArgs e);
    
    /// <remarks/>
    public partial class AddToOperatorCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal AddToOperatorCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    public delegate void ReadResultCompletedEventHandler(object sender, ReadResultCompletedEventArgs e);
    
    /// <remarks/>
    public partial class ReadResultCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal ReadResultCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public byte[][] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((byte[][])(this.results[0]));
            }
        }
    }
}
