/*
 * Serializable data holders: a product description that can nest child products, and the collected
 * outcome of an activation-server request, with its error, license text, payload bytes, two
 * separate HTTP connection results and an overall success flag.
 */
using System;

namespace lanvaria.Objects {
    [Serializable]
    public class CProductInfo {
        public string ProductName = "";
        public int ProductCode;
        public int ProductType;
        public string ProductHint = "";
        public string ProductDescr = "";
        /// <summary>
        /// Child entries of the same type, so products can form a tree; null until assigned.
        /// </summary>
        public CProductInfo[] SubProducts;
    }

    [Serializable]
    public class CAServerConnectInfo {
        public EActivationServerError srvError;
        public string srvErrorStr = "";

        public string License = "";

        public byte[] Content = null;
        public bool IsUnpacked = false;

        /// <summary>
        /// Both HTTP results start as Aborted and stay that way until code assigns them.
        /// </summary>
        public EHttpConnectionResult resGoogle = EHttpConnectionResult.Aborted;
        public string resGoogleStr = "";

        public EHttpConnectionResult resLanvaria = EHttpConnectionResult.Aborted;
        public string resLanvariaStr = "";

        public bool TotalSuccess = false;
    }
}
