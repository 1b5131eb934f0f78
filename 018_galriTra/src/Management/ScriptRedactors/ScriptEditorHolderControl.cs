using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;

namespace galriTra.Management.ScriptRedactors
{
	/// <summary>
	/// The editor tab of the scripts screen: the scheme (a ScriptRedactor) of the script being
	/// edited, with the palette of objects of its kind beside it (ObjectPanelFormTalk for IVR and
	/// talk scripts, an IVR script's kinds in its empty places; ObjectPanelFormSVC for service
	/// scripts). It is the redactor's parent: it tells it the palette's choice and keeps the copy
	/// buffers; it hands the redactor's selection on to the screen and is the screen's way to the
	/// script (open, new, save).
	/// </summary>
	public class ScriptEditorHolderControl : UserControl, IRedactorChangeParent, IClientControl, IClientKeyDown, IgalriTraKeyUp
	{
		private readonly ScriptRedactor m_Redactor;
		private readonly EColorGroup m_ColorGroup;
		private ObjectPanelFormTalk m_PanelTalk;
		private ObjectPanelFormSVC m_PanelSVC;
		private ScriptInspectorForm m_Inspector;
		private EScriptType m_ScriptType = EScriptType.Talk;
		private readonly ArrayList m_Buffer = new ArrayList();
		private readonly ArrayList m_Buffer2 = new ArrayList();
		private readonly ArrayList m_BufferLine = new ArrayList();
		private readonly CBufferOffset m_BufferOffset = new CBufferOffset();
		private bool m_UseProject;
		private Guid m_IdCurrentProject = Guid.Empty;
		private string m_ActiveUserName = "";

		public event ChangeSelection_handler OnChangeSelection;
		public event ChangeSelectionArray_handler OnChangeSelectionArray;
		public event ChangeSelectionArray_handler OnChangeSelectionArrayForce;
		public event ClickedObject_handler OnClickedObject;
		public event DblClickedObject_handler OnDblClickedObject;
		public event PropPage_handler OnPropPage;

		public ScriptEditorHolderControl(EColorGroup cg)
		{
			m_ColorGroup = cg;
			BackColor = Color.White;
			m_Redactor = new ScriptRedactor(cg);
			m_Redactor.Dock = DockStyle.Fill;
			Controls.Add(m_Redactor);
			m_Redactor.ChangeSelectionEvent += delegate(CObject obj) { ShowInInspector(obj); if (OnChangeSelection != null) OnChangeSelection(obj); };
			m_Redactor.ChangeSelectionEventArray += delegate(ArrayList a) { ShowInInspector(a.Count == 1 ? a[0] as CObject : null); if (OnChangeSelectionArray != null) OnChangeSelectionArray(a); };
			m_Redactor.ChangeSelectionEventArrayForce += delegate(ArrayList a) { ShowInInspector(a.Count == 1 ? a[0] as CObject : null); if (OnChangeSelectionArrayForce != null) OnChangeSelectionArrayForce(a); };
			m_Redactor.ClickedObject += delegate(CObject obj) { ShowInInspector(obj); if (OnClickedObject != null) OnClickedObject(obj); };
			m_Redactor.DblClickedObject += delegate(CObject obj)
			{
				if (OnDblClickedObject != null) OnDblClickedObject(obj);
				if (OnPropPage != null && obj != null) OnPropPage(obj, null, null);
			};
		}

		/// <summary>The scheme.</summary>
		public ScriptRedactor Redactor { get { return m_Redactor; } }
		public CScriptHandle ScriptH { get { return m_Redactor.ScriptH; } }
		public EScriptType ScriptType { get { return m_ScriptType; } }
		public bool Modified { get { return m_Redactor.Modified; } set { m_Redactor.Modified = value; } }
		public bool UseProject { get { return m_UseProject; } set { m_UseProject = value; } }
		public Guid IdCurrentProject { get { return m_IdCurrentProject; } set { m_IdCurrentProject = value; } }
		/// <summary>Who saves the script (written into it).</summary>
		public string ActiveUserName { get { return m_ActiveUserName; } set { m_ActiveUserName = value ?? ""; } }
		/// <summary>The script's file here.</summary>
		public string ScriptAddress { get { return m_Redactor.ScriptH.LocalAddress; } set { m_Redactor.ScriptH.LocalAddress = value; } }

