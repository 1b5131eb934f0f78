/*
 * Saves a web page, together with the resources it refers to, as a single MIME file on disk, using
 * the CDO and ADODB COM libraries.
 */
using System;

namespace galriTra.WebFormDesigner.Special
{
    public class MTHML
    {
        /// <summary>
        /// Создает заархивированный документ.
        /// </summary>
        /// <param name="url">url webpage.</param>
        /// <param name="filePath">full path to save .mht file.</param>
        public static bool SaveWebPageToMHTFile(string url, string filePath)
        {
            bool f = false;
            CDO.Message objCDOMsg = new CDO.MessageClass();
            try
            {
                objCDOMsg.MimeFormatted = true;
                // CreateMHTMLBody fetches the page at url and builds the multipart body, after
                // MimeFormatted has been set on the message.
                objCDOMsg.CreateMHTMLBody(url, CDO.CdoMHTMLFlags.cdoSuppressNone, "", "");

                // GetStream returns the whole message as one stream, which is then written out.
                ADODB.Stream oADOstr = objCDOMsg.GetStream();
                // Any existing file at filePath is replaced.
                oADOstr.SaveToFile(filePath, ADODB.SaveOptionsEnum.adSaveCreateOverWrite);

                //Cleanup
                objCDOMsg = null;
                oADOstr.Close();
                f = true;
            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner, SaveWebPageToMHTFile", ex);
            }

            // This is true only when every step above completed, and any exception is logged and
            // gives false.
            return f;
        }
    }
}
