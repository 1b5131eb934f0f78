using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using galriTra.Controls.FormObjectInspector;
using galriTra.FormDesigner.Classes;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.Common;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;

namespace galriTra.FormDesigner.Controls
{
	/// <summary>
	/// The base of a form's elements: on the element's panel a check box (when the element has
	/// one), its caption, its inner control (m_Control, made by the element) and the subscription
	/// under it. In the designer a click selects it; at run time the inner control takes the input.
	/// </summary>
	public abstract class AbstractFormUICompositControl : AbstractFormHolder, IFormUIControl
	{
		public const int m_set_MinWidth = 120;
		protected const int m_set_nCaptionWidth = 110;

		protected Control m_Control;
		protected CheckBox m_Check;
		protected Label m_LabelSubscription;
		protected int m_nWidth;
		/// <summary>How an element with a size of its own fits it (1 its content's size, 2 the width it is given, 3-5 stretched).</summary>
		protected int m_nSizeType;
		private readonly FormCell m_Cell;
		private readonly string m_sDefaultText;
		private bool m_bSelected;
		private bool m_bLocked;
		private bool m_bHasSubscription = true;
		private int m_nLeftInterval = 5;
		private string m_sCaption = "";

		protected AbstractFormUICompositControl(FormCell Parent, Point Location, string DefaultText)
			: base(Parent.Executer, Location)
		{
			m_Cell = Parent;
			m_sDefaultText = (DefaultText ?? "").TrimStart('#');
			m_Panel.Parent = Parent.Panel;
			m_Panel.BackColor = Color.Transparent;
			m_Check = new CheckBox();
			m_Check.Size = new Size(14, 14);
			m_Check.Visible = false;
			m_Check.Parent = m_Panel;
			m_Check.CheckedChanged += new EventHandler(Check_CheckedChanged);
			m_LabelSubscription = new Label();
			m_LabelSubscription.AutoSize = false;
			m_LabelSubscription.Height = 14;
			m_LabelSubscription.Parent = m_Panel;
			if (Executer is Designer) InitContextMenu();
		}

		/// <summary>The designer's menu of an element: delete, cut, copy, paste (beside it, in its cell).</summary>
		private void InitContextMenu()
		{
			MenuItemDelete = new MenuItem(Lang.Get("cli.buttons.delete", "Удалить"), new EventHandler(ContextMenu_OnDelete));
			MenuItemCut = new MenuItem(Lang.Get("cli.buttons.cut", "Вырезать"), delegate { Designer.ClipboardAction(EClipboardAction.caCut, this); });
			MenuItemCopy = new MenuItem(Lang.Get("cli.buttons.copy", "Копировать"), delegate { Designer.ClipboardAction(EClipboardAction.caCopy, this); });
			MenuItemPaste = new MenuItem(Lang.Get("cli.buttons.paste", "Вставить"), delegate { Designer.ClipboardAction(EClipboardAction.caPaste, this); });
			m_ContextMenu.MenuItems.AddRange(new MenuItem[] { MenuItemDelete, MenuItemCut, MenuItemCopy, MenuItemPaste });
			m_ContextMenu.Popup += delegate { MenuItemPaste.Enabled = Designer.CanPaste; };
			m_Panel.ContextMenu = m_ContextMenu;
		}

		protected override void ContextMenu_OnDelete(object sender, EventArgs e)
		{
			Designer.SelectControl(this, false);
			Designer.DeleteSelection();
		}

		/// <summary>The caption a new element gets.</summary>
		public string DefaultText { get { return m_sDefaultText; } }

		public override IFormHolder Parent { get { return m_Cell; } }

		/// <summary>The group the element stands in.</summary>
		public FormGroup ParentGroup
		{
			get
			{
				FormRow row = m_Cell == null ? null : m_Cell.Parent as FormRow;
				return row == null ? null : row.Parent as FormGroup;
			}
		}

		/// <summary>The caption shown before the inner control.</summary>
		public string Caption
		{
			get { return m_sCaption; }
			set { m_sCaption = value ?? ""; m_Panel.Invalidate(); }
		}

		/// <summary>The element's inner control (what the operator types in or chooses from).</summary>
		public Control InnerControl { get { return m_Control; } }

		/// <summary>The text of the inner control (what the operator typed or chose).</summary>
		public string Text
		{
			get { return m_Control == null ? "" : m_Control.Text; }
			set { if (m_Control != null) m_Control.Text = value ?? ""; }
		}

		public bool HasSubscription
		{
			get { return m_bHasSubscription; }
			set { m_bHasSubscription = value; m_LabelSubscription.Visible = value; UpdateSize(null); }
		}

		public bool Checked
		{
			get { return m_Check.Checked; }
			set { m_Check.Checked = value; }
		}

		public int LeftInterval
		{
			get { return m_nLeftInterval; }
			set { m_nLeftInterval = value; SetControl(value); }
		}

		public virtual int SizeWidth
		{
			get { return m_nWidth; }
			set
			{
				m_nWidth = value;
				if (m_Control != null) m_Control.Width = value;
				SetControl(LeftInterval);
			}
		}

		public virtual int SizeType
		{
			get { return m_nSizeType; }
			set { m_nSizeType = value; }
		}

