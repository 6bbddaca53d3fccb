/*
 * Declares the COM-visible contract, under a fixed GUID, that COM clients use beyond the Midas
 * app-server calls: choosing the server endpoint, logging in, generic requests, reading the server
 * date, program lookups and running SQL.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRempgBD
{
     [Guid("F88D6A30-4623-4D89-985A-2BAE4CE4FB94"), ComVisible(true)]
    public interface IKNmRempg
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
