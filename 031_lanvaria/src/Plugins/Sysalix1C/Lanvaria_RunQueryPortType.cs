namespace lanvaria.Plugins.Sysalix1C {

    /// <summary>
    /// The 1C web service contract that Lanvaria_RunQueryPortTypeClient calls: RunQuery with a part
    /// code, and CheckControl.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="www.ws1_lanvaria.com", ConfigurationName="lanvaria.Plugins.Sysalix1C.Lanvaria_RunQueryPortType")]
    public interface Lanvaria_RunQueryPortType {

        [System.ServiceModel.OperationContractAttribute(Action="www.ws1_lanvaria.com#Lanvaria_RunQuery:RunQuery", ReplyAction="*")]
        RunQueryResponse RunQuery(RunQueryRequest request);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="www.ws1_lanvaria.com#Lanvaria_RunQuery:RunQuery", ReplyAction="*")]
        System.IAsyncResult BeginRunQuery(RunQueryRequest request, System.AsyncCallback callback, object asyncState);

        RunQueryResponse EndRunQuery(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(Action="www.ws1_lanvaria.com#Lanvaria_RunQuery:CheckControl", ReplyAction="*")]
        bool CheckControl();

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="www.ws1_lanvaria.com#Lanvaria_RunQuery:CheckControl", ReplyAction="*")]
        System.IAsyncResult BeginCheckControl(System.AsyncCallback callback, object asyncState);

        bool EndCheckControl(System.IAsyncResult result);
    }
}
