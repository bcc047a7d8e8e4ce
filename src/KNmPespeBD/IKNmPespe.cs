/*
 * Defines the COM-visible contract for a component that forwards login, generic requests, server
 * date lookup, SQL execution and related calls to a remote service, passing COM variants as object
 * and returning results through out parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPespeBD
{
    [ComVisible(true), Guid("E80A67C6-E6FD-41F2-8155-D9468237C76D")]
    public interface IKNmPespe
    {
        void Set_Appserver(string valueA, string valueB);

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
