namespace lanvaria.Plugins.Sysalix1C {
    using System.Diagnostics;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    using System;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class Lanvaria_RunQueryPortTypeClient : System.ServiceModel.ClientBase<Lanvaria_RunQueryPortType>, Lanvaria_RunQueryPortType {
        
        private BeginOperationDelegate onBeginRunQueryDelegate;
        
        private EndOperationDelegate onEndRunQueryDelegate;
        
        private System.Threading.SendOrPostCallback onRunQueryCompletedDelegate;

        private BeginOperationDelegate onBeginCheckControlDelegate;
        
        private EndOperationDelegate onEndCheckControlDelegate;
        
        private System.Threading.SendOrPostCallback onCheckControlCompletedDelegate;

        public event System.EventHandler<RunQueryCompletedEventArgs> RunQueryCompleted;

        public event System.EventHandler<CheckControlCompletedEventArgs> CheckControlCompleted;
        
        public Lanvaria_RunQueryPortTypeClient() {
        }
        
        public Lanvaria_RunQueryPortTypeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public Lanvaria_RunQueryPortTypeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public Lanvaria_RunQueryPortTypeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public Lanvaria_RunQueryPortTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RunQueryResponse Lanvaria_RunQueryPortType.RunQuery(RunQueryRequest request) {
            return base.Channel.RunQuery(request);
        }
        
        public string RunQuery(string PartCode) {
            RunQueryRequest inValue = new RunQueryRequest();
            inValue.Body = new RunQueryRequestBody();
            inValue.Body.PartCode = PartCode;
            RunQueryResponse retVal = ((Lanvaria_RunQueryPortType)(this)).RunQuery(inValue);
            return retVal.Body.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult Lanvaria_RunQueryPortType.BeginRunQuery(RunQueryRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRunQuery(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRunQuery(string PartCode, System.AsyncCallback callback, object asyncState) {
            RunQueryRequest inValue = new RunQueryRequest();
            inValue.Body = new RunQueryRequestBody();
            inValue.Body.PartCode = PartCode;
            return ((Lanvaria_RunQueryPortType)(this)).BeginRunQuery(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RunQueryResponse Lanvaria_RunQueryPortType.EndRunQuery(System.IAsyncResult result) {
            return base.Channel.EndRunQuery(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndRunQuery(System.IAsyncResult result) {
            RunQueryResponse retVal = ((Lanvaria_RunQueryPortType)(this)).EndRunQuery(result);
            return retVal.Body.@return;
        }
        
        private System.IAsyncResult OnBeginRunQuery(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string PartCode = ((string)(inValues[0]));
            return this.BeginRunQuery(PartCode, callback, asyncState);
        }
        
        private object[] OnEndRunQuery(System.IAsyncResult result) {
            string retVal = this.EndRunQuery(result);
            return new object[] {
                    retVal};
        }
        
        private void OnRunQueryCompleted(object state) {
            if ((this.RunQueryCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.RunQueryCompleted(this, new RunQueryCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void RunQueryAsync(string PartCode) {
            this.RunQueryAsync(PartCode, null);
        }
        
        public void RunQueryAsync(string PartCode, object userState) {
            if ((this.onBeginRunQueryDelegate == null)) {
                this.onBeginRunQueryDelegate = new BeginOperationDelegate(this.OnBeginRunQuery);
            }
            if ((this.onEndRunQueryDelegate == null)) {
                this.onEndRunQueryDelegate = new EndOperationDelegate(this.OnEndRunQuery);
            }
            if ((this.onRunQueryCompletedDelegate == null)) {
                this.onRunQueryCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRunQueryCompleted);
            }
            base.InvokeAsync(this.onBeginRunQueryDelegate, new object[] {
                        PartCode}, this.onEndRunQueryDelegate, this.onRunQueryCompletedDelegate, userState);
        }

        public bool CheckControl() {
            return base.Channel.CheckControl();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginCheckControl(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCheckControl(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool EndCheckControl(System.IAsyncResult result) {
            return base.Channel.EndCheckControl(result);
        }
        
        private System.IAsyncResult OnBeginCheckControl(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginCheckControl(callback, asyncState);
        }
        
        private object[] OnEndCheckControl(System.IAsyncResult result) {
            bool retVal = this.EndCheckControl(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCheckControlCompleted(object state) {
            if ((this.CheckControlCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.CheckControlCompleted(this, new CheckControlCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CheckControlAsync() {
            this.CheckControlAsync(null);
        }
        
        public void CheckControlAsync(object userState) {
            if ((this.onBeginCheckControlDelegate == null)) {
                this.onBeginCheckControlDelegate = new BeginOperationDelegate(this.OnBeginCheckControl);
            }
            if ((this.onEndCheckControlDelegate == null)) {
                this.onEndCheckControlDelegate = new EndOperationDelegate(this.OnEndCheckControl);
            }
            if ((this.onCheckControlCompletedDelegate == null)) {
                this.onCheckControlCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCheckControlCompleted);
            }
            base.InvokeAsync(this.onBeginCheckControlDelegate, null, this.onEndCheckControlDelegate, this.onCheckControlCompletedDelegate, userState);
        }
    }
}
