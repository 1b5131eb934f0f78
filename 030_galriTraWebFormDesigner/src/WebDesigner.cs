using System;
using System.Collections;
using System.IO;
using mshtml;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines;
using galriTra.Controls;
using galriTra.WebFormDesigner.Classes;
using galriTra.WebFormDesigner.Common;

namespace galriTra.WebFormDesigner
{
	/// <summary>
	/// The IE web form designer: an element picked in the page gets its data (by its id) and is shown
	/// in the object inspector; an element's data is shown in the page (a variable as [name]), and an
	/// element with data is framed (SHtmlRestoreStyleElement).
	/// </summary>
	public class WebDesigner : AbstractExecuter, IClientExecuter
	{
		public ObjectInspector Inspector;
		private CFormData m_FormData = new CFormData();

		public WebDesigner()
		{
			m_Context = new Context();
		}

		public CSelectionInfo SelectionInfo
		{
			get { return Context.m_LastSelectionInfo; }
		}

		public DataWebForm Data
		{
			get { return WebForm.SelectedObject; }
		}

		public CFormData FormData
		{
			get { return m_FormData; }
		}

		/// <summary>The identifiers of the form's elements, for the inspector.</summary>
		public void RefreshFormData()
		{
			m_FormData.Ids.Clear();
			if (Data == null)
			{
				return;
			}
			foreach (DictionaryEntry Pair in Data.ItemCollection)
			{
				AbstractDataWebObject_HtmlElement DataObject = (AbstractDataWebObject_HtmlElement)Pair.Value;
				m_FormData.Ids.Add(DataObject.Id, DataObject.ElementId);
			}
		}

		public void SetModifierFlag()
		{
			WebForm.IsModified = true;
		}

		/// <summary>The loaded page shows the form's data: each element with data is filled and framed.</summary>
		public void PrepareDesignArea()
		{
			IHTMLDocument3 Document = BrowserControl.Document as IHTMLDocument3;
			if (Document == null || Data == null)
			{
				return;
			}
			Context.CheckedToDataElementCollection.Clear();
			foreach (DictionaryEntry Entry in Data.ItemCollection)
			{
				IHTMLElement Element = Document.getElementById(Entry.Key.ToString());
				if (Element != null)
				{
					DataSyncForward(Element, (AbstractDataWebObject_HtmlElement)Entry.Value);
					Context.CheckedToDataElementCollection.Add(new SHtmlRestoreStyleElement(Element, Element.style.borderStyle, Element.style.borderWidth, Element.style.borderColor));
				}
			}
		}

		/// <summary>
		/// Selects an element picked in the page: one of a kind the designer gives data, with an id
		/// (else the designer's warning); its data is made when it has none.
		/// </summary>
		public bool SetSelection(IHTMLElement Element)
		{
			try
			{
				EWebFormObject eType = ElementType(Element);
				AbstractDataWebObject_HtmlElement DataObject = AbstractDataWebObject_HtmlElement.DataFactory(eType);
				if (DataObject == null)
				{
					ClearSelection();
					string Mess = "Выбранный элемент не поддерживает предварительную установку значений";
					ClientStatic.Notify.ShowWarning(Lang.Get("cli.modules.admin.scripts.formdesigner.notify.notsupport", Mess));
					return false;
				}
				string sId = Element.id;
				if (string.IsNullOrEmpty(sId))
				{
					ClearSelection();
					string Mess = "Для выбранного элемента не установлен идентификатор";
					ClientStatic.Notify.ShowWarning(Lang.Get("cli.modules.admin.scripts.formdesigner.notify.idnotset", Mess));
					return false;
				}
				if (Data.ItemCollection.Contains(sId))
				{
					DataObject = (AbstractDataWebObject_HtmlElement)Data.ItemCollection[sId];
				}
				else
				{
					DataObject.ElementId.Name = sId;
					Data.ItemCollection.Add(sId, DataObject);
					Context.CheckedToDataElementCollection.Add(new SHtmlRestoreStyleElement(Element, Element.style.borderStyle, Element.style.borderWidth, Element.style.borderColor));
					SetModifierFlag();
				}
				Context.SetSelection(eType, EDesignArea.Designer, Element, DataObject);
				RefreshObjectInspector();
				return true;
			}
			catch (Exception ex)
			{
				ClientStatic.Log("_WebDesigner, SetSelection", ex);
				return false;
			}
		}

		public void ClearSelection()
		{
			Context.ClearSelection();
			RefreshObjectInspector();
		}

