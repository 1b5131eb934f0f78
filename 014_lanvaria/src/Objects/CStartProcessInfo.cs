/*
 * Carries the settings for starting one process (file, arguments, verb, window mode, console I/O,
 * path and wait options, file data), plus fields for its console output and a caller-supplied tag.
 */
using System;

namespace lanvaria.Objects
{
    [Serializable()]
    public class CStartProcessInfo
    {
        #region ** const **
        public enum EMode
        {
            ShellExecute,
            HideWindow,
            NormalWindow
        }
        /// <summary>
        /// The values work as bit flags: InputOutput is 3, which is Input (1) combined with Output
        /// (2).
        /// </summary>
        public enum EConsoleIO
        {
            None = 0,
            Input = 1,
            Output = 2,
            InputOutput = 3
        }
        #endregion
        #region ** members **

        // identifier
        public Guid m_Id = Guid.Empty;

        // required
        public string FilePath = "";
        public string Arguments = "";
        public string Verb = "";

        public EMode Mode;                           // how run - invisible or shellexecute
        public EConsoleIO ConsoleIO;                  // for console io - in/out/inout
        public string ConsoleInput;                  // for input - прочиать stdin

        public bool IsRelativePath = true;
        public bool CheckExec = true;
        public bool WaitExec = true;                 // wait finish

        // filedata
        public CFileDataStore[] FilesData;

        // console output result
        public string ConsoleOutput;

        // tag
        public Object Tag;
        #endregion
        public CStartProcessInfo() { }
    }
}
