/*
 * Builds the privilege settings that subjects hold on one policy object, for a web client request
 * passed in as a Hashtable. GetObjectPrivileges first resolves a numeric object type, turning a
 * module code and object type code into a number if needed. It then loads every privilege defined
 * for that type and every subject privilege row stored for the object. It joins the two by
 * privilege id and returns a Hashtable with result, error and errormsg keys plus a "settings" list
 * with one Hashtable per subject, or per subject row. Any failed step sets result to 0, sets an
 * error code and returns at once.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Security.Cryptography;
using lanvaria.Objects;
using System.Windows.Forms;

namespace WebClientPlugin
{
    partial class Service
    {
        #region policy
        /// <summary>
        /// The request needs "userlogin" and "userid", and reads "moduleid", "objectid" and
        /// "objecttype". The reply starts as success (result 1, error 0, empty message) and each
        /// failure branch overwrites those three keys before returning early.
        /// </summary>
        public static Hashtable GetObjectPrivileges(Hashtable data)
        {
            Hashtable retval = new Hashtable();
            retval["result"] = 1;
            retval["error"] = (uint)0;
            retval["errormsg"] = "";
            string moduleId = Utils.IsNullString(data["moduleid"], "");
            string userlogin = Utils.IsNullString(data["userlogin"], "");
            Guid userid = Utils.IsNullGuid(data["userid"], Guid.Empty);
            // Both a non-empty login and a non-empty user id are required, because the user id is
            // sent later as the acting user for the subject privilege query.
            if (string.IsNullOrEmpty(userlogin) || userid == Guid.Empty)
            {
                retval["result"] = 0;
                retval["error"] = 1002;
                retval["errormsg"] = "undefined userid";
                return retval;
            }
            // "objecttype" is read twice, once as a number and once as text. When the numeric read
            // gives the fallback -1, the text is treated as an object type code and resolved
            // through the database below.
            Guid objectId = Utils.IsNullGuid(data["objectid"], Guid.Empty);
            int objectType = Utils.IsNullInt(data["objecttype"], -1);
            string objectTypeCode = Utils.IsNullString(data["objecttype"], "");
            string query = "";
            DataSet ds = null;
            if (objectType < 0)
            {
                // The stored procedure returns the resolved type through an OUTPUT parameter, and
                // the trailing Select turns it into a one-row result set with a column named
                // "type".
                query = string.Format(@"
Declare @type int
exec WO_InstalledModules_GetPolicyObjectType 
    @modulecode = '{0}', 
    @objectcode='{1}', 
    @objecttype=@type OUTPUT
Select @type as type
", GetDbStr(moduleId),
 GetDbStr(objectTypeCode)
 );
                ds = null;
                QueryToServer.ExecDbProcSelf(query, out ds);
                // Success needs a first column captioned "type", compared case-insensitively, and
                // at least one row. A missing or wrongly shaped result gives error 1122.
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Columns.Count == 0 ||
                    ds.Tables[0].Columns[0].Caption.ToLower() != "type" || ds.Tables[0].Rows.Count <= 0)
                {
                    retval["result"] = 0;
                    retval["error"] = 1122;
                    retval["errormsg"] = string.Format("object type is not defined or not correct {0}, {1}, {2}", moduleId, objectType, objectTypeCode);
                    return retval;
                }
                objectType = Utils.IsNullInt(ds.Tables[0].Rows[0][0], -1);
                // A null or negative resolved type means the module and code pair is not known,
                // and gives error 1019.
                if (objectType < 0)
                {
                    retval["result"] = 0;
                    retval["error"] = 1019;
                    retval["errormsg"] = string.Format("db error: object type is not found [{0}:{1}]", moduleId, objectTypeCode);
                    return retval;
                }
            }
            query = string.Format(@"
exec dbo.A_Policy_ObjectPrivileges_GetAll
    @objecttype = {0}    
", objectType);
            ds = null;
            QueryToServer.ExecDbProcSelf(query, out ds);

            // The privilege list must have a first column "id" and at least one row. A type with
            // no privileges is treated as error 1110, not as an empty answer.
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Columns.Count == 0 ||
                ds.Tables[0].Columns[0].Caption.ToLower() != "id" || ds.Tables[0].Rows.Count <= 0)
            {
                retval["result"] = 0;
                retval["error"] = 1110;
                retval["errormsg"] = string.Format("db error: privileges not found for objecttype {0}", objectType);
                return retval;
            }


            Hashtable privilegesByCode = new Hashtable();
            Hashtable privilegesById = new Hashtable();
            // The smallest and largest levelNesting seen decide the output mode further down. For
            // example, levels 0, 1 and 2 give min 0 and max 2, so the highest-level mode is used.
            // If every row has level 0, then min equals max and the one-entry-per-row mode is
            // used.
            int levelNestingMax = int.MinValue;
            int levelNestingMin = int.MaxValue;
            List<CPolicyPrivilege> privilegeList = new List<CPolicyPrivilege>();
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                CPolicyPrivilege privilege = new CPolicyPrivilege();
                privilegeList.Add(privilege);
                // Columns are matched by caption, ignoring case and position, and unknown columns
                // are ignored. DBNull becomes null first, so the Utils fallbacks (empty Guid,
                // empty string, 0, false) fill in absent values.
                for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                {
                    object value = ds.Tables[0].Rows[i][j];
                    if (value is System.DBNull) value = null;
                    switch (ds.Tables[0].Columns[j].Caption.ToLower())
                    {
                        case "id":
                            privilege.id = Utils.IsNullGuid(value, Guid.Empty);
                            break;
                        case "knot":
                            privilege.knot = Utils.IsNullString(value, "");
                            break;
                        case "name":
                            privilege.name = Utils.IsNullString(value, "");
                            break;
                        case "code":
                            privilege.code = Utils.IsNullString(value, "");
                            break;
                        case "levelnesting":
                            privilege.levelNesting = Utils.IsNullInt(value, 0);
                            break;
                        case "ispolicymodify":
                            privilege.isPolicyModify = Utils.IsNullBool(value, false);
                            break;
                        default:
                            break;
                    }
                }
                // When two rows share a code or an id, the later row replaces the earlier one in
                // these lookups. Only privilegesById is read when settings are matched below.
                privilegesByCode[privilege.code] = privilege;
                privilegesById[privilege.id] = privilege;
                if (privilege.levelNesting > levelNestingMax)
                {
                    levelNestingMax = privilege.levelNesting;
                }
                if (privilege.levelNesting < levelNestingMin)
                {
                    levelNestingMin = privilege.levelNesting;
                }
            }
            query = string.Format(@"
exec dbo.A_Policy_SubjectPrivileges_GetByObject
    @idobject = '{0}',
    @actionUserId = '{1}'
", objectId, userid);
            // ds is reused for the subject privilege rows. A result with zero rows passes this
            // check and leads to an empty "settings" list, not an error. It does need at least
            // four columns and a first column "subjtype".
            QueryToServer.ExecDbProcSelf(query, out ds);
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Columns.Count < 4 ||
                ds.Tables[0].Columns[0].Caption.ToLower() != "subjtype")
            {
                retval["result"] = 0;
                retval["error"] = 1120;
                retval["errormsg"] = "db query error";
                return retval;
            }
            List<CPolicyObjectPrivilegeSetting> objectSettings = new List<CPolicyObjectPrivilegeSetting>();
            // These rows are mapped the same way as the privileges. subjprivilegeid goes into
            // subjectExtraId, which becomes the subject "eid" in the reply.
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                CPolicyObjectPrivilegeSetting setting = new CPolicyObjectPrivilegeSetting();
                objectSettings.Add(setting);
                for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                {
                    object value = ds.Tables[0].Rows[i][j];
                    if (value is System.DBNull) value = null;
                    switch (ds.Tables[0].Columns[j].Caption.ToLower())
                    {
                        case "subjtype":
                            setting.subjectType = Utils.IsNullInt(value, -1);
                            break;
                        case "idsubject":
                            setting.idSubject = Utils.IsNullGuid(value, Guid.Empty);
                            break;
                        case "subjprivilegeid":
                            setting.subjectExtraId = Utils.IsNullGuid(value, Guid.Empty);
                            break;
                        case "idprivilege":
                            setting.idPrivilege = Utils.IsNullGuid(value, Guid.Empty);
                            break;
                        case "value":
                            setting.value = Utils.IsNullInt(value, 0);
                            break;
                        case "isdefault":
                            setting.isDefault = Utils.IsNullBool(value, false);
                            break;
                        case "ishigherprivilege":
                            setting.isHigherPrivilege = Utils.IsNullBool(value, false);
                            break;
                        case "subjgroupname":
                            setting.subjectGroupName = Utils.IsNullString(value, "");
                            break;
                        case "idcreator":
                            setting.idCreator = Utils.IsNullGuid(value, Guid.Empty);
                            break;
                        case "subjtypename":
                            setting.subjectTypeName = Utils.IsNullString(value, "");
                            break;
                        case "subjprivilegename":
                            setting.privilegeName = Utils.IsNullString(value, "");
                            break;
                        case "subjobjecttype":
                            setting.subjectObjectType = Utils.IsNullInt(value, -1);
                            break;
                        case "subjobjecttypename":
                            setting.subjectObjectTypeName = Utils.IsNullString(value, "");
                            break;
                        case "subjobjectname":
                            setting.subjectObjectName = Utils.IsNullString(value, "");
                            break;
                        default:
                            break;
                    }

                }
            }
            List<Hashtable> settings = new List<Hashtable>();

            // PolicyUtils groups the rows into keyed lists. Each list is handled as a single
            // subject in the branch below.
            Dictionary<object, List<CPolicyObjectPrivilegeSetting>> dictionary = PolicyUtils.GetObjectSettingsSubjectDictionary(objectSettings);
            // When the privileges have different nesting levels, each group collapses to one entry
            // holding its highest granted privilege. Otherwise every matched row is reported
            // separately along with its raw value.
            if (levelNestingMin != levelNestingMax)
            {
                foreach (var v in dictionary)
                {
                    int levelNestingMax_1 = -1;
                    CPolicyPrivilege privilegeSelected = null;
                    CPolicyObjectPrivilegeSetting selected = null;
                    CPolicyObjectPrivilegeSetting any = null;
                    int subjectType = -1;
                    Guid idSubject = Guid.Empty;
                    Guid idSubjectExtra = Guid.Empty;
                    string subjectGroupName = "";
                    for (int i = 0; i < v.Value.Count; i++)
                    {
                        CPolicyObjectPrivilegeSetting setting_1 = v.Value[i];
                        any = setting_1;
                        // The subject identity comes from the first row with a non-negative
                        // subjectType, and later rows in the same group do not change it.
                        if (subjectType < 0)
                        {
                            subjectType = setting_1.subjectType;
                            idSubject = setting_1.idSubject;
                            idSubjectExtra = setting_1.subjectExtraId;
                            subjectGroupName = setting_1.subjectGroupName;
                        }
                        CPolicyPrivilege privilege = privilegesById[setting_1.idPrivilege] as CPolicyPrivilege;
                        // Rows whose privilege is not in this object type's list are removed from
                        // the group list itself. The index then steps back so the next row is not
                        // skipped. `any` has already been set, so it can still point at a removed
                        // row.
                        if (privilege == null)
                        {
                            v.Value.RemoveAt(i);
                            i--;
                            continue;
                        }
                        // Only rows with a positive value count as granted. Because the comparison
                        // is strict, a tie keeps the first row. Example: level 1 value 1, then
                        // level 3 value 0, then level 2 value 1 selects the level 2 privilege.
                        if (setting_1.value <= 0) continue;
                        if (privilege.levelNesting <= levelNestingMax_1) continue;

                        levelNestingMax_1 = privilege.levelNesting;
                        privilegeSelected = privilege;
                        selected = setting_1;
                    }
                    Hashtable setting_2 = new Hashtable();
                    settings.Add(setting_2);
                    Hashtable subject = new Hashtable();
                    setting_2["subject"] = subject;
                    subject["type"] = subjectType;
                    subject["id"] = idSubject;
                    // An empty extra id is sent as null in this mode.
                    subject["eid"] = (idSubjectExtra == Guid.Empty) ? null : idSubjectExtra;
                    subject["name"] = subjectGroupName;
                    if (privilegeSelected != null)
                    {
                        Guid idPrivilege = privilegeSelected.id;
                        string privilegeCode = privilegeSelected.code;
                        // For object types 500 and above, codes starting with "wo." lose their
                        // first three dot-separated segments. Example: "wo.mod.obj.read" has its
                        // second dot at index 6 and its third at index 10, so Remove(0, 11) leaves
                        // "read". Codes with fewer dots are sent unchanged.
                        if (objectType >= 500 && privilegeCode.StartsWith("wo."))
                        {
                            int prefixEnd = privilegeCode.IndexOf(".", 3);
                            int pos = -1;
                            if (prefixEnd > 0)
                            {
                                pos = privilegeCode.IndexOf(".", prefixEnd + 1);
                            }
                            if (pos >= 0)
                            {
                                privilegeCode = privilegeCode.Remove(0, pos + 1);
                            }
                        }
                        setting_2["privilegeId"] = idPrivilege;
                        setting_2["privilegeCode"] = privilegeCode;
                        // canEdit is the inverse of isHigherPrivilege on the row that supplied the
                        // privilege.
                        setting_2["canEdit"] = !selected.isHigherPrivilege;
                        setting_2["isDefault"] = selected.isDefault;
                    }
                    else
                    {
                        // When no row in the group grants a positive value, the subject is still
                        // listed with a null privilege. Its flags are taken from the last row
                        // examined.
                        setting_2["privilegeId"] = null;
                        setting_2["privilegeCode"] = null;
                        setting_2["canEdit"] = !any.isHigherPrivilege;
                        setting_2["isDefault"] = any.isDefault;
                    }
                }
            }
            else
            {
                foreach (var v in dictionary)
                {
                    for (int i = 0; i < v.Value.Count; i++)
                    {
                        CPolicyObjectPrivilegeSetting setting_1 = v.Value[i];
                        // In the flat mode, rows with an unknown privilege are skipped but left in
                        // their group list.
                        CPolicyPrivilege privilege = privilegesById[setting_1.idPrivilege] as CPolicyPrivilege;
                        if (privilege == null)
                        {
                            continue;
                        }
                        Hashtable setting_2 = new Hashtable();
                        settings.Add(setting_2);
                        Hashtable subject = new Hashtable();
                        setting_2["subject"] = subject;
                        subject["type"] = setting_1.subjectType;
                        subject["id"] = setting_1.idSubject;
                        // Here the extra id is copied as it is, so an empty Guid is sent rather
                        // than null.
                        subject["eid"] = setting_1.subjectExtraId;
                        subject["name"] = setting_1.subjectGroupName;
                        Guid idPrivilege = setting_1.idPrivilege;
                        string privilegeCode = privilege.code;
                        if (objectType >= 500 && privilegeCode.StartsWith("wo."))
                        {
                            int prefixEnd = privilegeCode.IndexOf(".", 3);
                            int pos = -1;
                            if (prefixEnd > 0)
                            {
                                pos = privilegeCode.IndexOf(".", prefixEnd + 1);
                            }
                            if (pos >= 0)
                            {
                                privilegeCode = privilegeCode.Remove(0, pos + 1);
                            }
                        }
                        setting_2["privilegeId"] = idPrivilege;
                        setting_2["privilegeCode"] = privilegeCode;
                        setting_2["canEdit"] = !setting_1.isHigherPrivilege;
                        setting_2["isDefault"] = setting_1.isDefault;
                        // Only this mode includes the raw "value", since rows are not filtered by
                        // a positive value here.
                        setting_2["value"] = setting_1.value;
                    }
                }
            }

            // "settings" is added only on success, next to result 1 and error 0.
            retval["settings"] = settings;
            return retval;
        }
        #endregion
    }
}