		private void RefreshObjectInspector()
		{
			if (Inspector != null && !Inspector.IsDisposed)
			{
				Inspector.ShowObjectParams(Context.SelectedElementCollection);
			}
		}

		/// <summary>The inspector of the selection, at the left of the designer's area.</summary>
		public void ShowInspector()
		{
			if (Inspector == null || Inspector.IsDisposed)
			{
				Inspector = new ObjectInspector(this, Context.SelectedElementCollection);
				System.Drawing.Rectangle Rect = WebForm.RectangleToScreen(WebForm.ClientRectangle);
				Inspector.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
				Inspector.Left = Rect.Left - Inspector.Width;
				Inspector.Top = Rect.Bottom - Inspector.Height;
			}
			Inspector.Owner = WebForm.ParentForm;
			Inspector.Show();
		}

		/// <summary>The inspector's edit reaches the page: the selected elements show their data.</summary>
		public void DataSync()
		{
			for (int i = 0; i < Context.SelectedHTMLElementCollection.Count; i++)
			{
				DataSyncForward((IHTMLElement)Context.SelectedHTMLElementCollection[i], Context.SelectedElementCollection[i] as AbstractDataWebObject_HtmlElement);
			}
		}

		/// <summary>Shows an element's data in it: a text's or input's value, a link's address, a check box's state.</summary>
		private void DataSyncForward(IHTMLElement Element, AbstractDataWebObject_HtmlElement DataObject)
		{
			if (DataObject == null)
			{
				return;
			}
			string sValue = DataObject.Value.ArgType == EArgumentType.Const || DataObject.Value.ToString() == string.Empty
				? DataObject.Value.ToString() : "[" + DataObject.Value.ToString() + "]";
			if (DataObject is DataHtmlSelectBox && Element is IHTMLInputElement)
			{
				double dChecked;
				double.TryParse(((DataHtmlSelectBox)DataObject).Checked.ToString(), out dChecked);
				((IHTMLInputElement)Element).@checked = dChecked != 0;
			}
			else if (DataObject is DataHtmlInput && Element is IHTMLInputElement)
			{
				((IHTMLInputElement)Element).value = sValue;
			}
			else if (DataObject is DataHtmlInput && Element is IHTMLTextAreaElement)
			{
				((IHTMLTextAreaElement)Element).value = sValue;
			}
			else if (DataObject is DataHtmlHref && Element is IHTMLAnchorElement)
			{
				((IHTMLAnchorElement)Element).href = ((DataHtmlHref)DataObject).HrefValue.ToString();
			}
			else if (DataObject is DataHtmlLabel)
			{
				Element.innerText = sValue;
			}
		}

		/// <summary>The kind of an element by its tag (as the CEF designer tells them).</summary>
		private EWebFormObject ElementType(IHTMLElement Element)
		{
			switch (Element.tagName.ToLower())
			{
				case "h1": case "h2": case "h3": case "h4": case "h5": case "h6":
				case "p": case "span": case "label":
					return EWebFormObject.wfo_Text;
				case "a":
					return EWebFormObject.wfo_Link;
				case "input":
					string sType = ((IHTMLInputElement)Element).type.ToLower();
					return sType == "checkbox" ? EWebFormObject.wfo_CheckBox : sType == "radio" ? EWebFormObject.wfo_RadioButton : EWebFormObject.wfo_InputText;
				case "textarea":
					return EWebFormObject.wfo_InputText;
				case "select":
					return EWebFormObject.wfo_Dropdown;
				case "img":
					return WebFormSource.SourceType == EWebFormSrcType.Local ? EWebFormObject.wfo_Image : EWebFormObject.wfo_WebObject;
				default:
					return EWebFormObject.wfo_WebObject;
			}
		}

		/// <summary>
		/// Archives a page file of the script's _StaticWeb folder as an MHT beside it (an archive is
		/// left as it is; a missing page is nothing to do); a failed archive throws.
		/// </summary>
		public static void GenerateArchive(string htmlname, string scriptpath)
		{
			string sFile = Path.Combine(Path.Combine(Path.GetDirectoryName(scriptpath), "_StaticWeb"), htmlname);
			string sExt = Path.GetExtension(sFile).ToLower();
			if (sExt == ".mht" || sExt == ".mhtml" || !File.Exists(sFile))
			{
				return;
			}
			if (!Special.MTHML.SaveWebPageToMHTFile(new Uri(sFile).AbsoluteUri, Path.ChangeExtension(sFile, "mht")))
			{
				throw new Exception("X");
			}
		}
	}
}
