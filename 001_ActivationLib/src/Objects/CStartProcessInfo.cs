/*
 * Serializable description of one process launch: input fields say what to run, how to show it,
 * and whether to check, wait or feed console input, while ConsoleOutput carries text back.
 */
using System;






using ActivationLib.Events;

using ActivationLib;



namespace ActivationLib.Objects

{
    [Serializable]

    class CStartProcessInfo

    {

        #region "Enums"



        public enum EMode

        {

            ShellExecute,

            HideWindow,

            NormalWindow

        }



        public enum EConsoleIO

        {

            None,

            Input,

            Output,

            InputOutput

        }



        #endregion "Enums"



        #region "Fields"



        /// <summary>
        /// Stays Guid.Empty until an identifier is assigned.
        /// </summary>
        public Guid m_Id = Guid.Empty;

        
    

        #region "InParams"



        public EMode Mode = EMode.ShellExecute;

        public string FilePath = "";

        public string Arguments = "";

        public string Verb = "";

        public bool IsRelativePath = true;

        public bool CheckExec = true;

        public bool WaitExec = true;

        /// <summary>
        /// Console streams are off by default, so ConsoleInput and ConsoleOutput stay null unless
        /// set.
        /// </summary>
        public EConsoleIO ConsoleIO = EConsoleIO.None;

        public string ConsoleInput = null;

        public CFileDataStore[] FilesData = null;

        

        #endregion "InParams"





        #region "OutParams"



        public string ConsoleOutput = null;

        

        #endregion "OutParams"



        /// <summary>
        /// Anything stored here must itself be serializable for the whole instance to serialize.
        /// </summary>
        public object Tag = null;



        #endregion "Fields"

    }

}
