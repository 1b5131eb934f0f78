/*
 * Shows and edits the access settings of one object as a grid with one row per subject and one
 * access level per row. SetupObject records the object, and Prepare loads its subjects, privileges
 * and stored per-privilege settings through galriTra.ClientStatic.CP. PrepareWorkset folds those
 * settings into GridRow objects in m_WorkSettings, and the grid edits those objects directly.
 * SaveSettings expands the rows back through PrepareResult into one setting per privilege per
 * subject. It sends them only when they differ from m_LoadedSettings. Rows flagged default or
 * higher-privilege are drawn gray and cannot be deleted, and their subject cannot be changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;

namespace galriTra.Controls
{
    public class PolicyPage : System.Windows.Forms.UserControl, IClientControl
    {
        #region Переменные
        /// <summary>
        /// Prefix for every Lang.Get key on this page. Each call appends a suffix and passes a
        /// Russian fallback text.
        /// </summary>
        private string m_LangPref = "cli.controls.policy.";
        /// <summary>
        /// Set in SetLanguage and shown in lblHeader at construction. Callers can read it and pass
        /// it back to SetHeader.
        /// </summary>
        public string m_TxtHeaderLarge = "";
        public string m_TxtHeaderSmall = "";

        private EColorGroup m_ColorGroup = EColorGroup.cgAdmin;
        private Guid m_ObjectId = Guid.Empty;
        private int m_ObjectType = 0;
        private bool m_ObjectJustCreated = false;
        private bool m_ObjectLoaded = false;
        /// <summary>
        /// Holds Environment.TickCount (cast to uint) after a load. SaveSettings sets it back to 0.
        /// </summary>
        private uint m_LoadTick = 0;
        /// <summary>
        /// While true, SetupObject ignores a repeat call for the same object and type. SetUpdate
        /// clears it to force one reload, and Prepare sets it again.
        /// </summary>
        private bool m_SkipUpdate = true;
        private List<lanvaria.Objects.CPolicySubjectGroup> m_Subjects;
        private List<lanvaria.Objects.CPolicyPrivilege> m_Privileges;
        /// <summary>
        /// Synthetic level-0 privilege with an empty id. It is the first combobox item and the
        /// level PrepareWorkset falls back to when no level is granted.
        /// </summary>
        private lanvaria.Objects.CPolicyPrivilege m_NonePrivilege;
        /// <summary>
        /// Baseline for change detection in SaveSettings. It is replaced by the sent list after a
        /// successful save.
        /// </summary>
        private List<lanvaria.Objects.CPolicyObjectPrivilegeSetting> m_LoadedSettings;
        /// <summary>
        /// Data source of the grid. While null, SaveSettings has nothing to save and returns true.
        /// </summary>
        private List<GridRow> m_WorkSettings;
        /// <summary>
        /// Starts true to match the enabled controls from the designer. The setter touches the
        /// controls only when the value changes.
        /// </summary>
        private bool m_EditMode = true;
        /// <summary>
        /// Created on the first subject-button press and reused afterwards.
        /// </summary>
        private SubjectPopupForm m_SubjectPopup;

        #region Элементы контрола
        private OGrid2.CDataColumn colSubjectName;
		private OGrid2.CDataColumn colSubjectType;
        private OGrid2.CDataColumn colPrivilege;
        private OGrid2.CDataColumn colPriority;
        private ORepositoryItemComboBox PrivilegeEdit;
        private ORepositoryItemButtonEdit SubjectEdit;
        private lanvariaLabel lblHeader;
        private lanvariaGridUI Grid;
        private lanvariaButton BtnAdd;
        private lanvariaButton BtnDel;
        private System.ComponentModel.IContainer components;
        #endregion
        #endregion

        /// <summary>
        /// Uses the admin color group when none is given.
        /// </summary>
        public PolicyPage() : this(EColorGroup.cgAdmin)
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PolicyPage(EColorGroup cg)
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it attaches columns and handlers to the
            // Grid created there.
            InitializeGridControl();

            // Runs after InitializeGridControl, because it sets captions on the columns created
            // there.
            SetLanguage();
            m_ColorGroup = cg;
            // Applies the constructor's group over the cgOffice values set by the designer.
            SetColors();
        }

        private void SetLanguage()
        {
            BtnAdd.Text = lanvaria.Objects.Lang.Get(m_LangPref + "add", "Добавить");
            BtnDel.Text = lanvaria.Objects.Lang.Get(m_LangPref + "delete", "Удалить");
            colSubjectName.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "subjectname", "Группа");
            colSubjectType.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "subjecttype", "Тип");
            colPrivilege.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "level", "Уровень доступа");
            m_TxtHeaderLarge = lanvaria.Objects.Lang.Get(m_LangPref + "tableheader", "Список пользователей с определенными правами доступа:");
            m_TxtHeaderSmall = lanvaria.Objects.Lang.Get(m_LangPref + "tableheadersmall", "Права доступа:");

            lblHeader.Text = m_TxtHeaderLarge;
        }

        /// <summary>
        /// Установить цветовую группу - для контрола и для всех дочерних объектов
        /// </summary>
        public EColorGroup ColorGroup
        {
            get
            {
                return m_ColorGroup;
            }
            set
            {
                m_ColorGroup = value;
                SetColors();
            }
        }
        private void SetColors()
        {
            Grid.ColorGroup = m_ColorGroup;

            // The designer sets UseColorGroup to false for both buttons; here it is switched on
            // along with the group.
            BtnAdd.UseColorGroup = true;
            BtnAdd.ColorGroup = m_ColorGroup;
            BtnDel.UseColorGroup = true;
            BtnDel.ColorGroup = m_ColorGroup;
        }

        /// <summary>
        /// Builds the column editors and columns in code rather than in the designer, and hooks up
        /// the grid events that enforce the row rules.
        /// </summary>
        private void InitializeGridControl()
        {
            SubjectEdit = new ORepositoryItemButtonEdit();
            SubjectEdit.Name = "SubjectEdit";
            // The subject cell cannot be typed into. A subject is chosen only through the button
            // popup handled by SubjectEdit_ButtonPressed.
            SubjectEdit.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            SubjectEdit.ButtonPressed += new ButtonPressedEventHandler(SubjectEdit_ButtonPressed);
            // Its items are filled in LoadPrivileges each time an object is loaded.
            PrivilegeEdit = new ORepositoryItemComboBox();
            
            colSubjectName = new OGrid2.CDataColumn();
            colSubjectName.Caption = "";
            // Field names bind the columns to GridRow members of the same name.
            colSubjectName.FieldName = "SubjectName";
            colSubjectName.ColumnEdit = SubjectEdit;
            colSubjectName.Width = 100;

			colSubjectType = new OGrid2.CDataColumn();
            colSubjectType.Caption = "";
            colSubjectType.FieldName = "SubjectTypeName";
            colSubjectType.Width = 50;

			colPrivilege = new OGrid2.CDataColumn();
            colPrivilege.Caption = "";
            colPrivilege.FieldName = "Privilege";
            colPrivilege.ColumnEdit = PrivilegeEdit;
            colPrivilege.Width = 100;

            colPriority = new OGrid2.CDataColumn();
            colPriority.Caption = "";
            colPriority.FieldName = "Priority";
            // Bound but hidden.
            colPriority.Visible = false;

            Grid.LostFocus += new EventHandler(Grid_LostFocus);
            Grid.CustomDrawCell += new OGrid2.CustomDrawHandler(Grid_CustomDrawCell);
            Grid.ShowingEditor += new System.ComponentModel.CancelEventHandler(Grid_ShowingEditor);
            Grid.FocusedRowChanged += new OGrid2.FocusedRowChangedEventHandler(Grid_SelectedIndexChanged);
            // Overrides the designer's AllowSort = true. Row order comes only from
            // m_WorkSettings.Sort in PrepareWorkset.
            Grid.AllowSort = false;
            Grid.Columns = new OGrid2.CDataColumn[]
            {
                colSubjectName, 
                colSubjectType, 
                colPrivilege,
                colPriority
            };
        }
        /// <summary>
        /// Enables BtnDel only for a valid focused row that is neither default nor
        /// higher-privilege, the same checks BtnDel_Click repeats before deleting.
        /// </summary>
        private void Grid_SelectedIndexChanged(object sender, OGrid2.FocusedRowChangedEventArgs e)
        {
            if (!Grid.IsValidRowHandle(e.FocusedRowHandle))
            {
                BtnDel.Enabled = false;
                return;
            }
            GridRow FocusedRow = Grid.GetRow(e.FocusedRowHandle) as GridRow;
            if (FocusedRow == null)
            {
                BtnDel.Enabled = false;
                return;
            }
            if (FocusedRow.isDefault || FocusedRow.isHigherPrivilege)
            {
                BtnDel.Enabled = false;
                return;
            }
            BtnDel.Enabled = true;
        }
        /// <summary>
        /// Cancels every edit on a higher-privilege row. On a default row it cancels only the
        /// subject column, so that row's privilege can still be changed.
        /// </summary>
        private void Grid_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
        {
            int FocusedRowHandle = Grid.FocusedRowHandle;
            if (!Grid.IsValidRowHandle(FocusedRowHandle))
            {
                return;
            }

            GridRow FocusedRow = Grid.GetRow(FocusedRowHandle) as GridRow;
            if (FocusedRow == null)
            {
                return;
            }
            if (FocusedRow.isHigherPrivilege)
            {
                e.Cancel = true;
            }
            if (Grid.FocusedColumn == colSubjectName && FocusedRow.isDefault)
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Matches the look to the editing rules: the type column is always gray, higher-privilege
        /// rows are gray in every column, and default rows gray only the subject name.
        /// </summary>
        private void Grid_CustomDrawCell(object sender, OGrid2.CustomDrawEventArgs e)
        {
            GridRow FocusedRow = Grid.GetRow(e.RowHandle) as GridRow;
            if (FocusedRow == null)
            {
                return;
            }
            if (e.Column == colSubjectType)
            {
                e.Appearance.ForeColor = Color.Gray;
                return;
            }
            if (FocusedRow.isHigherPrivilege)
            {
                e.Appearance.ForeColor = Color.Gray;
                return;
            }
            if (FocusedRow.isDefault && e.Column == colSubjectName)
            {
                e.Appearance.ForeColor = Color.Gray;
            }
        }

        /// <summary>
        /// Makes the next SetupObject reload even if it names the same object and type.
        /// </summary>
        public void SetUpdate()
        {
            m_SkipUpdate = false;
        }
        /// <summary>
        /// Write-only. It enables or disables both buttons and the grid together.
        /// </summary>
        public bool EditMode
        {
            set {
                if (m_EditMode != value)
                {
                    m_EditMode = value;
                    BtnAdd.Enabled = value;
                    BtnDel.Enabled = value;
                    Grid.Enabled = value;
                }
            }
        }
        /// <summary>
        /// Настроить контрол на работу с определенным объектом
        /// </summary>
        public void SetupObject(Guid objectid, int objecttype, bool isjustcreated)
        {
            // A repeat call for the same object and type is ignored while m_SkipUpdate holds, and
            // isjustcreated is then not recorded.
            if (m_ObjectId == objectid && m_ObjectType == objecttype && m_SkipUpdate)
            {
                return;
            }
            m_ObjectId = objectid;
            m_ObjectType = objecttype;
            m_ObjectJustCreated = isjustcreated;
            // Clearing the flag lets Prepare run again.
            m_ObjectLoaded = false;
            // Drops the old list, so PrepareWorkset allocates a new one rather than clearing the
            // list the grid is still bound to.
            m_WorkSettings = null;

            Prepare();
        }
        /// <summary>
        /// Loads at most once per object. The order matters: PrepareWorkset reads m_Subjects, and
        /// both the just-created branch and PrepareWorkset read m_Privileges and m_NonePrivilege
        /// set by LoadPrivileges.
        /// </summary>
        public void Prepare()
        {
            if (m_ObjectLoaded)
            {
                return ;
            }

            LoadSubjects();
            LoadPrivileges();
            LoadObjectSettings();

            m_ObjectLoaded = true;
            m_LoadTick = (uint)Environment.TickCount;

            // Re-arms the guard in SetupObject after any completed load.
            m_SkipUpdate = true;
        }
        /// <summary>
        /// Returns true when nothing is loaded, nothing changed, or the server accepted the
        /// settings. Returns false after showing a warning when the server call fails.
        /// </summary>
        public bool SaveSettings()
        {
            if (m_WorkSettings == null)
            {
                return true;
            }
            m_LoadTick = 0;
            // Rebuilds the full per-privilege list from the grid rows, so it can be compared item
            // by item with the loaded settings.
            List<lanvaria.Objects.CPolicyObjectPrivilegeSetting> ResultSettings = PrepareResult();

            bool IsModified = false;

            // A count mismatch is enough to count as modified. Loaded settings for unknown
            // subjects or privileges never reach the grid, so their presence alone also makes the
            // counts differ.
            if (ResultSettings.Count != m_LoadedSettings.Count)
            {
                IsModified = true;
            }
            else
            {
                // Groups the old and new settings by subject key, so each subject can be compared
                // as a set.
                Hashtable OldHt = new Hashtable();
                for (int i = 0; i < m_LoadedSettings.Count; i++)
                {
                    lanvaria.Objects.CPolicyObjectPrivilegeSetting item = m_LoadedSettings[i];
                    string key = GetSubjectHashcode(item);
                    List<lanvaria.Objects.CPolicyObjectPrivilegeSetting> l = OldHt[key] as List<lanvaria.Objects.CPolicyObjectPrivilegeSetting>;
                    if (l == null)
                    {
                        l = new List<lanvaria.Objects.CPolicyObjectPrivilegeSetting>();
                        OldHt[key] = l;
                    }
                    l.Add(item);
                }
                Hashtable NewHt = new Hashtable();
                for (int i = 0; i < ResultSettings.Count; i++)
                {
                    lanvaria.Objects.CPolicyObjectPrivilegeSetting item = ResultSettings[i];
                    string key = GetSubjectHashcode(item);
                    List<lanvaria.Objects.CPolicyObjectPrivilegeSetting> l = NewHt[key] as List<lanvaria.Objects.CPolicyObjectPrivilegeSetting>;
                    if (l == null)
                    {
                        l = new List<lanvaria.Objects.CPolicyObjectPrivilegeSetting>();
                        NewHt[key] = l;
                    }
                    l.Add(item);
                }
                // A different number of subjects means a subject was added or removed.
                if (NewHt.Count != OldHt.Count)
                {
                    IsModified = true;
                }
                else
                {
                    // Each new setting of a subject must find an old one with the same idPrivilege
                    // and value. Other fields are not compared. For example, old (A,1),(B,0)
                    // against new (B,0),(A,1) counts as unchanged.
                    foreach (DictionaryEntry de in NewHt)
                    {
                        string key = de.Key as string;
                        List<lanvaria.Objects.CPolicyObjectPrivilegeSetting> newsets = de.Value as List<lanvaria.Objects.CPolicyObjectPrivilegeSetting>;
                        List<lanvaria.Objects.CPolicyObjectPrivilegeSetting> oldsets = OldHt[key] as List<lanvaria.Objects.CPolicyObjectPrivilegeSetting>;
                        if (oldsets == null || oldsets.Count != newsets.Count)
                        {
                            IsModified = true;
                            break;
                        }
                        for (int i = 0; i < newsets.Count; i++)
                        {
                            bool found = false;
                            for (int j = 0; j < oldsets.Count; j++)
                            {
                                if (oldsets[j].idPrivilege == newsets[i].idPrivilege && oldsets[j].value == newsets[i].value)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                IsModified = true;
                                break;
                            }
                        }
                        if (IsModified)
                        {
                            break;
                        }
                    }
                }
            }

            // After a successful save, m_LoadedSettings becomes what was sent, so a later call
            // compares against the saved state.
            if (IsModified)
            {
                // Sends the complete list for the object, not only the changed entries.
                bool Done = galriTra.ClientStatic.CP.Admin_Policy_SaveObjectSettings(m_ObjectId, ResultSettings);
                if (!Done)
                {
                    // Fallback text used when the language table has no entry for the key.
                    string txt = "Изменения некоторых настроек прав доступа не были сохранены";
                    txt = lanvaria.Objects.Lang.Get(m_LangPref + "notify.errorsave", txt);
                    galriTra.ClientStatic.Notify.ShowWarning(txt);
                    return false;
                }
                m_LoadedSettings = ResultSettings;
            }

            return true;
        }

        /// <summary>
        /// An empty text hides the label and moves the grid and buttons up 16 px. In both branches
        /// the grid height is Height − 40, so a 436 px control gives a 396 px grid, the designer
        /// size.
        /// </summary>
        public void SetHeader(string text)
        {
            lblHeader.Text = text;
            if (text == "")
            {
                lblHeader.Visible = false;
                Grid.Top = 16;
                Grid.Height = this.Height - 32 - 8;
                BtnAdd.Top = 16;
                BtnDel.Top = 48;
            }
            else
            {
                lblHeader.Visible = true;
                Grid.Top = 32;
                Grid.Height = this.Height - 32 - 8;
                BtnAdd.Top = 32;
                BtnDel.Top = 64;
            }
        }

        private void LoadSubjects()
        {
            // Subjects that can hold rights on this object type. PrepareWorkset uses them to
            // filter settings and name the rows.
            m_Subjects = galriTra.ClientStatic.CP.Admin_Policy_LoadSubjects(m_ObjectType);
        }
        private void LoadPrivileges()
        {
            m_Privileges = galriTra.ClientStatic.CP.Admin_Policy_LoadPrivileges(m_ObjectType);
            // List.Sort() uses the default comparer of CPolicyPrivilege, so the combobox lists
            // privileges in that order after the none entry.
            m_Privileges.Sort();

            // Загрузить в combobox
            PrivilegeEdit.Properties.Items.Clear();

            // Recreated on every load, so the instance in grid rows and combobox items belongs to
            // the current object type.
            m_NonePrivilege = new lanvaria.Objects.CPolicyPrivilege();
            m_NonePrivilege.id = Guid.Empty;
            m_NonePrivilege.levelNesting = 0;
            m_NonePrivilege.name = lanvaria.Objects.Lang.Get(m_LangPref + "accessdenied", "Нет доступа");
            m_NonePrivilege.objectType = m_ObjectType;
            PrivilegeEdit.Properties.Items.Add(m_NonePrivilege);
            for (int i = 0; i < m_Privileges.Count; i++)
            {
                PrivilegeEdit.Properties.Items.Add(m_Privileges[i]);
            }
        }
        private void LoadObjectSettings()
        {
            // For a new object nothing is read from the server. The current user gets value 1 for
            // every loaded privilege with subject type 1, and the basic privileges' default
            // entries are added with isDefault set.
            if (m_ObjectJustCreated)
            {
                // Сбросить заданные по умолчанию настроки прав и принадлежности
                List<lanvaria.Objects.CPolicyPrivilege> Prs = lanvaria.Objects.PolicyConstants.GetBasicPrivileges_ByObjectType(m_ObjectType);

                lanvaria.Objects.CPolicyObjectPrivilegeSetting NewSetting = null;
                m_LoadedSettings = new List<lanvaria.Objects.CPolicyObjectPrivilegeSetting>();
                for (int i = 0; i < m_Privileges.Count; i++)
                {
                    lanvaria.Objects.CPolicyPrivilege curpriv = m_Privileges[i];
                    NewSetting = new lanvaria.Objects.CPolicyObjectPrivilegeSetting();
                    NewSetting.idObject = m_ObjectId;
                    NewSetting.idCreator = Guid.Empty;
                    NewSetting.idPrivilege = curpriv.id;
                    NewSetting.isDefault = false;
                    NewSetting.isHigherPrivilege = false;
                    NewSetting.subjectType = 1;
                    NewSetting.idSubject = galriTra.ClientStatic.User.ID;
                    NewSetting.subjectExtraId = Guid.Empty;
                    NewSetting.value = 1;
                    m_LoadedSettings.Add(NewSetting);
                }

                // These ids come from PolicyConstants, not from m_Privileges. PrepareWorkset drops
                // any whose privilege id was not loaded.
                for (int i = 0; i < Prs.Count; i++)
                {
                    lanvaria.Objects.CPolicyPrivilege p = Prs[i];
                    if (p.defaults != null)
                    {
                        for (int j = 0; j < p.defaults.Count; j++)
                        {
                            lanvaria.Objects.CPolicyPrivilegeDefault d = p.defaults[j];
                            NewSetting = new lanvaria.Objects.CPolicyObjectPrivilegeSetting();
                            NewSetting.idObject = m_ObjectId;
                            NewSetting.idCreator = Guid.Empty;
                            NewSetting.idPrivilege = p.id;
                            NewSetting.isDefault = true;
                            NewSetting.isHigherPrivilege = false;
                            NewSetting.subjectType = d.subjectType;
                            NewSetting.idSubject = d.idSubject;
                            NewSetting.subjectExtraId = d.subjectExtraId;
                            NewSetting.value = d.value;
                            m_LoadedSettings.Add(NewSetting);
                        }
                    }
                }
            }
            else
	        {
                m_LoadedSettings = galriTra.ClientStatic.CP.Admin_Policy_LoadObjectSettings(m_ObjectId);
            }

            // Runs in both branches, so the grid is always rebuilt from m_LoadedSettings.
            PrepareWorkset();
        }
        /// <summary>
        /// Subject key in the form "type;id;extra". All three overloads use the same format, so
        /// settings, subject groups and grid rows for one subject produce equal keys. For example,
        /// type 2 with an empty extra id ends in ";00000000-0000-0000-0000-000000000000".
        /// </summary>
        private string GetSubjectHashcode(lanvaria.Objects.CPolicyObjectPrivilegeSetting ps)
        {
            return string.Format("{0};{1};{2}", ps.subjectType, ps.idSubject, ps.subjectExtraId);
        }
        private string GetSubjectHashcode(lanvaria.Objects.CPolicySubjectGroup sg)
        {
            return string.Format("{0};{1};{2}", sg.subjectType, sg.subjectId, sg.subjectExtraId);
        }
        private string GetSubjectHashcode(GridRow row)
        {
            return string.Format("{0};{1};{2}", row.subjectType, row.idSubject, row.subjectExtraId);
        }
        /// <summary>
        /// Turns per-privilege settings into one GridRow per subject. The row's privilege is the
        /// highest level reached by consecutive granted levels, counted from the lowest.
        /// </summary>
        private void PrepareWorkset()
        {
            List<int> levelList = new List<int>();
            Hashtable privilegeLevelHT = new Hashtable();
            Hashtable privilegeIdHT = new Hashtable();
            for (int i = 0; i < m_Privileges.Count; i++)
            {
                lanvaria.Objects.CPolicyPrivilege p = m_Privileges[i];
                levelList.Add(p.levelNesting);
                // When two privileges share a levelNesting, the later one in the sorted list is
                // the one shown for that level.
                privilegeLevelHT[p.levelNesting] = p;
                privilegeIdHT[p.id] = p;
            }
            // Level 0 always maps to the none entry, even if a loaded privilege has level 0.
            privilegeLevelHT[0] = m_NonePrivilege;
            levelList.Sort();
            Hashtable subjectTypesHT = new Hashtable();
            for (int i = 0; i < m_Subjects.Count; i++)
            {
                lanvaria.Objects.CPolicySubjectGroup p = m_Subjects[i];
                subjectTypesHT[GetSubjectHashcode(p)] = p;
            }
            Hashtable subjectPrivilegeHT = new Hashtable();
            for (int i = 0; i < m_LoadedSettings.Count; i++)
            {
                lanvaria.Objects.CPolicyObjectPrivilegeSetting ops = m_LoadedSettings[i];
                string key = GetSubjectHashcode(ops);
                // Settings for subjects not in m_Subjects, or for privileges not in m_Privileges,
                // are left out of the grid.
                if (subjectTypesHT.Contains(key) && privilegeIdHT.Contains(ops.idPrivilege))
                {
                    List<lanvaria.Objects.CPolicyObjectPrivilegeSetting> l = subjectPrivilegeHT[key] as List<lanvaria.Objects.CPolicyObjectPrivilegeSetting>;
                    if (l == null)
                    {
                        l = new List<lanvaria.Objects.CPolicyObjectPrivilegeSetting>();
                        subjectPrivilegeHT[key] = l;
                    }
                    l.Add(ops);
                }
            }

            if (m_WorkSettings == null)
            {
                m_WorkSettings = new List<GridRow>();
            }
            else
            {
                m_WorkSettings.Clear();
            }

            // Циклически просмотреть подгруппы - по количеству полученных настроек.
            foreach (DictionaryEntry de in subjectPrivilegeHT)
            {
                string hashcode = de.Key as string; 
                List<lanvaria.Objects.CPolicyObjectPrivilegeSetting> ops_list = de.Value as List<lanvaria.Objects.CPolicyObjectPrivilegeSetting>;
                lanvaria.Objects.CPolicyObjectPrivilegeSetting ops = null;
                int maxlevel = -1;
                bool isdefault = false;
                bool ishigherpriv = false;
                Hashtable lht_good = new Hashtable();
                Hashtable lht_bad = new Hashtable();
                for (int i = 0; i < ops_list.Count; i++)
                {
                    lanvaria.Objects.CPolicyObjectPrivilegeSetting s = ops_list[i];
                    lanvaria.Objects.CPolicyPrivilege pr = privilegeIdHT[s.idPrivilege] as lanvaria.Objects.CPolicyPrivilege;
                    if (pr != null)
                    {
                        // Взять ops первый подходящий
                        if (ops == null)
                        {
                            // The first known setting supplies the subject identity for the row.
                            ops = s;
                        }

                        // Взять признак "по умолчанию" если он есть:
                        if (s.isDefault)
                        {
                            // One default or higher-privilege setting is enough to flag the whole
                            // row.
                            isdefault = true;
                        }
                        // Взять признак "есть права более высокого уровня" если он есть:
                        if (s.isHigherPrivilege)
                        {
                            ishigherpriv = true;
                        }

                        // Определить доступ - в зависимости от значения (плохое, хорошее)
                        // Искать максимально соответствущий уровень доступа
                        if (s.value > 0)
                        {
                            // Records the levels granted with a positive value.
                            lht_good[pr.levelNesting] = s.idPrivilege;
                        }
                        else
                        {
                            lht_bad[pr.levelNesting] = s.idPrivilege;
                        }
                    }
                }

                if (ops != null)
                {
                    // Walks the sorted levels and stops at the first one not granted. With levels
                    // 1,2,3 and grants at 1 and 3, maxlevel is 1. With no grant at level 1, it
                    // stays 0, the none entry.
                    maxlevel = 0;
                    for (int i = 0; i < levelList.Count; i++)
                    {
                        if (!lht_good.Contains(levelList[i]))
                        {
                            break;
                        }
                        maxlevel = levelList[i];
                    }

                    // Never null here, because keys without a subject group were filtered out
                    // above.
                    lanvaria.Objects.CPolicySubjectGroup sg = subjectTypesHT[hashcode] as lanvaria.Objects.CPolicySubjectGroup;

                    // Добавить в рабочий набор
                    GridRow newRow = new GridRow();
                    newRow.idSubject = ops.idSubject;
                    newRow.subjectType = ops.subjectType;
                    newRow.subjectExtraId = ops.subjectExtraId;
                    newRow.subjectTypePriority = sg.priority;
                    newRow.SubjectName = sg.name;
                    newRow.isDefault = isdefault;
                    newRow.isHigherPrivilege = ishigherpriv;
                    // Looks the privilege up by level, so level 0 yields m_NonePrivilege.
                    newRow.Privilege = privilegeLevelHT[maxlevel] as lanvaria.Objects.CPolicyPrivilege;
                    m_WorkSettings.Add(newRow);
                }
            }

            // Uses GridRow's own ordering. The grid itself does not sort.
            m_WorkSettings.Sort();
            Grid.DataSource = m_WorkSettings;
        }
        /// <summary>
        /// Groups rows with a privilege by subject key and takes the highest levelNesting among
        /// each subject's rows. It then emits one setting for every loaded privilege: value 1 at or
        /// below that level, 0 above it. With levels 1,2,3 and a row at 2, the values are 1,1,0; a
        /// none row gives all zeros.
        /// </summary>
        private List<lanvaria.Objects.CPolicyObjectPrivilegeSetting> PrepareResult()
        {
            List<int> levelList = new List<int>();
            Hashtable privilegeLevelHT = new Hashtable();
            Hashtable privilegeIdHT = new Hashtable();
            for (int i = 0; i < m_Privileges.Count; i++)
            {
                lanvaria.Objects.CPolicyPrivilege p = m_Privileges[i];
                levelList.Add(p.levelNesting);
                privilegeLevelHT[p.levelNesting] = p;
                privilegeIdHT[p.id] = p;
            }
            levelList.Sort();

            // Подготовить группы настроек
            Hashtable subjectsHT = new Hashtable();
            for (int i = 0; i < m_WorkSettings.Count; i++)
            {
                GridRow row = m_WorkSettings[i];
                if (row.Privilege != null)
                {
                    string key = GetSubjectHashcode(row);
                    List<GridRow> subjectlist = subjectsHT[key] as List<GridRow>;
                    if (subjectlist == null)
                    {
                        subjectlist = new List<GridRow>();
                        subjectsHT[key] = subjectlist;
                    }
                    // Several rows for the same subject merge, and the highest level among them
                    // wins.
                    subjectlist.Add(row);
                }
            }

            List<lanvaria.Objects.CPolicyObjectPrivilegeSetting> Settings = new List<lanvaria.Objects.CPolicyObjectPrivilegeSetting>();

            foreach (DictionaryEntry de in subjectsHT)
            {
                List<GridRow> subjectgroup = de.Value as List<GridRow>;
                GridRow Levelmax = null;
                int maxlevel = 0;
                for (int i = 0; i < subjectgroup.Count; i++)
                {
                    if (Levelmax == null)
                    {
                        // The first row of the group provides the subject identity for every
                        // emitted setting.
                        Levelmax = subjectgroup[i];
                    }
                    int ln = subjectgroup[i].Privilege.levelNesting;
                    if (ln > maxlevel)
                    {
                        maxlevel = ln;
                    }
                }
                if (Levelmax != null)
                {
                    // Заполнить первыми привилегиями все доступные уровни

                    for (int z = 0; z < m_Privileges.Count; z++)
                    {
                        lanvaria.Objects.CPolicyObjectPrivilegeSetting newSetting = new lanvaria.Objects.CPolicyObjectPrivilegeSetting();
                        newSetting.idObject = m_ObjectId;
                        newSetting.idPrivilege = m_Privileges[z].id;
                        newSetting.idSubject = Levelmax.idSubject;
                        newSetting.subjectType = Levelmax.subjectType;
                        newSetting.subjectExtraId = Levelmax.subjectExtraId;

                        // Определить значение доступа, при котором доступ на этом уровне можно увидеть в списке доступа
                        newSetting.value = m_Privileges[z].levelNesting <= maxlevel ? 1 : 0;

                        Settings.Add(newSetting);
                    }
                }
            }

            return Settings;
        }

        /// <summary>
        /// Закрывает редактор при потере фокуса
        /// </summary>
        private void Grid_LostFocus(object sender, System.EventArgs e)
		{
            // Commits or drops the open cell editor so an edit is not left pending when the grid
            // loses focus.
            Grid.CloseEditor();
		}

        /// <summary>
        /// Возвращает прямоугольник ячейки в пикселах
        /// </summary>
        private Rectangle GetCellRect(OGrid2 grid, int rowHandle, int colHandle)
        {
            // When the grid has no cell info, Rectangle.Empty is returned and the popup opens at
            // the grid's corner.
            OGrid2.GridCellInfo CellInfo = grid.GetGridCellInfo(rowHandle, colHandle);
            if (CellInfo != null)
                return CellInfo.Bounds;
            return System.Drawing.Rectangle.Empty;
        }

        /// <summary>
        /// A second press while the popup is visible hides it. The popup keeps the color group it
        /// was created with.
        /// </summary>
        private void SubjectEdit_ButtonPressed(object sender, ButtonPressedEventArgs e)
        {
            if (m_SubjectPopup == null)
            {
                m_SubjectPopup = new SubjectPopupForm(m_ColorGroup);
                m_SubjectPopup.ItemSelected += new SubjectPopupForm.ItemSelectedInvoker(OnItemSelectedTree);
            }
            if (m_SubjectPopup.Visible)
            {
                m_SubjectPopup.Hide();
            }
            else
            {
                // Subjects are passed in on every show, so the list follows the last load.
                m_SubjectPopup.SetSubjects(m_Subjects);
                m_SubjectPopup.Prepare();
                // Получить координаты грида
                Point p = new Point(Grid.Left, Grid.Top);
                // Converts the grid's position in this control to screen coordinates, then offsets
                // it to the lower-right corner of the focused row's first column, which is the
                // subject column.
                p = this.PointToScreen(p);

                Rectangle r = GetCellRect(Grid, Grid.FocusedRowHandle, 0);
                m_SubjectPopup.ShowAt(p.X + r.Right, p.Y + r.Bottom, r.Height);
            }
        }

        /// <summary>
        /// Writes the chosen subject onto the focused GridRow itself. Since that object is in
        /// m_WorkSettings, PrepareResult and SaveSettings pick up the change without any other
        /// step.
        /// </summary>
        private void OnItemSelectedTree(lanvaria.Objects.CPolicySubjectGroup subject)
        {
            m_SubjectPopup.HideForm();

            int row = Grid.FocusedRowHandle;
            GridRow FocusedRow = Grid.GetRow(row) as GridRow;
            if (FocusedRow == null)
            {
                return;
            }
            FocusedRow.idSubject = subject.subjectId;
            FocusedRow.subjectExtraId = subject.subjectExtraId;
            FocusedRow.subjectType = subject.subjectType;
            FocusedRow.subjectTypePriority = subject.priority;
            FocusedRow.SubjectName = subject.name;
            // Updates the editor's value before closing it, then refreshes the row so the new name
            // is drawn.
            SubjectEdit.Value = subject.name;
            Grid.CloseEditor();
            Grid.RefreshRow(row);
        }

        /// <summary>
        /// Appends a row with no subject and the none privilege at the end of the list, unsorted.
        /// The data source is refreshed because the bound list was changed in place.
        /// </summary>
        private void BtnAdd_Click(object sender, System.EventArgs e)
        {
            GridRow newRow = new GridRow();
            newRow.idSubject = Guid.Empty;
            newRow.subjectExtraId = Guid.Empty;
            newRow.subjectType = 0;
            newRow.subjectTypePriority = 0;
            newRow.Privilege = m_NonePrivilege;
            newRow.SubjectName = "";
            newRow.isDefault = false;
            m_WorkSettings.Add(newRow);
            Grid.RefreshDataSource();
        }

        /// <summary>
        /// Repeats the guards from Grid_SelectedIndexChanged, because the button's enabled state
        /// can be stale.
        /// </summary>
        private void BtnDel_Click(object sender, System.EventArgs e)
        {
            int row = Grid.FocusedRowHandle;
            if (!Grid.IsValidRowHandle(row))
            {
                return;
            }
            GridRow FocusedRow = Grid.GetRow(row) as GridRow;
            if (FocusedRow == null)
            {
                return;
            }
            if (FocusedRow.isDefault)
            {
                return;
            }
            if (FocusedRow.isHigherPrivilege)
            {
                return;
            }
            Grid.DeleteRow(row);
            // After the delete, the next row takes the same handle. When the last row was deleted,
            // focus moves to the one before it.
            if (Grid.IsValidRowHandle(row))
            {
                // rowhandle - тот же
                Grid.SetFocusedRowHandleAndScroll(row);
            }
            else if (Grid.IsValidRowHandle(row - 1))
            {
                Grid.SetFocusedRowHandleAndScroll(row - 1);
            }
        }

        #region IClientControl Members

        /// <summary>
        /// Loads lazily on show if SetupObject has not left the page loaded.
        /// </summary>
        public void ClientShow()
        {
            if (!m_ObjectLoaded)
            {
                Prepare();
            }
        }

        public void ClientHide()
        {
        }

        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only the designer components container is disposed here, and only when called with
            // disposing true.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            this.lblHeader = new lanvariaLabel();
            this.Grid = new lanvariaGridUI();
            this.BtnAdd = new lanvariaButton();
            this.BtnDel = new lanvariaButton();
            this.SuspendLayout();
            // 
            // lblHeader
            // 
            this.lblHeader.Location = new System.Drawing.Point(16, 16);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(360, 16);
            this.lblHeader.TabIndex = 17;
            this.lblHeader.Text = "#Список пользователей с определенными правами доступа:";
            // 
            // Grid
            // 
            this.Grid.AllowColumnResize = true;
            this.Grid.AllowSort = true;
            this.Grid.AllowToolTip = false;
            this.Grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Grid.BackColor = System.Drawing.Color.White;
            this.Grid.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.Grid.BorderWidth = 1;
            this.Grid.ColorGroup = EColorGroup.cgOffice;
            this.Grid.Columns = new OGrid2.CDataColumn[0];
            this.Grid.DataSource = null;
            this.Grid.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.Grid.DisabledForeColor = System.Drawing.Color.Gray;
            this.Grid.DrawLines = false;
            this.Grid.FocusedColumn = null;
            this.Grid.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.33333F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Grid.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.Grid.HeaderHeight = 22;
            this.Grid.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
            this.Grid.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.Grid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.Grid.LoadColumnWidthFromRegistry = true;
            this.Grid.Location = new System.Drawing.Point(16, 32);
            this.Grid.MultiSelect = false;
            this.Grid.Name = "Grid";
            this.Grid.ScrollToFocusedRowAfterSort = true;
            this.Grid.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
            this.Grid.Size = new System.Drawing.Size(668, 396);
            this.Grid.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.Grid.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.Grid.TabIndex = 18;
            this.Grid.Text = "oGrid1";
            this.Grid.TopPixel = 0;
            this.Grid.TopRowIndex = 0;
            // 
            // BtnAdd
            // 
            this.BtnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.BtnAdd.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.BtnAdd.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.BtnAdd.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.BtnAdd.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.BtnAdd.BackColorPressedTop = System.Drawing.Color.Empty;
            this.BtnAdd.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.BtnAdd.ColorGroup = EColorGroup.cgOffice;
            this.BtnAdd.DialogResult = System.Windows.Forms.DialogResult.None;
            this.BtnAdd.Image = null;
            this.BtnAdd.Location = new System.Drawing.Point(690, 32);
            this.BtnAdd.Name = "BtnAdd";
            this.BtnAdd.ShowFocusRect = true;
            this.BtnAdd.Size = new System.Drawing.Size(96, 24);
            this.BtnAdd.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.BtnAdd.TabIndex = 19;
            this.BtnAdd.Text = "#Добавить";
            this.BtnAdd.UseColorGroup = false;
            this.BtnAdd.Click += new System.EventHandler(this.BtnAdd_Click);
            // 
            // BtnDel
            // 
            this.BtnDel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.BtnDel.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.BtnDel.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.BtnDel.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.BtnDel.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.BtnDel.BackColorPressedTop = System.Drawing.Color.Empty;
            this.BtnDel.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.BtnDel.ColorGroup = EColorGroup.cgOffice;
            this.BtnDel.DialogResult = System.Windows.Forms.DialogResult.None;
            this.BtnDel.Image = null;
            this.BtnDel.Location = new System.Drawing.Point(690, 64);
            this.BtnDel.Name = "BtnDel";
            this.BtnDel.ShowFocusRect = true;
            this.BtnDel.Size = new System.Drawing.Size(96, 24);
            this.BtnDel.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.BtnDel.TabIndex = 20;
            this.BtnDel.Text = "#Удалить";
            this.BtnDel.UseColorGroup = false;
            this.BtnDel.Click += new System.EventHandler(this.BtnDel_Click);
            // 
            // PolicyPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.BtnAdd);
            this.Controls.Add(this.BtnDel);
            this.Controls.Add(this.lblHeader);
            this.Controls.Add(this.Grid);
            this.Name = "PolicyPage";
            this.Size = new System.Drawing.Size(803, 436);
            this.ResumeLayout(false);

        }
		#endregion
		#endregion
	}
}
