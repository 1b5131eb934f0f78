using System;
using System.Collections;

namespace WebClientPlugin
{
    // Данные о модуле
    // CModuleData
    internal class CModuleData
    {
        /// <summary>
        /// Identifier fields of an installed module, filled by other code.
        /// </summary>
        public Guid id, creatorid;
        public string code, name, description, version, appversion;
        public DateTime dtutccreation;
        public string dbname, dbuserlogin, dbuserpass, dblastupdatefile;
        public string wwwrelativepath; // Относительный путь в папке сайта.
        
        // Данные  о манифесте
        public string manifestjson;
        /// <summary>
        /// Parsed form of manifestjson; entries read from it include "version", "dynamicMethods",
        /// "svcScriptDir" and "scriptOnStart".
        /// </summary>
        public Hashtable manifesthash;
    }
}
