/*
 * Edits the shared settings of one control event: its name, its type, which actions fire, which
 * users are notified and which service script runs. A type-specific parameter editor is hosted
 * inside pnlParams. The constructor fills the type list once. ClientShow reloads users and
 * scripts, then RefreshData copies the event into the controls. The Save button runs ApplyChanges,
 * which creates the event if there is none, writes the controls back into it and then raises
 * SaveClick; Cancel raises CancelClick. m_FirstTime is set by the CtrlEvent setter and after a
 * button press, and cleared by ClientShow, so the reload happens once per new event or per button
 * press.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace galriTra.CallCenter.Events.Controls
{
    using CCtrlType = lanvaria.Service.ControlEvents.EControlEventType;
    using CCtrlTypeDefined = lanvaria.Service.ControlEvents.ECEPredefined;
    using Lang = lanvaria.Objects.Lang;

    /// <summary>
    /// Описывает поле "Параметры контрольного события".
    /// </summary>
    public partial class PropsCommon: UserControl, IClientControl, IClientKeyDown
    {
        #region События ##################################################################################
        /// <summary>
        /// Backing delegate for SaveClick; it is raised in ButtonBar_OnButtonPressed only after
        /// ApplyChanges returns true, with this control as sender and null arguments.
        /// </summary>
        private EventHandler m_SaveClick;
        /// <summary>
        /// Backing delegate for CancelClick; it is raised with both sender and arguments null.
        /// </summary>
        private EventHandler m_CancelClick;

        public event EventHandler SaveClick
        {
            // Compare-and-swap loop: it reads the current delegate, builds the combined one, and
            // stores it only if the field still holds what was read; otherwise it retries with the
            // newer value, so concurrent subscriptions are not lost and no lock is needed.
            add
            {
                EventHandler orgHand = m_SaveClick;
                EventHandler nwHand;
                do
                {
                    nwHand = orgHand;
                    EventHandler saveHand = (EventHandler)Delegate.Combine(nwHand, value);
                    // CompareExchange returns the value the field held; when that equals nwHand
                    // the swap took place and the loop ends.
                    orgHand = System.Threading.Interlocked.CompareExchange(ref m_SaveClick, saveHand, nwHand);
                }
                while (orgHand != nwHand);
            }
            // Same loop with Delegate.Remove; removing the last handler leaves the field null,
            // which the raise sites check for.
            remove
            {
                EventHandler orgHand = m_SaveClick;
                EventHandler nwHand;
                do
                {
                    nwHand = orgHand;
                    EventHandler saveHand = (EventHandler)Delegate.Remove(nwHand, value);
                    orgHand = System.Threading.Interlocked.CompareExchange(ref m_SaveClick, saveHand, nwHand);
                }
                while (orgHand != nwHand);
            }
        }

        /// <summary>
        /// Same lock-free add/remove pattern as SaveClick, applied to m_CancelClick.
        /// </summary>
        public event EventHandler CancelClick
        {
            add
            {
                EventHandler orgHand = m_CancelClick;
                EventHandler nwHand;
                do
                {
                    nwHand = orgHand;
                    EventHandler saveHand = (EventHandler)Delegate.Combine(nwHand, value);
                    orgHand = System.Threading.Interlocked.CompareExchange(ref m_CancelClick, saveHand, nwHand);
                }
                while (orgHand != nwHand);
            }
            remove
            {
                EventHandler orgHand = m_CancelClick;
                EventHandler nwHand;
                do
                {
                    nwHand = orgHand;
                    EventHandler saveHand = (EventHandler)Delegate.Remove(nwHand, value);
                    orgHand = System.Threading.Interlocked.CompareExchange(ref m_CancelClick, saveHand, nwHand);
                }
                while (orgHand != nwHand);
            }
        }
        #endregion

        #region Свойства #################################################################################
        /// <summary>
        /// The event being edited; null means a new event, which ApplyChanges creates from the
        /// selected type on save.
        /// </summary>
        private lanvaria.Service.ControlEvents.CCEBase m_CtrlEvent;

        public lanvaria.Service.ControlEvents.CCEBase CtrlEvent
        {
            get { return m_CtrlEvent; }
            // Assigning an event, even the same one, makes the next ClientShow reload users,
            // scripts and all field values.
            set
            {
                m_CtrlEvent = value;
                m_FirstTime = true;
            }
        }
        #endregion

        /// <summary>
        /// Type-specific parameter editor, created on the first type selection and then reused and
        /// re-parented into pnlParams for later events.
        /// </summary>
        private CEParamPanel pnl;

        /// <summary>
        /// True when the next ClientShow must do a full reload; false keeps whatever the user has
        /// typed since the last reload.
        /// </summary>
        private bool m_FirstTime = true;

        /// <summary>
        /// Prefix for localisation keys, e.g. "label.propinfo" becomes
        /// "cli.modules.cc.cevents.label.propinfo".
        /// </summary>
        private string m_LangPref = "cli.modules.cc.cevents.";

        #region Конструктор, деструктор  #################################################################
        public PropsCommon()
        {
            InitializeComponent();

            /// запуск функции для установки текста контролов в соответствии с языком
            SetLanguage();

            /// добавление кнопок в панель кнопок
            string saveName = "";
            // The Save button (tag 1, F2) is added only when the user holds this right; without
            // it, only Cancel is shown.
            if (ClientStatic.User.RightIsSet("CCEvents_Save"))
            {
                saveName = Lang.Get("cli.buttons.save", "Сохранить");
                ButtonBar.RightButtons.Add(
                    new galriTra.Controls.ButtonProperty(saveName, "F2", Keys.F2, 1));
            }
            // saveName is reused for the Cancel label; tag 2 routes to the cancel branch of
            // ButtonBar_OnButtonPressed.
            saveName = Lang.Get("cli.buttons.cancel", "Отмена");

            ButtonBar.RightButtons.Add(
                new galriTra.Controls.ButtonProperty(saveName, "Esc", Keys.Escape, 2));
            // Every themed control takes the parent module's colour group, overriding the green
            // set in the designer.
            galriTra.Controls.EColorGroup color = ParentCallcenterEvents.ColorGroup;
            ButtonBar.ColorGroup = color;
            txtCaption.UseColorGroup = true;
            txtCaption.ColorGroup = color;
            cbxSvcScript.UseColorGroup = true;
            cbxSvcScript.ColorGroup = color;
            cbxType.UseColorGroup = true;
            cbxType.ColorGroup = color;
            treeUsers.ColorGroup = color;
            chkSupervisorNotify.ColorGroup = color;
            chkUserNotify.ColorGroup = color;
            chkServiceScript.ColorGroup = color;

            CCtrlTypeDefined[] values = (CCtrlTypeDefined[])Enum.GetValues(typeof(CCtrlTypeDefined));

            if (values != null)
            {
                // BeginUpdate and EndUpdate sit in try/finally, so update mode ends even if
                // building an item throws.
                cbxType.Properties.BeginUpdate();

                try
                {
                    cbxType.Properties.Items.Clear();

                    for (int i = 0; i < values.Length; i++)
                    {
                        // The generic OperatorTaskStateExceed value is skipped, while its _Pred,
                        // _Back and _Post variants stay, so the list holds every other predefined
                        // value in enum order.
                        if (!values[i].Equals(CCtrlTypeDefined.CCEPredefined_OperatorTaskStateExceed))
                            cbxType.Properties.Items.Add(
                                new CCtrlEventType(values[i]));
                    }

                    // The last entry is the SQL type, built with the parameterless constructor; it
                    // is the only non-predefined item in the list.
                    cbxType.Properties.Items.Add(
                        new CCtrlEventType());
                }
                finally
                { cbxType.Properties.EndUpdate(); }
            }
        }
        #endregion

        /// <summary>
        /// Replaces the designer's '#'-prefixed placeholder texts with localised strings; the
        /// second argument of each Lang.Get call is the default text.
        /// </summary>
        private void SetLanguage()
        {
            lblHeader1.Text = Lang.Get(m_LangPref + "label.propinfo", "Характеристики контрольного события:");
            lblCaption11.Text = Lang.Get(m_LangPref + "label.eventname", "Название события:");
            lblCaption13.Text = Lang.Get(m_LangPref + "label.eventtype", "Контрольное событие:");
            chkSupervisorNotify.Text = Lang.Get(m_LangPref + "label.supervisornotify", "Уведомление супервизорам соответствующей задачи");
            lblHeader3.Text = Lang.Get(m_LangPref + "label.action", "Действие при срабатывании события:");
            chkUserNotify.Text = Lang.Get(m_LangPref + "label.usernotify", "Уведомление пользователям:");
            chkServiceScript.Text = Lang.Get(m_LangPref + "label.svcscript", "Служебный сценарий:");
            lblParams.Text = Lang.Get(m_LangPref + "label.eventparams", "Параметры контрольного события:");
        }

        #region IClientControl Members ###################################################################
        /// <summary>
        /// Returns at once unless m_FirstTime is set, so switching back to this view does not
        /// discard unsaved edits.
        /// </summary>
        public void ClientShow()
        {
            if (!m_FirstTime) return;
            m_FirstTime = false;

            treeUsers.Items.Clear();
            treeUsers.Redraw();
            
            // Each user becomes a tree item whose Tag holds the user's Id; RefreshData and
            // ApplyChanges match notified users by that Tag.
            var allUsers = ClientStatic.CP.Info_GetAllUsersGS();

            foreach (lanvaria.Objects.CGuidString obj in allUsers)
            {
                var item = new galriTra.Controls.TreeSimpleItemInfo();
                item.Text = obj.Name;
                item.Tag = obj.Id;
                treeUsers.Items.Add(item);
            }

            // Items are sorted by name after all are added, so tree order is alphabetical and not
            // server order.
            treeUsers.Items.SortByName();
            treeUsers.Redraw();

            if (ClientStatic.CP != null)
            {
                // The script list is refilled and left without a selection; RefreshData later sets
                // the text when the event has a script action.
                cbxSvcScript.Properties.Items.BeginUpdate();
                try
                {
                    cbxSvcScript.Properties.Items.Clear();
                    cbxSvcScript.Properties.Items.AddRange(ClientStatic.CP.GetServerSvcNames().ToArray());
                    cbxSvcScript.SelectedIndex = -1;
                }
                finally
                {
                    cbxSvcScript.Properties.Items.EndUpdate();
                }                
            }

            // RefreshData must run after the tree and script list are filled, because it checks
            // tree items by Tag and sets the script text.
            RefreshData();
        }

        public void ClientHide() { }
        #endregion

        #region Обработчики #############################################################################
        /// <summary>
        /// Forwards main-form keys to the button bar so F2 and Esc trigger the same actions as
        /// clicking.
        /// </summary>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            ButtonBar.KeyDownFromMainForm(e);
        }

        /// <summary>
        /// Tag is the int given to ButtonProperty: 1 is Save, 2 is Cancel. If ApplyChanges fails,
        /// the method returns before m_FirstTime is reset and SaveClick is not raised.
        /// </summary>
        private void ButtonBar_OnButtonPressed(Object Tag)
        {
            switch ((int)Tag)
            {
                case 1:
                    if (!ApplyChanges()) return;
                    if (m_SaveClick != null)
                        m_SaveClick(this, null);
                    break;
                case 2:
                    if (m_CancelClick != null)
                        m_CancelClick(null, null);
                    break;
            }
            // After a save or cancel, the next ClientShow reloads from m_CtrlEvent.
            m_FirstTime = true;
        }

        /// <summary>
        /// Stacks bevel2 and pnlActions below pnlParams, whose height varies with the parameter
        /// editor, and stretches pnlActions down to the button bar. Example: pnlParams top 144 with
        /// height 88 ends at 232, so bevel2.Top is 240 and pnlActions.Top is 256; with
        /// ButtonBar.Top 461 its height is 205. It is also called directly with null arguments
        /// after pnlParams is resized, and it is skipped while the control has no height.
        /// </summary>
        private void PropsCommon_SizeChanged(object sender, EventArgs e)
        {
            if (Height <= 0) return;
            SuspendLayout();
            try
            {
                bevel2.Top = pnlParams.Bottom + 8;
                pnlActions.Top = bevel2.Top + 16;
                pnlActions.Height = ButtonBar.Top - pnlActions.Top;
            }
            finally { ResumeLayout(); }
        }
        #endregion

        /// <summary>
        /// Shows the parameters for the chosen type. For an existing event the editor loads that
        /// event, whatever is selected; for a new one it builds a throwaway object of the selected
        /// type just to fill the editor. That object is not kept; ApplyChanges creates its own.
        /// Index -1, set by RefreshData, is ignored.
        /// </summary>
        private void cbxType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbxType.SelectedIndex < 0) return;

            var ceBase = m_CtrlEvent;

            if (ceBase == null)
            {
                // Every combo item is a CCtrlEventType added in the constructor; any other type
                // kind returns below without touching the panel.
                var obj = cbxType.Properties.Items[cbxType.SelectedIndex] as CCtrlEventType;

                if (obj.ControlEventType == CCtrlType.CCEPredefined)
                {
                    ceBase = lanvaria.Service.ControlEvents.CCEBase.CreateCEObject(
                        CCtrlType.CCEPredefined, 
                        (int)obj.Predefined);
                }
                else if (obj.ControlEventType == CCtrlType.CCESQL)
                {
                    ceBase = new lanvaria.Service.ControlEvents.CCESQL();
                }
                else
                    return;
            }

            if (pnl == null)
                pnl = new CEParamPanel();

            // LoadParams returns the height the editor needs, and pnlParams takes that height
            // before the layout below it is recomputed.
            pnlParams.Height = pnl.LoadParams(ceBase);
            pnl.Dock = DockStyle.Fill;
            // The same editor instance is moved into pnlParams and fills it.
            pnl.Parent = pnlParams;

            PropsCommon_SizeChanged(null, null);

        }

        /// <summary>
        /// The user tree can be edited only while user notification is checked.
        /// </summary>
        private void chkUserNotify_CheckedChanged(object sender, EventArgs e)
        {
            treeUsers.Enabled = chkUserNotify.Checked;
        }

        /// <summary>
        /// A script can be chosen only while the service-script action is checked.
        /// </summary>
        private void chkServiceScript_CheckedChanged(object sender, EventArgs e)
        {
            cbxSvcScript.Enabled = chkServiceScript.Checked;
        }

        #region Функции #################################################################################
        /// <summary>
        /// Применить загруженные параметры события к полям формы
        /// </summary>
        private void RefreshData()
        {
            // First resets the form to the new-event state: empty name, no type, all actions off,
            // type selectable and the parameter area collapsed to 16 pixels.
            txtCaption.Text = "";
            cbxType.SelectedIndex = -1;

            chkSupervisorNotify.Checked = false;
            chkUserNotify.Checked = false;
            treeUsers.Enabled = false;
            chkServiceScript.Checked = false;
            cbxSvcScript.Enabled = false;
            cbxType.Enabled = true;
            pnlParams.Height = 16;

            // For a new event the old editor is removed from pnlParams, but the pnl field keeps it
            // for reuse, and the lower panels are re-laid out.
            if (m_CtrlEvent == null)
            {
                pnlParams.Controls.Clear();
                PropsCommon_SizeChanged(null, null);
                return;
            }

            txtCaption.Text = m_CtrlEvent.Name;
            
            // A fresh CCtrlEventType is used as the selected item; it matches a list entry through
            // the Equals override, which compares the type kind and the predefined value.
            if (m_CtrlEvent.SrcType == CCtrlType.CCEPredefined)
            {
                cbxType.SelectedItem = new CCtrlEventType(
                    (CCtrlTypeDefined)m_CtrlEvent.Type2);
            }
            else if (m_CtrlEvent.SrcType == CCtrlType.CCESQL)
            {
                cbxType.SelectedItem = new CCtrlEventType();
            }

            // An existing event's type is locked, because the editor and the object are tied to
            // it.
            cbxType.Enabled = false;

            // ActionType is a bit set and each checkbox reflects one bit; e.g.
            // SupervisorWindow|UserNotify checks those two boxes and leaves the script unchecked.
            chkSupervisorNotify.Checked = (m_CtrlEvent.ActionType & lanvaria.Service.ControlEvents.EControlEventActionType.SupervisorWindow) > 0;
            chkServiceScript.Checked = (m_CtrlEvent.ActionType & lanvaria.Service.ControlEvents.EControlEventActionType.ServiceScriptStart) > 0;
            
            if (chkServiceScript.Checked)
            {
                cbxSvcScript.Text = m_CtrlEvent.ActionServiceScript;
            }
            chkUserNotify.Checked = (m_CtrlEvent.ActionType & lanvaria.Service.ControlEvents.EControlEventActionType.UserNotify) > 0;

            if (chkUserNotify.Checked)
            {
                // For each notified Id the tree is searched linearly by Tag; Ids with no matching
                // user are ignored, and the first match is checked.
                foreach (Guid notifiedUserId in m_CtrlEvent.NotifiedObjects)
                {
                    foreach (galriTra.Controls.TreeSimpleItemInfo item in treeUsers.Items)
                    {
                        if (item.Tag.Equals(notifiedUserId))
                        {
                            item.Checked = true;
                            break;
                        }
                    }
                }

                treeUsers.Redraw();
            }
        }

        /// <summary>
        /// Обработка кнопки сохранить
        /// </summary>
        private bool ApplyChanges()
        {
            // A new event is created from the selected type with a fresh Guid; with no type
            // selected, a warning is shown and false is returned, so nothing is raised or saved.
            if (m_CtrlEvent == null)
            {
                var idx = cbxType.SelectedIndex;

                if (idx >= 0)
                {
                    var ct = cbxType.Properties.Items[idx] as CCtrlEventType;
                    if (ct.ControlEventType == CCtrlType.CCEPredefined)
                    {
                        m_CtrlEvent = lanvaria.Service.ControlEvents.CCEBase.CreateCEObject(
                            CCtrlType.CCEPredefined,
                            (int)ct.Predefined);

                        m_CtrlEvent.Id = Guid.NewGuid();
                    }
                    else if (ct.ControlEventType == CCtrlType.CCESQL)
                    {
                        m_CtrlEvent = new lanvaria.Service.ControlEvents.CCESQL();
                        m_CtrlEvent.Id = Guid.NewGuid();
                    }
                }
                else
                {
                    string notSelected = "Не выбран тип контрольного события";

                    notSelected = Lang.Get(m_LangPref +  "notify.typenotselected", notSelected);

                    ClientStatic.Notify.ShowWarning(notSelected);
                    return false;
                }
            }

            // ActionType is rebuilt from zero, so unchecked boxes clear their bits, and the script
            // name is emptied unless that action is checked.
            m_CtrlEvent.Name = txtCaption.Text;
            m_CtrlEvent.ActionType = 0;
            
            if (chkSupervisorNotify.Checked)
            {
                m_CtrlEvent.ActionType |= lanvaria.Service.ControlEvents.EControlEventActionType.SupervisorWindow;
            }
            
            m_CtrlEvent.ActionServiceScript = "";
            if (chkServiceScript.Checked)
            {
                m_CtrlEvent.ActionType |= lanvaria.Service.ControlEvents.EControlEventActionType.ServiceScriptStart;
                m_CtrlEvent.ActionServiceScript = cbxSvcScript.Text;
            }

            // The notified list is cleared and rebuilt from the checked tree items' Tag values,
            // which are the user Ids set in ClientShow.
            m_CtrlEvent.NotifiedObjects.Clear();

            if (chkUserNotify.Checked)
            {
                m_CtrlEvent.ActionType |= lanvaria.Service.ControlEvents.EControlEventActionType.UserNotify;
                foreach (galriTra.Controls.TreeSimpleItemInfo item in treeUsers.Items)
                {
                    if (item.Checked)
                        m_CtrlEvent.NotifiedObjects.Add(item.Tag);
                }
            }

            // Type-specific parameters are written last, once the editor exists, on top of the
            // shared fields set above.
            if (pnl != null)
            {
                pnl.SaveParams(m_CtrlEvent);
            }

            return true;
        }

        /// <summary>
        /// Функция сохранения настроек
        /// </summary>
        public void DoSave()
        {
            // The result is ignored, so a missing type only shows the warning; callers get no
            // failure signal.
            ApplyChanges();
        } 

        /// <summary>
        /// True only when the selected entry is the SQL type; false when nothing is selected.
        /// </summary>
        public bool IsSQLControlEvent()
        {
            if (cbxType.SelectedIndex < 0)
                return false;

            var selItem = cbxType.Properties.Items[cbxType.SelectedIndex] as CCtrlEventType;

            return selItem.ControlEventType == CCtrlType.CCESQL;
        }
        #endregion

        /// <summary>
        /// Combo item for one event type: either a predefined value with a localised name, or the
        /// single SQL entry. For the SQL entry m_CtrlEventType is never assigned and keeps the
        /// enum's default value.
        /// </summary>
        internal class CCtrlEventType
        {
            private CCtrlTypeDefined m_CtrlEventType;
            private lanvaria.Service.ControlEvents.EControlEventType m_CEType;
            private string m_Name = "";

            public CCtrlEventType(CCtrlTypeDefined ctrlEvent)
            {
                m_CEType = CCtrlType.CCEPredefined;
                m_CtrlEventType = ctrlEvent;
                m_Name = CE2String(m_CtrlEventType);
            }

            public CCtrlEventType()
            {
                m_CEType = CCtrlType.CCESQL;
                m_Name = Lang.Get(
                    "cli.modules.cc.cevents.ceprops.ccesql.typename", 
                    "SQL-запрос" );
            }

            /// <summary>
            /// Maps each predefined value to a localised display name; values not listed get an
            /// empty string, so their item shows blank.
            /// </summary>
            private string CE2String(CCtrlTypeDefined cePredefined)
            {
                string prPref = "cli.modules.cc.cevents.ceprops.";
                switch (cePredefined)
                {
                    case CCtrlTypeDefined.CCEPredefined_MaxTMLTimeExceed:
                        return Lang.Get(prPref + "CCEPredefined_MaxTMLTimeExceed.typename", "Превышение времени обработки звонка в задаче");

                    case CCtrlTypeDefined.CCEPredefined_CallMissed:
                        return Lang.Get(prPref + "CCEPredefined_CallMissed.typename", "Пропуск оператором входящего вызова");
                        
                    case CCtrlTypeDefined.CCEPredefined_OperatorTaskStateExceed:
                        return Lang.Get(prPref + "CCEPredefined_OperatorTaskStateExceed.typename", "OperatorTaskStateExceed");
                        
                    case CCtrlTypeDefined.CCEPredefined_OperatorTaskStateExceed_Pred:
                        return Lang.Get(prPref + "CCEPredefined_OperatorTaskStateExceed.typename_pred", "Превышение допустимого времени предвызывной обработки");
                        
                    case CCtrlTypeDefined.CCEPredefined_OperatorTaskStateExceed_Back:
                        return Lang.Get(prPref + "CCEPredefined_OperatorTaskStateExceed.typename_back", "Превышение допустимого времени обратного вызова");
                        
                    case CCtrlTypeDefined.CCEPredefined_OperatorTaskStateExceed_Post:
                        return Lang.Get(prPref + "CCEPredefined_OperatorTaskStateExceed.typename_post", "Превышение допустимого времени поствызывной обработки");
                        
                    case CCtrlTypeDefined.CCEPredefined_OperatorLunchExceed:
                        return Lang.Get(prPref + "CCEPredefined_OperatorLunchExceed.typename", "Превышение допустимого времени в статусе перерыва");
                        
                    case CCtrlTypeDefined.CCEPredefined_OperatorExit:
                        return Lang.Get(prPref + "CCEPredefined_OperatorExit.typename", "Выход оператора из call-центра или системы в рабочее время");
                        
                    case CCtrlTypeDefined.CCEPredefined_OperatorCallNotTask:
                        return Lang.Get(prPref + "CCEPredefined_OperatorCallNotTask.typename", "Звонок от/к оператору вне задачи");
                        
                    case CCtrlTypeDefined.CCEPredefined_OperatorFirstHangoff:
                        return Lang.Get(prPref + "CCEPredefined_OperatorFirstHangoff.typename", "Оператор первым положил трубку");
                        
                    case CCtrlTypeDefined.CCEPredefined_OperatorSkipCall:
                        return Lang.Get(prPref + "CCEPredefined_OperatorSkipCall.typename", "Оператор выбрал пропуск вызова по запросу исходящей задачи");
                        
                    case CCtrlTypeDefined.CCEPredefined_OperatorSkipTML:
                        return Lang.Get(prPref + "CCEPredefined_OperatorSkipTML.typename", "Оператор пропустил вызов из задачи");
                        
                    case CCtrlTypeDefined.CCEPredefined_OperatorRemovedAbonentFromList:
                        return Lang.Get(prPref + "CCEPredefined_OperatorRemovedAbonentFromList.typename", "Оператор выбрал удаление абонента из списка по запросу исходящей задачи");
                        
                    case CCtrlTypeDefined.CCEPredefined_TaskActiveOperatorsLess:
                        return Lang.Get(prPref + "CCEPredefined_TaskActiveOperatorsLess.typename", "Число активных операторов задачи менее установленного");
                        
                    case CCtrlTypeDefined.CCEPredefined_TaskActiveOperatorsLessPerc:
                        return Lang.Get(prPref + "CCEPredefined_TaskActiveOperatorsLessPerc.typename", "Число активных операторов задачи менее определенного расписанием (в процентах)");
                        
                    case CCtrlTypeDefined.CCEPredefined_TaskQueueCountMore:
                        return Lang.Get(prPref + "CCEPredefined_TaskQueueCountMore.typename", "Число абонентов в очереди задачи более установленного");
                        
                    case CCtrlTypeDefined.CCEPredefined_TaskQueueTimeSecMore:
                        return Lang.Get(prPref + "CCEPredefined_TaskQueueTimeSecMore.typename", "Максимальное время ожидания абонента в очереди задачи более установленного");
                        
                    case CCtrlTypeDefined.CCEPredefined_OperatorDlgStopClicked:
                        return Lang.Get(prPref + "CCEPredefined_OperatorDlgStopClicked.typename", "Оператор прервал диалоговый сценарий в текстовой задаче");  
                      
                    default:
                        return "";
                }
            }

            public CCtrlType ControlEventType
            {
                get { return m_CEType; }
            }

            public CCtrlTypeDefined Predefined
            {
                get { return m_CtrlEventType; }
            }

            public override string ToString()
            {
                return m_Name;
            }

            /// <summary>
            /// Items are equal when kind and predefined value match, which lets RefreshData select
            /// a list entry with a new instance; any other object falls back to base equality.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is CCtrlEventType)
                {
                    var other = obj as CCtrlEventType;

                    return m_CEType.Equals(other.m_CEType) && m_CtrlEventType.Equals(other.m_CtrlEventType);
                } 
                else
                    return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
    }
}
