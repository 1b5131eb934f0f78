using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using lanvaria.Objects;

namespace WebClientPlugin.DynamicMethods
{
    // Инфо об облачном динамическом методе.
    // Тип может быть скриптом.
    public class DynMethodInfo : IJSON
    {
        // Тип - скрипт
        public enum MethodType : int
        { Script = 0 }

        // модуль., к-рому он принадлежит
        public string ModuleCode
        { get; set; }
        // идентификатор
        public Guid Id
        { get; set; }
        // название
        public string Name
        { get; set; }
        // Описание, для чего служит, как вызывается
        public string Description
        { get; set; }
        // тип
        public MethodType Type
        { get; set; }
        // Зависит от типа: для Script - имя папки с кодом
        public string Executor
        { get; set; }
        // Содержимое скрипта
        public string ImageData
        { get; set; }
        // Входные параметры - ключи массива
        public List<Hashtable> InputParams
        { get; set; }
        // Выходные параметры - ключи массива
        public List<Hashtable> OutputParams
        { get; set; }

        #region IJSON Members

        //  { "moduleCode"?: строка , "name": строка-на-языке, "description": строка-на-языке, "type": 0,
        //    "executor": ...,
        //    "inputparams": [
        //        { "key": "строка-ключа", "name": строка-на-языке, "description": строка-на-языке, "typeParam": значение-из-DynParam.TypeParam },
        //        ........ /* до 5 элтов  */
        //    ],
        //    "outputparams": [
        //        { "key": "строка-ключа", "name": строка-на-языке, "description": строка-на-языке, "typeParam": значение-из-DynParam.TypeParam },
        //        ........ /* до 3 элтов */
        //    ]
        //  }
        public string ToJSON(bool useindents, bool useuhex, char identchar, int level)
        {
            // Keys are written in lower case, so this output reads back through
            // CreateFromJsonHash, not through the camelCase manifest keys shown above.
            Hashtable h = new Hashtable();
            h["modulecode"] = ModuleCode;
            h["id"] = Id;
            h["name"] = Name;
            h["description"] = Description;
            h["type"] = (int)Type;
            h["executor"] = Executor;

            h["inputparams"] = InputParams;
            h["outputparams"] = OutputParams;
            h["imagedata"] = ImageData;
            return ParserJSON.GetString(h, level, useindents, useuhex);
        }

        /// <summary>
        /// Missing fields fall back to empty strings, Guid.Empty and type 0 (Script); entries of
        /// the param arrays that are not objects are silently dropped, and absent arrays give empty
        /// lists, never null.
        /// </summary>
        public static DynMethodInfo CreateFromJsonHash( Hashtable data)
        {
            DynMethodInfo ret = new DynMethodInfo();
            ret.ModuleCode = Utils.IsNullString(data["modulecode"], "");
            ret.Id = Utils.IsNullGuid(data["id"], Guid.Empty);
            ret.Name = Utils.IsNullString(data["name"], "");
            ret.Description = Utils.IsNullString(data["description"], "");
            ret.Type = (MethodType)Utils.IsNullInt(data["type"], 0);
            ret.Executor = Utils.IsNullString(data["executor"], "");
            ret.ImageData = Utils.IsNullString(data["imagedata"], "");

            IList inputparams = data["inputparams"] as IList;
            ret.InputParams = new List<Hashtable>();
            if (inputparams!=null)
            {
                for(int i=0; i<inputparams.Count; i++)
                {
                    if (inputparams[i] is Hashtable)
                        ret.InputParams.Add(inputparams[i] as Hashtable);
                }
            }

            // The same variable is reused here for the output array.
            inputparams = data["outputparams"] as IList;
            ret.OutputParams = new List<Hashtable>();
            if (inputparams != null)
            {
                for (int i = 0; i < inputparams.Count; i++)
                {
                    if (inputparams[i] is Hashtable)
                        ret.OutputParams.Add(inputparams[i] as Hashtable);
                }
            }

            return ret;
        }
        #endregion
    }
}
