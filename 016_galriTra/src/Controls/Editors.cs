/*
 * Builds DevExpress combo box, date and button editors that share simple borders, a palette picked
 * by an EColorGroup value, and custom-drawn drop-down glyphs. Each repository item registers
 * itself with EditorRegistrationInfo from a static constructor, linking an editor name to its
 * control type, ButtonEditViewInfo and a painter. The controls forward ColorGroup and
 * UseColorGroup to their repository items. The items' SetColors methods index the ClientColors
 * arrays by the group's integer value. The painters replace the first button's drawing with a
 * filled strip and a triangle or dots, and the combo item paints its list rows itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;

namespace galriTra.Controls
{
	/// <summary>
	/// The attribute names Register as the registration method, the same method the static
	/// constructor calls.
	/// </summary>
	[UserRepositoryItem("Register")]
	public class RepositoryItemLanvariaComboBox : RepositoryItemComboBox
	{
		internal const string EditorName = "LanvariaComboBoxEdit";

		/// <summary>
		/// Registration runs from here and also from lanvariaComboBox's static constructor,
		/// whichever type is touched first.
		/// </summary>
		static RepositoryItemLanvariaComboBox()
		{
			Register();
		}
		/// <summary>
		/// Hooks the base list-drawing event to the handler below, which first runs subscribers of
		/// this class's own DrawItem and otherwise paints the row itself.
		/// </summary>
		public RepositoryItemLanvariaComboBox() : base()
		{			
			base.DrawItem += new DevExpress.XtraEditors.ListBoxDrawItemEventHandler(RepositoryItemLanvariaComboBox_DrawItem);
		}

		public static void Register()
		{
			// Links the editor name to the lanvariaComboBox control and to one
			// lanvariaComboBoxPainter instance created at registration time.
			EditorRegistrationInfo.Default.Editors.Add(new EditorClassInfo(EditorName, typeof(lanvariaComboBox), typeof(RepositoryItemLanvariaComboBox),
				typeof(ButtonEditViewInfo), new lanvariaComboBoxPainter(), true));
		}

		/// <summary>
		/// Must return the same name passed to Register, because that name is the key linking this
		/// item to its registration entry.
		/// </summary>
		public override string EditorTypeName
		{
			get { return EditorName; }
		}
		private EColorGroup m_ColorGroup = EColorGroup.cgCallcenter;
		[DefaultValue(EColorGroup.cgCallcenter), Category("Appearance")]
		public EColorGroup ColorGroup
		{
			// The new group is applied at once through SetColors, but only when UseColorGroup is
			// already true; otherwise the value is only stored.
			set
			{
				m_ColorGroup = value;
				SetColors();
			}
			get { return m_ColorGroup; }
		}
		private bool m_UseColorGroup = false;
		[DefaultValue(false), Category("Appearance")]
		public bool UseColorGroup
		{
			// Setting false leaves colors applied by an earlier true in place, because SetColors
			// then does nothing.
			set
			{
				m_UseColorGroup = value;
				SetColors();
			}
			get { return m_UseColorGroup; }
		}

		/// <summary>
		/// The enum's integer value is an index into the ClientColors arrays, so each EColorGroup
		/// value used must be a valid index in c_MainColor and c_GridFocusedRowBackColor.
		/// </summary>
		private void SetColors()
		{
			if (m_UseColorGroup)
			{
				int i = (int)m_ColorGroup;
				this.Appearance.BorderColor = ClientColors.c_MainColor[i];
				this.AppearanceDropDown.BorderColor = ClientColors.c_MainColor[i];
				this.m_HighLightColor = ClientColors.c_GridFocusedRowBackColor[i];
			}
		}
		/// <summary>
		/// Row highlight used by the drawing handler. Color.Empty means none chosen yet, and the
		/// handler then takes the color group's focused-row color.
		/// </summary>
		private Color m_HighLightColor = Color.Empty;

		/// <summary>
		/// Holds handlers added through this class's DrawItem, which hides the base event, so
		/// subscribers land in this list rather than the base one.
		/// </summary>
		private DevExpress.XtraEditors.ListBoxDrawItemEventHandler m_eventDrawItem = null;
		public event DevExpress.XtraEditors.ListBoxDrawItemEventHandler DrawItem
		{
			add
			{
				m_eventDrawItem += value;
			}
			remove
			{
				m_eventDrawItem -= value;
			}
		}
		/// <summary>
		/// Subscribers get the first chance to draw. If any of them sets Handled, the default row
		/// drawing below is skipped entirely.
		/// </summary>
		private void RepositoryItemLanvariaComboBox_DrawItem(object sender, DevExpress.XtraEditors.ListBoxDrawItemEventArgs e)
		{
			lanvariaComboBox cmb = sender as lanvariaComboBox;
			if (m_eventDrawItem != null)
			{
				m_eventDrawItem(sender, e);
				if (e.Handled) return;
			}
			// If the sender combo has no highlight, it gets gray, which is replaced by the
			// focused-row color at the index where c_MainColor equals this item's border color;
			// e.g. a border equal to c_MainColor[2] gives c_GridFocusedRowBackColor[2].
			if (cmb.HighLightColor.Equals(Color.Empty))//Если верхний комбобокс не задал хайлайт
			{
				cmb.HighLightColor = ClientColors.c_GrayHightLightColor;
				for (int i = 0; i < ClientColors.c_MainColor.Length; i++)
				{
					if (ClientColors.c_MainColor[i] == this.Appearance.BorderColor)
					{
						cmb.HighLightColor = ClientColors.c_GridFocusedRowBackColor[i];
						break;
					}
				}

			}
			// The fill below uses this item's own highlight, not the combo's, and falls back to
			// the focused-row color of m_ColorGroup.
			if (this.m_HighLightColor.Equals(Color.Empty))
			{
				this.m_HighLightColor = ClientColors.c_GridFocusedRowBackColor[(int)m_ColorGroup];
			}

			// A state with no flags set gets a white background; any other state is filled with
			// the highlight.
			if (e.State == 0)
				e.Graphics.FillRectangle(Brushes.White, e.Bounds);
			else e.Graphics.FillRectangle(e.Cache.GetSolidBrush(m_HighLightColor), e.Bounds);

			// Text is centered vertically, kept on one line, and cut with an ellipsis when it is
			// wider than the row.
			StringFormat stf = new StringFormat();
			stf.LineAlignment = StringAlignment.Center;
			stf.Trimming = StringTrimming.EllipsisCharacter;
			stf.FormatFlags = stf.FormatFlags |= StringFormatFlags.NoWrap;

			e.Graphics.DrawString(e.Item.ToString(), e.Appearance.Font, e.Cache.GetSolidBrush(e.Appearance.ForeColor), e.Bounds, stf);
			stf.Dispose();
			// Marking the event handled stops the editor from drawing the row again over this
			// output.
			e.Handled = true;
		}
	}
	/// <summary>
	/// Inherits the combo item but registers under its own name, with DateEditRepository as the
	/// control and lanvariaDateEditPainter for drawing.
	/// </summary>
	[UserRepositoryItem("Register")]
	public class RepositoryItemLanvariaDateEdit : RepositoryItemLanvariaComboBox
	{
		internal new const string EditorName = "LanvariaDateEdit";

		static RepositoryItemLanvariaDateEdit()
		{
			Register();
		}
		public RepositoryItemLanvariaDateEdit() : base()
		{			
		}

		/// <summary>
		/// Hides the base Register, so this call adds the date editor's entry instead of the
		/// combo's.
		/// </summary>
		public new static void Register()
		{
			EditorRegistrationInfo.Default.Editors.Add(new EditorClassInfo(EditorName, typeof(DateEditRepository), typeof(RepositoryItemLanvariaDateEdit),
				typeof(DevExpress.XtraEditors.ViewInfo.ButtonEditViewInfo), new lanvariaDateEditPainter(), true));
		}

		public override string EditorTypeName
		{
			get { return EditorName; }
		}
		private EColorGroup m_ColorGroup = EColorGroup.cgCallcenter;
		/// <summary>
		/// Hides the base ColorGroup; the base item's m_ColorGroup, which the inherited drawing
		/// handler reads, keeps its own value when this one is set.
		/// </summary>
		[DefaultValue(EColorGroup.cgCallcenter), Category("Appearance")]
		public EColorGroup ColorGroup
		{
			set
			{
				m_ColorGroup = value;
				SetColors();
			}
			get { return m_ColorGroup; }
		}
		private bool m_UseColorGroup = false;
		[DefaultValue(false), Category("Appearance")]
		public bool UseColorGroup
		{
			set
			{
				m_UseColorGroup = value;
				SetColors();
			}
			get { return m_UseColorGroup; }
		}

		/// <summary>
		/// Writes the same border colors as the base version, indexed by this class's group value.
		/// </summary>
		private void SetColors()
		{
			if (m_UseColorGroup)
			{
				int i = (int)m_ColorGroup;
				this.Appearance.BorderColor = ClientColors.c_MainColor[i];
				this.AppearanceDropDown.BorderColor = ClientColors.c_MainColor[i];
				this.m_HighLightColor = ClientColors.c_GridFocusedRowBackColor[i];
			}
		}
		private Color m_HighLightColor = Color.Empty;

		private DevExpress.XtraEditors.ListBoxDrawItemEventHandler m_eventDrawItem = null;
		/// <summary>
		/// Handlers are handed to the base DrawItem, so they are stored in the combo item's handler
		/// list and run by the inherited drawing handler.
		/// </summary>
		public new event DevExpress.XtraEditors.ListBoxDrawItemEventHandler DrawItem
		{
			add
			{
				base.DrawItem += value;
			}
			remove
			{
				base.DrawItem -= value;
			}
		}
		private void RepositoryItemLanvariaComboBox_DrawItem(object sender, DevExpress.XtraEditors.ListBoxDrawItemEventArgs e)
		{
			lanvariaComboBox cmb = sender as lanvariaComboBox;
			if (m_eventDrawItem != null)
			{
				m_eventDrawItem(sender, e);
				if (e.Handled) return;
			}
			if (cmb.HighLightColor.Equals(Color.Empty))//Если верхний комбобокс не задал хайлайт
			{
				cmb.HighLightColor = ClientColors.c_GrayHightLightColor;
				for (int i = 0; i < ClientColors.c_MainColor.Length; i++)
				{
					if (ClientColors.c_MainColor[i] == this.Appearance.BorderColor)
					{
						cmb.HighLightColor = ClientColors.c_GridFocusedRowBackColor[i];
						break;
					}
				}

			}
			if (this.m_HighLightColor.Equals(Color.Empty))
			{
				this.m_HighLightColor = ClientColors.c_GridFocusedRowBackColor[(int)m_ColorGroup];
			}

			if (e.State == 0)
				e.Graphics.FillRectangle(Brushes.White, e.Bounds);
			else e.Graphics.FillRectangle(e.Cache.GetSolidBrush(m_HighLightColor), e.Bounds);

			StringFormat stf = new StringFormat();
			stf.LineAlignment = StringAlignment.Center;
			stf.Trimming = StringTrimming.EllipsisCharacter;
			stf.FormatFlags = stf.FormatFlags |= StringFormatFlags.NoWrap;

			e.Graphics.DrawString(e.Item.ToString(), e.Appearance.Font, e.Cache.GetSolidBrush(e.Appearance.ForeColor), e.Bounds, stf);
			stf.Dispose();
			e.Handled = true;
		}
	}
	public class lanvariaDateEditPainter : DevExpress.XtraEditors.Drawing.ButtonEditPainter
	{
		public lanvariaDateEditPainter()
			: base()
		{
		}
				/// <summary>
				/// Only the first button is drawn, and only when its normal-or-disabled state
				/// agrees with drawNormalDisabled; a call with the other flag value returns without
				/// drawing.
				/// </summary>
				protected override void DrawButtons(ControlGraphicsInfoArgs info, EditorButtonObjectCollection collection, bool drawNormalDisabled)
		{
			if (collection.Count == 0)
				return;
			EditorButtonObjectInfoArgs drawingButton = collection[0];
			bool _normalDisabled = drawingButton.State == ObjectState.Normal || drawingButton.State == ObjectState.Disabled;
			if (_normalDisabled != drawNormalDisabled)
				return;

			// The editor is registered with ButtonEditViewInfo, and this cast relies on that.
			ButtonEditViewInfo vi = info.ViewInfo as ButtonEditViewInfo;
			Color backColor = vi.PaintAppearance.BackColor;
			if (backColor.Equals(Color.Empty))
				backColor = Color.White;

			// The strip is the rightmost 20 pixels of the whole editor bounds, not the button's
			// own bounds. The triangle is centered on the assumption that it is 16 pixels tall,
			// e.g. a 22-pixel editor places it 3 pixels below the top.
			Rectangle r = info.Bounds;
			r.X = r.Right - 20;
			r.Width = 20;
			info.Graphics.FillRectangle(info.Cache.GetSolidBrush(backColor), r);
			// The triangle takes the editor's border color and falls back to c_MainColor[1] when
			// none is set.
			Color triangleColor = info.ViewInfo.Appearance.BorderColor;
			if (triangleColor.Equals(Color.Empty))
				triangleColor = ClientColors.c_MainColor[1];
			info.Graphics.DrawImage(CGraphic.GetTriangePicture(false, triangleColor), r.X, r.Y + (r.Height - 16) / 2);
		}

	}
	/// <summary>
	/// ButtonEdit with a simple white look whose group colors are kept by
	/// RepositoryItemLanvariaButtonEdit.
	/// </summary>
	public class lanvariaButtonEdit : DevExpress.XtraEditors.ButtonEdit
	{
		public lanvariaButtonEdit()
			: base()
		{
			this.Properties.BorderStyle = BorderStyles.Simple;
			this.Properties.Appearance.BackColor = Color.White;
			this.Properties.Appearance.Options.UseBorderColor = true;
			this.Properties.Appearance.Options.UseBackColor = true;
        
			this.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.Properties.AppearanceDisabled.Options.UseBackColor = true;

			this.Properties.ButtonsStyle = BorderStyles.UltraFlat;
			this.Font = CGraphic.UpdateFont(this.Font, CGraphic.DefaultFontSize);
			// Turning the group on and then off runs SetColors once with the default group, which
			// applies its border and disabled colors. Later ColorGroup changes then have no visual
			// effect until UseColorGroup is set true.
			this.Properties.UseColorGroup = true; this.Properties.UseColorGroup = false;
		}
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint(e);
		}

		/// <summary>
		/// Makes sure the repository item's registration has run before the control is used.
		/// </summary>
		static lanvariaButtonEdit()
		{
			RepositoryItemLanvariaButtonEdit.Register();
		}

		public override string EditorTypeName
		{
			get
			{
				return "LanvariaButtonEdit";
			}
		}

		/// <summary>
		/// The cast relies on the registration making RepositoryItemLanvariaButtonEdit this
		/// editor's item type; the designer serializes the item's contents inline.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public new RepositoryItemLanvariaButtonEdit Properties
		{
			get
			{
				return base.Properties as RepositoryItemLanvariaButtonEdit;
			}
		}

		/// <summary>
		/// Both color properties are stored only on the repository item, which applies them.
		/// </summary>
		[DefaultValue(EColorGroup.cgCallcenter), Category("Appearance")]
		public EColorGroup ColorGroup
		{
			set
			{
				this.Properties.ColorGroup = value;
			}
			get { return this.Properties.ColorGroup; }
		}

		
		[DefaultValue(false), Category("Appearance")]
		public bool UseColorGroup
		{
			set
			{
				this.Properties.UseColorGroup = value;
			}
			get { return this.Properties.UseColorGroup; }
		}
	}
	
	[UserRepositoryItem("Register")]
	public class RepositoryItemLanvariaButtonEdit : RepositoryItemButtonEdit
	{
		internal const string EditorName = "LanvariaButtonEdit";
		
		public RepositoryItemLanvariaButtonEdit() : base()
		{			
		}
		static RepositoryItemLanvariaButtonEdit()
		{
			Register();
		}

		public static void Register()
		{
			EditorRegistrationInfo.Default.Editors.Add(new EditorClassInfo(EditorName, typeof(lanvariaButtonEdit), typeof(RepositoryItemLanvariaButtonEdit),
				typeof(ButtonEditViewInfo), new lanvariaButtonEditPainter(), true));
		}

		public override string EditorTypeName
		{
			get { return EditorName; }
		}


		private EColorGroup m_ColorGroup = EColorGroup.cgCallcenter;
		[DefaultValue(EColorGroup.cgCallcenter), Category("Appearance")]
		public EColorGroup ColorGroup
		{
			set
			{
				m_ColorGroup = value;
				SetColors();
			}
			get { return m_ColorGroup; }
		}

		private bool m_UseColorGroup = false;
		[DefaultValue(false), Category("Appearance")]
		public bool UseColorGroup
		{
			set
			{
				m_UseColorGroup = value;
				SetColors();
			}
			get { return m_UseColorGroup; }
		}

		/// <summary>
		/// Unlike the combo item, this also sets a disabled background from c_DisabledColor,
		/// indexed by the same group value.
		/// </summary>
		private void SetColors()
		{
			if (m_UseColorGroup)
			{
				this.Appearance.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
				this.AppearanceDisabled.BackColor = ClientColors.c_DisabledColor[(int)m_ColorGroup];
				this.AppearanceDisabled.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			}
		}
	}

	public class lanvariaButtonEditPainter : DevExpress.XtraEditors.Drawing.ButtonEditPainter
	{
		public lanvariaButtonEditPainter()
			: base()
		{
		}
				/// <summary>
				/// Uses the same first-button and state filter as the other painters.
				/// </summary>
				protected override void DrawButtons(ControlGraphicsInfoArgs info, EditorButtonObjectCollection collection, bool drawNormalDisabled)
		{
			if (collection.Count == 0)
				return;
			EditorButtonObjectInfoArgs drawingButton = collection[0];
			bool _normalDisabled = drawingButton.State == ObjectState.Normal || drawingButton.State == ObjectState.Disabled;
			if (_normalDisabled != drawNormalDisabled)
				return;

			ButtonEditViewInfo vi = info.ViewInfo as ButtonEditViewInfo;
			Color backColor = vi.PaintAppearance.BackColor;
			if (backColor.Equals(Color.Empty))
				backColor = Color.White;

			// Here the first button's own bounds are filled, so the glyph follows the button's
			// position rather than a fixed right-hand strip.
			Rectangle r = drawingButton.Bounds;
			info.Graphics.FillRectangle(info.Cache.GetSolidBrush(backColor), drawingButton.Bounds);
			Color triangleColor = info.ViewInfo.Appearance.BorderColor;
			if (triangleColor.Equals(Color.Empty))
				triangleColor = ClientColors.c_MainColor[1];
			// A Combo button gets the triangle and an Ellipsis button gets three dots; any other
			// kind gets only the filled background.
			switch (drawingButton.Button.Kind)
			{
				case DevExpress.XtraEditors.Controls.ButtonPredefines.Combo:
					{
						info.Graphics.DrawImage(CGraphic.GetTriangePicture(false, triangleColor), r.X, r.Y + (r.Height - 16) / 2);
						break;
					}
				case DevExpress.XtraEditors.Controls.ButtonPredefines.Ellipsis:
					{
						// Three 3x3 dots, 5 pixels apart, start 6 pixels inside the right edge:
						// for Right 100 and height 20 they sit at x 94, 89, 84 and 8 pixels below
						// the top.
						int h = r.Height;
						int right = r.Right - 6;
						Brush br = info.Cache.GetSolidBrush(triangleColor);
						info.Graphics.FillEllipse(br, right, r.Y + (h - 3) / 2, 3, 3);
						info.Graphics.FillEllipse(br, right - 5, r.Y + (h - 3) / 2, 3, 3);
						info.Graphics.FillEllipse(br, right - 10, r.Y + (h - 3) / 2, 3, 3);
						break;
					}
			}
		}

	}
	public class lanvariaComboBox : ComboBoxEdit
	{
		/// <summary>
		/// While true, WndProc handles message 0x20A itself instead of passing it to the base
		/// window procedure.
		/// </summary>
		protected bool m_UseScroll = true;
		/// <summary>
		/// Source of the border colors and the default highlight, which SetColors derives from it.
		/// </summary>
		private Color m_MainColor = Color.FromArgb(152, 192, 109);
		private Color m_HighLightColor = Color.Empty;

		/// <summary>
		/// When set, a disabled combo draws its text cut at the left with a leading ellipsis, so
		/// the end of the text stays visible.
		/// </summary>
		protected bool m_UseLeftDots = false;
		public bool UseLeftDots
		{
			set
			{
				m_UseLeftDots = value;
			}
			get { return m_UseLeftDots; }
		}

		public lanvariaComboBox()
		{
			// SetColors runs first so the border colors are in place before the property block
			// below.
			this.SetColors();
			this.BorderStyle = BorderStyles.Simple;
			// BeginUpdate and EndUpdate group these property changes into a single editor update.
			this.Properties.BeginUpdate();
			this.Properties.AppearanceDisabled.BackColor = Color.FromArgb(235, 240, 220);
			this.Properties.ButtonsStyle = BorderStyles.NoBorder;
			// Assumes the item already has at least one button.
			this.Properties.Buttons[0].Kind = DevExpress.XtraEditors.Controls.ButtonPredefines.Combo;
			this.Properties.AutoHeight = false;
			this.Properties.AllowFocused = false;
			this.Properties.ShowPopupShadow = false;
			this.Properties.DropDownRows = 20;
			this.Properties.EndUpdate();

			this.Font = CGraphic.UpdateFont(this.Font, CGraphic.DefaultFontSize);
			if (this.DesignMode)
			{
				this.Height = 19;
			}
		}


		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint(e);
			if (this.m_UseLeftDots && !this.Enabled)
			{
				Rectangle rtg = this.ClientRectangle;
				// The overlay skips the 1-pixel border and the 20-pixel button strip on the right.
				rtg = new Rectangle(rtg.Left + 1, rtg.Top + 1, rtg.Width - 20, rtg.Height - 2);
				Color c = this.Properties.AppearanceDisabled.BackColor;
				Brush brush = new System.Drawing.SolidBrush(c);
				e.Graphics.FillRectangle(brush, rtg);
				brush.Dispose();

				Brush textBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
				string text = TextFunctions.GetTextInWidth(e.Graphics, this.Text, this.Font, rtg.Width);
				// Keeps as many trailing characters as the right-cut text had: "C:\data\re..."
				// from "C:\data\reports\file.txt" leaves 10 characters, giving "...s\file.txt".
				if (text.EndsWith("..."))
					// обрезал перед маркером сокращения
				{
					text = text.Remove(text.Length - 3, 3);
					// оставляю место для сокращения
					text = this.Text.Substring(this.Text.Length - text.Length, text.Length);
					// то что осталось
					text = "..." + text;
				}

				e.Graphics.DrawString(text, this.Font, textBrush, rtg, ClientStatic.SF_NearCenter_dots);
				textBrush.Dispose();

			}
		}

		private void DrawButton(PaintEventArgs e)
		{
			Rectangle r = this.ClientRectangle;
			if (this.BorderStyle != BorderStyles.NoBorder)
			{
				r.Inflate(-1, -1);
				r.X = r.Right - 20;
				r.Width = 20;
			}
			else
			{
				r.X = r.Right - 20;
				r.Width = 20;
			}
			Color backColor = (this.Enabled) ? this.Properties.Appearance.BackColor : this.Properties.AppearanceDisabled.BackColor;
			if (backColor == Color.Empty)
				backColor = (this.Enabled) ? Color.FromKnownColor(KnownColor.Window) : Color.FromKnownColor(KnownColor.InactiveBorder);
			using (SolidBrush b = new SolidBrush(backColor))
			{
				e.Graphics.FillRectangle(b, r);
				r.Inflate(0, -(r.Height - 16) / 2);
				e.Graphics.DrawImage(CGraphic.GetTriangePicture(false, this.Properties.Appearance.BorderColor), r.X, r.Y);
			}
		}

		/// <summary>
		/// Virtual and called from the constructor, so an override runs before the derived class's
		/// constructor body. LightLight gives a very light tint, which leaves HighLightColor
		/// non-empty after construction.
		/// </summary>
		protected virtual void SetColors()
		{
			this.Properties.Appearance.BorderColor = m_MainColor;
			this.Properties.AppearanceDisabled.BorderColor = m_MainColor;
			this.Properties.AppearanceDropDown.BorderColor = m_MainColor;
			this.m_HighLightColor = ControlPaint.LightLight(m_MainColor);
		}

		public Color MainColor
		{
			set
			{
				// Only a changed color re-runs SetColors, which also resets HighLightColor to the
				// tint of the new color.
				if (m_MainColor != value)
				{
					m_MainColor = value;
					this.SetColors();
				}
			}
			get { return m_MainColor; }
		}
		/// <summary>
		/// The repository item's drawing handler reads and sets this property; Color.Empty makes
		/// that handler choose a color.
		/// </summary>
		public Color HighLightColor
		{
			set
			{
				m_HighLightColor = value;
			}
			get { return m_HighLightColor; }
		}
		static lanvariaComboBox()
		{
			RepositoryItemLanvariaComboBox.Register();
		}

		public override string EditorTypeName
		{
			get
			{
				return "LanvariaComboBoxEdit";
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public new RepositoryItemLanvariaComboBox Properties
		{
			get
			{
				return base.Properties as RepositoryItemLanvariaComboBox;
			}
		}

		[DefaultValue(EColorGroup.cgCallcenter), Category("Appearance")]
		public EColorGroup ColorGroup
		{
			// After storing the group on the item, the disabled background and main color are
			// applied only while UseColorGroup is on. MainColor then re-runs SetColors, which
			// rewrites the border colors and the highlight.
			set
			{
				this.Properties.ColorGroup = value;
				if (this.Properties.UseColorGroup)
				{
					this.Properties.AppearanceDisabled.BackColor = ClientColors.c_DisabledColor[(int)value];
					this.MainColor = ClientColors.c_MainColor[(int)value];
				}
			}
			get { return this.Properties.ColorGroup; }
		}
		[DefaultValue(false), Category("Appearance")]
		public bool UseColorGroup
		{
			set
			{
				this.Properties.UseColorGroup = value;
			}
			get { return this.Properties.UseColorGroup; }
		}

		/// <summary>
		/// For message 0x20A, the high 16 bits of WParam become the delta through a sign-keeping
		/// shift, so 0xFF880000 gives -120. The low and high words of LParam become X and Y. The
		/// message then goes straight to OnMouseWheel and never reaches base.WndProc.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == 0x20A && m_UseScroll)
			{
				int wparam = unchecked((int)m.WParam.ToInt64()) >> 16;
				Point p;
				p = new Point((int)m.LParam.ToInt64());

				MouseEventArgs e = new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, wparam);

				base.OnMouseWheel(e);
			}
			else
			{
				base.WndProc(ref m);
			}
		}

		/// <summary>
		/// dir is the sign of Delta, and a positive delta moves to the previous item. The index is
		/// clamped to the list: index 0 with delta 120 gives -1, clamped to 0; at the last of 5
		/// items, delta -120 gives 5, clamped to 4.
		/// </summary>
		protected void MouseWheelDetected(object sender, MouseEventArgs e)
		{
			if (e.Delta == 0)
				return;
			// определяем направление вращения
			int dir = e.Delta / Math.Abs(e.Delta);
			int index = this.SelectedIndex - dir;
			if (index < 0)
			{
				index = 0;
			}
			else if (index > this.Properties.Items.Count - 1)
			{
				index = this.Properties.Items.Count - 1;
			}
			this.SelectedIndex = index;
		}

	}
	public class lanvariaComboBoxPainter : ButtonEditPainter
	{
		public lanvariaComboBoxPainter()
			: base()
		{
		}
		/// <summary>
		/// Only the first button is drawn, and only in the call whose drawNormalDisabled matches
		/// its state. The glyph strip is the editor's rightmost 20 pixels, with the triangle color
		/// falling back to c_MainColor[1].
		/// </summary>
		protected override void DrawButtons(ControlGraphicsInfoArgs info, EditorButtonObjectCollection collection, bool drawNormalDisabled)
		{
			if (collection.Count == 0)
				return;
			EditorButtonObjectInfoArgs drawingButton = collection[0];
			bool _normalDisabled = drawingButton.State == ObjectState.Normal || drawingButton.State == ObjectState.Disabled;
			if (_normalDisabled != drawNormalDisabled)
				return;

			ButtonEditViewInfo vi = info.ViewInfo as ButtonEditViewInfo;
			Color backColor = vi.PaintAppearance.BackColor;
			if (backColor.Equals(Color.Empty))
				backColor = Color.White;

			Rectangle r = info.Bounds;
			r.X = r.Right - 20;
			r.Width = 20;
			info.Graphics.FillRectangle(info.Cache.GetSolidBrush(backColor), r);
			Color triangleColor = info.ViewInfo.Appearance.BorderColor;
			if (triangleColor.Equals(Color.Empty))
				triangleColor = ClientColors.c_MainColor[1];
			info.Graphics.DrawImage(CGraphic.GetTriangePicture(false, triangleColor), r.X, r.Y + (r.Height - 16) / 2);
		}

	}
}