		/// <summary>The inner control takes the width its group leaves it (the size type that is not fixed).</summary>
		protected void SetSizeTypeNoFixed()
		{
			FormGroup g = ParentGroup;
			if (m_Control == null || g == null) return;
			m_Control.Width = Math.Max(m_set_MinWidth, g.Panel.ClientSize.Width - m_Control.Left - 24);
		}

		public bool Selected
		{
			get { return m_bSelected; }
			set { m_bSelected = value; m_Panel.Invalidate(); }
		}

		public bool Locked
		{
			get { return m_bLocked; }
			set { m_bLocked = value; }
		}

		/// <summary>The vertical offset of the caption's text from the inner control's top.</summary>
		protected virtual int BaseLine { get { return 3; } }

		/// <summary>Called after a new element's data is made: the data gives the caption and size.</summary>
		public virtual void InitAfter()
		{
			InitAfter_Data();
		}

		/// <summary>Called once the element's data is set: shows it.</summary>
		public virtual void InitAfter_Data()
		{
			try { DataSync(); }
			catch (InvalidPropertyValueException ex) { ClientStatic.Log("_Designer, InitAfter_Data", ex); }
		}

		/// <summary>Shows the element's data: caption, check box, subscription, enabled state, offset.</summary>
		public virtual void DataSync()
		{
			AbstractDataObject_Control d = Data as AbstractDataObject_Control;
			if (d == null) return;
			Caption = GetArgumentStringByTypeForLayout(d.Caption);
			m_Check.Visible = d.HasCheck;
			m_LabelSubscription.Text = GetArgumentStringByTypeForLayout(d.Subscription);
			if (m_Control != null && Executer is Runner) m_Control.Enabled = d.Enabled;
			if (d.Width > 0 && m_Control != null && d.Width != m_nWidth) SizeWidth = d.Width;
			LeftInterval = d.LeftInterval;
		}

		/// <summary>What an argument shows in the layout: a constant its value, others how they read ("= …" for an expression).</summary>
		protected string GetArgumentStringByTypeForLayout(CArgument arg)
		{
			if (arg == null) return "";
			if (arg.ArgType == EArgumentType.Variable && Executer is Runner)
			{
				object v = (Executer as Runner).GetVariableValue(arg.Variable == null ? "" : arg.Variable.Name);
				if (v != null) return Convert.ToString(v);
			}
			return arg.ToString();
		}

		/// <summary>Places the check box, caption, inner control and subscription, and sizes the panel.</summary>
		public virtual void SetControl(int nLeftInterval)
		{
			if (m_Control == null) return;
			int x = nLeftInterval;
			m_Check.Location = new Point(x, 4);
			if (m_Check.Visible) x += 18;
			x += m_set_nCaptionWidth;
			m_Control.Location = new Point(x, 1);
			int h = m_Control.Height + 2;
			m_LabelSubscription.Location = new Point(x, h);
			m_LabelSubscription.Width = m_Control.Width;
			if (m_bHasSubscription && m_LabelSubscription.Text.Length > 0) h += m_LabelSubscription.Height;
			m_Panel.Size = new Size(x + m_Control.Width + 2, h + 1);
			if (m_Cell != null) m_Cell.UpdateSize(this);
		}

		protected virtual void UpdateColors()
		{
		}

		protected virtual void SetInnerControlBackColor(Control ctrl, Color color)
		{
			ctrl.BackColor = color;
		}

		public virtual void SetFont()
		{
		}

		public virtual void SetFont(int nFontDelta)
		{
			if (m_Control != null && nFontDelta != 0)
				m_Control.Font = new Font(m_Control.Font.FontFamily, Math.Max(6f, m_Control.Font.Size + nFontDelta));
		}

		public void PauseRequired(bool value)
		{
			m_Panel.Enabled = !value;
		}

		protected virtual void Check_CheckedChanged(object sender, EventArgs e)
		{
			if (m_Control != null && Executer is Runner) m_Control.Enabled = m_Check.Checked || !m_Check.Visible;
		}

		protected override void UserPaintPanel_Paint(object sender, PaintEventArgs e)
		{
			int x = m_nLeftInterval + (m_Check.Visible ? 18 : 0);
			using (Brush br = new SolidBrush(Container == null ? Color.Black : Container.ColorElementText))
				e.Graphics.DrawString(m_sCaption, m_Panel.Font, br, new RectangleF(x, BaseLine, m_set_nCaptionWidth - 4, 16));
			if (m_bSelected && Container != null)
				using (Pen p = new Pen(Container.ColorCellSelectedBorder))
					e.Graphics.DrawRectangle(p, 0, 0, m_Panel.Width - 1, m_Panel.Height - 1);
		}

		/// <summary>In the designer a click selects the element (with Ctrl: adds it to the selection).</summary>
		public override void UserPaintPanel_MouseDown(object sender, MouseEventArgs e)
		{
			Designer d = Executer as Designer;
			if (d != null && e.Button == MouseButtons.Left)
				d.SelectControl(this, (Control.ModifierKeys & Keys.Control) == Keys.Control);
		}

		public override void Resize()
		{
			SetControl(LeftInterval);
		}

		public override void UpdateSize(IFormControl sender)
		{
			SetControl(LeftInterval);
		}

		public override void Dispose()
		{
			if (m_Control != null && !m_Control.IsDisposed) m_Control.Dispose();
			base.Dispose();
		}
	}
}
