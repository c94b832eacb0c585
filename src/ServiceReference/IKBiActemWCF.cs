using System.CodeDom.Compiler;
using System.ServiceModel;
using System.ServiceModel.Channels;
namespace KBiActemBD.ServiceReference
{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKBiActemWCF", SessionMode=SessionMode.Required)]
    public interface IKBiActemWCF
    {
        
        [OperationContractAttribute(Action="http://kactus/IKBiActemWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKBiActemWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKBiActemWCF/AS_GetRecords", ReplyAction="http://kactus/IKBiActemWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKBiActemWCF/AS_DataRequest", ReplyAction="http://kactus/IKBiActemWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [OperationContractAttribute(Action="http://kactus/IKBiActemWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKBiActemWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [OperationContractAttribute(Action="http://kactus/IKBiActemWCF/AS_GetParams", ReplyAction="http://kactus/IKBiActemWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKBiActemWCF/AS_RowRequest", ReplyAction="http://kactus/IKBiActemWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKBiActemWCF/AS_Execute", ReplyAction="http://kactus/IKBiActemWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKBiActemWCF/ProgramLogin", ReplyAction="http://kactus/IKBiActemWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [OperationContractAttribute(Action="http://kactus/IKBiActemWCF/Generic", ReplyAction="http://kactus/IKBiActemWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [OperationContractAttribute(Action="http://kactus/IKBiActemWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKBiActemWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [OperationContractAttribute(Action="http://kactus/IKBiActemWCF/ActualizarSalidas", ReplyAction="http://kactus/IKBiActemWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [OperationContractAttribute(Action="http://kactus/IKBiActemWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKBiActemWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [OperationContractAttribute(Action="http://kactus/IKBiActemWCF/GenerarRMT", ReplyAction="http://kactus/IKBiActemWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [OperationContractAttribute(Action="http://kactus/IKBiActemWCF/AsignaEmpresa", ReplyAction="http://kactus/IKBiActemWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [OperationContractAttribute(Action="http://kactus/IKBiActemWCF/EjecutarSQL", ReplyAction="http://kactus/IKBiActemWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
