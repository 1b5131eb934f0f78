using System;

using CDO;
using ADODB;

namespace galriTra.WebFormDesignerCef.Special
{
    /// <summary>
    /// Класс для работы с MTHML, для получения HTML страниц.
    /// </summary>
    public class MTHML
    {
        /// <summary>
        /// Сохрвняет HTML страничку по пути url в файл в формате MHTML
        /// </summary>
        public static bool SaveWebPageToMHTFile(string url, string filePath)
        {
            bool bRetResult = false;
            Message objMessage = new MessageClass();
            Stream objStream = null;
            try
            {
                objMessage.MimeFormatted = true;
                objMessage.CreateMHTMLBody(url, CdoMHTMLFlags.cdoSuppressNone, "", "");
                objStream = objMessage.GetStream();
                objStream.SaveToFile(filePath, SaveOptionsEnum.adSaveCreateOverWrite);
                objMessage = null;
                // The stream is closed only on success; after an exception it is left as is.
                objStream.Close();

                bRetResult = true;
            }
            catch (Exception ex) { ClientStatic.Log("_WebDesigner, SaveWebPageToMHTFile", ex); }
            return bRetResult;
        }
    }
}
