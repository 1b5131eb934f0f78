#region

using System;
using System.ComponentModel;
using System.ServiceModel;
using lanvaria.Objects;

#endregion

namespace lanvaria.Plugins
{
    /// <summary>
    /// Событие асинхронных запросов
    /// </summary>
    public class Sysalix1CQuery
    {
        public delegate void ResultInvoker(bool isSuccess, string result);

        
        private Sysalix1C.Lanvaria_RunQueryPortTypeClient m_CurrentProxy = null;
        private ResultInvoker m_ResultInvoker = null;

        /// <summary>
        /// ассинхронное обращение к 1С
        /// </summary>
        /// <param name="serviceUri"></param>
        /// <param name="login"></param>
        /// <param name="pass"></param>
        /// <param name="query"></param>
        /// <param name="resultInvoker"></param>
        public void RunQueryAsync(string serviceUri, string login, string pass, string query, ResultInvoker resultInvoker)
        {
            this.m_ResultInvoker = resultInvoker;
            try
            {
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.Security.Mode = serviceUri.StartsWith("https:", StringComparison.OrdinalIgnoreCase) ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.TransportCredentialOnly;
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
                binding.MaxReceivedMessageSize = Utils.IsNullInt(Classes.AppConfiguration.AppSettings["Sysalix1CMaxMessageSize"], 1024 * 1024 * 10); //10MB

                EndpointAddress epAddr = new EndpointAddress(serviceUri);

                Sysalix1C.Lanvaria_RunQueryPortTypeClient proxy = new Sysalix1C.Lanvaria_RunQueryPortTypeClient(binding, epAddr);
                m_CurrentProxy = proxy;

                proxy.ClientCredentials.UserName.UserName = login;
                proxy.ClientCredentials.UserName.Password = pass;

                proxy.CheckControl();   //Если не будет доступен HTML-сервер, будет эксепшн 

                string queryBuffer = query;
                AsyncCallback callback = new AsyncCallback(this.OnRunQueryResponse);
                StateObj state = new StateObj(proxy, resultInvoker);

                proxy.BeginRunQuery(queryBuffer, callback, state);
            }
            catch (Exception ex)
            {
                GenerateResultEvent(false, ex.ToString());
            }
        }
        public void AbortQuery()
        {
            if (this.m_CurrentProxy != null)
            {
                this.m_ResultInvoker = null;
                this.m_CurrentProxy.Abort();
            }
        }

        private void OnRunQueryResponse(IAsyncResult ar)
        {
            try
            {
                StateObj ao = ar.AsyncState as StateObj;
                if (ao == null)
                {
                    throw new Exception("Async StateObj is null");
                }
                if (ao.proxy == null)
                {
                    throw new Exception("Async StateObj.Proxy is null");
                }
                string result = ao.proxy.EndRunQuery(ar);
                ao.proxy.Close();

                GenerateResultEvent(true, result);
            }
            catch (Exception ex)
            {
                GenerateResultEvent(false, ex.ToString());
            }
        }
        private void GenerateResultEvent(bool isSuccess, string result)
        {
            ResultInvoker resultInvoker = this.m_ResultInvoker;
            this.m_ResultInvoker = null;

            if (resultInvoker != null)
            {
                resultInvoker(isSuccess, result);
            }
        }

        //Для асинхронных запросов и proxy
        class StateObj
        {
            public Sysalix1C.Lanvaria_RunQueryPortTypeClient proxy = null;
            public ResultInvoker resultInvoker = null;
            public StateObj(Sysalix1C.Lanvaria_RunQueryPortTypeClient client, ResultInvoker invoker)
            {
                proxy = client;
                resultInvoker = invoker;
            }
        }
    }

}
namespace lanvaria.Plugins.Sysalix1C
{
 
    
	#pragma warning disable 1591
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class RunQueryRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RunQuery", Namespace="www.ws1_lanvaria.com", Order=0)]
        public lanvaria.Plugins.Sysalix1C.RunQueryRequestBody Body;
        
        public RunQueryRequest() {
        }
        
        public RunQueryRequest(lanvaria.Plugins.Sysalix1C.RunQueryRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="www.ws1_lanvaria.com")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class RunQueryRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string PartCode;
        
        public RunQueryRequestBody() {
        }
        
        public RunQueryRequestBody(string PartCode) {
            this.PartCode = PartCode;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class RunQueryResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RunQueryResponse", Namespace="www.ws1_lanvaria.com", Order=0)]
        public lanvaria.Plugins.Sysalix1C.RunQueryResponseBody Body;
        
        public RunQueryResponse() {
        }
        
        public RunQueryResponse(lanvaria.Plugins.Sysalix1C.RunQueryResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="www.ws1_lanvaria.com")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class RunQueryResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string @return;
        
        public RunQueryResponseBody() {
        }
        
        public RunQueryResponseBody(string @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class RunQueryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        public RunQueryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CheckControlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        public CheckControlCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
}
