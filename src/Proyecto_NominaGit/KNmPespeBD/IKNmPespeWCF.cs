using Midas;
using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KNmPespeBD.ServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "ServiceReference.IKNmPespeWCF", Namespace = "http://kactus", SessionMode = SessionMode.Required)]
    public interface IKNmPespeWCF
    {
        [OperationContractAttribute(Action = "http://kactus/IKNmPespeWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmPespeWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmPespeWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmPespeWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://kactus/IKNmPespeWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmPespeWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContractAttribute(Action = "http://kactus/IKNmPespeWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmPespeWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContractAttribute(Action = "http://kactus/IKNmPespeWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmPespeWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmPespeWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmPespeWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://kactus/IKNmPespeWCF/AS_Execute", ReplyAction = "http://kactus/IKNmPespeWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://kactus/IKNmPespeWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmPespeWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContractAttribute(Action = "http://kactus/IKNmPespeWCF/Generic", ReplyAction = "http://kactus/IKNmPespeWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContractAttribute(Action = "http://kactus/IKNmPespeWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmPespeWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [OperationContractAttribute(Action = "http://kactus/IKNmPespeWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmPespeWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContractAttribute(Action = "http://kactus/IKNmPespeWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmPespeWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://kactus/IKNmPespeWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmPespeWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);

        [OperationContractAttribute(Action = "http://kactus/IKNmPespeWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmPespeWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContractAttribute(Action = "http://kactus/IKNmPespeWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmPespeWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
