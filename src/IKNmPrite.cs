/*
 * Declares the COM-visible contract, under a fixed GUID, for the session and utility calls of
 * KNmPrite. Set_Appserver chooses the server and ProgramLogin opens the session that the other
 * calls rely on.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPriteBD
{
    [Guid("4356C4EB-120E-461C-AF22-BD0186F93061")]
    [ComVisible(true)]
    public interface IKNmPrite
    {
        /// <summary>
        /// Must run before any other member, because it creates the channel that every other call
        /// uses.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);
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
