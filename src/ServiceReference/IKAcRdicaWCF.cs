namespace KAcRdicaBD.ServiceReference {
    using System;
    using System.ServiceModel;

    #region Service contract Interface

    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKAcRdicaWCF", SessionMode = SessionMode.Required)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IKAcRdicaWCF {

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcRdicaWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKAcRdicaWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcRdicaWCF/AS_GetRecords", ReplyAction = "http://kactus/IKAcRdicaWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcRdicaWCF/AS_DataRequest", ReplyAction = "http://kactus/IKAcRdicaWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcRdicaWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKAcRdicaWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcRdicaWCF/AS_GetParams", ReplyAction = "http://kactus/IKAcRdicaWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcRdicaWCF/AS_RowRequest", ReplyAction = "http://kactus/IKAcRdicaWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcRdicaWCF/AS_Execute", ReplyAction = "http://kactus/IKAcRdicaWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcRdicaWCF/ProgramLogin", ReplyAction = "http://kactus/IKAcRdicaWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcRdicaWCF/Generic", ReplyAction = "http://kactus/IKAcRdicaWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcRdicaWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKAcRdicaWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcRdicaWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKAcRdicaWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcRdicaWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKAcRdicaWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
       
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcRdicaWCF/GenerarRMT", ReplyAction = "http://kactus/IKAcRdicaWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcRdicaWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKAcRdicaWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcRdicaWCF/EjecutarSQL", ReplyAction = "http://kactus/IKAcRdicaWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

    }
        #endregion



}
