/*
 * Implements a single-line text box that draws itself entirely in OnPaint and handles its own
 * selection, horizontal scrolling, system caret, context menu, clipboard commands, one-step undo
 * and an optional image button at the right edge. Most edits from keys, menu and clipboard build a
 * new string and pass it to SetText. SetText raises the cancellable EditValueChanging, records the
 * undo snapshot, and then raises EditValueChanged and TextChanged; on cancel the caller restores
 * the selection it saved. The selection is an anchor plus a signed length. From it Caret_SetCaret
 * derives the caret position and the scroll offset m_AbsLeftMargin, which OnPaint reuses to place
 * the text, the highlight and the edge fades.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using static lanvaria.UI.Classes.CStatic;

namespace lanvaria.UI
{
	/// <summary>
	/// Derives from Control rather than TextBox, so every editing behaviour, including caret and
	/// clipboard handling, is implemented in this class.
	/// </summary>
	public class OTextBox : System.Windows.Forms.Control
	{
		private const int m_mrgX = 2;
		private const int m_mrgY = 1;

		/// <summary>
		/// Measures string widths, maps x offsets to character indexes and draws text for the
		/// current font. It is created in the constructor, updated or created in OnFontChanged and
		/// disposed in Dispose.
		/// </summary>
		private StrMeasure mes;

        /// <summary>
        /// Cached delegate handed out by h_RightChange.
        /// </summary>
        private ControlButton.ChangeHandler f_RightChange;
        /// <summary>
        /// Backing field of ButtonRight. Only the property setter subscribes to the button's
        /// FieldChange, so repainting on button changes depends on assigning through the property.
        /// </summary>
        public ControlButton m_ButtonRight = null;
		private bool m_AllowCopy = true;
		private bool m_AutoSize = true;
		/// <summary>
		/// ReadOnly blocks changes to the text but keeps selection and copying. ViewOnly also
		/// blocks selection, the caret and copying.
		/// </summary>
		private bool m_ReadOnly = false;
		private bool m_ViewOnly = false;
        private event EventHandler borderColorChanged;
        private event EventHandler buttonRightClick;
        private event EditValueChangingEventHandler editValueChanging;
        private event EditValueChangedEventHandler editValueChanged;
		/// <summary>
		/// Context menu items, given captions by SetCaptions and wired up in MenuInit. menu_Popup
		/// enables them according to the current state.
		/// </summary>
		private MenuItem itemCancel = new MenuItem();
		private MenuItem itemCut = new MenuItem();
		private MenuItem itemCopy = new MenuItem();
		private MenuItem itemPast = new MenuItem();
		private MenuItem itemDelete = new MenuItem();
		private MenuItem itemSelectAll = new MenuItem();
		private ContextMenu menu = new ContextMenu();
		/// <summary>
		/// Value of the Cursor property. The pointer actually shown is chosen in AfterMouseMove.
		/// </summary>
		private System.Windows.Forms.Cursor m_Cursor = System.Windows.Forms.Cursors.Default;

		private System.Drawing.Color m_BorderColor = System.Drawing.Color.Black;
		private System.Drawing.Color m_SelectColor = System.Drawing.SystemColors.Highlight;
		private System.Drawing.Color m_SelectTextColor = System.Drawing.SystemColors.HighlightText;
		private System.Drawing.Color m_CaretColor = System.Drawing.Color.Black;
		private int m_BorderWidth = 1;
		private ushort m_sLeftMargin = 2;

        /// <summary>
        /// Установка кастомных шрифтов для всех контролов. Применяется для разных языков.
        /// Лучше использовать статичный конструктор для запуска.
        /// </summary>
	    public static void SetLongFont(FontFamily family, float sizecoef)
	    {
	        // Non-positive coefficients fall back to 1, so the Font setter never multiplies a size
	        // by zero or a negative number. Only fonts assigned after this call are affected.
	        m_sizecoef = sizecoef > 0 ? sizecoef : 1;
	        m_family = family;
	    }

	    /// <summary>
	    /// Shared by every OTextBox. When non-null, the Font setter swaps this family into every
	    /// font assigned.
	    /// </summary>
	    private static FontFamily m_family = null;
        private static float m_sizecoef = 1;


        /// <summary>
        /// GDI bitmap handle behind the current caret shape. It is owned here and deleted in
        /// Caret_RemoveCaret.
        /// </summary>
        private IntPtr m_CaretBitmap = IntPtr.Zero;
		private bool m_CaretCreated = false;
		/// <summary>
		/// True while EditValueChanging handlers run, so any call that reaches Caret_SetCaret
		/// during them returns at once.
		/// </summary>
		private bool m_SkipSetCaret = false;
		/// <summary>
		/// Tick count of the last undo snapshot, compared against the current tick count in
		/// SetText.
		/// </summary>
		private uint lastChangeTime;

		private bool m_Focused = false;
		/// <summary>
		/// Horizontal scroll offset of the text in pixels. It is 0 when the text starts at the left
		/// margin and negative when the text is shifted left to keep the caret visible.
		/// </summary>
		private float m_AbsLeftMargin = 0;
		/// <summary>
		/// Selection anchor. The caret sits at m_SelectionStart + m_SelectionLength, and a negative
		/// length selects to the left of the anchor. Example: in "hello", start 4 and length -2
		/// select "ll" with the caret at 2.
		/// </summary>
		private int m_SelectionStart = 0;
		private int m_SelectionLength = 0;
		/// <summary>
		/// Set by the SelectionStart and SelectionLength setters so the next OnPaint repositions
		/// the caret.
		/// </summary>
		private bool m_CaretInvalid = false;
		/// <summary>
		/// Text to restore on undo. Null means there is nothing to undo, which also disables the
		/// Cancel menu item.
		/// </summary>
		private string lastText = null;
		/// <summary>
		/// Hover and pressed state of the right button. They choose the bitmap OnPaint draws and
		/// decide whether OnMouseUp raises ButtonRightClick.
		/// </summary>
		private bool m_RightHover = false;
		private bool m_RightDown = false;
        /// <summary>
        /// Color.Empty means the normal color is used while disabled; see OnPaint.
        /// </summary>
        private System.Drawing.Color m_DisabledForeColor = System.Drawing.Color.Empty;
        private System.Drawing.Color m_DisabledBackColor = System.Drawing.Color.Empty;
        private System.Drawing.Color m_DisabledBorderColor = System.Drawing.Color.Empty;

        /// <summary>
        /// COntol constructor
        /// </summary>
		public OTextBox()
		{
			// UserPaint and AllPaintingInWmPaint hand all drawing to OnPaint, and ResizeRedraw
			// repaints on every resize. Selectable lets the control take focus, which the caret
			// and key handling need.
			SetStyle(System.Windows.Forms.ControlStyles.UserPaint |
					System.Windows.Forms.ControlStyles.ResizeRedraw |
					System.Windows.Forms.ControlStyles.Selectable |
					System.Windows.Forms.ControlStyles.UserMouse |
					System.Windows.Forms.ControlStyles.AllPaintingInWmPaint |
					System.Windows.Forms.ControlStyles.DoubleBuffer, true);

			MenuInit();
			// With AutoSize on, SetBoundsCore replaces the height 20 given here with
			// GetAutoHeight().
			this.Size = new System.Drawing.Size(160, 20);
            // Goes through the overridden Font setter, so a family set by SetLongFont applies here
            // too. Assigning Font can reach OnFontChanged, which creates mes; the null check below
            // keeps it from being created twice.
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);

			if ( mes == null )
			{
				System.Drawing.Graphics graph = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);

				// The DpiX property value now corresponds to the resolution of the graphics object
				// you're currently drawing into.

				float dpi_Y = (graph.DpiX * Font.SizeInPoints) / 72;
				graph.Dispose();
				mes = new StrMeasure(this.Font.FontFamily, dpi_Y, Font.Style);
			}

			this.BackColor = System.Drawing.SystemColors.Window;
		}

		protected override void Dispose(bool disposing)
		{
			if ( mes != null )
			{
				mes.Dispose();
				mes = null;
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Expects at least six captions in menu order: undo, cut, copy, paste, delete, select all.
		/// With fewer the indexing throws IndexOutOfRangeException.
		/// </summary>
		public void SetCaptions(string[] captions)
		{
			string cancelCaption = captions[0];
			string cutCaption = captions[1];
			string copyCaption = captions[2];
			string pastCaption = captions[3];
			string deleteCaption = captions[4];
			string selectAllCaption = captions[5];

			itemCancel.Text = cancelCaption;
			itemCut.Text = cutCaption;
			itemCopy.Text = copyCaption;
			itemPast.Text = pastCaption;
			itemDelete.Text= deleteCaption;
			itemSelectAll.Text= selectAllCaption;
		}

		private void MenuInit()
		{
			// Default captions; calling SetCaptions afterwards replaces them.
			SetCaptions(new String[]
							{
								"Отменить",
								"Вырезать",
								"Копировать",
								"Вставить",
								"Удалить",
								"Выделить все"
							});

			itemCancel.Click += new EventHandler(itemCancel_Click);
			itemCut.Click += new EventHandler(itemCut_Click);
			itemCopy.Click += new EventHandler(itemCopy_Click);
			itemPast.Click += new EventHandler(itemPast_Click);
			itemDelete.Click += new EventHandler(itemDelete_Click);
			itemSelectAll.Click += new EventHandler(itemSelectAll_Click);

			menu.MenuItems.Add(itemCancel);
			// "-" entries become separators.
			menu.MenuItems.Add("-");
			menu.MenuItems.Add(itemCut);
			menu.MenuItems.Add(itemCopy);
			menu.MenuItems.Add(itemPast);
			menu.MenuItems.Add(itemDelete);
			menu.MenuItems.Add("-");
			menu.MenuItems.Add(itemSelectAll);
			menu.Popup += new EventHandler(menu_Popup);
		}

		private void menu_Popup(object sender, System.EventArgs e)
		{
			// A failure reading the clipboard leaves data null, which disables Paste.
			string data = null;
			try
			{
				data = Clipboard.GetDataObject().GetData(typeof(string)) as string;
			}
			catch{}

			// ViewOnly disables every item. ReadOnly leaves only Copy and Select All available.
			itemCancel.Enabled = !ViewOnly && !m_ReadOnly && lastText != null;
			itemCut.Enabled = !ViewOnly && !m_ReadOnly && AllowCopy && SelectionLength != 0;
			itemCopy.Enabled = !ViewOnly && AllowCopy && SelectionLength != 0;
			itemPast.Enabled = !ViewOnly && !m_ReadOnly && data != null;
			itemDelete.Enabled = !ViewOnly && !m_ReadOnly && SelectionLength != 0;
			itemSelectAll.Enabled = !ViewOnly && this.Text != "";
		}

		private void itemSelectAll_Click(object sender, System.EventArgs e)
		{
			DoSelectAll();
		}

		private void itemDelete_Click(object sender, System.EventArgs e)
		{
			DoDelete();
		}

		private void itemPast_Click(object sender, System.EventArgs e)
		{
			DoPast();
		}

		private void itemCopy_Click(object sender, System.EventArgs e)
		{
			DoCopy();
		}

		private void itemCut_Click(object sender, System.EventArgs e)
		{
			DoCut();
		}

		private void itemCancel_Click(object sender, System.EventArgs e)
		{
			DoUndo();
		}

		/// <summary>
		/// Swaps the current text with lastText, so a second undo redoes. It writes base.Text
		/// directly, which skips EditValueChanging, EditValueChanged and the undo timer, and then
		/// selects everything.
		/// </summary>
		private void DoUndo()
		{
			if( !ViewOnly && !m_ReadOnly && lastText != null)
			{
				string newText = lastText;
				lastText = base.Text;
				base.Text = newText;
				SelectAll();
			}
		}

		/// <summary>
		/// Replaces the selection with clipboard text and puts the caret after the inserted text.
		/// Returns true when the clipboard held a string, even if SetText was cancelled, so Ctrl+V
		/// is then not passed on to the base class.
		/// </summary>
		private bool DoPast()
		{
			string result = Text;
			int oldSel = m_SelectionStart;
			int oldLen = m_SelectionLength;

			if ( !ViewOnly && !m_ReadOnly )
			{
				try
				{
					string data = Clipboard.GetDataObject().GetData(typeof(string)) as string;
					if ( data != null )
					{
						// A leftward selection is removed and the anchor moved to its left end, so
						// the insert lands where the selection began. Example: start 5 and length
						// -3 remove indexes 2..4 and leave start 2.
						if ( m_SelectionLength < 0 )
						{
							result = result.Remove(m_SelectionStart + m_SelectionLength, -m_SelectionLength);
							m_SelectionStart += m_SelectionLength;
						}
						else
							result = result.Remove(m_SelectionStart, m_SelectionLength);
						result = result.Insert(m_SelectionStart, data);

                        // Проверка на превышение max длины в БД
                        if (result.Length > ushort.MaxValue)
                            result = result.Substring(0, ushort.MaxValue);

						// Clamped because the 65535-character cap can cut off part of the pasted
						// data.
						m_SelectionStart = Math.Min(m_SelectionStart + data.Length, result.Length);
						m_SelectionLength = 0;

						// When a handler cancels, the text is unchanged and the saved selection is
						// restored.
						if ( !SetText(result) )
						{
							m_SelectionStart = oldSel;
							m_SelectionLength = oldLen;
						}

						Caret_SetCaret();
						Invalidate();
						return true;
					}
				}
				catch {}
			}
			return false;
		}

		/// <summary>
		/// Copying and removal are gated separately. With ReadOnly set, the selection is still
		/// copied, but nothing is removed and false is returned, letting Ctrl+X go on to the base
		/// class. An empty selection does nothing.
		/// </summary>
		private bool DoCut()
		{
			string result = Text;
			int oldSel = m_SelectionStart;
			int oldLen = m_SelectionLength;
			if ( m_SelectionLength != 0 )
			{
				if ( !ViewOnly && m_AllowCopy )
				{
					try
					{
						string data;
						if (m_SelectionLength > 0)
							data = result.Substring(m_SelectionStart, m_SelectionLength);
						else
							data = result.Substring(m_SelectionStart + m_SelectionLength, -m_SelectionLength);
                        Clipboard.SetDataObject(data, false);
					}
					catch {}
				}
				if ( !ViewOnly && !m_ReadOnly)
				{
					if ( m_SelectionLength < 0 )
					{
						result = result.Remove(m_SelectionStart + m_SelectionLength, -m_SelectionLength);
						m_SelectionStart += m_SelectionLength;
					}
					else if (m_SelectionLength > 0 )
						result = result.Remove(m_SelectionStart, m_SelectionLength);
					m_SelectionLength = 0;

					if ( !SetText(result) )
					{
						m_SelectionStart = oldSel;
						m_SelectionLength = oldLen;
					}
					Caret_SetCaret();
					Invalidate();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns true whenever copying is allowed, even with an empty selection or a clipboard
		/// failure, so Ctrl+C is then consumed.
		/// </summary>
		private bool DoCopy()
		{
			string result = Text;
			if ( !ViewOnly && m_AllowCopy )
			{
				try
				{
					if ( m_SelectionLength != 0 )
					{
						string data;
						if (m_SelectionLength > 0)
							data = result.Substring(m_SelectionStart, m_SelectionLength);
						else
							data = result.Substring(m_SelectionStart + m_SelectionLength, -m_SelectionLength);
                        Clipboard.SetDataObject(data, false);
					}
				}
				catch {}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Deletes the selection, or with no selection the character after the caret. At the end of
		/// the text with no selection, SetText receives the unchanged string and does nothing.
		/// </summary>
		private void DoDelete()
		{
			string result = Text;
			int oldSel = m_SelectionStart;
			int oldLen = m_SelectionLength;

			if ( !ViewOnly && !m_ReadOnly)
			{
				if ( m_SelectionLength < 0 )
				{
					result = result.Remove(m_SelectionStart + m_SelectionLength, -m_SelectionLength);
					m_SelectionStart += m_SelectionLength;
				}
				else if (m_SelectionLength > 0 )
					result = result.Remove(m_SelectionStart, m_SelectionLength);
				else if (m_SelectionStart < Text.Length)
					result = result.Remove(m_SelectionStart, 1);
				m_SelectionLength = 0;

				if ( !SetText(result) )
				{
					m_SelectionStart = oldSel;
					m_SelectionLength = oldLen;
				}
				Caret_SetCaret();
				Invalidate();
			}
		}

		/// <summary>
		/// Unlike the public SelectAll, it does nothing in ViewOnly mode and reports that to the
		/// caller.
		/// </summary>
		private bool DoSelectAll()
		{
			if ( !ViewOnly )
			{
				m_SelectionStart = 0;
				m_SelectionLength = Text.Length;
				Caret_SetCaret();
				Invalidate();
				return true;
			}
			return false;
		}

        private void RightChange(object sender, ControlButton.EChangedField field)
        {
            this.Invalidate();
        }

        // Избежание утечки памяти
        private ControlButton.ChangeHandler h_RightChange
        {
            // Creates the delegate once, so the -= in the ButtonRight setter removes the same
            // instance that += added.
            get
            {
                if (f_RightChange == null)
                    f_RightChange = new ControlButton.ChangeHandler(RightChange);
                return f_RightChange;
            }
        }

        /// <summary>
        /// Кнопка в правой части Control-а 
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public ControlButton ButtonRight
        {
            get { return m_ButtonRight; }
            set
            {
                // Unsubscribes from the previous button before switching, so a replaced button no
                // longer triggers repaints here.
                if (m_ButtonRight != null)
                    m_ButtonRight.FieldChange -= h_RightChange;

                m_ButtonRight = value;
                if (m_ButtonRight != null)
                    m_ButtonRight.FieldChange += h_RightChange;

                Invalidate();
            }
        }

		[System.ComponentModel.DefaultValue(typeof(System.Drawing.Size), "160,20")]
		public new System.Drawing.Size Size
		{
			get {return base.Size;}
			set {base.Size = value;}
		}

		[System.ComponentModel.DefaultValue(true)]
		[System.ComponentModel.Category("Behavior")]
		public virtual bool AllowCopy
		{
			get {return m_AllowCopy;}
			set {m_AllowCopy = value;}
		}

		[System.ComponentModel.Category("Behavior")]
		[System.ComponentModel.DefaultValue(true)]
		public bool AutoSize
		{
			get {return m_AutoSize;}
			// Re-applies the current bounds so SetBoundsCore switches to or from the automatic
			// height right away.
			set
			{
				m_AutoSize = value;
				SetBoundsCore(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height, System.Windows.Forms.BoundsSpecified.None);
			}
		}

		[System.ComponentModel.Category("Behavior")]
		[System.ComponentModel.DefaultValue(false)]
		public bool ReadOnly
		{
			get {return m_ReadOnly;}
			set {m_ReadOnly = value;}
		}

		[System.ComponentModel.DefaultValue(false)]
		[System.ComponentModel.Category("Behavior")]
		public bool ViewOnly
		{
			get {return m_ViewOnly;}
			// Leaving or entering ViewOnly destroys the caret and collapses the selection to the
			// start. The caret comes back on the next focus.
			set 
			{
				m_ViewOnly = value;
				Caret_RemoveCaret();
				m_SelectionStart = 0;
				m_SelectionLength = 0;
				Invalidate();
			}
		}

        /// <summary>
        /// Cursor of control
        /// </summary>
		public System.Windows.Forms.Cursor Cursor
		{
			// Hides Control.Cursor and only stores the value. The pointer shown is set on
			// base.Cursor in AfterMouseMove, as either an I-beam or the default arrow.
			get {return m_Cursor;}
			set {m_Cursor = value;}
		}

        /// <summary>
        /// Color changed event
        /// </summary>
		public event EventHandler BorderColorChanged
		{
			add { borderColorChanged += value; }
			remove { borderColorChanged -= value; }
		}

        /// <summary>
        /// Triggers on color change
        /// </summary>
        /// <param name="e">Event arguments</param>
		public virtual void OnBorderColorChanged(EventArgs e)
		{
			if ( this.borderColorChanged != null )
				this.borderColorChanged(this, e);
		}

        /// <summary>
        /// Border color
        /// </summary>
		[System.ComponentModel.DefaultValue(typeof(System.Drawing.Color), "0,0,0")]
		[System.ComponentModel.Category("Appearance")]
		public System.Drawing.Color BorderColor
		{
			get {return m_BorderColor;}
			set 
			{
				// BorderColorChanged fires only on an actual change.
				if ( m_BorderColor != value )
				{
					m_BorderColor = value;
					Invalidate();
					OnBorderColorChanged(new EventArgs());
				}
			}
		}

        /// <summary>
        /// Color of selected area
        /// </summary>
		[System.ComponentModel.DefaultValue(typeof(System.Drawing.Color), "Highlight")]
		[System.ComponentModel.Category("Appearance")]
		public System.Drawing.Color SelectColor
		{
			get { return m_SelectColor; }
			set {m_SelectColor = value; Invalidate();}
		}

        /// <summary>
        /// Color of selected text
        /// </summary>
		[System.ComponentModel.DefaultValue(typeof(System.Drawing.Color), "HighlightText")]
		[System.ComponentModel.Category("Appearance")]
		public System.Drawing.Color SelectTextColor
		{
			get {return m_SelectTextColor;}
			set {m_SelectTextColor = value; Invalidate();}
		}

        /// <summary>
        /// Caret(text cursor) color
        /// </summary>
		[System.ComponentModel.DefaultValue(typeof(System.Drawing.Color), "0,0,0")]
		[System.ComponentModel.Category("Appearance")]
		public System.Drawing.Color CaretColor
		{
			get { return m_CaretColor; }
			// The caret bitmap bakes in this color, so it is rebuilt when focused. Otherwise
			// OnGotFocus builds the caret with the new color.
			set
			{
				m_CaretColor = value;
				if ( m_Focused )
				{
					Caret_UpdateCaret();
					Caret_SetCaret();
				}
			}
		}

        /// <summary>
        /// Width of border
        /// </summary>
        [System.ComponentModel.DefaultValue(1)]
		[System.ComponentModel.Category("Appearance")]
		public virtual int BorderWidth
		{
			get {return m_BorderWidth;}
			set {m_BorderWidth = value; Invalidate();}
		}

	    /// <summary>
        /// Отступ между текстом и границей контрола.
        /// Размерность - пиксели(px) 
        /// </summary>
        [System.ComponentModel.DefaultValue(2)]
        [System.ComponentModel.Category("Appearance")]
        private ushort sMarginLeft
        {
            get { return m_sLeftMargin; }
            set { m_sLeftMargin = value; Invalidate(); }
        }

        /// <summary>
        /// Обработка клика на RightButton
        /// </summary>
        public event EventHandler ButtonRightClick
        {
            add { buttonRightClick += value; }
            remove { buttonRightClick -= value; }
        }

	    /// <summary>
        /// Change value of text box event
        /// </summary>
        public event EditValueChangingEventHandler EditValueChanging
        {
            add { editValueChanging += value; }
            remove { editValueChanging -= value; }
        }

        /// <summary>
        /// Changed value of text box event
        /// </summary>
        public event EditValueChangedEventHandler EditValueChanged
        {
            add { editValueChanged += value; }
            remove { editValueChanged -= value; }
        }


        /// <summary>
        /// Текущая отображаемая строка. По этому полю производится изменение лимита ширины.
        /// </summary>
        /// <returns>Набор символов, уменьшенный в пользу расширений интерфейса</returns>
        protected virtual string GetVisibleString()
        {
            // Measurement, caret placement, click mapping, word jumps and painting all use this
            // string, with selection indexes taken from Text. An override therefore needs at least
            // as many characters as the selection reaches, or Substring calls throw.
            return Text;
        }

        /// <summary>
        /// Выполнение события "Нажатие на кнопку справа"
        /// </summary>
        protected virtual void OnButtonRightClick(EventArgs e)
        {
            if (this.buttonRightClick != null)
                this.buttonRightClick(this, e);
        }

        /// <summary>
        /// Вычисление высоты TextBox-а в целях визуального комфорта.
        /// Определить для наследников.
        /// </summary>
        protected virtual int GetAutoHeight()
        {
            // Used by SetBoundsCore as the forced height while AutoSize is on.
            return 20;
        }

		/// <summary>
		/// Builds a caret bitmap 1 pixel wide spanning the inner height. Example: Height 20 with
		/// border 1 gives 20 - 2 - 2 = 16. Each channel of the fill is BackColor XOR CaretColor, so
		/// XOR-ing it onto a BackColor pixel yields CaretColor: white and black give 255 ^ 0 = 255,
		/// then 255 ^ 255 = 0.
		/// </summary>
		private void Caret_UpdateCaret()
		{
			if ( m_CaretCreated)
				Caret_RemoveCaret();
            int widthCaret = 1;
            int bw = (m_BorderWidth > 0 ? m_BorderWidth : 0);
            int widthBMP = 1;
			int heightBMP = this.Height - 2*(widthCaret) - 2*bw;
			if ( heightBMP > 0)
			{
				Bitmap bmp = new Bitmap(widthBMP, heightBMP);
				System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bmp);
                System.Drawing.Color foncolor = System.Drawing.Color.FromArgb(BackColor.R ^ CaretColor.R, BackColor.G ^ CaretColor.G, BackColor.B ^ CaretColor.B);
				SolidBrush brush = new SolidBrush(foncolor);
				try
				{
					graphics.FillRectangle(brush, 0, 0, widthBMP, heightBMP);
				}
				finally
				{
					brush.Dispose();
				}
				graphics.Dispose();
				// GetHbitmap produces a separate GDI bitmap, so the managed Bitmap can be
				// disposed. The handle lives until Caret_RemoveCaret deletes it.
				m_CaretBitmap = bmp.GetHbitmap();
				bmp.Dispose();
				User32.CreateCaret(Handle, m_CaretBitmap, widthBMP, heightBMP);
			}
			// Marked created even when the control is too short for a bitmap, so Caret_SetCaret
			// does not retry creation on every call.
			m_CaretCreated = true;
		}

		private void Caret_RemoveCaret()
		{
			User32.DestroyCaret();
			if ( m_CaretBitmap != IntPtr.Zero )
			{
				Gdi32.DeleteObject(m_CaretBitmap);
				m_CaretBitmap = IntPtr.Zero;
			}
			m_CaretCreated = false;
		}

		private void Caret_HideCaret()
		{
			User32.HideCaret(Handle);
		}

		/// <summary>
		/// While focused, places the caret at the end of the selection and adjusts m_AbsLeftMargin
		/// so that point stays inside the text area, then shows the caret. Exceptions are
		/// swallowed.
		/// </summary>
		private void Caret_SetCaret()
		{
			try
			{
				if ( m_SkipSetCaret ) return;
				if ( m_Focused )
				{
					if ( !m_CaretCreated )
						Caret_UpdateCaret();

					string txt = GetVisibleString();

					const int marginLeft = 2;
					int caret_Y = 1;
					int bw = (m_BorderWidth > 0 ? m_BorderWidth : 0);
					int rbw = (m_ButtonRight != null && m_ButtonRight.Width > 0 ? m_ButtonRight.Width : 0);

					// Move the caret to the new location.
					int posx = (int)mes.StrLen(txt.Substring(0, m_SelectionStart + m_SelectionLength));
					int caret_X = (int)m_AbsLeftMargin + bw + marginLeft + posx;
					caret_Y += bw;

					// если вылезли за пределы видимости, то устанавливаем m_AbsLeftMargin и caret_X
					if ( caret_X >= this.Width - bw - marginLeft - rbw)
					{
						caret_X = this.Width - bw - marginLeft - rbw - 1;
						m_AbsLeftMargin = caret_X - bw - marginLeft - posx;
					}
					else if ( caret_X < bw + marginLeft )
					{
						caret_X = bw + marginLeft;
						m_AbsLeftMargin = caret_X - bw - marginLeft - posx;
					}
					else
					{
					    // Caret already visible. If the whole text fits, the offset resets to 0.
					    // If scrolling has left empty space after the end of the text, the text is
					    // pulled right.
					    int strLen = (int) mes.StrLen(txt);
						if ( strLen < ClientRectangle.Width - 2 * bw - 2 * marginLeft - rbw )
						{
							m_AbsLeftMargin = 0;
							caret_X = bw + marginLeft + posx;
						}
						else if ( m_AbsLeftMargin + bw + marginLeft + strLen < ClientRectangle.Width - bw - marginLeft - rbw - 1 )
						{
							// Example: Width 100, border 1, no button, strLen 150. The condition
							// holds while the offset is below -57, so an offset of -70 becomes -57
							// and the text ends at -57 + 3 + 150 = 96.
							m_AbsLeftMargin = ClientRectangle.Width - 2 * bw - 2 * marginLeft - rbw - strLen - 1;
							caret_X = (int)m_AbsLeftMargin + bw + marginLeft + posx;
						}
					}
					User32.SetCaretPos(caret_X, caret_Y);
					User32.ShowCaret(Handle);
				}
			}
			catch(Exception ex)
			{
				ex.ToString();
			}
		}
		private int GetCharIndex(int mouseX)
		{
			int marginLeft = 2;
			int bw = (m_BorderWidth > 0 ? m_BorderWidth : 0);
			// Converts the pointer x to text coordinates by removing the border, the margin and
			// the scroll offset before asking mes for the index.
			return mes.GetCharIndex(GetVisibleString(), mouseX - bw - marginLeft - m_AbsLeftMargin);
		}

		/// <summary>
		/// Central edit path. It returns false only when an EditValueChanging handler cancels; an
		/// unchanged string returns true without raising anything.
		/// </summary>
		private bool SetText(string str)
		{
			if ( base.Text != str )
			{
			    EditValueChangingEventArgs e;
				try
				{
					m_SkipSetCaret = true;
					e = new EditValueChangingEventArgs(str, base.Text);
					internal_OnEditValueChanging(e);
					if ( e.Cancel )
						return false;
				}
				finally
				{
					m_SkipSetCaret = false;
				}

				// Unsigned subtraction keeps delta right when TickCount wraps. A new snapshot is
				// taken only when more than a second has passed since the previous one, so edits
				// within that second share one undo step.
				uint currChangeTime = (uint)Environment.TickCount;
				uint delta = currChangeTime - lastChangeTime;
				if ( delta > 1000 )
				{
					lastText = base.Text;
					lastChangeTime = currChangeTime;
				}
				base.Text = str;
                // Order of notifications: EditValueChanged, then internal_OnTextChanged, then
                // TextChanged.
                if (editValueChanged != null)
                {
                    EditValueChangedEventArgs args = new EditValueChangedEventArgs(str);
                    editValueChanged(this, args);
                }

                // Внутреннее событие изменения текста
				internal_OnTextChanged();
				base.OnTextChanged(new EventArgs());
			}
			return true;
		}

        /// <summary>
        /// Выполнение события "Изменение называния"
        /// </summary>
        /// <param name="e">Аргументы события</param>
        protected virtual void internal_OnEditValueChanging(EditValueChangingEventArgs e)
        {
            if (this.editValueChanging != null)
                this.editValueChanging(this, e);
        }

        /// <summary>
        /// Переопеределяемое внутреннее событие изменения текста
        /// </summary>
        protected virtual void internal_OnTextChanged()
        {
            ;
        }

        /// <summary>
        /// Выполнения действий при двойном щелчке мыши
        /// </summary>
        /// <param name="e">Аргументы события</param>
        protected override void OnDoubleClick(EventArgs e)
        {
            // A double click selects the whole text rather than a word.
            base.OnDoubleClick(e);
            if (!ViewOnly)
                SelectAll();
        }

	    /// <summary>
        /// Начальная позиция выделения 
        /// </summary>
        public int SelectionStart
        {
            // Values are stored as given. Callers keep start and start + length within
            // 0..Text.Length, because painting and caret placement index the text with them.
            get { return m_SelectionStart; }
            set
            {
                m_SelectionStart = value;
                m_CaretInvalid = true;
                Invalidate();
            }
        }

        /// <summary>
        /// Длина выделенной области
        /// </summary>
        public int SelectionLength
        {
            get { return m_SelectionLength; }
            set
            {
                m_SelectionLength = value;
                m_CaretInvalid = true;
                Invalidate();
            }
        }

        /// <summary>
        /// Цвет шрифта недоступного контрола
        /// </summary>
        public System.Drawing.Color DisabledForeColor
        {
            get { return m_DisabledForeColor; }
            set
            {
                m_DisabledForeColor = value;
            }
        }

        /// <summary>
        /// Цвет фона недоступного контрола
        /// </summary>
        public System.Drawing.Color DisabledBackColor
        {
            get { return m_DisabledBackColor; }
            set
            {
                m_DisabledBackColor = value;
            }
        }

        /// <summary>
        /// Цвет рамки недоступного контрола
        /// </summary>
        public System.Drawing.Color DisabledBorderColor
        {
            get { return m_DisabledBorderColor; }
            set
            {
                m_DisabledBorderColor = value;
            }
        }

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				// Deferred caret placement requested by the SelectionStart and SelectionLength
				// setters.
				if ( m_CaretInvalid )
				{
					m_CaretInvalid = false;
					Caret_SetCaret();
				}

				// The disabled colors apply only when the control is disabled and the color is not
				// Color.Empty.
				System.Drawing.Color fore = this.Enabled || m_DisabledForeColor == System.Drawing.Color.Empty ? ForeColor : m_DisabledForeColor;
				System.Drawing.Color back = this.Enabled || m_DisabledBackColor == System.Drawing.Color.Empty ? BackColor : m_DisabledBackColor;
				System.Drawing.Color border = this.Enabled || m_DisabledBorderColor == System.Drawing.Color.Empty ? m_BorderColor : m_DisabledBorderColor;

				int marginLeft = 2;
				int caret_Y = 1;
				int bw = (m_BorderWidth > 0 ? m_BorderWidth : 0);
				int rbw = (m_ButtonRight != null && m_ButtonRight.Width > 0 ? m_ButtonRight.Width : 0);
				
				// Stays 0 and is the factor passed to Statics.ColorMix for the top color of the
				// background gradient and the edge fades.
				float absLeftMarginMax = 0;

				System.Drawing.Point gradientTop = new System.Drawing.Point(0, bw);
				System.Drawing.Point gradientBottom = new System.Drawing.Point(0, ClientRectangle.Height - bw);
				
				// Skipped when the inner height is zero, since identical points give the gradient
				// no direction.
				if ( gradientTop != gradientBottom)
				{
					System.Drawing.Drawing2D.LinearGradientBrush grad = new System.Drawing.Drawing2D.LinearGradientBrush(gradientTop, gradientBottom, Statics.ColorMix(Color.Black, back, absLeftMarginMax), back);
					e.Graphics.FillRectangle(grad, this.ClientRectangle);
					grad.Dispose();
				}

				string text = GetVisibleString();

				// Font height in pixels for this Graphics' DPI, scaled and then centred
				// vertically. Example: Height 20 with an 11px font at 96 dpi gives 11 * 1.126 =
				// 12.386 and top = round(7.614 / 2) = 4.
				float st = e.Graphics.DpiX * Font.SizeInPoints / 72;
				float realDrawFontHeight = st * 1.126f;

				int top = (int)System.Math.Round((double)(Height - realDrawFontHeight) * 0.5f);

				// Right edge x of the drawn text, later used to decide whether the right edge
				// fades.
				float strw = 0;

				// Clip rectangle for text, excluding the border, the margins and the button strip.
				Rectangle textRect = new Rectangle(bw + marginLeft, bw + caret_Y, Width - 2 * bw - 2 * marginLeft - rbw, Height - 2 * bw - 2 * caret_Y);
				// Plain text when unfocused, with no selection or in ViewOnly mode. Otherwise the
				// text is drawn in three runs (before, inside and after the selection) so the
				// middle run gets the highlight colors.
				if ( !m_Focused || SelectionLength == 0 ||  ViewOnly)
				{
					float sx = m_AbsLeftMargin + bw + marginLeft;
					strw = sx + mes.StrLen(text);
					IntPtr dc = e.Graphics.GetHdc();
					StrMeasure.SetBkMode(dc, 0); // Transparent
					mes.DrawString(dc, text, fore, sx, top, textRect);
					e.Graphics.ReleaseHdc(dc);
				}
				else if ( m_SelectionLength > 0 )
				{
					string pre = text.Substring(0, m_SelectionStart);
					string sel = text.Substring(m_SelectionStart, m_SelectionLength);
					string post = text.Substring(m_SelectionStart + m_SelectionLength);

					float sx = m_AbsLeftMargin + bw + marginLeft;
					float selX = sx + mes.StrLen(pre);
					float selW = mes.StrLen(sel);
					float sy = bw + caret_Y;
					float sh = Height - 2 * (caret_Y) - 2 * bw;

					strw = selX + selW + mes.StrLen(post);

					System.Drawing.SolidBrush selBrush = new System.Drawing.SolidBrush(m_SelectColor);
					try
					{
						// The highlight is clipped to the text area so a scrolled selection does
						// not paint over the border or the button.
						float sx_ = Math.Max(selX, bw + marginLeft);
						float selW_ = Math.Min(selW + selX, ClientRectangle.Width - bw - marginLeft - rbw) - sx_;

						e.Graphics.FillRectangle(selBrush, sx_, sy, selW_, sh);
					}
					finally
					{
						selBrush.Dispose();
					}

					IntPtr dc = e.Graphics.GetHdc();
					StrMeasure.SetBkMode(dc, 0); // Transparent
					mes.DrawString(dc, pre, fore, sx, top, textRect);
					mes.DrawString(dc, sel, m_SelectTextColor, selX, top, textRect);
					mes.DrawString(dc, post, fore, selX + selW, top, textRect);
					e.Graphics.ReleaseHdc(dc);
				}
				else
				{
					// Leftward selection: the first run ends at the caret, and the selected run
					// ends at the anchor.
					string pre = text.Substring(0, m_SelectionStart + m_SelectionLength);
					string sel = text.Substring(m_SelectionStart + m_SelectionLength, -m_SelectionLength);
					string post = text.Substring(m_SelectionStart);

					float sx = m_AbsLeftMargin + bw + marginLeft;
					float selX = sx + mes.StrLen(pre);
					float selW = mes.StrLen(sel);
					float sy = bw + caret_Y;
					float sh = Height - 2*(caret_Y) - 2*bw;

					strw = selX + selW + mes.StrLen(post);
					System.Drawing.SolidBrush selBrush = new System.Drawing.SolidBrush(m_SelectColor);
					try
					{
						float sx_ = Math.Max(selX, bw + marginLeft) + 1;
						float selW_ = Math.Min(selW + selX, ClientRectangle.Width - bw - marginLeft - rbw) - sx_;
						e.Graphics.FillRectangle(selBrush, sx_, sy, selW_, sh);
					}
					finally
					{
						selBrush.Dispose();
					}
					IntPtr dc = e.Graphics.GetHdc();
					StrMeasure.SetBkMode(dc, 0); // Transparent
					mes.DrawString(dc, pre, fore, sx, top, textRect);
					mes.DrawString(dc, sel, m_SelectTextColor, selX, top, textRect);
					mes.DrawString(dc, post, fore, selX + selW, top, textRect);
					e.Graphics.ReleaseHdc(dc);
				}

				if ( ButtonRight != null )
				{	
					Bitmap bmp = null;
					// Pressed image only while hovered and pressed, hover image while hovered,
					// otherwise the up image. Missing images fall back in that order.
					if ( m_RightHover )
					{
						if ( m_RightDown && ButtonRight.ButtonDown != null )
							bmp = ButtonRight.ButtonDown;
						else if ( ButtonRight.ButtonHover != null )
							bmp = ButtonRight.ButtonHover;
						else
							bmp = ButtonRight.ButtonUp;
					}
					else
						bmp = ButtonRight.ButtonUp;
					if ( bmp != null )
					{
						// Centres the image in the button strip. Example: Width 160, border 1, rbw
						// 20, image 16x16, Height 20 give imageLeft 141 and imageTop 2, while the
						// strip starts at x 139 and y 1.
						int imageLeft = this.Width - bw - (ButtonRight.ButtonUp.Width + rbw)/2;
						int imageTop = (this.Height - ButtonRight.ButtonUp.Height)/2;

						// Sizes come from ButtonUp for every state, so hover and pressed images
						// are positioned as if they had its size.
						int imageWidth = ButtonRight.ButtonUp.Width;
						int imageHeight = ButtonRight.ButtonUp.Height;

						System.Drawing.Rectangle imageRect = new System.Drawing.Rectangle(imageLeft, imageTop, imageWidth, imageHeight);
						System.Drawing.Rectangle stripRect = new System.Drawing.Rectangle(this.Width - bw - rbw, bw, rbw, this.Height - 2*bw);
						// Draws the part of bmp that falls inside the strip. The source rectangle
						// is the strip shifted by the image offset, here (-2, -1), so the image
						// appears centred and cut to the strip.
						e.Graphics.DrawImage(bmp, stripRect.Left, stripRect.Top, new System.Drawing.Rectangle(stripRect.Left - imageRect.Left, stripRect.Top - imageRect.Top, stripRect.Width, stripRect.Height), System.Drawing.GraphicsUnit.Pixel);
					}
				}

				// Edge fades 15 columns wide, drawn only when the text area is at least 30 pixels
				// wide.
				int mrgX = 15;
				if ( gradientTop != gradientBottom && Width - 2 * bw - 2 * marginLeft - rbw >= 2 * mrgX)
				{
					System.Drawing.Drawing2D.LinearGradientBrush[] gradm = new System.Drawing.Drawing2D.LinearGradientBrush[mrgX];
					for ( int i = 0; i < mrgX; ++i )
					{
						// Alpha rises from 255 * 1 / 16 = 15 for i = 0 to 255 * 15 / 16 = 239 for
						// i = 14.
						byte alph = (byte)(255 * (i + 1) / (mrgX + 1) );
						gradm[i] = new System.Drawing.Drawing2D.LinearGradientBrush(gradientTop, gradientBottom, System.Drawing.Color.FromArgb(alph, Statics.ColorMix(Color.Black, back, absLeftMarginMax)), System.Drawing.Color.FromArgb(alph, back));
					}

					// Text scrolled left: fade the left edge, most opaque at the outer column.
					if ( m_AbsLeftMargin < 0 )
					{
						for ( int i = 0; i < mrgX; ++i )
						{
							System.Drawing.Rectangle column = new System.Drawing.Rectangle(bw + marginLeft + i, bw, 1, ClientRectangle.Height - 2 * bw);
							e.Graphics.FillRectangle(gradm[mrgX - i - 1], column);
						}
					}

					// Text running past the right edge: fade it, most opaque at the rightmost
					// column.
					if ( strw >= Width - bw - marginLeft - rbw )
					{
						for ( int i = 0; i < mrgX; ++i )
						{
							System.Drawing.Rectangle column = new System.Drawing.Rectangle(Width - bw - marginLeft - rbw - mrgX + i, bw, 1, ClientRectangle.Height - 2 * bw);
							e.Graphics.FillRectangle(gradm[i], column);
						}
					}

					for ( int i = 0; i < mrgX; ++i )
						gradm[i].Dispose();
				}

				// Рисуем рамку
				if ( bw > 0 )
				{
					System.Drawing.Pen borderPen = new System.Drawing.Pen(border);
					try
					{
						// Draws bw nested one-pixel rectangles, each inset by one more pixel.
						for ( int i = 0; i < bw; ++i )
							e.Graphics.DrawRectangle(borderPen, i, i, Width - 1 - 2 * i, Height - 1 - 2 * i);
					}
					finally
					{
						borderPen.Dispose();
					}
				}

				// Затемнение для неактивных компонент
				if ( !this.Enabled && m_DisabledBackColor == Color.Empty && Parent != null )
				{
					System.Drawing.Color clr = System.Drawing.Color.FromArgb(150, Parent.BackColor);
					SolidBrush br = new SolidBrush(clr);
					try
					{
						e.Graphics.FillRectangle(br, ClientRectangle);
					}
					finally
					{
						br.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				// Any painting exception is shown in a message box, and base.OnPaint still runs.
				System.Windows.Forms.MessageBox.Show(ex.ToString());
			}
			base.OnPaint (e);
		}

		/// <summary>
		/// Inserts one non-control character in place of any selection. Control characters are left
		/// to ProcessCmdKey, for example Back and Delete. An exception is swallowed and also skips
		/// base.OnKeyPress.
		/// </summary>
		protected override void OnKeyPress(System.Windows.Forms.KeyPressEventArgs e)
		{
			try
			{
				if ( !ViewOnly && !m_ReadOnly )
				{
                    if (!Char.IsControl(e.KeyChar))
                    {
                        int oldSel = m_SelectionStart;
                        int oldLen = m_SelectionLength;
                        string result = Text;
                        if (m_SelectionLength < 0)
                        {
                            result = result.Remove(m_SelectionStart + m_SelectionLength, -m_SelectionLength);
                            m_SelectionStart += m_SelectionLength;
                        }
                        else
                        {
                            result = result.Remove(m_SelectionStart, m_SelectionLength);
                        }
                        result = result.Insert(m_SelectionStart, e.KeyChar.ToString());
                        m_SelectionLength = 0;
                        m_SelectionStart ++;

                        if (!SetText(result))
                        {
                            m_SelectionStart = oldSel;
                            m_SelectionLength = oldLen;
                        }
                        
                        Caret_SetCaret();
                        Invalidate();
                    }
				}
				base.OnKeyPress (e);
			}
			catch{}
		}

		/// <summary>
		/// Handles navigation, selection and clipboard keys. Cases returning true consume the key.
		/// ViewOnly, a false result from a Do* helper, and Ctrl+Z fall through to
		/// base.ProcessCmdKey.
		/// </summary>
		protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
		{
			bool result = false;

			string text = Text;
			int oldSel = m_SelectionStart;
			int oldLen = m_SelectionLength;

			switch ( keyData )
			{
				case Keys.Left:
				{
					if ( !ViewOnly )
					{
						// Collapses to one left of the caret, not to the left end of the
						// selection. Example: start 2 and length 3 give caret 4.
						m_SelectionStart = Math.Max(0, m_SelectionStart + m_SelectionLength - 1);
						m_SelectionLength = 0;
						Caret_SetCaret();
						Invalidate();
						return true;
					}
				}
					break;

				case Keys.Right:
				{
					if ( !ViewOnly )
					{
						// Likewise one right of the caret, clamped to the text length. Example:
						// start 2 and length 3 give 6.
						m_SelectionStart = Math.Min(text.Length, m_SelectionStart + m_SelectionLength + 1);
						m_SelectionLength = 0;
						Caret_SetCaret();
						Invalidate();
						return true;
					}
				}
					break;

				case Keys.Home:
				{
					if ( !ViewOnly )
					{
						// The offset is reset here so Caret_SetCaret finds the caret at the margin
						// and does not keep a stale scroll.
						m_AbsLeftMargin = 0;
						m_SelectionLength = 0;
						m_SelectionStart = 0;
						Caret_SetCaret();
						Invalidate();
						return true;
					}
				}
					break;

				case Keys.End:
				{
					if ( !ViewOnly )
					{
						m_SelectionLength = 0;
						m_SelectionStart = text.Length;
						Caret_SetCaret();
						Invalidate();
						return true;
					}
				}
					break;

				case Keys.Back:
				{
					if ( !ViewOnly && !m_ReadOnly)
					{
						// Deletes the selection, or with none the character before the caret. At
						// position 0 with no selection the text is unchanged.
						if ( m_SelectionLength < 0 )
						{
							text = text.Remove(m_SelectionStart + m_SelectionLength, -m_SelectionLength);
							m_SelectionStart += m_SelectionLength;
						}
						else if (m_SelectionLength > 0 )
							text = text.Remove(m_SelectionStart, m_SelectionLength);
						else if ( m_SelectionStart > 0 )
						{
							text = text.Remove(m_SelectionStart - 1, 1);
							m_SelectionStart--;
						}
						m_SelectionLength = 0;
						if ( !SetText(text) )
						{
							m_SelectionStart = oldSel;
							m_SelectionLength = oldLen;
						}
						Caret_SetCaret();
						Invalidate();
						return true;
					}
				}
					break;

				case Keys.Delete:
				{
					DoDelete();
					// Raises KeyDown by hand so subscribers still see Delete, because returning
					// true stops normal dispatch of the key. DoDelete checks ViewOnly and ReadOnly
					// itself.
					base.OnKeyDown(new KeyEventArgs(keyData));
					return true;
				}

				case Keys.Control | Keys.X:
				{
					if ( DoCut() )
						return true;
				}
					break;

				case Keys.Control | Keys.C:
				{
					if ( DoCopy() )
						return true;
				}
					break;

				case Keys.Control | Keys.V:
				{
					if ( DoPast() )
						return true;
				}
					break;

				case Keys.Control | Keys.A:
				{
					if ( DoSelectAll() )
						return true;
				}
					break;
				case Keys.Control | Keys.Z:
					// Undo runs, and the key still goes on to base.ProcessCmdKey.
					DoUndo();
					break;

				case Keys.Control | Keys.Right:
				{
					if ( !ViewOnly)
					{
						// Skips the rest of the current word, then the whitespace after it.
						// Example: in "ab  cd" the caret moves from 0 to 4.
						int ind = m_SelectionStart + m_SelectionLength;
						if (ind < 0) ind = 0;
						string visible = GetVisibleString();
						while ( ind < visible.Length && !System.Char.IsWhiteSpace(visible[ind]) )
							ind++;
						while ( ind < visible.Length && System.Char.IsWhiteSpace(visible[ind]) )
							ind++;
						m_SelectionStart = ind;
						m_SelectionLength = 0;
						Caret_SetCaret();
						Invalidate();
						return true;
					}
				}
					break;

				case Keys.Control | Keys.Left:
				{
					if ( !ViewOnly)
					{
						// Skips whitespace to the left, then the word before it. Example: in "ab
						// cd" the caret moves from 6 to 4, and from 4 to 0.
						int ind = m_SelectionStart + m_SelectionLength;
						if (ind < 0) ind = 0;
						string visible = GetVisibleString();
						while ( ind > 0 && System.Char.IsWhiteSpace(visible[ind - 1]) )
							ind--;
						while ( ind > 0 && !System.Char.IsWhiteSpace(visible[ind - 1]) )
							ind--;
						m_SelectionStart = ind;
						m_SelectionLength = 0;
						Caret_SetCaret();
						Invalidate();
						return true;
					}
				}
					break;

				case Keys.Shift | Keys.Up:
				case Keys.Shift | Keys.Left:
				{
					if ( !ViewOnly)
					{
						// Moves only the caret end one left. The anchor stays, so the length can
						// pass zero and turn negative.
						if ( m_SelectionStart + m_SelectionLength > 0 )
							m_SelectionLength--;
						Caret_SetCaret();
						Invalidate();
						return true;
					}
				}
					break;

				case Keys.Shift | Keys.Down:
				case Keys.Shift | Keys.Right:
				{
					if ( !ViewOnly)
					{
						if ( m_SelectionStart + m_SelectionLength < text.Length )
							m_SelectionLength++;
						Caret_SetCaret();
						Invalidate();
						return true;
					}
				}
					break;

				case Keys.Shift | Keys.Home:
				{
					if ( !ViewOnly)
					{
						m_AbsLeftMargin = 0;
						// Selects from the anchor to 0. Example: start 3 gives length -3.
						m_SelectionLength = -m_SelectionStart;
						Caret_SetCaret();
						Invalidate();
						return true;
					}
				}
					break;

				case Keys.Shift | Keys.End:
				{
					if ( !ViewOnly)
					{
						m_SelectionLength = text.Length - m_SelectionStart;
						Caret_SetCaret();
						Invalidate();
						return true;
					}
				}
					break;

				case Keys.Shift | Keys.Control | Keys.Right:
				{
					if ( !ViewOnly)
					{
						int ind = m_SelectionStart + m_SelectionLength;
						if (ind < 0) ind = 0;
						string visible = GetVisibleString();
						while ( ind < visible.Length && !System.Char.IsWhiteSpace(visible[ind]) )
							ind++;
						while ( ind < visible.Length && System.Char.IsWhiteSpace(visible[ind]) )
							ind++;
						// The anchor stays fixed and the length becomes the distance to the word
						// boundary, positive or negative.
						m_SelectionLength = ind - m_SelectionStart;
						Caret_SetCaret();
						Invalidate();
						return true;
					}
				}
					break;

				case Keys.Shift | Keys.Control | Keys.Left:
				{
					if ( !ViewOnly)
					{
						int ind = m_SelectionStart + m_SelectionLength;
						if (ind < 0) ind = 0;
						string visible = GetVisibleString();
						while ( ind > 0 && System.Char.IsWhiteSpace(visible[ind - 1]) )
							ind--;
						while ( ind > 0 && !System.Char.IsWhiteSpace(visible[ind - 1]) )
							ind--;
						m_SelectionLength = ind - m_SelectionStart;
						Caret_SetCaret();
						Invalidate();
						return true;
					}
				}
					break;
			}

			return result || base.ProcessCmdKey (ref msg, keyData);
		}

		/// <summary>
		/// A left press inside the text area places the anchor, or extends the selection with
		/// Shift, and starts drag selection. Elsewhere it records whether the press landed on the
		/// button strip; a press on the border clears that.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if ( e.Button == System.Windows.Forms.MouseButtons.Left )
			{
				int bw = (m_BorderWidth > 0 ? m_BorderWidth : 0);
				int rbw = (m_ButtonRight != null && m_ButtonRight.Width > 0 ? m_ButtonRight.Width : 0);

				System.Drawing.Rectangle textArea = new System.Drawing.Rectangle(bw, bw, Width - 2 * bw - rbw, Height - 2 * bw);
				if ( textArea.Contains(e.X, e.Y))
				{
					if ( !m_ViewOnly )
					{
						startSel = true;
						if ( (Control.ModifierKeys & Keys.Shift) == 0 )
						{
							m_SelectionStart = GetCharIndex(e.X);
							m_SelectionLength = 0;
							Caret_SetCaret();
							Invalidate();
						}
						else
						{
							AfterMouseMove(e);
						}
					}
				}
				else
				{
					bool showChanged = false;

					System.Drawing.Rectangle buttonArea = new System.Drawing.Rectangle(Width - bw - rbw, bw, rbw, Height - 2 * bw);
					bool rd = buttonArea.Contains(e.X, e.Y);
					if ( m_RightDown != rd)
					{
						m_RightDown = rd;
						showChanged = true;
					}

					if ( showChanged )
						Invalidate();
				}
			}
			base.OnMouseDown (e);
		}

		/// <summary>
		/// True from a left press in the text area until the next mouse up. Only then does dragging
		/// change the selection.
		/// </summary>
		private bool startSel = false;
		/// <summary>
		/// Updates the pointer shape, the drag selection and the right-button hover. It is called
		/// from OnMouseMove, and from a Shift+click, where it extends the selection to the clicked
		/// character.
		/// </summary>
		private void AfterMouseMove(MouseEventArgs e)
		{
			int bw = (m_BorderWidth > 0 ? m_BorderWidth : 0);
			int rbw = (m_ButtonRight != null && m_ButtonRight.Width > 0 ? m_ButtonRight.Width : 0);

			if ( m_ViewOnly || !(new System.Drawing.Rectangle(bw, bw, Width-2*bw-rbw, Height-2*bw).Contains(e.X, e.Y)) )
				base.Cursor = System.Windows.Forms.Cursors.Default;
			else
				base.Cursor = System.Windows.Forms.Cursors.IBeam;

			bool showChanged = false;
			bool mouseleftdown = (MouseButtons & MouseButtons.Left) != 0;

			if ( startSel )
			{
				if ( mouseleftdown && !m_RightDown )
				{
					// The anchor stays and the length may be negative. Example: anchor 5 with the
					// pointer at index 2 gives -3.
					int newSelectionLength = GetCharIndex(e.X) - m_SelectionStart;
					if ( newSelectionLength != m_SelectionLength )
					{
						m_SelectionLength = newSelectionLength;
						Caret_SetCaret();
						showChanged = true;
					}
				}
			}

			System.Drawing.Rectangle buttonArea = new System.Drawing.Rectangle(Width - bw - rbw, bw, rbw, Height - 2 * bw);
            // In ViewOnly mode the button is treated as hovered wherever the pointer moves over
            // the control.
            bool rd = buttonArea.Contains(e.X, e.Y) || m_ViewOnly;

			if ( m_RightHover != rd)
			{
				m_RightHover = rd;
				showChanged = true;
			}

			if ( showChanged )
				Invalidate();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			AfterMouseMove(e);
			base.OnMouseMove (e);
		}
		
		private bool m_MouseHover = false;

		/// <summary>
		/// True while the mouse is over the box; the box repaints when it changes.
		/// </summary>
		public bool IsMouseHover
		{
			get { return m_MouseHover; }
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			m_MouseHover = true;
			Invalidate();
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			// Repaints only if the box was hovered or the button was highlighted.
			bool isChanged = m_MouseHover;
			m_MouseHover = false;
			if ( m_RightHover )
			{
				m_RightHover = false;
				isChanged = true;
			}
			if ( isChanged )
				Invalidate();
			base.OnMouseLeave (e);
		}


		/// <summary>
		/// Raises ButtonRightClick when a press that began on the button is released inside a click
		/// area. That area is the strip widened left by the border and margin, over the full
		/// height.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			startSel = false;
			bool isChanged = false;
			if ( m_RightDown )
			{
				int marginLeft = 2;
				int bw = (m_BorderWidth > 0 ? m_BorderWidth : 0);
				int rbw = (m_ButtonRight != null && m_ButtonRight.Width > 0 ? m_ButtonRight.Width : 0);

				System.Drawing.Rectangle buttonClickArea = new System.Drawing.Rectangle(Width - bw - marginLeft - rbw, 0, bw + marginLeft + rbw, Height);
                if (buttonClickArea.Contains(e.X, e.Y)) OnButtonRightClick(e);

				m_RightDown = false;
				isChanged = true;
			}
			if ( isChanged )
				Invalidate();
			base.OnMouseUp (e);
		}


		[System.ComponentModel.DefaultValue(typeof(System.Drawing.Color), "Window")]
		public override System.Drawing.Color BackColor
		{
			get	{return base.BackColor;}
			set	{base.BackColor = value;}
		}

		[System.ComponentModel.DefaultValue(typeof(System.Drawing.Font), "Microsoft Sans Serif, 11px")]
		public override System.Drawing.Font Font
		{
			get {return base.Font;}
            set
            {
                // With a family from SetLongFont, the assigned font is rebuilt in that family with
                // its size multiplied by the coefficient. Example: 11px and coefficient 1.2 give
                // 13.2px.
                if (m_family != null && value != null)
                  base.Font = new Font(m_family, m_sizecoef * value.Size, value.Style, value.Unit);
                else
                  base.Font = value;
            }
		}

		/// <summary>
		/// Programmatic assignment. It bypasses EditValueChanging and EditValueChanged and clears
		/// the undo snapshot. It calls base.OnTextChanged when a non-null value differs from the
		/// old text, and outside ViewOnly it moves the caret to the start.
		/// </summary>
		public override string Text
		{
			get { return base.Text; }
			set
			{
				lastText = null;
				string old = base.Text;
				base.Text = value;
				if ( value != null && !value.Equals(old) )
					base.OnTextChanged(new EventArgs());
				if ( !ViewOnly )
				{
					m_SelectionStart = 0;
					m_SelectionLength = 0;
					Caret_SetCaret();
				}
				Invalidate();
		}
		}

		protected override void SetBoundsCore(int x, int y, int width, int height, System.Windows.Forms.BoundsSpecified specified)
		{
			// With AutoSize on, any requested height is replaced by GetAutoHeight().
			if ( m_AutoSize )
				base.SetBoundsCore(x, y, width, GetAutoHeight(), specified);
			else
				base.SetBoundsCore (x, y, width, height, specified);
		}
		
		/// <summary>
		/// Recomputes the pixel size as the constructor does and updates mes in place when it
		/// already exists.
		/// </summary>
		protected override void OnFontChanged(EventArgs e)
		{
			System.Drawing.Graphics graph = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);

			// The DpiX property value now corresponds to the resolution of the graphics object
			// you're currently drawing into.
			float dpi_Y = (graph.DpiX * Font.SizeInPoints) / 72;

			graph.Dispose();

			if ( mes == null )
				mes = new StrMeasure(Font.FontFamily, dpi_Y, Font.Style);
			else
				mes.SetFont(Font.FontFamily, dpi_Y, Font.Style);

			Invalidate();
			base.OnFontChanged (e);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			// The caret bitmap height depends on Height, so it is rebuilt while focused.
			if ( m_Focused )
			{
				Caret_UpdateCaret();
				Caret_SetCaret();
			}
			Invalidate();
			base.OnSizeChanged (e);
		}

		public override void Refresh()
		{
			Caret_SetCaret();
			base.Refresh ();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			// Destroys the caret and its bitmap. OnGotFocus builds them again.
			this.m_Focused = false;
			Caret_RemoveCaret();
			Invalidate();
			base.OnLostFocus (e);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			// m_Focused is set even in ViewOnly mode, where no caret is built.
			this.m_Focused = true;
			if ( !m_ViewOnly )
			{
				Caret_UpdateCaret();
				Caret_SetCaret();
			}
			Invalidate();
			base.OnGotFocus (e);
		}
		
		/// <summary>
		/// No ViewOnly check, unlike DoSelectAll. Undo and double-click use it.
		/// </summary>
		public void SelectAll()
		{
			m_SelectionStart = 0;
			m_SelectionLength = Text.Length;
			Caret_SetCaret();
			Invalidate();
		}
	}
}
