using System;
using System.Drawing;
using System.Windows.Forms;
using AxSHDocVw;
using mshtml;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm;
using galriTra.Controls;
using galriTra.WebFormDesigner.Common;

namespace galriTra.WebFormDesigner
{
	/// <summary>
	/// The web form's page in IE's WebBrowser, worked by its executer: the designer (an element
	/// clicked in the page is selected) or the preview's runner.
	/// </summary>
	public class WebFormCtrl : UserControl, IWebFormCtrl, IClientControl
	{
		private AbstractExecuter m_Executer;
		private AxWebBrowser axWebBrowser;
		private DataWebForm m_Data = new DataWebForm();

		public CScriptHandle Script { get; set; }
		public CWebFormSource WebFormSource { get; set; }
		public EColorGroup ColorGroup { get; set; }
		public EBrowserModes BrowserMode { get; set; }
		public bool IsModified { get; set; }

		/// <summary>The form's data: the designer works on a copy, read back when the script is saved.</summary>
		public DataWebForm SelectedObject
		{
			get { return m_Data; }
			set { m_Data = value != null ? (DataWebForm)value.Clone() : null; }
		}

		public Color ColorBack
		{
			get { return BackColor; }
			set { BackColor = value; }
		}

		public AxWebBrowser BrowserControl
		{
			get { return axWebBrowser; }
		}

		public WebDesigner WebDesigner
		{
			get { return m_Executer as WebDesigner; }
		}

		public Runner Runner
		{
			get { return m_Executer as Runner; }
		}

		public WebFormCtrl(AbstractExecuter Executer)
		{
			m_Executer = Executer;
			if (Executer != null)
			{
				Executer.Init(this);
			}
			axWebBrowser = new AxWebBrowser();
			axWebBrowser.Dock = DockStyle.Fill;
			axWebBrowser.DocumentComplete += axWebBrowser_DocumentComplete;
			Controls.Add(axWebBrowser);
		}

		public bool CanShowSource()
		{
			return false;
		}

		public bool CanPreview()
		{
			return true;
		}

		public void SaveCurrentDomDocumentToTemp()
		{
		}

		/// <summary>The preview opens the form's page by its source, so no page text is handed on.</summary>
		public void GetCurrentDom(ref string sDOM)
		{
			sDOM = string.Empty;
		}

		public void ClientShow()
		{
			IsModified = false;
			if (WebDesigner != null)
			{
				if (m_Data == null)
				{
					m_Data = new DataWebForm();
				}
				WebDesigner.ClearSelection();
				WebDesigner.PrepareBrowserBySource();
				WebDesigner.ShowInspector();
			}
		}

		public void ClientHide()
		{
			if (WebDesigner != null && WebDesigner.Inspector != null)
			{
				WebDesigner.Inspector.Hide();
			}
			axWebBrowser.Stop();
		}

		/// <summary>The page is there: the designer hears its clicks and shows the form's data in it.</summary>
		private void axWebBrowser_DocumentComplete(object sender, DWebBrowserEvents2_DocumentCompleteEvent e)
		{
			try
			{
				m_Executer.IsSourceLoaded = true;
				HTMLDocumentEvents2_Event Document = axWebBrowser.Document as HTMLDocumentEvents2_Event;
				if (WebDesigner != null && Document != null)
				{
					Document.onclick += Document_onclick;
					WebDesigner.PrepareDesignArea();
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log("_WebDesigner, Form, DocumentComplete", ex);
			}
		}

		/// <summary>A click in the designer's page selects the element and does nothing else.</summary>
		private bool Document_onclick(IHTMLEventObj pEvtObj)
		{
			pEvtObj.cancelBubble = true;
			WebDesigner.SetSelection(pEvtObj.srcElement);
			return false;
		}
	}
}
