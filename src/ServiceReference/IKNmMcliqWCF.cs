using System;
using System.ServiceModel;

namespace KNmMcliqBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmMcliqWCF", SessionMode = SessionMode.Required)]
    public interface IKNmMcliqWCF
    {
        #region IDbBase
        [OperationContractAttribute(Action = "http://kactus/IKNmMcliqWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmMcliqWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmMcliqWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmMcliqWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmMcliqWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmMcliqWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContractAttribute(Action = "http://kactus/IKNmMcliqWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmMcliqWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContractAttribute(Action = "http://kactus/IKNmMcliqWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmMcliqWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmMcliqWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmMcliqWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmMcliqWCF/AS_Execute", ReplyAction = "http://kactus/IKNmMcliqWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        #endregion Idbase
        #region KNmMcLiq
        [OperationContractAttribute(Action = "http://kactus/IKNmMcliqWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmMcliqWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContractAttribute(Action = "http://kactus/IKNmMcliqWCF/Generic", ReplyAction = "http://kactus/IKNmMcliqWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContractAttribute(Action = "http://kactus/IKNmMcliqWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmMcliqWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContractAttribute(Action = "http://kactus/IKNmMcliqWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmMcliqWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContractAttribute(Action = "http://kactus/IKNmMcliqWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmMcliqWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContractAttribute(Action = "http://kactus/IKNmMcliqWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmMcliqWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContractAttribute(Action = "http://kactus/IKNmMcliqWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmMcliqWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContractAttribute(Action = "http://kactus/IKNmMcliqWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmMcliqWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        #endregion KNmMcLiq
    }
}