		#region The redactor's drawing settings

		public Color ColorBack { get { return m_Redactor.ColorBack; } set { m_Redactor.ColorBack = value; } }
		public Color ColorBackObjGrad1 { get { return m_Redactor.ColorBackObjGrad1; } set { m_Redactor.ColorBackObjGrad1 = value; } }
		public Color ColorBackObjGrad2 { get { return m_Redactor.ColorBackObjGrad2; } set { m_Redactor.ColorBackObjGrad2 = value; } }
		public Color ColorLineDefault { get { return m_Redactor.ColorLineDefault; } set { m_Redactor.ColorLineDefault = value; } }
		public Color ColorLineMenu { get { return m_Redactor.ColorLineMenu; } set { m_Redactor.ColorLineMenu = value; } }
		public Color ColorLineNormal { get { return m_Redactor.ColorLineNormal; } set { m_Redactor.ColorLineNormal = value; } }
		public Color ColorMovingObjectBorder { get { return m_Redactor.ColorMovingObjectBorder; } set { m_Redactor.ColorMovingObjectBorder = value; } }
		public Color ColorMovingTransferDef { get { return m_Redactor.ColorMovingTransferDef; } set { m_Redactor.ColorMovingTransferDef = value; } }
		public Color ColorMovingTransferNo { get { return m_Redactor.ColorMovingTransferNo; } set { m_Redactor.ColorMovingTransferNo = value; } }
		public Color ColorMovingTransferYes { get { return m_Redactor.ColorMovingTransferYes; } set { m_Redactor.ColorMovingTransferYes = value; } }
		public Color ColorObjectBorder { get { return m_Redactor.ColorObjectBorder; } set { m_Redactor.ColorObjectBorder = value; } }
		public Color ColorSelectedObjectBorder { get { return m_Redactor.ColorSelectedObjectBorder; } set { m_Redactor.ColorSelectedObjectBorder = value; } }
		public int ObjectSizeX { get { return m_Redactor.ObjectSizeX; } set { m_Redactor.ObjectSizeX = value; } }
		public int ObjectSizeY { get { return m_Redactor.ObjectSizeY; } set { m_Redactor.ObjectSizeY = value; } }

		#endregion

		#region The script

		/// <summary>Makes the editor ready for a script of a kind (a new empty script; its palette).</summary>
		public void InitScript(EScriptType type)
		{
			m_ScriptType = type;
			m_Redactor.InitScript(type);
			ShowObjectForm();
		}

		/// <summary>Puts the objects a new script starts with.</summary>
		public void SetNewScript()
		{
			m_Redactor.SetNewScript();
			m_Redactor.Modified = true;
		}

		public void OpenFile(string path)
		{
			m_Redactor.ClearTemp();
			m_Redactor.OpenFile(path);
		}

		/// <summary>Saves the script to its file here; gives the file saved ("" when it was not).</summary>
		public string SaveScript()
		{
			m_Redactor.ScriptH.LastWriteUser = m_ActiveUserName;
			return m_Redactor.SaveFile();
		}

		public void Locate(CObject obj)
		{
			m_Redactor.Locate(obj);
		}

		/// <summary>Draws all transfer lines again in the palette's way of drawing them.</summary>
		public void Rebuild(int linetype)
		{
			m_Redactor.RebuildAllLines();
		}

		#endregion

		#region The palette

		private Form CurrentPanel
		{
			get { return m_ScriptType == EScriptType.SVC ? m_PanelSVC : m_PanelTalk; }
		}

		private void ShowObjectForm()
		{
			if (!Visible || FindForm() == null) return;
			if (m_ScriptType == EScriptType.SVC)
			{
				if (m_PanelSVC == null) m_PanelSVC = new ObjectPanelFormSVC(this);
				if (m_PanelTalk != null) m_PanelTalk.Hide();
			}
			else
			{
				if (m_PanelTalk == null) m_PanelTalk = new ObjectPanelFormTalk(this);
				if (m_PanelSVC != null) m_PanelSVC.Hide();
				// 018 has no IVR palette: an IVR script's kinds (201–207) take the talk palette's empty places.
				string[] free = { "ba23", "ba24", "ba25", "bb15", "bb25", "bc34", "bd25" };
				for (int i = 0; i < free.Length; i++)
				{
					Control b = m_PanelTalk.Controls.Find(free[i], true)[0];
					b.Tag = m_ScriptType == EScriptType.IVR ? ((int)EObjectH.HangUp + i).ToString() : "0";
					b.Visible = m_ScriptType == EScriptType.IVR;
				}
			}
			Form f = CurrentPanel;
			if (!f.Visible)
			{
				Point p = PointToScreen(new Point(Math.Max(0, Width - f.Width - 24), 8));
				f.StartPosition = FormStartPosition.Manual;
				f.Location = p;
				f.Show(FindForm());
			}
		}

