/*
 * Declares the COM-visible contract, with a fixed interface GUID, that KNmMemgr implements. Its
 * members take object and out object parameters so COM clients can pass variants, which the
 * implementation turns into the object arrays the WCF service expects.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmMemgrBD
{
    [ComVisible(true)]
    [Guid("320AFB89-4D6B-446C-B242-318CC851B03B")]
    public interface IKNmMemgr
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
