/*
 * Holds privilege settings that give a subject a value for a privilege on an object, along with
 * privilege definitions. PolicyUtils groups settings by a subject key built from subjectType,
 * idSubject and an optional subjectExtraId. EnableFullRightsForUser edits the caller's settings
 * list in place, so every privilege ends up granted to the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Windows.Forms;

using lanvaria;
using lanvaria.Objects;

namespace WebClientPlugin
{
    [Serializable]
    public class CPolicyObjectPrivilegeSetting
    {
        public Guid idObject = Guid.Empty;
        public string subjectTypeName = "";
        public Guid idSubject = Guid.Empty;
        public Guid subjectExtraId = Guid.Empty;
        /// <summary>
        /// The value 0 is the one EnableFullRightsForUser replaces with 1; other values are left
        /// unchanged there.
        /// </summary>
        public int value = 0;
        public bool isDefault = false;
        public bool isHigherPrivilege = false;
        public int subjectType = 0;
        public Guid idPrivilege = Guid.Empty;
        public string privilegeName = "";
        public Guid idCreator = Guid.Empty;
        public int subjectObjectType = 0;
        public string subjectGroupName = "";
        public string subjectObjectTypeName = "";
        public string subjectObjectName = "";
    }
    public class CPolicyPrivilege
    {
        public string code = "";
        public Guid id = Guid.Empty;
        public string name = "";
        public bool isPolicyModify = false;
        public string knot = "";
        public int levelNesting = 0;
    }

    public class PolicyUtils
    {
        /// <summary>
        /// Within each group, settings keep their input order. A subject's first setting creates
        /// its list, and later ones are appended to it.
        /// </summary>
        public static Dictionary<object, List<CPolicyObjectPrivilegeSetting>> GetObjectSettingsSubjectDictionary(List<CPolicyObjectPrivilegeSetting> objectSettings)
        {
            Dictionary<object, List<CPolicyObjectPrivilegeSetting>> hash = new Dictionary<object, List<CPolicyObjectPrivilegeSetting>>();
            for (int i = 0; i < objectSettings.Count; i++)
            {
                CPolicyObjectPrivilegeSetting os = objectSettings[i];
                object hashsubj = GetSubjectHashcode(os);

                List<CPolicyObjectPrivilegeSetting> list = null;
                if (hash.ContainsKey(hashsubj))
                {
                    list = hash[hashsubj];
                }
                else
                {
                    list = new List<CPolicyObjectPrivilegeSetting>();
                    hash[hashsubj] = list;
                }
                list.Add(os);
            }
            return hash;
        }
        /// <summary>
        /// The key is a string, so equal subjects produce equal keys for dictionary lookup. The
        /// extra id is included only when it is non-empty, so subjectType 1 and subject g give
        /// "1;g", while the same pair with extra id x gives "1;g;x", a separate group.
        /// </summary>
        public static object GetSubjectHashcode(CPolicyObjectPrivilegeSetting ps)
        {
            if (ps.subjectExtraId == Guid.Empty)
            {
                return string.Format("{0};{1}",
                    ps.subjectType,
                    ps.idSubject);
            }
            else
            {
                return string.Format("{0};{1};{2}",
                    ps.subjectType,
                    ps.idSubject,
                    ps.subjectExtraId);
            }
        }

        /// <summary>
        /// The first pass raises value 0 to 1 and records every privilege id already present. The
        /// second pass adds a value-1 setting for each privilege in allprivlist not yet recorded.
        /// For example, with privileges {A,B,C} and existing settings A=0 and B=2, A becomes 1, B
        /// stays 2, and C is added with 1.
        /// </summary>
        public static void EnableFullRightsForUser(
            int objecttype, 
            Guid idobject, 
            Guid iduser, 
            List<CPolicyPrivilege> allprivlist,
            List<CPolicyObjectPrivilegeSetting> subjprivlist)
        {
            Hashtable addedprivs = new Hashtable();
            for (int i = 0; i < subjprivlist.Count; i++)
            {
                CPolicyObjectPrivilegeSetting ps = subjprivlist[i];
                if (ps.value == 0)
                {
                    ps.value = 1;
                }
                // Ids are recorded whatever their value, so a privilege already in the list is
                // never added a second time.
                addedprivs[ps.idPrivilege] = true;
            }
            for (int i = 0; i < allprivlist.Count; i++)
            {
                CPolicyPrivilege pv = allprivlist[i];
                if (!addedprivs.Contains(pv.id))
                {
                    CPolicyObjectPrivilegeSetting ps = new CPolicyObjectPrivilegeSetting();
                    ps.idCreator = iduser;
                    ps.idSubject = iduser;
                    ps.subjectType = 1; //operator
                    ps.subjectExtraId = Guid.Empty;
                    ps.subjectObjectType = objecttype;
                    ps.idObject = idobject;
                    ps.idPrivilege = pv.id;
                    ps.value = 1;
                    ps.isDefault = false;
                    subjprivlist.Add(ps);
                }
            }
        }
    }
}