		public void HideObjectForm()
		{
			if (m_PanelTalk != null) m_PanelTalk.Hide();
			if (m_PanelSVC != null) m_PanelSVC.Hide();
		}

		/// <summary>Closes the palettes (they are made again when shown).</summary>
		public void KillObjectForm()
		{
			if (m_Inspector != null) { m_Inspector.Dispose(); m_Inspector = null; }
			if (m_PanelTalk != null) { m_PanelTalk.Dispose(); m_PanelTalk = null; }
			if (m_PanelSVC != null) { m_PanelSVC.Dispose(); m_PanelSVC = null; }
		}

		/// <summary>The object inspector (made when first shown).</summary>
		public ScriptInspectorForm Inspector
		{
			get
			{
				if (m_Inspector == null || m_Inspector.IsDisposed) m_Inspector = new ScriptInspectorForm(this, m_ColorGroup);
				return m_Inspector;
			}
		}

		/// <summary>Shows an object's properties in the inspector (beside the palette).</summary>
		private void ShowInInspector(CObject obj)
		{
			Inspector.SelectedObject = obj as CObjectH;
			if (obj == null || !Visible || FindForm() == null || m_Inspector.Visible) return;
			m_Inspector.StartPosition = FormStartPosition.Manual;
			m_Inspector.Location = PointToScreen(new Point(Math.Max(0, Width - m_Inspector.Width - 24), Math.Max(8, Height - m_Inspector.Height - 24)));
			m_Inspector.Show(FindForm());
		}

		public void HideInspectorForm()
		{
			if (m_Inspector != null) m_Inspector.Hide();
		}

		#endregion

		#region IRedactorChangeParent

		public ERedactorObject GetCurrentElementTypeSelected()
		{
			return GetCurrentObjectTypeSelected() > 0 ? ERedactorObject.NewElement : ERedactorObject.Objects;
		}

		public int GetCurrentObjectTypeSelected()
		{
			if (m_ScriptType == EScriptType.SVC)
				return m_PanelSVC == null ? 0 : (int)m_PanelSVC.SelectedType;
			return m_PanelTalk == null ? 0 : (int)m_PanelTalk.SelectedType;
		}

		public int GetCurrentLineType()
		{
			if (m_ScriptType == EScriptType.SVC)
				return m_PanelSVC == null ? (int)ETransferLineType.Line : m_PanelSVC.LineType;
			return m_PanelTalk == null ? (int)ETransferLineType.Line : m_PanelTalk.LineType;
		}

		/// <summary>The palette goes back to its selection tool (after an object was put).</summary>
		public void SetSelectionObjectActive()
		{
			if (m_PanelTalk != null) m_PanelTalk.SetObjectCreated();
			if (m_PanelSVC != null) m_PanelSVC.SetObjectCreated();
		}

		public void EnableButtons()
		{
		}

		public ArrayList Buffer { get { return m_Buffer; } }
		public ArrayList Buffer2 { get { return m_Buffer2; } }
		public ArrayList BufferLine { get { return m_BufferLine; } }
		public CBufferOffset BufferOffset { get { return m_BufferOffset; } }

		/// <summary>The name of the script shown (the caption of the screen's tab).</summary>
		public void SetTextProperty(string text)
		{
			Text = text;
		}

		#endregion

		#region IClientControl, keys

		public void ClientShow()
		{
			ShowObjectForm();
			m_Redactor.Focus();
		}

		public void ClientHide()
		{
			HideObjectForm();
			HideInspectorForm();
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			m_Redactor.KeyDownFromMainForm(e);
		}

		public void KeyUpFromMainForm(KeyEventArgs e)
		{
			m_Redactor.KeyUpFromMainForm(e);
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing) KillObjectForm();
			base.Dispose(disposing);
		}
	}
}
