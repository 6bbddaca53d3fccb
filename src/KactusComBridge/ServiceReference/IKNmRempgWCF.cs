namespace KactusComBridge.ServiceReference {
    using System;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmRempgWCF", SessionMode=SessionMode.Required)]
    public interface IKNmRempgWCF {
        
        [OperationContractAttribute(Action="http://kactus/IKNmRempgWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmRempgWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmRempgWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmRempgWCF/AS_GetRecordsResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmRempgWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmRempgWCF/AS_DataRequestResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [OperationContractAttribute(Action="http://kactus/IKNmRempgWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmRempgWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [OperationContractAttribute(Action="http://kactus/IKNmRempgWCF/AS_GetParams", ReplyAction="http://kactus/IKNmRempgWCF/AS_GetParamsResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmRempgWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmRempgWCF/AS_RowRequestResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmRempgWCF/AS_Execute", ReplyAction="http://kactus/IKNmRempgWCF/AS_ExecuteResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmRempgWCF/ProgramLogin", ReplyAction="http://kactus/IKNmRempgWCF/ProgramLoginResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [OperationContractAttribute(Action="http://kactus/IKNmRempgWCF/Generic", ReplyAction="http://kactus/IKNmRempgWCF/GenericResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [OperationContractAttribute(Action="http://kactus/IKNmRempgWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmRempgWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();
        
        [OperationContractAttribute(Action="http://kactus/IKNmRempgWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmRempgWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [OperationContractAttribute(Action="http://kactus/IKNmRempgWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmRempgWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [OperationContractAttribute(Action="http://kactus/IKNmRempgWCF/GenerarRMT", ReplyAction="http://kactus/IKNmRempgWCF/GenerarRMTResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [OperationContractAttribute(Action="http://kactus/IKNmRempgWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmRempgWCF/AsignaEmpresaResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [OperationContractAttribute(Action="http://kactus/IKNmRempgWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmRempgWCF/EjecutarSQLResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
