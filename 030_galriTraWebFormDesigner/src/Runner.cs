/*
 * Shows a web form in an embedded browser control, loaded either from stored MHT content or from a
 * link, and navigates to "about:blank" when there is no source, no content or an empty link.
 * Execute picks a new temporary folder id and then navigates. The MHT file path is built from that
 * id and the source's FileName, so GetTempMHTFileName and ClearTempMhtFileDir work on the folder
 * of the latest Execute. Preview calls PrepareBrowserBySource instead and logs any exception
 * rather than throwing it.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using AxSHDocVw;
using galriTra.WebFormDesigner.Common;
using galriTra.WebFormDesigner.Special;
using lanvaria.Service.ScriptLogicSpace;
using System.Security.Principal;

namespace galriTra.WebFormDesigner
{
    /// <summary>
    /// Holds MHT content to be written to disk: the timestamp passed along when the file is
    /// written, a size and the bytes. Only lSize being above zero decides whether the file is
    /// written; the array's length is not checked.
    /// </summary>
    public struct SMhtFileInfo
    {
        public DateTime dt;
        public long lSize;
        public byte[] ByteArray;

        public SMhtFileInfo(DateTime dt,long lSize, byte[] ByteArray)
        {
            this.dt = dt;
            this.lSize = lSize;
            this.ByteArray = ByteArray;
        }
    }

    public class Runner : AbstractExecuter
    {
        #region Variables

        /// <summary>
        /// Gets a new value on each Execute, so each run writes its MHT file into its own subfolder
        /// of the temp directory.
        /// </summary>
        Guid m_TempMhtFileFolderId;

        private ArrayList m_Values;
        private SMhtFileInfo m_MhtFileInfo;
        private ERunnerMode m_eRunnerMode;
        #endregion Variables
        #region Properties
        public ArrayList Values
        {
            get { return m_Values; }
            set { m_Values = value; }
        }

        public SMhtFileInfo MhtFileInfo
        {
            get { return m_MhtFileInfo; }
            set { m_MhtFileInfo = value; }
        }

        public ERunnerMode Mode
        {
            get { return m_eRunnerMode; }
            set
            {
                m_eRunnerMode = value;
            }
        }
        #endregion Properties
        #region Public interface

        public void Execute()
        {
            m_TempMhtFileFolderId = Guid.NewGuid();

            PrepareBrowserByServerSource();
        }

        #endregion Public interface
        #region Private methods

        private void PrepareBrowserByServerSource()
        {
            if (WebFormSource != null)
            {
                // Marks the source as not loaded before navigation starts.
                bIsSourceLoaded = false;
                switch (WebFormSource.SourceType)
                {
                    case EWebFormSrcType.wfstFile:
                    {
                        // Locking the control keeps these settings and the navigation from
                        // interleaving with other code that locks the same control.
                        lock (BrowserControl)
                        {
                            ClearBrowserProxySettings();

                            // File mode runs offline and silent, with the proxy settings cleared,
                            // while URL mode below goes online with proxy settings applied.
                            BrowserControl.Offline = true;
                            BrowserControl.Silent = true;

                            bool bRes = PrepareTempMHTFile();
                            if (bRes)
                            {
                                string sFDN = GetTempMHTFileName();

                                if (File.Exists(sFDN))
                                {
                                    sFDN = "file://" + sFDN;
                                    Special.BrowserNavigation.Navigate(BrowserControl,sFDN);
                                }
                                else
                                {
                                    Special.BrowserNavigation.Navigate(BrowserControl,"about:blank");
                                }
                            }
                            else
                            {
                                Special.BrowserNavigation.Navigate(BrowserControl,"about:blank");
                            }
                        }

                        break;
                    }
                    case EWebFormSrcType.wfstURL:
                    {
                        lock (BrowserControl)
                        {
                            SetBrowserProxySettings();

                            BrowserControl.Offline = false;
                            BrowserControl.Silent = false;

                            // Link.Value is turned into a string and compared with the empty
                            // string, so an empty link shows a blank page instead of navigating.
                            if (WebFormSource.Link.Value.ToString() != string.Empty)
                            {
                                Special.BrowserNavigation.Navigate(BrowserControl,WebFormSource.Link.Value.ToString());
                            }
                            else
                            {
                                Special.BrowserNavigation.Navigate(BrowserControl,"about:blank");
                            }
                        }

                        break;
                    }

                }
            }
            else
            {
                Special.BrowserNavigation.Navigate(BrowserControl,"about:blank");
            }
        }

        private bool PrepareTempMHTFile()
        {
            string sFDN = GetTempMHTFileName();
            // With lSize zero or negative nothing is written and false is returned, which makes
            // the caller show a blank page.
            if (MhtFileInfo.lSize > 0)
            {
                ClientStatic.PutFileToPath(sFDN, MhtFileInfo.dt, MhtFileInfo.ByteArray);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resolving the file name recreates the folder if it is missing, and then the folder is
        /// deleted with everything in it. Any failure is logged and not rethrown.
        /// </summary>
        public void ClearTempMhtFileDir()
        {
            try
            {
                string mhtFile = GetTempMHTFileName();
                string folder = Path.GetDirectoryName(mhtFile);

                Directory.Delete(folder,true);
            }
            catch (Exception exc)
            {
                ClientStatic.Log(exc);
            }
        }
        #endregion Private methods

        #region Public methods

        public Runner()
            : base()
        {
            // New runners start in run-time mode.
            m_eRunnerMode = ERunnerMode.rmRunTime;
        }
        public void Preview()
        {
            try
            {
                PrepareBrowserBySource();

                InsertClientValues();
            }
            catch (Exception exc)
            {
                ClientStatic.Log("_WebDesigner", exc);
            }
        }

        #endregion Public methods


        private void InsertClientValues()
        {
        }
        protected string GetTempMHTFileDir()
        {
            // GetTempDir's result is joined directly to the id, so it must end with a separator:
            // "C:\Temp\" gives "C:\Temp\<id>\". The folder is created on first use.
            if (!Directory.Exists(GetTempDir() + m_TempMhtFileFolderId.ToString()))
            {
                Directory.CreateDirectory(GetTempDir() + m_TempMhtFileFolderId.ToString());
            }
            return GetTempDir() + m_TempMhtFileFolderId.ToString() + "\\";
        }
        protected string GetTempMHTFileName()
        {
            string wfd = GetTempMHTFileDir();
            if (wfd != null)
            {
                // The source file's extension is replaced, so "Form.htm" becomes "Form.mht" inside
                // the run folder.
                return wfd + Path.GetFileNameWithoutExtension(WebFormSource.FileName) + ".mht";
            }
            return null;
        }
    }
}
