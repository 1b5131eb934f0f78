using System;
using System.Xml;
using System.Windows.Forms;

using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;

namespace galriTra.Admin.ClientForms
{
    /// <summary>
    /// Общие вспомогательные функции, для работы с Формы клиентов.
    /// </summary>
    public class ClientFormUtils
    {
        #region Общие функции

        /// <summary>
        /// Получение полного пути до Локального xml-файла формы.
        /// <param name="ClientForm">Клиентская форма.</param>
        /// <returns>Полный путь.</returns>
        /// </summary>
        public static string ClientFormFileLocalAbsPath(CClientForm ClientForm)
        {
            return Application.StartupPath + StaticFunctions.GetClientFormsPath() + System.IO.Path.DirectorySeparatorChar + ClientForm.Name + ".xml";
        }//ClientFormFileLocalAbsPath

        /// <summary>
        /// Получение относительного пути до xml-файла формы.
        /// <param name="ClientForm">Клиентская форма.</param>
        /// <returns>Относительный путь.</returns>
        /// </summary>
        public static string ClientFormFileRelativePath(CClientForm ClientForm)
        {
            return StaticFunctions.GetClientFormsPath() + "\\" + ClientForm.Name + ".xml";
        }//ClientFormFileRelativePath

        /// <summary>
        /// Получение данных формы.
        /// <param name="ClientForm">Клиентская форма.</param>
        /// </summary>
        public static void GetFormBody(CClientForm ClientForm)
        {
            // Downloads only when the server copy is newer than the local one; otherwise the local
            // file is read.
            if (ClientForm.VersionClient < ClientForm.VersionServer)
            {
                string FileName = StaticFunctions.GetClientFormsPath() + "\\" + ClientForm.Name + ".xml";
                DateTime dt;
                byte[] b = null;
                long f_len = ClientStatic.CP.GetFileFromRelativePath(FileName, out dt, out b);
                // If the server returns no content, FormBody is left untouched and the local file
                // is not read.
                if (f_len > 0)
                {
                    ClientStatic.PutFileToPath(ClientFormUtils.ClientFormFileLocalAbsPath(ClientForm), dt, b);
                    GetFileBodyFromLocal(ClientForm);
                }
            }
            else // грузим локально
            {
                GetFileBodyFromLocal(ClientForm);
            }
        }//GetFormBody

        /// <summary>
        /// Чтение клиентской формы из локального файла.
        /// <param name="ClientForm">Клиентская форма.</param>
        /// </summary>
        public static void GetFileBodyFromLocal(CClientForm ClientForm)
        {
            string filename = ClientFormFileLocalAbsPath(ClientForm);
            XmlTextReader reader = null;
            try
            {
                reader = new XmlTextReader(filename);
                // Null resolver stops the reader from fetching external DTDs or entities named in
                // the file.
                reader.XmlResolver = null;
                reader.WhitespaceHandling = WhitespaceHandling.None;//Не учитывать пробелы и.т.п.
                // Two Read calls step over the XML declaration to the root element, which
                // ReadFromXml expects as the starting position.
                reader.Read();// Читаем объявление
                reader.Read();// Переходим к корневому элементу
                // The file is parsed with the version the form object reports, not the FormVersion
                // attribute stored in the file.
                double FormVersion = ClientForm.GetFormVersion();
                ClientForm.FormBody = DataForm.ReadFromXml(reader, FormVersion, null);
            }
            catch (Exception e)
            {
                // Read errors are logged and shown; FormBody keeps its previous value.
                ClientStatic.Log("ClientForm Read filename='" + filename + "'");
                lanvariaMB.ShowError("Не могу прочитать клиентскую форму.\n\nОписание:\n" + e.ToString());
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }//GetFileBodyFromLocal

        #endregion
    }//ClientFormUtils
}
