/*
 * Serializable record of one activation-server exchange: server error code and text, two HTTP
 * connection results with their texts, received Content bytes, a License string, and unpacked and
 * overall success flags.
 */
using System;






using ActivationLib.Events;

using ActivationLib;

using ActivationLib.Tcp;



namespace ActivationLib.Objects

{
    [Serializable]

    class CAServerConnectInfo

    {

        #region "Fields"



        public EActivationServerError srvError = EActivationServerError.ErrorNo;

        /// <summary>
        /// Both connection results start as Aborted, so an unset one reads as failed.
        /// </summary>
        public EHttpConnectionResult resGoogle = EHttpConnectionResult.Aborted;

        public String resGoogleStr = "";

        public EHttpConnectionResult resLanvaria = EHttpConnectionResult.Aborted;

        public String resLanvariaStr = "";

        public String srvErrorStr = "";

        public byte[] Content = null;

        public String License = "";

        public bool IsUnpacked = false;

        public bool TotalSuccess = false;



        #endregion "Fields"

    }

}
