/*
 * Declares the COM-visible contract, under a fixed interface GUID, for session and utility calls.
 * KNmMcliq implements it by building a WCF channel in Set_Appserver and relaying the other methods
 * through that channel.
 */
using System;
using System.Runtime.InteropServices;
namespace KNmMcliqBD
{
    [ComVisible(true)]
    [Guid("FB66DF61-8E2E-4E9B-B54C-F91E37B6C2E5")]
    public interface IMcliqBridge
    {

        void Set_Appserver(string host, string port);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);


    }
}
