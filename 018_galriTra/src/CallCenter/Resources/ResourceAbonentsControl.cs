/*
 * Shows, for a chosen task, how many abonents in each checked status belong to each operator, and
 * lets the user drag abonents between cells of that grid. The constructor loads the status list
 * once and splits it into outgoing and incoming sets. ClientShow reloads projects and tasks while
 * keeping the earlier selection. Picking a project fills the task list, and picking a task fills
 * the status checklist. The refresh button stores its query in m_SavedParams and UpdateView
 * replays it through RefreshData. Drag-drop moves from the grid arrive in MoveAbonents, which
 * calls the server and then replays the same saved query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.CallCenter.Resources
{
    public partial class ResourceAbonentsControl : UserControl, IClientControl, IClientKeyDown, IoktellMouseWheel
    {

        /// <summary>
        /// The designer paints the filter green; the constructor recolours every filter control
        /// from the ClientColors tables indexed by this value, so changing it re-themes them all.
        /// </summary>
        private EColorGroup m_ColorGroup = EColorGroup.Blue;

        /// <summary>
        /// Prefix for Lang.Get keys, so "finished" is looked up as
        /// "cli.modules.cc.resources.finished" with the given Russian text as fallback.
        /// </summary>
        private string m_LangPref = "cli.modules.cc.resources.";


        #region Variables

        /// <summary>
        /// Checklist items for outgoing-task statuses, filled in step with m_StatesOut; each item's
        /// Tag is the raw server row for that status.
        /// </summary>
        private ArrayList m_ItemsStatesOut;
        /// <summary>
        /// Same as m_ItemsStatesOut, for incoming-task statuses.
        /// </summary>
        private ArrayList m_ItemsStatesIn;
        /// <summary>
        /// Extra checklist entry whose Tag is the int 3 rather than a row, which is how
        /// btnShow_Click tells it from a real status.
        /// </summary>
        private TreeSimpleItemInfo m_ItemUndone;
        /// <summary>
        /// Extra checklist entry tagged with the int 2; like m_ItemUndone it is offered only for
        /// tasks using personal carousels.
        /// </summary>
        private TreeSimpleItemInfo m_ItemOther;

        private ArrayList m_StatesOut;
        private ArrayList m_StatesIn;
        /// <summary>
        /// Filled by RefreshTaskData each time the control is shown.
        /// </summary>
        List<lanvaria.Service.TaskManagerSpace.TaskProject> m_Projects;
        /// <summary>
        /// Filled by RefreshTaskData; the task handler, btnShow_Click and RefreshData all look
        /// tasks up here by id.
        /// </summary>
        lanvaria.Service.TaskManagerSpace.TaskItemCollection m_Tasks;
        /// <summary>
        /// Holds four entries in fixed order: task id, abonstates list, stateinfo list, distributed
        /// flag. btnShow_Click writes it; UpdateView and MoveAbonents read it by index.
        /// </summary>
        private ArrayList m_SavedParams = new ArrayList();

        #endregion

        public ResourceAbonentsControl()
        {
            // Must run first, since SetLanguage and the recolouring below touch controls it
            // creates.
            InitializeComponent();
            SetLanguage();

            pnlTopFilter.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];
            pnlShowHide.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];
            btnShowHide.ButtonColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            this.btnShow.UseColorGroup = false;
            this.btnShow.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
            this.btnShow.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
            this.btnShow.BackColor2 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
            this.btnShow.BackColor3 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
            pnlVert1.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            pnlVert2.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            this.lblFilter1.ForeColor = this.lblFilter2.ForeColor = this.lblFilter3.ForeColor = Color.Gray;


            this.cbxProject.UseColorGroup = true;
            this.cbxProject.ColorGroup = m_ColorGroup;
            this.cbxTask.UseColorGroup = true;
            this.cbxTask.ColorGroup = m_ColorGroup;

            this.cbxState.ColorGroup = m_ColorGroup;

            Grid.BaseColor = CResourceDrawing.c_Blue;
            // Drag-drop moves in the grid come back through MoveAbonents.
            Grid.OnMoveAbonents += new lanvaria.Objects.CommonHandler(this.MoveAbonents);
            LoadDataAtStartup();
        }

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion


        /// <summary>
        /// Установка языка для элементов
        /// </summary>
        private void SetLanguage()
        {
            this.lanvariaLabel2.Text = Lang.Get(m_LangPref + "label.abonstatesbyopers", "Распределение статусов абонентов по операторам:");
            lblFilter.Text = Lang.Get("cli.filter.filter", "Фильтр:");
            lblFilter1.Text = Lang.Get("cli.filter.project", "Проект:");
            lblFilter2.Text = Lang.Get("cli.filter.task", "Задача:");
            lblFilter3.Text = Lang.Get("cli.filter.states2", "Статусы:");
            btnShow.Text = Lang.Get("cli.buttons.refresh", "Обновить");
        }

        /// <summary>
        /// Загрузка данных при первом отображении панели
        /// </summary>
        private void LoadDataAtStartup()
        {


            // Each entry is cast to object[] holding id, caption, isout, ended and showreason in
            // that order; a different shape throws. When the call returns null, both item lists
            // stay empty and the two extra items stay null.
            ArrayList statelist = ClientStatic.CP.Card_Client_GetTaskUserStates();
            m_StatesOut = new ArrayList();
            m_StatesIn = new ArrayList();
            m_ItemsStatesOut = new ArrayList();
            m_ItemsStatesIn = new ArrayList();

            if (statelist != null)
            {
                cbxState.Items.Clear();
                for (int i = 0; i < statelist.Count; i++)
                {
                    object[] so = statelist[i] as object[];

                    int id = (int)so[0];
                    string caption = (string)so[1];
                    bool isout = (bool)so[2];
                    bool ended = (bool)so[3];
                    bool showreason = (bool)so[4];

                    TreeSimpleItemInfo tsii = new TreeSimpleItemInfo();
                    tsii.Checked = false;
                    tsii.Visible = true;
                    tsii.Tag = so;
                    tsii.Text = caption;
                    string ssEnded = Lang.Get(m_LangPref + "finished", "завершен");
                    string ssInWork = Lang.Get(m_LangPref + "inwork", "не завершен");
                    // The subtext shows whether the status is a finished one.
                    tsii.SubText = ended ? ssEnded : ssInWork;
                    tsii.Opened = true;
                    // The isout flag decides which list, and so which kind of task, the status is
                    // offered for.
                    if (isout)
                    {
                        m_StatesOut.Add(so);
                        m_ItemsStatesOut.Add(tsii);
                    }
                    else
                    {
                        m_StatesIn.Add(so);
                        m_ItemsStatesIn.Add(tsii);
                    }
                }

                // These two items exist only when the status list was loaded.
                m_ItemOther = new TreeSimpleItemInfo();
                m_ItemOther.Checked = false;
                m_ItemOther.Visible = true;
                m_ItemOther.Tag = 2;
                m_ItemOther.Text = Lang.Get(m_LangPref + "other", "Прочие");
                m_ItemOther.Opened = true;

                m_ItemUndone = new TreeSimpleItemInfo();
                m_ItemUndone.Checked = false;
                m_ItemUndone.Visible = true;
                m_ItemUndone.Tag = 3;
                m_ItemUndone.Text = Lang.Get(m_LangPref + "fresh", "Нетронутые");
                m_ItemUndone.Opened = true;
            }
            this.cbxState.RedrawFull();
        }


        #region IClientControl

        public void ClientShow()
        {
            // Projects and tasks are reloaded on every show, not just once.
            RefreshTaskData();
        }

        public void ClientHide()
        {
        }

        #endregion

        #region IClientKeyDown

        public void KeyDownFromMainForm(KeyEventArgs e)
        {
        }

        #endregion

        #region IoktellMouseWheel

        public void MouseWheelFromMainForm(MouseEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Обновить информацию о задачах
        /// </summary>
        private void RefreshTaskData()
        {
            // The selection is remembered by Id, because the list items are rebuilt as new
            // CGuidString objects and an old reference would not match.
            CGuidString oldproject = cbxProject.SelectedItem as CGuidString;
            CGuidString oldtask = cbxTask.SelectedItem as CGuidString;
            this.m_Projects = ClientStatic.CP.CallCenter_Project_GetAllViewed();
            this.m_Tasks = ClientStatic.CP.CallTask_GetViewed();

            this.cbxProject.Properties.Items.Clear();

            CGuidString item2select = null;
            CGuidString item;
            foreach (var p in this.m_Projects)
            {
                item = new CGuidString(p.Id, p.Name);
                this.cbxProject.Properties.Items.Add(item);
                if (oldproject != null)
                {
                    if (p.Id == oldproject.Id)
                    {
                        item2select = item;
                    }
                }
            }
            // Sorting is switched on after all items are added.
            this.cbxProject.Properties.Sorted = true;
            // Becomes null when nothing was selected before or the old project is no longer
            // returned.
            cbxProject.SelectedItem = item2select;

            this.cbxTask.SelectedItem = null;
            if (oldtask != null)
            {
                // This search runs over cbxTask's current items, which
                // cbxProject_SelectedValueChanged fills for the selected project; matching is by
                // Id.
                for (int i = 0; i < cbxTask.Properties.Items.Count; i++)
                {
                    item2select = cbxTask.Properties.Items[i] as CGuidString;
                    if (item2select.Id == oldtask.Id)
                    {
                        this.cbxTask.SelectedItem = item2select;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// При выборе проекта поменять список задач
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxProject_SelectedValueChanged(object sender, System.EventArgs e)
        {
            CGuidString project = this.cbxProject.SelectedItem as CGuidString;

            // The task list and its text are cleared on every project change, including when the
            // project is cleared, so a task from another project cannot stay selected.
            this.cbxTask.Properties.Items.Clear();
            this.cbxTask.SelectedItem = null;
            this.cbxTask.Text = "";

            if (project == null)
            {
                return;
            }
            // Each task gets a direction suffix; with the fallback texts an outgoing task named
            // "Survey" is listed as "Survey (исх)".
            string ss_output = Lang.Get(m_LangPref + "outputtaskshort", "(исх)");
            string ss_input = Lang.Get(m_LangPref + "inputtaskshort", "(вх)");
            foreach (lanvaria.Service.TaskManagerSpace.Task t in this.m_Tasks)
            {
                if (project.Id == t.IdProject)
                {
                    cbxTask.Properties.Items.Add(new CGuidString(t.Id, t.Name + " " + (t.Parameters.IsOutputTask ? ss_output : ss_input)));
                }
            }
            cbxTask.Properties.Sorted = true;
        }
        /// <summary>
        /// Изменена задача
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxTask_SelectedValueChanged(object sender, System.EventArgs e)
        {
            CGuidString task = cbxTask.SelectedItem as CGuidString;
            // A cleared task selection leaves the status checklist as it was.
            if (task == null)
            {
                return;
            }
            // The checklist is emptied before the lookup, so an unknown task id leaves it empty
            // rather than stale.
            this.cbxState.Items.Clear();
            this.cbxState.Text = "";
            // The finally block redraws the checklist even when the lookup returns early.
            try
            {
                var t = this.m_Tasks.GetById(task.Id);
                if (t == null)
                {
                    return;
                }
                if (t.Parameters.IsOutputTask)
                {
                    for (int i = 0; i < this.m_ItemsStatesOut.Count; i++)
                    {
                        cbxState.Items.Add(m_ItemsStatesOut[i] as TreeSimpleItemInfo);
                    }

                }
                else
                {
                    for (int i = 0; i < this.m_ItemsStatesIn.Count; i++)
                    {
                        cbxState.Items.Add(m_ItemsStatesIn[i] as TreeSimpleItemInfo);
                    }
                }

                // The two extra items are added only for outgoing tasks with this query type, the
                // same test btnShow_Click uses to set the distributed flag.
                if (t.Parameters.IsOutputTask && t.ExtraParameters.OperatorQueryType == lanvaria.Service.TaskManagerSpace.EOperatorQueryType.OutputQuery_PersonalCarusels)
                {
                    cbxState.Items.Add(m_ItemOther);
                    cbxState.Items.Add(m_ItemUndone);
                }
            }
            finally
            {
                cbxState.RedrawFull();
                cbxState.UpdateText();
            }
        }

        /// <summary>
        /// Обновить значения
        /// </summary>
        public void RefreshData(Guid idtask, ArrayList states, ArrayList stateinfo, bool isdistributed)
        {

            // Builds the grid's operator columns and counts. Operators assigned to the task come
            // first, then one catch-all column for everyone else.
            ArrayList opers = new ArrayList();



            int totalcount = 0;

            // The result maps an operator Guid to a Hashtable of status id to abonent count;
            // totalcount is filled through the ref argument.
            Hashtable crosstable = ClientStatic.CP.CallCenter_Resource_GetTaskOperAbonCrossPercent(idtask, states, isdistributed, ref totalcount);

            CallCenterGroupItemCollection dtGroups;
            CallCenterOperatorItemCollection dtOper;
            ClientStatic.CP.CC_GetOperatorsAndGroups(out dtGroups, out dtOper);

            // Records operators already given their own column, so the merge below skips their
            // rows.
            Hashtable addedOpers = new Hashtable();

            //добавляем операторов для отображения

            var t= this.m_Tasks.GetById(idtask);
            // Operators keep the task's order; ids missing from the operator list are skipped and
            // get no column.
            for (int i = 0; i < t.Parameters.Operators.Count; i++)
            {
                Guid id = t.Parameters.Operators[i];
                CCallCenterOperator op = dtOper.GetById(id);
                if (op == null)
                {
                    continue;
                }
                opers.Add(new CGuidString(op.Id, op.Name));
                addedOpers[op.Id] = true;
            }

            string sTitle = Lang.Get(this.m_LangPref + "otherandundistributed", "Прочие и неназначенные");

            //добавляем операторов, которых нет на этой задаче
            CGuidString tmp = new CGuidString(Guid.Empty, sTitle);

            // The catch-all column uses Guid.Empty, matching the crosstable row that gathers the
            // counts of all unlisted operators.
            opers.Add(tmp);

            Hashtable crosshash = crosstable[Guid.Empty] as Hashtable;
            // The catch-all row is created if the server sent none, so the merge always has a
            // target.
            if (crosshash == null)
            {
                crosshash = new Hashtable();
                crosstable[Guid.Empty] = crosshash;
            }

            // Rows of operators not on the task are summed into the catch-all row by status. For
            // example, {5:2} and {5:1, 7:4} give {5:3, 7:4}.
            foreach (DictionaryEntry row in crosstable)
            {
                Guid opid = (Guid)row.Key;
                if (addedOpers.Contains(opid) || (opid == Guid.Empty))
                {
                    continue;
                }


                Hashtable states_item = (Hashtable)row.Value;
                foreach (DictionaryEntry row2 in states_item)
                {
                    int stid = (int)row2.Key;
                    int cnt = (int)row2.Value;
                    if (crosshash.Contains(stid))
                    {
                        int exists_cnt = (int)crosshash[stid];
                        crosshash[stid] = exists_cnt + cnt;
                    }
                    else
                    {
                        crosshash[stid] = cnt;
                    }

                }

            }
            // An empty catch-all row is dropped, together with its column, unless the task is
            // distributed.
            if (crosshash.Count == 0 && !isdistributed)
            {
                crosstable.Remove(Guid.Empty);
                opers.Remove(tmp);
            }
            Grid.TotalCount = totalcount;
            // Dragging is enabled only for distributed tasks.
            Grid.CanDragDrop = isdistributed;
            Grid.Items = opers;
            Grid.CrossValues = crosstable;
            Grid.States = stateinfo;
        }

        #region Обработчики событий при нажатии на кнопки

        /// <summary>
        /// For a panel 720 px wide: btnShow.Left = 720-96-10 = 614, and each half gets
        /// (720-96-20+2)/2 = 303 px.
        /// </summary>
        private void pnlFilter_Resize(object sender, EventArgs e)
        {
            this.pnlFilter.SuspendLayout();
            this.SuspendLayout();
            const int b = 10;
            btnShow.Width = 96;
            btnShow.Left = pnlShowHide.Width - btnShow.Width - b;
            btnShowHide.Left = pnlShowHide.Width - btnShowHide.Width - b;
            int w = (pnlShowHide.Size.Width - btnShow.Width - b * 2 + 2) / 2;
            try
            {
                pnlLeft.Width = w;
                pnlRight.Width = w;
            }
            finally
            {
                this.pnlFilter.ResumeLayout();
                this.ResumeLayout();
            }
        }

        private void btnShowHide_Click(object sender, System.EventArgs e)
        {

            // In the Down state the filter collapses to 40 px, which is the top strip (top 16 +
            // height 24). Otherwise it grows back to 99 px, which also fits pnlShowHide (top 40 +
            // height 59).
            if (btnShowHide.ButtonType == EUpDownButtonType.Down)
            {
                pnlFilter.SuspendLayout();
                try
                {
                    pnlShowHide.Hide();
                    pnlFilter.Height = 40;
                }
                finally
                {
                    pnlFilter.ResumeLayout();
                }
            }
            else
            {
                pnlFilter.SuspendLayout();
                try
                {
                    pnlFilter.Height = 99;
                    pnlShowHide.Show();
                }
                finally
                {
                    pnlFilter.ResumeLayout();
                }
            }
        }

        private void UpdateView()
        {
            // Needs the four entries btnShow_Click stores; before the first refresh the list is
            // empty and indexing throws.
            Guid idtask = (Guid)m_SavedParams[0];
            ArrayList abonstates = (ArrayList)m_SavedParams[1];
            ArrayList stateinfo = (ArrayList)m_SavedParams[2];
            bool isdist = (bool)m_SavedParams[3];
            RefreshData(idtask, abonstates, stateinfo, isdist);
        }

        private void btnShow_Click(object sender, System.EventArgs e)
        {
            ArrayList abonstates = new ArrayList();
            ArrayList stateinfo = new ArrayList();

            // Only checked items become part of the query.
            for (int i = 0; i < cbxState.Items.Count; i++)
            {
                TreeSimpleItemInfo tsii = cbxState.Items[i];
                if (tsii.Checked)
                {
                    // Real statuses carry their server row as Tag; the extra items carry an int.
                    if (tsii.Tag is object[])
                    {
                        object[] so = tsii.Tag as object[];
                        int id = (int)so[0];
                        string caption = (string)so[1];

                        abonstates.Add(new object[] { id, 1 });
                        stateinfo.Add(new CIntString(id, caption));
                    }
                    else if (tsii.Tag is int)
                    {
                        //информация по абонентам, у которых нет статусов
                        int id = (int)tsii.Tag;
                        string caption = tsii.Text;
                        // Extra items are encoded with an offset, so Tag 3 becomes {3000003, 3}
                        // with stateinfo id 3000003, keeping them apart from real status ids.
                        abonstates.Add(new object[] { 3000000 + id, id });
                        stateinfo.Add(new CIntString(3000000 + id, caption));
                    }
                }
            }
            // Without a selected task nothing is saved and the grid keeps its previous contents.
            CGuidString tsks = cbxTask.SelectedItem as CGuidString;
            if (tsks == null)
            {
                return;
            }
            Guid idtask = tsks.Id;

            var t = this.m_Tasks.GetById(idtask);

            // The distributed flag comes from the task's query type, not from the checked items.
            bool isdist = t.ExtraParameters.OperatorQueryType == lanvaria.Service.TaskManagerSpace.EOperatorQueryType.OutputQuery_PersonalCarusels;

            // The stored entries replace the previous query, so later moves and redraws use this
            // selection.
            m_SavedParams.Clear();
            m_SavedParams.Add(idtask);
            m_SavedParams.Add(abonstates);
            m_SavedParams.Add(stateinfo);
            m_SavedParams.Add(isdist);
            UpdateView();
        }

        public void MoveAbonents(object[] param)
        {
            // Expects param to hold the source, the target, a CIntString and an abonent count, in
            // that order.
            CGuidString beginstate = param[0] as CGuidString;
            CGuidString endstate = param[1] as CGuidString;
            CIntString oper = param[2] as CIntString;
            int abons = (int)param[3];

            int cnt = 0;
            // For more than one abonent the user picks how many in a dialog, and cancelling aborts
            // the move; a single abonent moves without asking.
            if (abons > 1)
            {
                MoveAbonentsQueryForm mf = new MoveAbonentsQueryForm();
                mf.PrepareShow(beginstate, endstate, oper, abons);
                if (mf.ShowDialog() == DialogResult.OK)
                {
                    cnt = mf.SelectedCount;
                }
                else
                {
                    return;
                }
            }
            else
            {
                cnt = 1;
            }

            // A chosen count of zero moves nothing and skips the redraw.
            if (cnt > 0)
            {
                // An Id above 3000000 is split back the way btnShow_Click encodes extra items, so
                // 3000002 gives {3000002, 2}, while an ordinary id gives {id, 1}.
                object[] istructs = new object[] { oper.Id, 1 };
                if (oper.Id > 3000000)
                {
                    istructs = new object[] { oper.Id, oper.Id - 3000000 };
                }
                // Index 1 of the saved query is the abonstates list built in btnShow_Click. The
                // grid is then rebuilt from the same saved query.
                Guid idtask = (Guid)m_SavedParams[0];
                ArrayList stateinfo = (ArrayList)m_SavedParams[1];
                ClientStatic.CP.CallCenter_Resource_MoveTaskOperAbon(idtask, beginstate.Id, endstate.Id, istructs, stateinfo, cnt);
                UpdateView();
            }
        }

        #endregion
    }
}
