/*
 * Handles two policy requests for the Service class. SetObjectPrivilege takes a client's list of
 * per-subject privilege settings for one object and turns it into a batch of stored-procedure
 * calls. It resolves the object type, loads that type's privilege catalogue, then validates and
 * expands the settings and fills in what nesting levels imply. It keeps some subject's
 * policy-editing rights in place, diffs the result against the stored rows, sends saves and
 * removals together and maps the returned codes to one error. GetObjectPublicAccessSettings reads
 * an object's public-access flag and password. Both reply through a Hashtable whose result 1 and
 * error 0 mean success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace WebClientPlugin
{
    partial class Service
    {
        /// <summary>
        /// Every exit writes result, error and errormsg into the returned table. Failures set
        /// result to 0 and return at once, so nothing is sent to the database until all lookups and
        /// validation have passed.
        /// </summary>
        public static Hashtable SetObjectPrivilege(Hashtable data)
        {
            var retdata = new Hashtable();
            retdata["result"] = 1;
            retdata["error"] = 0U;
            retdata["errormsg"] = "";

            // Collects every setting that will be compared with the stored state. It is filled
            // from the request and later grouped per subject.
            var subjectPrivileges = new List<CPolicyObjectPrivilegeSetting>();

            var s_moduleid = lanvaria.Objects.Utils.IsNullString(data["moduleid"], "");
            var s_login = lanvaria.Objects.Utils.IsNullString(data["userlogin"], "");
            var s_userid = lanvaria.Objects.Utils.IsNullGuid(data["userid"], Guid.Empty);

            // Both a login and a non-empty user id are required. The user id is later the acting
            // user on every save and removal, and the subject that may be given full rights.
            if (string.IsNullOrEmpty(s_login) || s_userid == Guid.Empty)
            {
                retdata["result"] = 0;
                retdata["error"] = 1002; /*bad request. userid is undefined*/
                retdata["errormsg"] = "undefined userid";
                return retdata;
            }

            // The same request value is read twice. When IsNullInt yields a negative number, its
            // -1 fallback, the raw value is used as an object code and resolved to a numeric type
            // through the module.
            var s_objecttype = lanvaria.Objects.Utils.IsNullInt(data["objecttype"], -1);
            var s_ident_Objecttype = lanvaria.Objects.Utils.IsNullString(data["objecttype"], "");
            var s_objectid = lanvaria.Objects.Utils.IsNullGuid(data["objectid"], Guid.Empty);

            var list_settings = data["settings"] as IList;

            string q;

            DataSet dt = null;


            // A non-negative numeric object type skips this database lookup entirely.
            if (s_objecttype < 0)
            {
                q = string.Format(@"
Declare @type int
exec WO_InstalledModules_GetPolicyObjectType 
    @modulecode = '{0}', 
    @objectcode='{1}', 
    @objecttype=@type OUTPUT
Select @type as type
", GetDbStr(s_moduleid), GetDbStr(s_ident_Objecttype));

                dt = null;
                WebClientPlugin.QueryToServer.ExecDbProcSelf(q, out dt);
                // The lookup counts as valid only if the first column is captioned "type" and at
                // least one row came back. Otherwise the request fails with 1122 and echoes the
                // module, numeric type and code.
                if (dt == null || dt.Tables.Count == 0 || dt.Tables[0].Columns.Count == 0 || dt.Tables[0].Columns[0].Caption.ToLower() != "type" || dt.Tables[0].Rows.Count <= 0)
                {
                    retdata["result"] = 0;
                    retdata["error"] = 1122; /*bad query. policy object type is not defined*/
                    retdata["errormsg"] = string.Format("object type is not defined or not correct {0}, {1}, {2}", s_moduleid, s_objecttype, s_ident_Objecttype);
                    return retdata;
                }

                // A NULL or non-numeric type from the procedure falls back to -1 and is reported
                // as a separate error, 1019.
                s_objecttype = lanvaria.Objects.Utils.IsNullInt(dt.Tables[0].Rows[0][0], -1);
                if (s_objecttype < 0)
                {
                    retdata["result"] = 0;
                    retdata["error"] = 1019; /*db error*/
                    retdata["errormsg"] = string.Format("db error: object type is not found [{0}:{1}]", s_moduleid, s_ident_Objecttype);
                    return retdata;

                }
            }

            q = string.Format(@"
exec dbo.A_Policy_ObjectPrivileges_GetAll
    @objecttype = {0}    
", s_objecttype);

            dt = null;
            WebClientPlugin.QueryToServer.ExecDbProcSelf(q, out dt);
            // An object type with no privileges is an error. Every later step needs at least one
            // catalogue entry to map codes, ids and levels.
            if (dt == null || dt.Tables.Count == 0 || dt.Tables[0].Columns.Count == 0 || dt.Tables[0].Columns[0].Caption.ToLower() != "id" || dt.Tables[0].Rows.Count <= 0)
            {
                retdata["result"] = 0;
                retdata["error"] = 1110; /*db error*/
                retdata["errormsg"] = string.Format("db error: privileges not found for objecttype {0}", s_objecttype);
                return retdata;
            }


            // Two lookups over the same catalogue entries: one by code for settings that name a
            // privilege by code, one by id for settings that give an id. A duplicate code or id
            // keeps the last row read.
            var objectPrivilegesByCodes = new Hashtable();
            var objectPrivilegesByIds = new Hashtable();

            // Despite their names, minLevelNesting ends up holding the highest levelNesting in the
            // catalogue and maxLevelNesting the lowest. With levels 0, 1 and 2, minLevelNesting
            // becomes 2 and maxLevelNesting becomes 0. They differ only when the catalogue has
            // more than one level.
            var minLevelNesting = Int32.MinValue;
            var maxLevelNesting = Int32.MaxValue;
            // Holds the id of the last catalogue row flagged as policy-modify, or stays empty when
            // no row has that flag.
            var hisPrivilegeId = Guid.Empty;

            var objectPrivileges = new List<CPolicyPrivilege>();


            for (int i = 0; i < dt.Tables[0].Rows.Count; i++)
            {
                var o = new CPolicyPrivilege();
                objectPrivileges.Add(o);

                // Columns are matched by lower-cased caption, not position. Unknown columns are
                // ignored, and missing ones leave the entry's defaults in place.
                for (int j = 0; j < dt.Tables[0].Columns.Count; j++)
                {
                    var c = dt.Tables[0].Rows[i][j];
                    if (c is System.DBNull)
                        c = null;

                    String key;
                    switch (key = dt.Tables[0].Columns[j].Caption.ToLower())
                    {
                        case "id":
                            o.id = lanvaria.Objects.Utils.IsNullGuid(c, Guid.Empty);
                            break;
                        case "knot":
                            o.knot = lanvaria.Objects.Utils.IsNullString(c, "");
                            break;
                        case "name":
                            o.name = lanvaria.Objects.Utils.IsNullString(c, "");
                            break;
                        case "code":
                            o.code = lanvaria.Objects.Utils.IsNullString(c, "");
                            break;
                        case "levelnesting":
                            o.levelNesting = lanvaria.Objects.Utils.IsNullInt(c, 0);
                            break;
                        case "ispolicymodify":
                            o.isPolicyModify = lanvaria.Objects.Utils.IsNullBool(c, false);
                            break;
                    }
                }
                objectPrivilegesByCodes[o.code] = o;
                objectPrivilegesByIds[o.id] = o;
                if (o.levelNesting > minLevelNesting)
                    minLevelNesting = o.levelNesting;
                if (o.levelNesting < maxLevelNesting)
                    maxLevelNesting = o.levelNesting;
                if (o.isPolicyModify)
                    hisPrivilegeId = o.id;
            }



            /* parse settings */
            var badRowsCount = 0;
            // Entries in the settings list that are not Hashtables are skipped silently. Each
            // remaining entry describes one subject, by type, id and extra id, and at most one
            // privilege.
            for (int i = 0; i < list_settings.Count; i++)
            {
                var st = list_settings[i] as Hashtable;
                if (st != null)
                {
                    var _subj = st["subject"] as Hashtable;

                    var e_setting = new CPolicyObjectPrivilegeSetting();
                    e_setting.subjectType = lanvaria.Objects.Utils.IsNullInt(_subj["type"], 0);
                    e_setting.idSubject = lanvaria.Objects.Utils.IsNullGuid(_subj["id"], Guid.Empty);
                    e_setting.subjectExtraId = lanvaria.Objects.Utils.IsNullGuid(_subj["eid"], Guid.Empty);

                    e_setting.idObject = s_objectid;
                    e_setting.idPrivilege = Guid.Empty;

                    var sset_privilegeCode = lanvaria.Objects.Utils.IsNullString(st["privilegeCode"], "");
                    var sset_privilegeId = lanvaria.Objects.Utils.IsNullGuid(st["privilegeId"], Guid.Empty);

                    // A setting with neither a privilege id nor a code means revoke everything.
                    // The subject gets one setting with value 0 for every privilege in the
                    // catalogue.
                    if (sset_privilegeId == Guid.Empty && string.IsNullOrEmpty(sset_privilegeCode))
                    {
                        e_setting.idPrivilege = sset_privilegeId;

                        for (int j = 0; j < objectPrivileges.Count; j++)
                        {
                            var op = objectPrivileges[j];

                            var subset = new CPolicyObjectPrivilegeSetting();
                            subset.subjectType = e_setting.subjectType;
                            subset.idSubject = e_setting.idSubject;
                            subset.subjectExtraId = e_setting.subjectExtraId;

                            subset.idObject = e_setting.idObject;

                            subset.value = 0;
                            subset.idPrivilege = op.id;
                            subjectPrivileges.Add(subset);
                        }
                        continue;
                    }


                    // A code is looked up first with the module prefix, then as given. With module
                    // "m" and code "read", "wo.m.o.read" is tried before "read".
                    if (sset_privilegeId == Guid.Empty)
                    {
                        var op = objectPrivilegesByCodes[string.Format("wo.{0}.o.{1}", s_moduleid, sset_privilegeCode)] as CPolicyPrivilege;
                        if (op == null)
                            op = objectPrivilegesByCodes[sset_privilegeCode] as CPolicyPrivilege;
                        if (op != null)
                            sset_privilegeId = op.id;
                    }
                    else
                    {
                        // A supplied id must belong to this object type's catalogue. Otherwise it
                        // is cleared so the row counts as bad below.
                        var op = objectPrivilegesByIds[sset_privilegeId] as CPolicyPrivilege;
                        if (op == null)
                        {
                            sset_privilegeId = Guid.Empty;
                        }
                    }


                    // A missing value means grant. Any true value is stored as 1, anything else as
                    // 0.
                    e_setting.value = lanvaria.Objects.Utils.IsNullBool(st["value"], true) ? 1 : 0;
                    e_setting.idPrivilege = sset_privilegeId;

                    if (sset_privilegeId == Guid.Empty)
                    {
                        badRowsCount++;
                    }
                    else
                        subjectPrivileges.Add(e_setting);


                }
            }

            // One unresolved privilege rejects the whole request before any database call, so a
            // partly valid list is never applied.
            if (badRowsCount > 0)
            {
                retdata["result"] = 0;
                retdata["error"] = 1020; /*bad query. same privilege code not found*/
                retdata["errormsg"] = "settings error. privileges not found";
                return retdata;
            }


            q = string.Format(@"
exec dbo.A_Policy_SubjectPrivileges_GetByObject
    @idobject = '{0}',
    @actionUserId = '{1}'
", s_objectid, s_userid);

            dt = null;
            WebClientPlugin.QueryToServer.ExecDbProcSelf(q, out dt);
            // Zero rows is accepted here, meaning no settings are stored yet. Only the shape of
            // the result, at least four columns with "subjtype" first, is checked.
            if (dt == null || dt.Tables.Count == 0 || dt.Tables[0].Columns.Count < 4 || dt.Tables[0].Columns[0].Caption.ToLower() != "subjtype")
            {
                retdata["result"] = 0;
                retdata["error"] = 1120; /*db error*/
                retdata["errormsg"] = "db query error getting current privileges";
                return retdata;
            }

            var currentPrivileges = new List<CPolicyObjectPrivilegeSetting>();

            for (int i = 0; i < dt.Tables[0].Rows.Count; i++)
            {
                var op = new CPolicyObjectPrivilegeSetting();
                // The stored rows carry no object id column, so the requested object id is copied
                // in. Later saves and removals then target the same object.
                op.idObject = s_objectid;
                currentPrivileges.Add(op);

                for (int j = 0; j < dt.Tables[0].Columns.Count; j++)
                {
                    var c = dt.Tables[0].Rows[i][j];
                    if (c is System.DBNull)
                        c = null;

                    String key;
                    switch (key = dt.Tables[0].Columns[j].Caption.ToLower())
                    {
                        case "subjtype":
                            op.subjectType = lanvaria.Objects.Utils.IsNullInt(c, 0);
                            break;
                        case "idsubject":
                            op.idSubject = lanvaria.Objects.Utils.IsNullGuid(c, Guid.Empty);
                            break;
                        case "subjprivilegeid":
                            op.subjectExtraId = lanvaria.Objects.Utils.IsNullGuid(c, Guid.Empty);
                            break;
                        case "idprivilege":
                            op.idPrivilege = lanvaria.Objects.Utils.IsNullGuid(c, Guid.Empty);
                            break;
                        case "value":
                            op.value = lanvaria.Objects.Utils.IsNullInt(c, 0);
                            break;
                        case "isdefault":
                            op.isDefault = lanvaria.Objects.Utils.IsNullBool(c, false);
                            break;
                        case "idcreator":
                            op.idCreator = lanvaria.Objects.Utils.IsNullGuid(c, Guid.Empty);
                            break;
                        case "ishigherprivilege":
                            op.isHigherPrivilege = lanvaria.Objects.Utils.IsNullBool(c, false);
                            break;
                        case "subjtypename":
                            op.subjectTypeName = lanvaria.Objects.Utils.IsNullString(c, "");
                            break;
                        case "subjprivilegename":
                            op.privilegeName = lanvaria.Objects.Utils.IsNullString(c, "");
                            break;
                        case "subjgroupname":
                            op.subjectGroupName = lanvaria.Objects.Utils.IsNullString(c, "");
                            break;
                        case "subjobjecttype":
                            op.subjectObjectType = lanvaria.Objects.Utils.IsNullInt(c, 0);
                            break;
                        case "subjobjecttypename":
                            op.subjectObjectTypeName = lanvaria.Objects.Utils.IsNullString(c, "");
                            break;
                        case "subjobjectname":
                            op.subjectObjectName = lanvaria.Objects.Utils.IsNullString(c, "");
                            break;

                    }
                }
            }

            // Both the stored and the requested settings are grouped per subject under a string
            // key. This lets one subject's old and new privilege lists be compared directly.
            var currentPrivilegesBySubject = PolicyUtils.GetObjectSettingsSubjectDictionary(currentPrivileges);
            var changedPrivilegesBySubject = PolicyUtils.GetObjectSettingsSubjectDictionary(subjectPrivileges);


            // The level rules apply only when the catalogue has more than one level. With a single
            // level each setting is taken exactly as requested.
            if (minLevelNesting != maxLevelNesting)
            {
                foreach (var pair in changedPrivilegesBySubject)
                {
                    // Becomes the highest level among this subject's granted settings, or stays -1
                    // if the subject grants nothing.
                    int maxAllowOfficerPrivilegeLevel = -1;

                    var privilegeSet = new Hashtable();

                    int gss_subjType = -1;
                    Guid gss_subjId = Guid.Empty;
                    Guid gss_subjExtraId = Guid.Empty;

                    for (int idx = 0; idx < pair.Value.Count; idx++)
                    {
                        var s = pair.Value[idx];
                        // The first setting of the group supplies the subject identity used for
                        // any settings added below, since all settings in a group belong to one
                        // subject.
                        if (gss_subjType < 0)
                        {
                            gss_subjType = s.subjectType;
                            gss_subjId = s.idSubject;
                            gss_subjExtraId = s.subjectExtraId;
                        }

                        var op = objectPrivilegesByIds[s.idPrivilege] as CPolicyPrivilege;
                        if (op == null)
                        {
                            // Settings whose privilege is not in the catalogue are dropped here.
                            // This guarantees the lookups in the next loop always find a catalogue
                            // entry.
                            pair.Value.RemoveAt(idx);
                            idx--;
                            continue;
                        }

                        // Records which privileges this subject already has a setting for, granted
                        // or not. The gap-filling loop below then skips those privileges.
                        privilegeSet[s.idPrivilege] = s;


                        if (s.value <= 0)
                            continue;

                        if (op.levelNesting > maxAllowOfficerPrivilegeLevel)
                            maxAllowOfficerPrivilegeLevel = op.levelNesting;
                    }

                    // Granting a level implies every lower level. With levels 0, 1 and 2 and a
                    // grant at level 2, explicit settings at levels 0 and 1 are forced to 1 even
                    // if they were sent as 0.
                    for (int idx = 0; idx < pair.Value.Count; idx++)
                    {
                        var s = pair.Value[idx];
                        var op = objectPrivilegesByIds[s.idPrivilege] as CPolicyPrivilege;
                        if (op.levelNesting < maxAllowOfficerPrivilegeLevel)
                            s.value = 1;
                    }

                    // Catalogue privileges the subject did not mention get a setting that follows
                    // the same rule: 1 below the highest granted level, 0 above it. Unmentioned
                    // privileges at that exact level get no setting. With no grant, the highest
                    // level is -1, so every unmentioned privilege above -1 gets 0.
                    for (int j = 0; j < objectPrivileges.Count; j++)
                    {
                        var p = objectPrivileges[j];
                        if (!privilegeSet.Contains(p.id) && p.levelNesting != maxAllowOfficerPrivilegeLevel)
                        {
                            var newval = (p.levelNesting < maxAllowOfficerPrivilegeLevel ? 1 : 0);

                            var e_setting = new CPolicyObjectPrivilegeSetting();

                            e_setting.idCreator = s_userid;
                            e_setting.idObject = s_objectid;

                            e_setting.idPrivilege = p.id;

                            e_setting.value = newval;

                            e_setting.subjectType = gss_subjType;
                            e_setting.idSubject = gss_subjId;
                            e_setting.subjectExtraId = gss_subjExtraId;

                            pair.Value.Add(e_setting);
                        }
                    }
                }
            }


            // Builds the key that the acting user would have as a subject of type 1 with no extra
            // id. This finds the user's own group among the changed settings.
            var currentUserHashCode = PolicyUtils.GetSubjectHashcode(new CPolicyObjectPrivilegeSetting()
            {
                idSubject = s_userid,
                subjectType = 1, /* is user type */
                subjectExtraId = Guid.Empty
            });

            List<CPolicyObjectPrivilegeSetting> currentUserSubjectSettings = null;
            {
                var alreadySetted = false;
                // Searches every subject, not only the acting user, for a grant of the
                // policy-modify privilege. When no privilege has that flag and the catalogue has
                // several levels, a grant at the lowest level value counts instead. Finding one
                // means some subject can still edit this object's policy.
                foreach (var pair in changedPrivilegesBySubject)
                {
                    var subjId = pair.Key as string;
                    var subjObject = pair.Value;

                    if (subjId.Equals(currentUserHashCode))
                    {
                        currentUserSubjectSettings = subjObject;
                    }

                    for (int j = 0; j < subjObject.Count; j++)
                    {
                        var e = subjObject[j];
                        if (e.value == 1)
                        {

                            var op = objectPrivilegesByIds[e.idPrivilege] as CPolicyPrivilege;
                            if (op != null)
                            {
                                if (op.isPolicyModify || (hisPrivilegeId == Guid.Empty && op.levelNesting == maxLevelNesting && maxLevelNesting != minLevelNesting))
                                {
                                    alreadySetted = true;
                                    break;
                                }
                            }
                        }
                    }
                    // Leaving early is harmless. The acting user's group is only needed when
                    // nothing was found, and in that case the loop has visited every subject.
                    if (alreadySetted)
                        break;
                }

                // If no subject would keep editing rights, the acting user is given full rights
                // through PolicyUtils. Their group is created first if missing, and the dictionary
                // is changed only after the enumeration has finished.
                if (!alreadySetted)
                {
                    if (currentUserSubjectSettings == null)
                    {
                        currentUserSubjectSettings = new List<CPolicyObjectPrivilegeSetting>();
                        changedPrivilegesBySubject[currentUserHashCode] = currentUserSubjectSettings;
                    }

                    PolicyUtils.EnableFullRightsForUser(s_objecttype, s_objectid, s_userid, objectPrivileges, currentUserSubjectSettings);
                }

            }



            var queryBuilder = new StringBuilder();
            {
                // Settings that exist in both states but with a different value are collected
                // here. They are appended after all settings for new privileges.
                var changesPrivilegesAllowSelf = new List<CPolicyObjectPrivilegeSetting>();
                var hasChanges = false;
                foreach (var pair in changedPrivilegesBySubject)
                {
                    var subjId = pair.Key as string;
                    var newsubjObject = pair.Value;



                    List<CPolicyObjectPrivilegeSetting> oldsubjObject = null;
                    if (currentPrivilegesBySubject.ContainsKey(subjId))
                        oldsubjObject = currentPrivilegesBySubject[subjId];

                    // A subject with no stored settings is new, so each of its settings becomes a
                    // save call.
                    if (oldsubjObject == null)
                    {
                        hasChanges = true;
                        for (int j = 0; j < newsubjObject.Count; j++)
                        {
                            queryBuilder.Append(internal_Policy_Setup_SaveSubjectPrivilege(s_userid, newsubjObject[j]));
                        }
                        continue;
                    }

                    // Settings are matched to stored rows by privilege id only. Unchanged values
                    // produce no call, and privileges with no stored row are saved straight away.
                    for (int j = 0; j < newsubjObject.Count; j++)
                    {
                        var v = newsubjObject[j];
                        var exvalue = false;
                        for (int k = 0; k < oldsubjObject.Count; k++)
                        {
                            var sk = oldsubjObject[k];
                            if (sk.idPrivilege == v.idPrivilege)
                            {
                                exvalue = true;
                                if (v.value != sk.value)
                                {
                                    changesPrivilegesAllowSelf.Add(v);
                                }
                                break;
                            }
                        }
                        if (!exvalue)
                        {
                            hasChanges = true;
                            queryBuilder.Append(internal_Policy_Setup_SaveSubjectPrivilege(s_userid, newsubjObject[j]));
                        }

                    }

                }

                hasChanges = hasChanges || changesPrivilegesAllowSelf.Count > 0;

                for (int j = 0; j < changesPrivilegesAllowSelf.Count; j++)
                {
                    queryBuilder.Append(internal_Policy_Setup_SaveSubjectPrivilege(s_userid, changesPrivilegesAllowSelf[j]));
                }

                // Every stored subject is compared with the requested state in the other
                // direction. A subject missing from the request loses all its stored settings, and
                // a privilege missing from its requested list loses that one row.
                foreach (var pair in currentPrivilegesBySubject)
                {
                    var subjId = pair.Key as string;
                    var oldsubjObject = pair.Value;

                    List<CPolicyObjectPrivilegeSetting> newsubjObject = null;
                    if (changedPrivilegesBySubject.ContainsKey(subjId))
                        newsubjObject = changedPrivilegesBySubject[subjId];

                    if (newsubjObject == null)
                    {
                        hasChanges = true;
                        for (int j = 0; j < oldsubjObject.Count; j++)
                        {
                            queryBuilder.Append(internal_Policy_Setup_RemoveSubjectPrivilege(s_userid, oldsubjObject[j]));
                        }
                        continue;
                    }


                    for (int j = 0; j < oldsubjObject.Count; j++)
                    {
                        var v = oldsubjObject[j];
                        var exvalue = false;
                        for (int k = 0; k < newsubjObject.Count; k++)
                        {
                            var sk = newsubjObject[k];
                            if (sk.idPrivilege == v.idPrivilege)
                            {
                                exvalue = true;
                                break;
                            }
                        }
                        if (!exvalue)
                        {
                            hasChanges = true;
                            queryBuilder.Append(internal_Policy_Setup_RemoveSubjectPrivilege(s_userid, v));
                        }

                    }
                }


                // When the diff finds nothing to save or remove, the call reports 1018 "not
                // modified" without touching the database.
                if (!hasChanges)
                {
                    retdata["result"] = 0;
                    retdata["error"] = 1018; /*заглушка*/
                    retdata["errormsg"] = "not modified";
                    return retdata;
                }


                // The cache update is appended last, so it runs after all saves and removals in
                // the same batch.
                queryBuilder.Append(@"
exec dbo.A_Policy_SubjectGroupCache_SetUpdate
");

                dt = null;
                // The whole batch runs as one call. It fails with 1121 if the call reports failure
                // or not even one result table with a row comes back.
                if (!WebClientPlugin.QueryToServer.ExecDbProcSelf(queryBuilder.ToString(), out dt) || dt == null || dt.Tables.Count == 0 || dt.Tables[0].Columns.Count <= 0 || dt.Tables[0].Rows.Count <= 0)
                {
                    retdata["result"] = 0;
                    retdata["error"] = 1121; /*db error*/
                    retdata["errormsg"] = "db query error save changed privileges. invalid result";
                    return retdata;
                }

                // The first cell of each result table is read as a status code, with NULL or
                // non-numeric cells counted as -1. The map counts how many tables returned each
                // code.
                var resultCodesCount = new Hashtable();
                for (int i = 0; i < dt.Tables.Count; i++)
                {
                    var resCode = dt.Tables[i].Rows[0][0];
                    if (resCode is System.DBNull)
                        resCode = null;
                    var resCodeInt = lanvaria.Objects.Utils.IsNullInt(resCode, -1);
                    resultCodesCount[resCodeInt] = lanvaria.Objects.Utils.IsNullInt(resultCodesCount[resCodeInt], 0) + 1;
                }

                // 0 - все ок
                int _all = dt.Tables.Count;
                int _ok = lanvaria.Objects.Utils.IsNullInt(resultCodesCount[0], 0);

                // -1 - плохое апдейтЯ

                int _bad = lanvaria.Objects.Utils.IsNullInt(resultCodesCount[-1], 0);

                // 100 - объект не найден
                int _object_not_found = lanvaria.Objects.Utils.IsNullInt(resultCodesCount[100], 0);

                // 101 - пользователь не определен
                int _user_not_found = lanvaria.Objects.Utils.IsNullInt(resultCodesCount[101], 0);

                // 102 - наборы привилегий, через которые настраиваются сами установки
                int _sets_denied = lanvaria.Objects.Utils.IsNullInt(resultCodesCount[102], 0);

                // 103 - наборы привилегий, через которые настраивается непосредственно одна, указанная, привилегия
                int _sets_owner_denied = lanvaria.Objects.Utils.IsNullInt(resultCodesCount[103], 0);

                // 104 - проверка смены привилегий не пройдена
                int _owner_any_check_fails = lanvaria.Objects.Utils.IsNullInt(resultCodesCount[104], 0);

                // Success only when every result table returned 0. The original table with result
                // 1 is then returned unchanged.
                if (_ok == _all)
                {
                    return retdata;
                }

                // The remaining checks run in a fixed priority. The first matching code decides
                // the error, even if other codes are also present.
                if (_bad > 0)
                {
                    retdata["result"] = 0;
                    retdata["error"] = 1105; /*db error*/
                    retdata["errormsg"] = "db query error save changed privileges. bad result";
                    return retdata;
                }

                if (_object_not_found > 0)
                {
                    retdata["result"] = 0;
                    retdata["error"] = 1021; /*object not found*/
                    retdata["errormsg"] = "db query error save changed privileges. object not found in policy tables";
                    return retdata;
                }

                if (_user_not_found > 0)
                {
                    retdata["result"] = 0;
                    retdata["error"] = 1002; /*bad request*/
                    retdata["errormsg"] = "db query error save changed privileges. user is not defined";
                    return retdata;
                }

                // For each denial kind, 1015 means some calls succeeded alongside the denials and
                // 1014 means none did.
                if (_sets_denied > 0)
                {
                    if (_ok > 0)
                    {
                        retdata["result"] = 0;
                        retdata["error"] = 1015;
                        retdata["errormsg"] = "db query error save changed privileges. some changes were denied by privilege set";
                        return retdata;
                    }

                    retdata["result"] = 0;
                    retdata["error"] = 1014;
                    retdata["errormsg"] = "db query error save changed privileges. all changes denied by privilege set";
                    return retdata;
                }

                if (_sets_owner_denied > 0)
                {
                    if (_ok > 0)
                    {
                        retdata["result"] = 0;
                        retdata["error"] = 1015;
                        retdata["errormsg"] = "db query error save changed privileges. some changes were denied by privilege set";
                        return retdata;
                    }

                    retdata["result"] = 0;
                    retdata["error"] = 1014;
                    retdata["errormsg"] = "db query error save changed privileges. all changes denied by privilege set";
                    return retdata;
                }

                if (_owner_any_check_fails > 0)
                {
                    if (_ok > 0)
                    {
                        retdata["result"] = 0;
                        retdata["error"] = 1015;
                        retdata["errormsg"] = "db query error save changed privileges. some changes aborted by checking access error";
                        return retdata;
                    }

                    retdata["result"] = 0;
                    retdata["error"] = 1014;
                    retdata["errormsg"] = "db query error save changed privileges. all changes aborted by checking access error";
                    return retdata;
                }

            }

            // Reached when codes other than 0 appear but none of the recognised failure codes do.
            // The call reports 1018 "not modified".
            retdata["result"] = 0;
            retdata["error"] = 1018; /*заглушка*/
            retdata["errormsg"] = "not modified";
            return retdata;
        }

        /// <summary>
        /// Formats one save call. An empty subject id or extra id becomes SQL NULL instead of a
        /// quoted GUID, and isDefault is written as 1 or 0. The acting user id goes in as the
        /// action user.
        /// </summary>
        private static string internal_Policy_Setup_SaveSubjectPrivilege(Guid userid, CPolicyObjectPrivilegeSetting ps)
        {
            return string.Format(@"
exec dbo.A_Policy_SubjectPrivileges_Save
    @idObject='{0}',
    @idPrivilege='{1}',
    @subjType={2},
    @idSubject={3},
    @subjExtraId={4},
    @value={5},
    @default={6},
    @actionUserId='{7}'
", ps.idObject, ps.idPrivilege, ps.subjectType, ps.idSubject == Guid.Empty ? ("NULL") : (string.Format("'{0}'", ps.idSubject)), ps.subjectExtraId == Guid.Empty ? ("NULL") : (string.Format("'{0}'", ps.subjectExtraId)), ps.value, ps.isDefault ? 1 : 0, userid);
        }

        /// <summary>
        /// Formats one removal call. It identifies the row by object, privilege and subject the
        /// same way as the save call, with empty GUIDs written as NULL.
        /// </summary>
        private static string internal_Policy_Setup_RemoveSubjectPrivilege(Guid userid, CPolicyObjectPrivilegeSetting ps)
        {
            return string.Format(@"
exec dbo.A_Policy_SubjectPrivileges_Remove
    @idObject='{0}',
    @idPrivilege='{1}',
    @subjType={2},
    @idSubject={3},
    @subjExtraId={4},    
    @actionUserId='{5}'
", ps.idObject, ps.idPrivilege, ps.subjectType, ps.idSubject == Guid.Empty ? ("NULL") : (string.Format("'{0}'", ps.idSubject)), ps.subjectExtraId == Guid.Empty ? ("NULL") : (string.Format("'{0}'", ps.subjectExtraId)), userid);
        }



        public static Hashtable GetObjectPublicAccessSettings(Hashtable data)
        {
            var retdata = new Hashtable();
            retdata["result"] = 1;
            retdata["error"] = 0U;
            retdata["errormsg"] = "";


            var s_objectid = lanvaria.Objects.Utils.IsNullGuid(data["objectid"], Guid.Empty);

            DataSet dt = null;

            string q;

            q = string.Format(@"
exec dbo.A_Policy_Objects_PublicAccess_Get
    @idobject='{0}'    
", s_objectid);



            dt = null;
            WebClientPlugin.QueryToServer.ExecDbProcSelf(q, out dt);
            // A result with fewer than four columns, or with a first column other than "id", is a
            // malformed reply (1105). A well-formed reply with no rows means the object does not
            // exist (1021).
            if (dt == null || dt.Tables.Count == 0 || dt.Tables[0].Columns.Count < 4 || dt.Tables[0].Columns[0].Caption.ToLower() != "id")
            {
                retdata["result"] = 0;
                retdata["error"] = 1105; /*bad query. invalid result data*/
                retdata["errormsg"] = "exec db error. Invalid result data";
                return retdata;
            }
            if (dt.Tables[0].Rows.Count < 1)
            {
                retdata["result"] = 0;
                retdata["error"] = 1021; /*bad query. object not found*/
                retdata["errormsg"] = "object not found";
                return retdata;
            }



            var v_publicAccess = false;
            var v_publicPass = "";

            // Only the first row is read. The id and type columns are accepted but ignored, and
            // the public-access flag defaults to false.
            for (int j = 0; j < dt.Tables[0].Columns.Count; j++)
            {
                var c = dt.Tables[0].Rows[0][j];
                if (c is System.DBNull)
                    c = null;

                switch (dt.Tables[0].Columns[j].Caption.ToLower())
                {
                    case "id":
                        break;
                    case "type":
                        break;
                    case "publicaccess":
                        v_publicAccess = lanvaria.Objects.Utils.IsNullBool(c, false);
                        break;
                    case "publicpass":
                        // A newly generated GUID string is passed as the fallback for the password
                        // column.
                        v_publicPass = lanvaria.Objects.Utils.IsNullStringStrict(c, Guid.NewGuid().ToString());
                        break;

                }
            }

            retdata["publicAccess"] = v_publicAccess;
            retdata["password"] = v_publicPass;

            return retdata;
        }
    }
}
