/*
 * Declares the COM-visible contract, under a fixed GUID, through which COM clients choose the
 * server endpoint, log in and then send generic requests, SQL and other calls; array arguments are
 * typed object so they can cross COM as variants.
 */
using Midas;
using System;
using System.Runtime.InteropServices;

namespace KBiActemBD
{
    [ComVisible(true)]
    [Guid("B8EFF107-F7A1-44CA-A994-52436DA55FD8")]
    public interface IKBiActem
    {
        void Set_Appserver(string host, string port);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
