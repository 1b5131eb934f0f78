/*
 * Implements a custom-painted multiline text editor that keeps its text in one string, alongside a
 * line table of CRLF positions and measured line widths. Typing, key commands, clipboard actions
 * and undo all pass through InsertNewText. It patches the line table and the width multiset,
 * records or merges an undo step, then replaces the text and moves the caret. Layout queries
 * (LineOfCaret, CaretToCoor, CoorToCaret) combine that table with the PageTop offsets of the two
 * scroll bars, and ScrollToView keeps the caret end inside the viewport. Painting draws the
 * border, selection backgrounds and text through GDI, then an optional rounded find panel that
 * hosts a search box created on first use.
 */
namespace lanvaria.UI
{
	using System;
	using System.ComponentModel;
	using System.Collections;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	using System.Threading;
	using static lanvaria.UI.Classes.CStatic;

	/// <summary>
	/// The selection is stored as an anchor (m_SelectionStart) plus a signed length. The caret sits
	/// at m_SelectionStart + m_SelectionLength, and a negative length means the selection runs
	/// leftwards from the anchor.
	/// </summary>
	public class OMultilineEditor : Control, ITextEditor
	{
		/// <summary>
		/// Действие, сохраняемое в истории изменений
		/// </summary>
		private class CCtrlZ // action
		{
			/// <summary>
			/// Тип изменения
			/// </summary>
			public enum ELastAction
			{
				/// <summary>
				/// None is the default a record keeps when its edit is not a single inserted
				/// character, a single deleted character or a CRLF; such records are never merged
				/// with later edits.
				/// </summary>
				None,
				AddSymbol,
				DelSybmol,
				AddCrlf
			}

			
			/// <summary>
			/// Position where the recorded edit begins; undo replaces Length characters from here
			/// with oldText.
			/// </summary>
			public int Start;

			/// <summary>
			/// Number of characters the edit inserted; it grows by one for each typed character
			/// merged into this record.
			/// </summary>
			public int Length;

			public ELastAction LastAction;

			/// <summary>
			/// Text the edit removed; undo puts it back, and merged deletions prepend or append to
			/// it.
			/// </summary>
			public string oldText = "";

			/// <summary>
			/// Environment.TickCount of the last change merged into this record; a new
			/// single-character edit merges only if it arrives within 1000 ms of this value.
			/// </summary>
			public int LastTickCount;
		}

		/// <summary>
		/// Содержит частотные слоаври ширины 
		/// </summary>
		private class CCountOfWidth
		{
			/// <summary>
			/// Number of used slots in Keys and Counts; both arrays stay sorted ascending by key up
			/// to this length.
			/// </summary>
			private int m_Len;

			/// <summary>
			/// Distinct line widths in ascending order.
			/// </summary>
			private float[] Keys;

			/// <summary>
			/// How many lines have the width at the same index; a count can fall to zero when lines
			/// are removed, and the entry then stays in place.
			/// </summary>
			private int[] Counts;

			public CCountOfWidth()
			{
				Keys = new float[1]; Counts = new int[1];
			}
			public CCountOfWidth(int capacity)
			{
				Keys = new float[capacity]; Counts = new int[capacity];
			}

			/// <summary>
			/// Adds count to the entry for key, inserting the key at its sorted position if absent;
			/// a negative count withdraws lines. The binary search keeps index a below the key and
			/// b at or above it, so b ends as the insertion index. Example with keys [10, 20] and
			/// key 15: c=0 sets a=0, c=1 sets b=1, so 15 goes in at index 1, giving [10, 15, 20].
			/// </summary>
			public void AddItem(float key, int count)
			{
				// A zero count changes nothing, so no empty entry is created.
				if (count == 0) return;

				int a, b; for (a = -1, b = m_Len; b - a > 1; )
				{
					int c = b + a >> 1;

					float d = Keys[c]; if (d == key) { Counts[c] += count; return; }

					if (d < key) a = c; else b = c;
				}

				// When the arrays are full, capacity doubles and the copy leaves a gap at index b;
				// otherwise the tail shifts one slot right in place.
				m_Len++; if (m_Len > Keys.Length)
				{
					float[] Keys_old = Keys; int[] Counts_old = Counts; int newCapacity = Keys.Length * 2;

					Keys = new float[newCapacity];
					Counts = new int[newCapacity];

					for (int i = 0; i < b; i++)
					{
						Keys[i] = Keys_old[i]; Counts[i] = Counts_old[i];
					}
					for (int i = m_Len - 1; i > b; i--)
					{
						Keys[i] = Keys_old[i - 1];
						Counts[i] = Counts_old[i - 1];
					}
				}
				else
				{
					for (int i = m_Len - 1; i > b; i--)
					{
						Keys[i] = Keys[i - 1];
						Counts[i] = Counts[i - 1];
					}
				}

				Keys[b] = key; Counts[b] = count;
			}

			/// <summary>
			/// Returns the largest key whose count is non-zero, scanning down past entries emptied
			/// by removals; with no such entry it returns negative infinity.
			/// </summary>
			public float GetMaxKey()
			{
				int ind = m_Len - 1; for (; ind >= 0 && Counts[ind] == 0; ind--) ;

				if (ind >= 0) return Keys[ind]; return float.NegativeInfinity;
			}

			/// <summary>
			/// Drops all entries and shrinks storage back to one slot; the overload below presizes
			/// storage instead.
			/// </summary>
			public void Clear()
			{
				m_Len = 0; Keys = new float[1]; Counts = new int[1];
			}

			public void Clear(int capacity)
			{
				m_Len = 0; Keys = new float[capacity]; Counts = new int[capacity];
			}

		}

		/// <summary>
		/// Shared by every instance: when a family is set, the Font setter substitutes it and
		/// scales the size by m_sizecoef.
		/// </summary>
		private static FontFamily m_family = null; private static float m_sizecoef = 1F;

		/// <summary>
		/// Coefficients that are not positive fall back to 1. Only fonts assigned after this call
		/// are affected.
		/// </summary>
		public static void SetLongFont(FontFamily family, float sizecoef)
		{
			m_sizecoef = (sizecoef > 0F ? sizecoef : 1F); m_family = family;
		}

		/// <summary>
		/// Maximum number of undo records kept in undoArray; once full, each new record discards
		/// the oldest.
		/// </summary>
		private const int undoMax = 20;

		/// <summary>
		/// Default line height in pixels, also used for the initial caret height and text height.
		/// </summary>
		private const int lHeight = 16;

		/// <summary>
		/// Count of valid records at the front of undoArray; the newest record is undoArray[undoCnt
		/// - 1].
		/// </summary>
		private int undoCnt = 0;

		private CCaret m_Caret = null;

		private bool m_ReadOnly = false;

		[Category("Behavior"), DefaultValue(false)]
		public bool ReadOnly
		{
			get { return m_ReadOnly; }
			set
			{
				if (m_ReadOnly != value)
				{
					m_ReadOnly = value;

					if (m_ReadOnly) Caret_HideCaret(); else Caret_SetCaret();
				}
			}
		}

		private bool m_AcceptTab = false;

		[Category("Behavior"), DefaultValue(false)]
		public bool AcceptTab
		{
			get { return m_AcceptTab; }
			set { m_AcceptTab = value; }
		}

		private bool m_AllowCopy = true;

		[Category("Behavior"), DefaultValue(true)]
		public bool AllowCopy
		{
			get { return m_AllowCopy; }
			set { m_AllowCopy = value; }
		}

		/// <summary>
		/// Multiset of per-line widths, so the widest line can be found after an edit without
		/// remeasuring every line.
		/// </summary>
		private CCountOfWidth sortWidths = new CCountOfWidth();

		/// <summary>
		/// Measures and draws the text; the Font setter replaces it with one built for the new
		/// font.
		/// </summary>
		private StrMeasure mes = new StrMeasure();

		private OScroll scrollV = new OScroll();

		private OScroll scrollH = new OScroll();

		StrMeasure.CStringSettings settings = new StrMeasure.CStringSettings();

		/// <summary>
		/// Undo stack as a fixed array, oldest record first.
		/// </summary>
		private CCtrlZ[] undoArray = new CCtrlZ[undoMax];

		private int m_ScrollThick = 13;

		private int m_Padding = 3;

		/// <summary>
		/// The caret is 2 pixels wide and one line tall; setting LineHeight updates its height.
		/// </summary>
		private Size CaretSize = new Size(2, lHeight);

		private SizeF m_TextSize = new SizeF(0F, lHeight);

		private int m_LineHeight = lHeight;

		public event System.EventHandler EditValueChanged;

		private Cursor m_Cursor = Cursors.Default;

		private int m_BorderWidth = 1;

		private Color m_BorderColor = Color.Black;

		private Color m_DisabledBorderColor = Color.Black;

		private Color m_DisabledBackColor = Color.White;

		private Color m_CaretColor = Color.Black;

		private Color m_SelectColor = SystemColors.Highlight;

		private Color m_SelectTextColor = SystemColors.HighlightText;

		/// <summary>
		/// Sets up the painting styles and font and measures the empty text. It then places both
		/// scroll bars inside the border along the right and bottom edges, leaving the corner
		/// square of m_ScrollThick uncovered.
		/// </summary>
		public OMultilineEditor()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.UserMouse
			         | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			base.Cursor = Cursors.IBeam;
			this.BackColor = SystemColors.Window;
			// The Font setter reads this.Handle to query DPI, so this assignment forces the window
			// handle to be created during construction.
			this.Font = new Font("Courier New", 13F, GraphicsUnit.Pixel);

			// Empty text is one empty line, which the table encodes as just the -1 terminator;
			// UpdateTextSize needs CRLFs to exist before it runs.
			settings.TabWidth = 0F; settings.CRLFs = new int[] { -1 };

			this.UpdateTextSize();

			this.Size = new Size(200, 200);

			// A negative border width counts as zero for layout.
			int bw = (m_BorderWidth > 0 ? m_BorderWidth : 0);

			scrollV.Bounds = new Rectangle(Width - m_ScrollThick - bw, bw, m_ScrollThick, Height - 2 * bw - m_ScrollThick);
			scrollV.Parent = this;
			scrollV.OnScroll += new OScroll.ScrollHandler(scrollV_OnScroll);
			// The vertical small step is one line; the horizontal small step is one pixel.
			scrollV.SmallChange = m_LineHeight;
			scrollV.FramesPerSecond = 15;
			scrollV.Cursor = m_Cursor;

			scrollH.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			scrollH.Bounds = new Rectangle(bw, Height - m_ScrollThick - bw, Width - 2 * bw - m_ScrollThick, m_ScrollThick);
			scrollH.Parent = this;
			scrollH.Horizontal = true;
			scrollH.SmallChange = 1;
			scrollH.FramesPerSecond = 240;
			scrollH.OnScroll += new OScroll.ScrollHandler(scrollH_OnScroll);
			scrollH.Cursor = m_Cursor;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				mes.Dispose(); scrollV.Dispose(); scrollH.Dispose();

				// m_FindTextBox exists only if the find panel was opened at some point.
				if (m_FindTextBox != null) m_FindTextBox.Dispose();
			}
			base.Dispose(disposing);
		}

		[DefaultValue(typeof(Color), "Window")]
		public override Color BackColor
		{
			get { return base.BackColor; }
			set
			{
				base.BackColor = value; this.SoftInvalidate();
			}
		}

		[DefaultValue(typeof(Font), "Courier New, 13px")]
		public override Font Font
		{
			get { return base.Font; }
			set
			{
				// With a SetLongFont family configured, the assigned font keeps its style and unit
				// but takes the shared family and a scaled size.
				if (m_family != null && value != null)
				{
					base.Font = new Font(m_family, m_sizecoef * value.Size, value.Style, value.Unit);
				}
				else
				{
					base.Font = value;
				}
				// The DPI from a window Graphics turns the size in points into device pixels for
				// the new StrMeasure. Example: at 96 DPI a 13 px font is 9.75 pt, and 96 * 9.75 /
				// 72 = 13.
				Graphics g = Graphics.FromHwnd(this.Handle);
				float dpix = (g.DpiX * Font.SizeInPoints / 72F);
				g.Dispose();
				mes = new StrMeasure(Font.FontFamily, dpix, Font.Style); this.SoftInvalidate();
			}
		}

		public int LineHeight
		{
			get { return m_LineHeight; }
			set
			{
				// Values below 1 are raised to 1. The text height is rescaled in proportion: 10
				// lines at 16 px give 160, and setting 20 gives 160 * 20 / 16 = 200.
				int old = m_LineHeight; m_LineHeight = Math.Max(1, value);

				if (old != m_LineHeight)
				{
					m_TextSize.Height = (m_LineHeight * m_TextSize.Height) / old;
					scrollV.SmallChange = m_LineHeight;
					this.UpdateScrollValues(m_TextSize);
					this.SoftInvalidate();
					CaretSize = new Size(CaretSize.Width, m_LineHeight);
					this.Caret_SetCaret();
				}
			}
		}

		/// <summary>
		/// Hides Control.Cursor. The stored cursor shows over the scroll bars and outside the text,
		/// and OnMouseMove switches base.Cursor to the I-beam over the text area.
		/// </summary>
		[DefaultValue(typeof(Cursor), "Default")]
		public new Cursor Cursor
		{
			get { return m_Cursor; }
			set
			{
				m_Cursor = value;
				scrollH.Cursor = m_Cursor;
				scrollV.Cursor = m_Cursor;
			}
		}

		[Category("Appearance"), DefaultValue(1)]
		public int BorderWidth
		{
			get { return m_BorderWidth; }
			set
			{
				// The border width also shapes RectScreen, so both scroll bars are moved to sit
				// just inside the new border; the find box copies the width.
				m_BorderWidth = value;
				if (m_FindTextBox != null) m_FindTextBox.BorderWidth = this.BorderWidth;

				int bw = (m_BorderWidth > 0 ? m_BorderWidth : 0);
				scrollV.Bounds = new Rectangle(Width - m_ScrollThick - bw, bw, m_ScrollThick, Height - 2 * bw - m_ScrollThick);
				scrollH.Bounds = new Rectangle(bw, Height - m_ScrollThick - bw, Width - 2 * bw - m_ScrollThick, m_ScrollThick);
				this.SoftInvalidate();
			}
		}

		[Category("Appearance"), DefaultValue(typeof(Color), "Black")]
		public Color BorderColor
		{
			get { return m_BorderColor; }
			set
			{
				m_BorderColor = value; this.SoftInvalidate();
			}
		}

		[Category("Appearance"), DefaultValue(typeof(Color), "Empty")]
		public Color DisabledBorderColor
		{
			get { return m_DisabledBorderColor; }
			set
			{
				m_DisabledBorderColor = value; this.SoftInvalidate();
			}
		}

		[Category("Appearance"), DefaultValue(typeof(Color), "Empty")]
		public Color DisabledBackColor
		{
			get { return m_DisabledBackColor; }
			set
			{
				m_DisabledBackColor = value; this.SoftInvalidate();
			}
		}

		[Category("Appearance"), DefaultValue(typeof(Color), "0,0,0")]
		public Color CaretColor
		{
			get { return m_CaretColor; }
			set
			{
				// The caret is redrawn in the new color only while the editor has focus.
				m_CaretColor = value; if (m_Focused) Caret_SetCaret();
			}
		}

		[Category("Appearance"), DefaultValue(typeof(Color), "Highlight")]
		public Color SelectColor
		{
			get { return m_SelectColor; }
			set
			{
				m_SelectColor = value;
				if (m_FindTextBox != null) m_FindTextBox.SelectColor = this.SelectColor;
				this.SoftInvalidate();
			}
		}

		[Category("Appearance"), DefaultValue(typeof(Color), "HighlightText")]
		public Color SelectTextColor
		{
			get { return m_SelectTextColor; }
			set
			{
				m_SelectTextColor = value;
				if (m_FindTextBox != null) m_FindTextBox.SelectTextColor = this.SelectTextColor;
				this.SoftInvalidate();
			}
		}

		private int m_SelectionStart = 0;

		public int SelectionStart
		{
			get { return m_SelectionStart; }
			set
			{
				// Clamps the anchor to [0, text length], then clamps the existing length so the
				// caret end stays inside the text. Example: text length 10, length 5 and value 8
				// give start 8 and length min(2, 5) = 2.
				int len = m_MultilineText.Length;
				int ss = Math.Max(0, Math.Min(len, value)), sl = m_SelectionLength;

				m_SelectionStart = ss; m_SelectionLength = Math.Max(-ss, Math.Min(len - ss, sl));

				this.Caret_SetCaret(); this.SoftInvalidate();
			}
		}

		private int m_SelectionLength = 0;

		public int SelectionLength
		{
			get { return m_SelectionLength; }
			set
			{
				int len = m_MultilineText.Length;
				int ss = m_SelectionStart, sl = value;

				// Clamped to [-start, length - start], so a negative value can select back to the
				// text start but no further.
				m_SelectionLength = Math.Max(-ss, Math.Min(len - ss, sl));

				this.Caret_SetCaret(); this.SoftInvalidate();
			}
		}

		/// <summary>
		/// Last value assigned to Keywords, possibly null; kWrds holds the highlighter actually in
		/// use.
		/// </summary>
		private IKeywords m_Keywords = null;

		/// <summary>
		/// Active highlighter; a NoneKeywords instance takes the place of a null Keywords value.
		/// </summary>
		private IKeywords kWrds = new NoneKeywords();

		private string m_MultilineText = "";

		public string MultilineText
		{
			get { return m_MultilineText; }
			set
			{
				// Assigning new text is a full reset: null becomes empty, undo history is dropped,
				// the selection goes to 0, and the line table and sizes are rebuilt.
				// EditValueChanged fires right after the string is stored, before the line table
				// is rebuilt.
				if (m_MultilineText != value)
				{
					m_MultilineText = (value != null ? value : "");

					if (this.EditValueChanged != null) this.EditValueChanged(this, new EventArgs());

					undoCnt = 0; m_SelectionStart = 0; m_SelectionLength = 0; this.SelectKeyWords(true);

					this.UpdateTextSize();
					this.UpdateScrollValues(m_TextSize);
					this.SoftInvalidate();
					this.Caret_SetCaret();
				}
			}
		}

		public IKeywords Keywords
		{
			get { return m_Keywords; }
			set
			{
				// Highlighting is recomputed only when the concrete highlighter type changes;
				// assigning another instance of the same type keeps the current highlights. Line
				// breaks are not recomputed here.
				m_Keywords = value;

				IKeywords kWrds_old = (value == null ? new NoneKeywords() : value);

				if (kWrds_old.GetType() != this.kWrds.GetType())
				{
					this.kWrds = kWrds_old; this.SelectKeyWords(false); this.SoftInvalidate();
				}
			}
		}

		/// <summary>
		/// Asks the highlighter for highlight ranges and, when rntoo is true, for line breaks as
		/// well. If no breaks are supplied, the text is scanned for each \r followed directly by \n
		/// and a -1 terminator is appended. Example: 'a\r\nb' gives CRLFs [1, -1], which is two
		/// lines.
		/// </summary>
		private void SelectKeyWords(bool rntoo)
		{
			CMultilineSettings res = kWrds.SelectKeywords(m_MultilineText, rntoo);

			settings.Lights = (res != null ? res.Lights : null);

			if (rntoo)
			{
				settings.CRLFs = (res != null ? res.CRLFs : null);

				if (settings.CRLFs == null)
				{
					ArrayList tmp = new ArrayList(); int len = m_MultilineText.Length - 1;

					for (int i = 0; i < len; i++)
					{
						if (m_MultilineText[i] == '\r' && m_MultilineText[i + 1] == '\n') tmp.Add(i);
					}

					tmp.Add(-1); settings.CRLFs = tmp.ToArray(typeof(int)) as int[];
				}
			}
		}

		/// <summary>
		/// Runs after the text has changed, so the highlighter sees the new text along with the
		/// replaced and inserted pieces. Only highlights are refreshed here, because InsertNewText
		/// maintains CRLFs itself.
		/// </summary>
		private void UpdateKeyWords(string oldValue, string newValue, int index)
		{
			CMultilineSettings res = kWrds.UpdateKeywords(m_MultilineText, oldValue, newValue, index);

			settings.Lights = (res != null ? res.Lights : null);
		}

		/// <summary>
		/// Opens the context menu only for points inside the text viewport. If the point lies
		/// outside the current selection, the caret moves there first; a click inside a selection
		/// keeps it, so menu actions apply to it.
		/// </summary>
		private void ShowMenu(Point coor)
		{
			if (this.RectScreen.Contains(coor.X, coor.Y))
			{
				bool actionSelect = false; int caretPos = this.CoorToCaret(coor.X, coor.Y);

				// The inside test uses the normalized range for either sign of length, endpoints
				// included.
				if (m_SelectionLength == 0
				    || (m_SelectionLength > 0 && (caretPos < m_SelectionStart || caretPos > m_SelectionStart + m_SelectionLength))
				    || (m_SelectionLength < 0 && (caretPos > m_SelectionStart || caretPos < m_SelectionStart + m_SelectionLength)))
				{
					if (m_SelectionStart != caretPos || m_SelectionLength != 0)
					{
						this.m_SelectionStart = caretPos; m_SelectionLength = 0; actionSelect = true;
					}
				}

				// When ScrollToView scrolled, it has already repainted and placed the caret, so
				// only the path without scrolling repaints here.
				Size dt = this.ScrollToView();

				if (dt == Size.Empty)
				{
					if (actionSelect)
					{
						this.SoftInvalidate(); Caret_SetCaret();
					}
				}

				CTextEditorContextMenu.CContextMenuParams cms = new CTextEditorContextMenu.CContextMenuParams();

				cms.Owner = this; cms.Position = new Point(coor.X, coor.Y); cms.Text = this.m_MultilineText;
				cms.SelStart = this.m_SelectionStart; cms.SelLength = this.m_SelectionLength;
				// Undo is offered only while the history holds records.
				cms.AllowUndo = (undoCnt > 0);

				CTextEditorContextMenu.Show(cms);
			}
		}

		/// <summary>
		/// Full remeasure. It allocates one width slot per line, calls DrawStringMultiline with a
		/// zero device-context handle and Force set, and keeps the returned size as m_TextSize. It
		/// then rebuilds sortWidths from the values in settings.Widths. settings.CRLFs must already
		/// describe m_MultilineText.
		/// </summary>
		private void UpdateTextSize()
		{
			settings.Force = true;
			settings.Widths = new float[settings.CRLFs.Length];

			m_TextSize = mes.DrawStringMultiline(IntPtr.Zero, m_MultilineText, this.ForeColor, m_LineHeight, RectClient, RectScreen, settings);

			sortWidths.Clear();
			for (int i = settings.Widths.Length - 1; i >= 0; i--)
			{
				sortWidths.AddItem(settings.Widths[i], 1);
			}
		}

		/// <returns>true если появились изменения</returns>
		private bool InsertNewText(string newText, int sStart, int sLen, bool action)
		{
			// Replaces sLen characters at sStart with newText; typing, deletion, paste, cut,
			// wrapping and undo all use it. When action is true the change is also recorded for
			// undo. The line table is patched from the old text before the string changes, so the
			// substring reads below must run first. Returns true if the text changed or the
			// selection moved; afterwards the caret sits at sStart + newText.Length with no
			// selection.
			bool res = false;

			string oldText = (sLen > 0 ? m_MultilineText.Substring(sStart, sLen) : "");

			// Replacing text with an identical string skips the edit; only the selection update at
			// the end runs.
			if (oldText != newText)
			{
				#region undoAction
				if (action)
				{
					// Typing merge: a one-character insertion right after the previous typed run,
					// within 1000 ms, extends that record. Example: 'a' typed at 5 gives Start 5,
					// Length 1; 'b' at 6 then meets 5 + 1 == 6, so Length becomes 2 and one undo
					// removes both.
					if (undoCnt > 0
					    && newText.Length == 1
					    && undoArray[undoCnt - 1].LastAction == CCtrlZ.ELastAction.AddSymbol
					    && undoArray[undoCnt - 1].Start + undoArray[undoCnt - 1].Length == sStart
					    && Environment.TickCount - undoArray[undoCnt - 1].LastTickCount < 1000)
					{
						undoArray[undoCnt - 1].Length += 1; // в предыдущем изменении добавим длину

						undoArray[undoCnt - 1].LastTickCount = Environment.TickCount;
					}
					else if (undoCnt > 0
					         && newText == ""
					         && oldText.Length == 1
					         && undoArray[undoCnt - 1].LastAction == CCtrlZ.ELastAction.DelSybmol
					         && undoArray[undoCnt - 1].Start - sStart == 1
					         && Environment.TickCount - undoArray[undoCnt - 1].LastTickCount < 1000)
					{
						// Backspace merge: the previous deletion began one character later, so the
						// newly removed character is prepended and the record start moves back.
						// Example: deleting at 6 and then at 5 leaves Start 5 and oldText holding
						// both characters in text order.
						undoArray[undoCnt - 1].oldText = oldText + undoArray[undoCnt - 1].oldText;
						undoArray[undoCnt - 1].Start = sStart; // в предыдущем изменении изменим начало и добавим удаленную строку

						undoArray[undoCnt - 1].LastTickCount = Environment.TickCount;
					}
					else if (undoCnt > 0
					         && newText == ""
					         && oldText.Length == 1
					         && undoArray[undoCnt - 1].LastAction == CCtrlZ.ELastAction.DelSybmol
					         && undoArray[undoCnt - 1].Start == sStart
					         && Environment.TickCount - undoArray[undoCnt - 1].LastTickCount < 1000)
					{
						// Forward-delete merge: the next character was removed at the same start,
						// so it is appended to the saved text.
						undoArray[undoCnt - 1].oldText = undoArray[undoCnt - 1].oldText + oldText; // в предыдущем изменении изменим добавим удаленную строку

						undoArray[undoCnt - 1].LastTickCount = Environment.TickCount;
					}
					else
					{
						// Full stack: the records shift down one slot, discarding the oldest, to
						// free the last slot; 19 equals undoMax - 1.
						if (undoCnt == undoMax)
						{
							for (int i = 0; i < 19; i++)
							{
								undoArray[i] = undoArray[i + 1];
							}
							undoCnt--;
						}
						undoArray[undoCnt] = new CCtrlZ();
						undoArray[undoCnt].oldText = oldText;
						undoArray[undoCnt].Start = sStart;
						// Length records how many characters undo must remove, which is the length
						// of the inserted text.
						undoArray[undoCnt].Length = newText.Length;

						undoArray[undoCnt].LastTickCount = Environment.TickCount;

						// The classification drives later merging; a two-character CRLF is tagged
						// AddCrlf, which none of the merge checks extend.
						if (newText.Length == 1) { undoArray[undoCnt].LastAction = CCtrlZ.ELastAction.AddSymbol; }
						if (newText == "" && oldText.Length == 1) { undoArray[undoCnt].LastAction = CCtrlZ.ELastAction.DelSybmol; }
						if (newText == "\r\n") { undoArray[undoCnt].LastAction = CCtrlZ.ELastAction.AddCrlf; }

						undoCnt++;
					}
				}
				#endregion

				/* Recalc Rows */
				int b = this.LineOfCaret(sStart), c = this.LineOfCaret(sStart + sLen);

				// b and c are the lines holding the two ends of the replaced range, and they bound
				// the rows rebuilt here. sBgn is where line b starts and sFns where line c ends,
				// both taken from the old table.
				int sBgn = (b == 0 ? 0 : settings.CRLFs[b - 1] + 2), sFns = (c == settings.CRLFs.Length - 1 ? m_MultilineText.Length : settings.CRLFs[c]);

				// line1 is the untouched part of line b before the edit, and line2 the untouched
				// part of line c after it; both come from the old text.
				string line1 = m_MultilineText.Substring(sBgn, Math.Max(0, sStart - sBgn));
				string line2 = m_MultilineText.Substring(sStart + sLen, Math.Max(0, sFns - (sStart + sLen)));

				#region splitting newText
				// Records the break positions of newText between a leading -2 sentinel and a
				// trailing newText.Length, so piece i spans from tmp[i] + 2 to tmp[i + 1].
				// Example: 'x\r\ny' gives [-2, 1, 4], with pieces 'x' (0..1) and 'y' (3..4).
				ArrayList tmp = new ArrayList(); tmp.Add(-2); int breakAt = 0, searchFrom = 0;

				do
				{
					breakAt = newText.IndexOf("\r\n", searchFrom);

					if (breakAt != -1) { tmp.Add(breakAt); searchFrom = breakAt + 2; }
				} while (breakAt != -1); tmp.Add(newText.Length);
				#endregion

				#region create new substintg
				// Each piece becomes one new line: the first gets line1 in front and the last gets
				// line2 appended, and each is measured with tabs expanded. Text with no breaks
				// gives a single piece holding line1 + newText + line2.
				string[] newSubText_Ar = new string[tmp.Count - 1]; float[] newSubText_Wd = new float[tmp.Count - 1];

				for (int i = tmp.Count - 2; i >= 0; i--) /* разбили получившийся текст на строки и оформили их у elems */
				{
					int l = (int)tmp[i] + 2, r = (int)tmp[i + 1] - l;

					string lineText = newText.Substring(l, r);

					if (i == 0) lineText = line1 + lineText;
					if (i == tmp.Count - 2) lineText = lineText += line2;

					newSubText_Ar[i] = lineText;
					newSubText_Wd[i] = mes.SubStrLenTabs(lineText, 0, lineText.Length, settings.TabWidth, 0F);
				}
				#endregion

				// The old widths of lines b..c leave the multiset and the new lines' widths enter
				// it, so GetMaxKey keeps returning the widest current line.
				for (int i = b; i <= c; i++) { this.sortWidths.AddItem(settings.Widths[i], -1); }

				for (int i = newSubText_Wd.Length - 1; i >= 0; i--) { this.sortWidths.AddItem(newSubText_Wd[i], +1); }

				#region create new settings
				// New line count: the old count, minus the c - b + 1 replaced lines, plus one line
				// per piece.
				int len = settings.Widths.Length + newSubText_Wd.Length + b - c - 1;

				int[] crlfs = new int[len]; float[] widths = new float[len];

				for (int i = 0; i < b; i++)
				{
					crlfs[i] = settings.CRLFs[i]; widths[i] = settings.Widths[i];
				}

				// Entries for the new lines are absolute offsets into the new text, and each line
				// ends two characters before the next one starts.
				int lineStart = (b == 0 ? 0 : crlfs[b - 1] + 2);

				for (int i = 0; i < newSubText_Ar.Length; i++)
				{
					int lineEnd = lineStart + newSubText_Ar[i].Length;

					crlfs[b + i] = lineEnd; lineStart = lineEnd + 2; widths[b + i] = newSubText_Wd[i];
				}

				// offset maps new indices back to old ones for the lines after c, and offset_ is
				// the change in text length that shifts their breaks. Example: inserting '\r\n' at
				// 1 in 'ab\r\ncd' (CRLFs [2, -1]) gives pieces 'a' and 'b' with entries 1 and 4,
				// then the old -1 shifted to 1, which the next step resets, giving [1, 4, -1].
				int offset = c - b + 1 - newSubText_Ar.Length, offset_ = newText.Length - sLen;

				for (int i = b + newSubText_Ar.Length; i + offset < settings.CRLFs.Length; i++)
				{
					crlfs[i] = settings.CRLFs[i + offset] + offset_;
					widths[i] = settings.Widths[i + offset];
				}

				// The last entry, whether copied from the tail or derived from a piece, is not a
				// real break, so it is reset to the -1 terminator.
				crlfs[crlfs.Length - 1] = -1; settings.CRLFs = crlfs; settings.Widths = widths;
				#endregion

				// The text width comes from the widest line in sortWidths; the height is the line
				// count times the line height.
				m_TextSize = new SizeF(sortWidths.GetMaxKey(), m_LineHeight * crlfs.Length);

				UpdateScrollValues(m_TextSize);

				// The string changes only at this point, after all the layout work above has read
				// the old text.
				if (sLen > 0) { m_MultilineText = m_MultilineText.Remove(sStart, sLen); }
				if (newText != "") m_MultilineText = m_MultilineText.Insert(sStart, newText);

				UpdateKeyWords(oldText, newText, sStart); res = true;

				if (this.EditValueChanged != null) this.EditValueChanged(this, new EventArgs());
			}

			// The caret moves to the end of the inserted text with no selection, even when the
			// text itself did not change.
			sStart += newText.Length; sLen = 0;

			if (m_SelectionStart != sStart || m_SelectionLength != sLen)
			{
				m_SelectionStart = sStart; m_SelectionLength = sLen; res = true;
			}

			return res;
		}

		/// <summary>
		/// Visible text area in control coordinates: inside the border and padding, excluding the
		/// scroll bar thickness on the right and bottom.
		/// </summary>
		private Rectangle RectScreen
		{
			get
			{
				int bw = (m_BorderWidth > 0 ? m_BorderWidth : 0);

				return new Rectangle(
					bw + m_Padding, bw + m_Padding,
					ClientRectangle.Width - 2 * bw - 2 * m_Padding - m_ScrollThick,
					ClientRectangle.Height - 2 * bw - 2 * m_Padding - m_ScrollThick);
			}
		}

		/// <summary>
		/// Scrolled origin of the text: RectScreen's corner shifted by each scroll bar's PageTop.
		/// PageTop is added to content coordinates, so scrolling down makes it negative.
		/// </summary>
		private Rectangle RectClient
		{
			get
			{
				int bw = (m_BorderWidth > 0 ? m_BorderWidth : 0);

				return new Rectangle(bw + scrollH.PageTop + m_Padding, bw + scrollV.PageTop + m_Padding, int.MaxValue, RectScreen.Height - scrollV.PageTop);
			}
		}

		/// <summary>
		/// Pops the newest undo record and replays it as an unrecorded edit: the record's Length
		/// inserted characters at Start are replaced by its oldText. Example: after typing 'ab' at
		/// 5 (Start 5, Length 2, empty oldText), undo removes those two characters and leaves the
		/// caret at 5.
		/// </summary>
		public void ActionCancel()
		{
			if (!this.ReadOnly && undoCnt > 0)
			{
				bool res = false; Size sz = Size.Empty;

				this.undoCnt--;

				res = InsertNewText(undoArray[undoCnt].oldText, undoArray[undoCnt].Start, undoArray[undoCnt].Length, false);

				sz = this.ScrollToView();

				if (sz == Size.Empty)
				{
					if (res)
					{
						this.Refresh(); this.Caret_SetCaret();
					}
				}
			}
		}

		public void ActionCut()
		{
			// Copies the normalized selection when AllowCopy permits, ignoring clipboard errors,
			// then deletes it unless read-only. The deletion happens even when copying is
			// disallowed.
			int start = this.m_SelectionStart, length = this.m_SelectionLength;
			if (length < 0) { start += length; length = -length; }

			if (length > 0 && this.AllowCopy)
			{
				try
				{
					if (length > 0)
					{
						string txt = m_MultilineText.Substring(start, length);

						Clipboard.SetDataObject(txt, true);
					}
				}
				catch { }
			}

			if (!this.ReadOnly && length > 0)
			{
				bool res = false; Size sz = Size.Empty;

				res = InsertNewText("", start, length, true);

				sz = this.ScrollToView();

				if (sz == Size.Empty)
				{
					if (res)
					{
						this.Refresh(); this.Caret_SetCaret();
					}
				}
			}
		}

		public void ActionCopy()
		{
			if (this.AllowCopy)
			{
				try
				{
					// A leftward selection (negative length) is turned into a start and a positive
					// length before the substring is taken.
					int start = this.m_SelectionStart, length = this.m_SelectionLength;
					if (length < 0) { start += length; length = -length; }

					if (length > 0)
					{
						string txt = this.m_MultilineText.Substring(start, length);

						System.Windows.Forms.Clipboard.SetDataObject(txt, true);
					}
				}
				catch { }
			}
		}

		public void ActionCopyAll()
		{
			// Copies the whole text and skips the clipboard when the text is empty. There is no
			// try block, so clipboard exceptions reach the caller.
			if (this.AllowCopy)
			{
				if (m_MultilineText != "") System.Windows.Forms.Clipboard.SetDataObject(m_MultilineText, true);
			}
		}

		public void ActionPaste()
		{
			// Replaces the selection with clipboard text when the clipboard holds a string; errors
			// are shown in a message box rather than thrown.
			if (!this.ReadOnly)
			{
				try
				{
					string txt = Clipboard.GetDataObject().GetData(typeof(string)) as string;

					if (txt != null)
					{
						int start = this.m_SelectionStart, length = this.m_SelectionLength;
						if (length < 0) { start += length; length = -length; }

						bool res = false; Size sz = Size.Empty;

						res = InsertNewText(txt, start, length, true);

						sz = this.ScrollToView();

						if (sz == Size.Empty)
						{
							if (res)
							{
								this.Refresh(); this.Caret_SetCaret();
							}
						}
					}
				}
				catch (Exception e2) { MessageBox.Show(e2.ToString()); }
			}
		}

		public void ActionDelete()
		{
			// Deletes the normalized selection as one undoable edit; with no selection it does
			// nothing.
			if (!this.ReadOnly)
			{
				int start = this.m_SelectionStart, length = this.m_SelectionLength;
				if (length < 0) { start += length; length = -length; }

				if (length > 0)
				{
					bool res = false; Size sz = Size.Empty;

					res = InsertNewText("", start, length, true);

					sz = this.ScrollToView();

					if (sz == Size.Empty)
					{
						if (res)
						{
							this.Refresh(); this.Caret_SetCaret();
						}
					}
				}
			}
		}

		public void ActionSelectAll()
		{
			// Selects from 0 to the end of the text, which puts the caret at the end; ScrollToView
			// then brings that end into view.
			bool action = false; Size sz = Size.Empty;

			if (m_SelectionStart != 0 || m_SelectionLength != m_MultilineText.Length)
			{
				m_SelectionStart = 0;
				m_SelectionLength = m_MultilineText.Length;
				action = true;
			}

			sz = this.ScrollToView();

			if (sz == Size.Empty)
			{
				if (action) { this.SoftInvalidate(); this.Caret_SetCaret(); }
			}
		}

		public void ActionLayout()
		{
			// Replaces the selection with an identical copy of itself. Since the text is equal,
			// InsertNewText records no undo and changes no text; it only collapses the selection
			// to its end, which is then scrolled into view.
			if (!this.ReadOnly)
			{
				int start = this.m_SelectionStart, length = this.m_SelectionLength;
				if (length < 0) { start += length; length = -length; }

				if (length > 0)
				{
					bool res = false; Size sz = Size.Empty;

					string newtext = length > 0 ? m_MultilineText.Substring(start, length) : "";

					res = InsertNewText(newtext, start, length, true);

					sz = this.ScrollToView();

					if (sz == Size.Empty)
					{
						if (res)
						{
							this.Refresh(); this.Caret_SetCaret();
						}
					}
				}
			}
		}

		#region перенос строк
		public void WrapPlease()
		{
			// Inserts line breaks so that no line is wider than the viewport, walking the lines
			// from the start with a as the current line start. Lines that fit are skipped. For a
			// line that is too wide, a binary search finds how many characters fit, and the break
			// goes on the last whitespace before that point, or at that point if there is none.
			int a = 0, b = 0;

			while (true)
			{
				b = m_MultilineText.IndexOf("\r\n", a);

				int l = (b != -1 ? b - a : m_MultilineText.Length - a);
				float w = mes.SubStrLenTabs(m_MultilineText, a, l, settings.TabWidth, 0F);

				// A line that fits needs nothing, and the last line, which has no break after it,
				// ends the loop.
				if (w <= RectScreen.Width)
				{
					if (b == -1) break; // строка целиком

					a += l + 2; continue;
				}

				/* ищем длину строки, помещающейся целиком в элемент */
				int c1 = 0, c2 = l, c3 = 0;

				// Invariant: c1 characters fit and c2 do not. Starting from 0 and the full length
				// l, the loop ends with c1 as the longest fitting prefix. Example: l = 10 with 6
				// fitting tries 5, 7 and 6 and ends with c1 = 6, c2 = 7.
				do
				{
					c3 = (c1 + c2) / 2; /* этому (c3) элементу соответствует длина элемент по ширине в пикселах и индекс в строке */

					if (mes.SubStrLenTabs(m_MultilineText, a, c3, settings.TabWidth, 0F) > RectScreen.Width)
						c2 = c3; else c1 = c3;
				} while (c2 - c1 > 1);

				// When not even one character fits, the break goes after the first character via
				// the MultilineText setter, which resets undo and selection; a then skips that
				// character and the two-character break.
				if (c1 == 0 && l > 0)
				{
					this.MultilineText = m_MultilineText.Insert(a + 1, Environment.NewLine); a += 3; continue;
				}

				// Searches back from the last fitting character for whitespace, stopping at the
				// line's first character.
				int r = (c1 - 1);

				for (; r > 0; r--)
				{
					if (Char.IsWhiteSpace(m_MultilineText[a + r])) { break; }
				}

				// No whitespace was found, so the break goes exactly at the fit point.
				if (r == 0)
				{
					this.MultilineText = m_MultilineText.Insert(a + c1, Environment.NewLine); a += c1 + 2; continue;
				}

				// The whitespace character itself is replaced by the line break without an undo
				// record, and a moves to the start of the new line.
				this.InsertNewText(Environment.NewLine, a + r, 1, false); a += r + 2;
			}

			this.SoftRefresh();
		}

		#endregion

		#region  Scroll Value
		/// <summary>
		/// A scroll bar move repaints at once and then repositions the caret against the new
		/// PageTop.
		/// </summary>
		private void scrollV_OnScroll()
		{
			this.Refresh(); Caret_SetCaret();
		}

		private void scrollH_OnScroll()
		{
			this.Refresh(); Caret_SetCaret();
		}

		/// <returns>Size=Empty, если значение верное</returns>
		public Size ScrollToView()
		{
			// Moves the caret end into RectScreen by shifting PageTop by the distance the caret
			// has to move. Returns Size.Empty when nothing scrolled; otherwise it has already
			// repainted and placed the caret, which is why callers repaint only on Size.Empty.
			// Example: a caret 16 px above the top gives a delta of +16, so scrollV.PageTop rises
			// by 16 and the content moves down one line.
			Point pSel = this.CaretToCoor(this.m_SelectionLength + this.m_SelectionStart), pSel_old = pSel;

			Rectangle rect = RectScreen;

			// The caret counts as visible only with a full line height below its top and 2 px to
			// the right of it.
			if (pSel.Y < rect.Top) pSel.Y = rect.Top; else if (pSel.Y + m_LineHeight > rect.Bottom) pSel.Y = rect.Bottom - m_LineHeight;

			if (pSel.X < rect.Left) pSel.X = rect.Left; else if (pSel.X + 2 > rect.Right) pSel.X = rect.Right - 2;

			if (pSel.Y != pSel_old.Y || pSel.X != pSel_old.X)
			{
				scrollV.PageTop += (pSel.Y - pSel_old.Y);
				scrollH.PageTop += (pSel.X - pSel_old.X);

				this.SoftRefresh(); Caret_SetCaret();

				return new Size(0, pSel.Y - pSel_old.Y);
			}

			return Size.Empty;
		}

		private void UpdateScrollValues(SizeF tSize)
		{
			// The extra 2 px of width leave room for the caret after the widest line.
			tSize.Width = tSize.Width + 2F;

			scrollV.ScreenHeight = RectScreen.Height;
			// PageTop may not drop below the screen size minus the content size (or below 0 for
			// short text), so content stays in view after the text shrinks or the view grows.
			// Example: a 200 px viewport with 500 px of text allows PageTop down to -300.
			scrollV.PageTop = Math.Max(scrollV.PageTop, Math.Min(0, scrollV.ScreenHeight - (int)tSize.Height));
			scrollV.PageHeight = (int)tSize.Height;

			scrollH.ScreenHeight = RectScreen.Width;
			scrollH.PageTop = Math.Max(scrollH.PageTop, Math.Min(0, scrollH.ScreenHeight - (int)tSize.Width));
			scrollH.PageHeight = (int)tSize.Width;
		}
		#endregion

		/// <summary>
		/// Maps a control point to a text index. The row is the y offset minus PageTop, divided by
		/// the line height and clamped to the existing lines; the column comes from
		/// mes.GetCharIndexTabs on that line's text. Example: 16 px lines, PageTop -32 and a point
		/// 40 px below the RectScreen top give row (40 + 32) / 16 = 4. Points above or below the
		/// text land on the first or last line.
		/// </summary>
		private int CoorToCaret(int x, int y)
		{
			x -= RectScreen.Left; y -= RectScreen.Top;

			/* по координатам найти индекс в строке */
			int r = Math.Max(0, Math.Min(settings.CRLFs.Length - 1, (y - scrollV.PageTop) / m_LineHeight));

			int a = (r == 0 ? 0 : settings.CRLFs[r - 1] + 2);
			int b = (r == settings.CRLFs.Length - 1 ? m_MultilineText.Length : settings.CRLFs[r]);
			string mtx = m_MultilineText.Substring(a, b - a);

			return a + mes.GetCharIndexTabs(mtx, x - scrollH.PageTop, settings.TabWidth);
		}

		private Point CaretToCoor(int caretPos)
		{
			// Inverse of CoorToCaret: finds the line, measures the text from its start to caretPos
			// with tabs, and offsets the result by RectScreen and both PageTop values. The
			// returned point is the caret's top-left corner.
			int line = this.LineOfCaret(caretPos);

			int crlf = (line == 0 ? 0 : settings.CRLFs[line - 1] + 2), txt_len = caretPos - crlf;
			int pos = (int)mes.SubStrLenTabs(m_MultilineText, crlf, txt_len, settings.TabWidth, 0F);

			int x, y; Rectangle scr = this.RectScreen;

			x = scr.Left + pos + scrollH.PageTop;
			y = RectScreen.Top + line * m_LineHeight + this.scrollV.PageTop;

			return new Point(x, y);
		}

		private float LineWidth(int line)
		{
			// Measures one line directly from the text instead of reading settings.Widths.
			int a = (line == 0 ? 0 : settings.CRLFs[line - 1] + 2);
			int b = (line == settings.CRLFs.Length - 1 ? m_MultilineText.Length : settings.CRLFs[line]);

			return mes.SubStrLenTabs(m_MultilineText, a, b - a, settings.TabWidth, 0F);
		}

		private int LineOfCaret(int caretPos)
		{
			int start = 0, end = settings.CRLFs.Length, middle = 0;

			while (end - start > 1)
			{
				middle = (end + start) / 2; /* получение middle */

				if (caretPos >= settings.CRLFs[middle - 1] + 2)
					start = middle;
				else end = middle;
			}
			return start;
		}

		#region soft-methods for editing
		private void Caret_HideCaret()
		{
			this.Caret.Hide();
		}

		private void Caret_SetCaret()
		{
			// Shows the caret only while the editor is focused and editable, at the moving end of
			// the selection and clipped to RectScreen.
			if (m_Focused && !m_ReadOnly)
			{
				int SelEnd = m_SelectionStart + m_SelectionLength;

				Point p = CaretToCoor(SelEnd);
				Rectangle rect = new Rectangle(p, CaretSize);

				Caret.Set(rect, m_CaretColor, RectScreen);
			}
		}

		private void Caret_Create()
		{
			Caret.Create(CaretSize, m_CaretColor);
		}

		private bool SelChanged(int start1, int length1, int start2, int length2)
		{
			// Compares two selections as normalized ranges, so (5, -2) and (3, 2) are equal; two
			// empty selections count as unchanged whatever their positions.
			if (length1 == 0 && length2 == 0) return false;

			if (length1 < 0)
			{
				start1 += length1; length1 = -length1;
			}
			if (length2 < 0)
			{
				start2 += length2; length2 = -length2;
			}

			return (start1 != start2) || (length1 != length2);
		}
		#endregion

		/// <summary>
		/// The caret object is created on first use, with this control as its owner.
		/// </summary>
		private CCaret Caret { get { if (m_Caret == null) { m_Caret = new CCaret(this); } return m_Caret; } }

		private void refreshFunc()
		{
			// Background loop: it waits for mre to be signaled. If fewer than minPaint (10) ms
			// have passed since refreshStart, it waits out the rest, and a new signal ends that
			// wait early. It then posts refreshSelf to the UI thread with BeginInvoke.
			int minPaint = 10;

			while (true)
			{
				mre.WaitOne(); mre.Reset();

				int dt = Environment.TickCount - (int)this.refreshStart;

				if (dt < minPaint) mre.WaitOne(minPaint - dt, true);

				this.BeginInvoke(this.refreshSelf);
			}
		}

		private Thread m_refreshThread = null;

		private Thread refreshThread
		{
			get
			{
				// The first access creates the handler and starts the loop on a background thread,
				// which does not keep the process alive.
				if (m_refreshThread == null)
				{
					this.refreshSelf = new RefreshHandler(this.refreshSelfFunc);
					m_refreshThread = new Thread(new ThreadStart(this.refreshFunc));
					m_refreshThread.IsBackground = true; m_refreshThread.Start();
				}

				return m_refreshThread;
			}
		}

		private delegate void RefreshHandler();

		RefreshHandler refreshSelf = null;

		/// <summary>
		/// Reference time for the minPaint throttle in refreshFunc.
		/// </summary>
		uint refreshStart;

		bool refreshPlease = false;

		ManualResetEvent mre = new ManualResetEvent(false);

		private void refreshSelfFunc()
		{
			// Runs on the UI thread through BeginInvoke; it repaints synchronously and clears
			// refreshPlease.
			this.Refresh(); this.refreshPlease = false;
		}

		/// <summary>
		/// Repaint helpers: SoftRefresh paints immediately, while SoftInvalidate below only queues
		/// a paint.
		/// </summary>
		private void SoftRefresh()
		{
			this.Refresh();
		}

		private void SoftInvalidate()
		{
			this.Invalidate();
		}

		/// <summary>
		/// Set in OnGotFocus and cleared in OnLostFocus; it decides whether the caret shows and
		/// which selection colors OnPaint uses.
		/// </summary>
		bool m_Focused = false;

		/// <summary>
		/// True while the left button is held after a press inside the text, so mouse moves and the
		/// wheel extend the selection.
		/// </summary>
		bool m_Down = false;

		/// <summary>
		/// overrited method
		/// </summary>
		protected override void OnLostFocus(System.EventArgs e)
		{
			this.m_Focused = false; this.Caret_HideCaret();

			// When focus moves into the find box the repaint is skipped, because the find box's
			// GotFocus handler repaints.
			if (!(this.m_FindTextBox != null && m_FindTextBox.Focused)) this.SoftRefresh();

			base.OnLostFocus(e);
		}
		/// <summary>
		/// overrited method
		/// </summary>
		protected override void OnGotFocus(System.EventArgs e)
		{
			// The caret is created again on every focus gain, before it is positioned.
			this.m_Focused = true; this.Caret_Create(); this.Caret_SetCaret();

			#region поменяем фокус, если выбрали другое окно
			// When focus arrives while the find panel is open, it passes on to the find box if the
			// mouse is over the panel; any other arrival closes the panel.
			if (m_FindEnabled)
			{
				Point p = PointToClient(System.Windows.Forms.Control.MousePosition);

				if (m_FindRectangle.Contains(p)) FindTextBox.Focus();
				else { m_FindEnabled = false; if (m_FindTextBox != null) m_FindTextBox.Visible = false; }
			}
			#endregion

			this.SoftRefresh();

			base.OnGotFocus(e);
		}

		/// <summary>
		/// overrited method
		/// </summary>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (!m_ReadOnly)
			{
				// Printable characters and tab replace the normalized selection with one inserted
				// character; Enter and Backspace are handled in ProcessCmdKey instead.
				if (!Char.IsControl(e.KeyChar) || e.KeyChar == '\t')
				{
					int start = m_SelectionStart, length = m_SelectionLength;
					if (length < 0) { start += length; length = -length; }

					this.InsertNewText(e.KeyChar.ToString(), start, length, true);

					Size sz = this.ScrollToView();
					if (sz == Size.Empty)
					{
						this.SoftRefresh(); Caret_SetCaret();
					}
				}
			}
			base.OnKeyPress(e);
		}

		/// <summary>
		/// overrited method
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			#region поиск элементов
			// Keys aimed at the find box: Tab and Escape close the panel and return focus here,
			// Enter searches forward, F3 reselects the query and searches, Up and Down are
			// swallowed. All other keys go to normal processing so the box can edit its text.
			if (m_FindTextBox != null && msg.HWnd == m_FindTextBox.Handle)
			{
				switch (keyData)
				{
					case Keys.Tab:
						this.m_FindEnabled = false; m_FindTextBox.Visible = false; this.Focus(); return true;
					case Keys.Enter:
						this.FindSubText(m_FindTextBox.Text); return true;
					case Keys.Escape:
						this.m_FindEnabled = false; m_FindTextBox.Visible = false; this.Focus(); return true;
					case Keys.F3:
						m_FindTextBox.SelectAll(); this.FindSubText(FindTextBox.Text);
						return base.ProcessCmdKey(ref msg, keyData); // Возвращаем для выделения текста!
					case Keys.Up: case Keys.Down: return true;
					case Keys.Right: return base.ProcessCmdKey(ref msg, keyData);  // Перемещение в пределах TextBox'a
					default:
						return base.ProcessCmdKey(ref msg, keyData); /*если ни одна из горячих клавиш не срабатывает, то передать обработку далее на стандартный TextBox */
				}
			}
			#endregion

			#region общие вычисления
			// pageSize is the number of whole lines that fit in the viewport. pSel is the caret
			// end, and start/length are the normalized selection.
			Rectangle scr = RectScreen; int pageSize = scr.Height / m_LineHeight;

			/* когда нужны сразу обе */
			int pSel = m_SelectionStart + m_SelectionLength, tmp = 0;
			bool action = false;

			/* когда нужны по отдельности */
			int start = m_SelectionStart, length = m_SelectionLength;
			if (length < 0) { start += length; length = -length; }
			#endregion

			switch (keyData)
			{
				// Deletes the selection if there is one, otherwise the character before the caret.
				// A preceding CRLF pair is removed as one unit, so a line break is never split.
				case Keys.Back:
					#region BackSpace (если удалился перенос строки, то длина 2)
					if (m_ReadOnly) break;

					if (length > 0) action = InsertNewText("", start, length, true);
					else if (start > 1 && m_MultilineText[start - 2] == '\r' && m_MultilineText[start - 1] == '\n')
						action = InsertNewText("", start - 2, 2, true);
					else if (start > 0) action = InsertNewText("", start - 1, 1, true);

					Size szBack = ScrollToView();

					if (szBack == Size.Empty && action)
					{
						Refresh(); Caret_SetCaret();
					}
					break;
				#endregion
				// Mirrors Backspace forwards: a CRLF after the caret is removed as a pair.
				case Keys.Delete:
					#region Delete (если удалился перенос строки, то длина 2)
					if (m_ReadOnly) break;

					if (length > 0) action = InsertNewText("", start, length, true);
					else if (start < m_MultilineText.Length - 1 && m_MultilineText[start] == '\r' && m_MultilineText[start + 1] == '\n')
						action = InsertNewText("", start, 2, true);
					else if (start < m_MultilineText.Length) action = InsertNewText("", start, 1, true);

					Size szDel = ScrollToView();

					if (szDel == Size.Empty && action)
					{
						Refresh(); Caret_SetCaret();
					}
					break;
				#endregion

				// Enter is consumed here even in read-only mode, so base processing never sees it.
				case Keys.Return:
					#region Return
					if (!m_ReadOnly)
					{
						action = InsertNewText(Environment.NewLine, start, length, true);

						Size sz = this.ScrollToView();
						if (sz == Size.Empty)
						{
							this.Refresh(); this.Caret_SetCaret();
						}
					}
					return true;
				#endregion

				// With AcceptTab set, Tab goes on to base processing; otherwise a tab character is
				// inserted through OnKeyPress.
				case Keys.Tab:
					if (m_AcceptTab) break;

					OnKeyPress(new KeyPressEventArgs('\t'));
					return true;

				// Ctrl+F and F3 open the find panel and focus its box, and F3 also searches at
				// once. paintCounter shows whether opening already caused a paint, so a repaint is
				// forced only if none happened.
				case Keys.F | Keys.Control:
				case Keys.F3:
					#region Find
					{
						if (!m_FindEnabled)
						{
							int paint = this.paintCounter;

							this.m_FindEnabled = true;
							this.FindTextBox.Visible = true;

							this.FindTextBox.Focus();
							this.FindTextBox.SelectAll();

							if (this.paintCounter == paint) SoftRefresh();

							this.Caret_SetCaret(); 
						}
						if (keyData == Keys.F3) FindSubText(FindTextBox.Text);
					}
					break;
				#endregion

				#region Keyboard movement
				// Keyboard movement
				case Keys.Home:
					#region Home
					// Home moves to the start of the caret's line and drops any selection. Cases
					// that return true skip base processing.
					tmp = LineOfCaret(pSel);

					m_SelectionStart = (tmp > 0 ? settings.CRLFs[tmp - 1] + 2 : 0);
					if (m_SelectionLength != 0) { m_SelectionLength = 0; action = true; }

					if (this.ScrollToView() == Size.Empty)
					{
						if (action) SoftInvalidate();
						Caret_SetCaret();
					}
					return true;
				#endregion
				case Keys.End:
					#region End
					tmp = LineOfCaret(pSel);

					// End goes to the line's CRLF index, just before the break, or to the end of
					// the text on the last line.
					m_SelectionStart = (tmp < settings.CRLFs.Length - 1 ? settings.CRLFs[tmp] : m_MultilineText.Length);
					if (m_SelectionLength != 0) { m_SelectionLength = 0; action = true; }

					if (this.ScrollToView() == Size.Empty)
					{
						if (action) SoftInvalidate();
						Caret_SetCaret();
					}
					return true;
				#endregion
				case Keys.Right:
					#region Right
					// Right steps over a CRLF pair as one position, so the caret never sits
					// between \r and \n; Left does the same backwards.
					if (pSel < m_MultilineText.Length - 1 && m_MultilineText[pSel] == '\r' && m_MultilineText[pSel + 1] == '\n')
						m_SelectionStart = Math.Min(m_MultilineText.Length, pSel + 2); else
						m_SelectionStart = Math.Min(m_MultilineText.Length, pSel + 1);

					if (m_SelectionLength != 0) { m_SelectionLength = 0; action = true; }

					if (this.ScrollToView() == Size.Empty)
					{
						if (action) SoftInvalidate();
						Caret_SetCaret();
					}
					return true;
				#endregion
				case Keys.Left:
					#region Left
					if (pSel > 1 && m_MultilineText[pSel - 2] == '\r' && m_MultilineText[pSel - 1] == '\n')
						m_SelectionStart = Math.Max(0, pSel - 2); else
						m_SelectionStart = Math.Max(0, pSel - 1);

					if (m_SelectionLength != 0) { m_SelectionLength = 0; action = true; }

					if (this.ScrollToView() == Size.Empty)
					{
						if (action) this.SoftInvalidate();
						Caret_SetCaret();
					}
					return true;
				#endregion
				case Keys.Up:
					#region Up
					// Up and Down keep the caret's pixel x and move one line height, letting
					// CoorToCaret pick the index. On the first or last line its row clamp keeps
					// the caret on that line.
					Point pUp = CaretToCoor(pSel);

					m_SelectionStart = CoorToCaret(pUp.X, pUp.Y - m_LineHeight);
					if (m_SelectionLength != 0) { m_SelectionLength = 0; action = true; }

					if (this.ScrollToView() == Size.Empty)
					{
						if (action) SoftInvalidate();
						Caret_SetCaret();
					}
					return true;
				#endregion
				case Keys.Down:
					#region Down
					Point pDown = CaretToCoor(pSel);

					m_SelectionStart = CoorToCaret(pDown.X, pDown.Y + m_LineHeight);
					if (m_SelectionLength != 0) { m_SelectionLength = 0; action = true; }

					if (this.ScrollToView() == Size.Empty)
					{
						if (action) SoftInvalidate();
						Caret_SetCaret();
					}
					return true;
				#endregion
				case Keys.Home | Keys.Control:
					#region Ctrl+Home
					if (m_SelectionStart != 0 || m_SelectionLength != 0)
					{
						m_SelectionStart = 0; m_SelectionLength = 0; action = true;
					}

					if (this.ScrollToView() == Size.Empty)
					{
						if (action) { this.SoftInvalidate(); Caret_SetCaret(); }
					}
					return true;
				#endregion
				case Keys.End | Keys.Control:
					#region CTRL+End
					if (m_SelectionStart != this.m_MultilineText.Length || m_SelectionLength != 0)
					{
						m_SelectionStart = this.m_MultilineText.Length; m_SelectionLength = 0; action = true;
					}

					if (this.ScrollToView() == Size.Empty)
					{
						if (action) { this.SoftInvalidate(); Caret_SetCaret(); }
					}
					return true;
				#endregion
				case Keys.A | Keys.Control:
					#region Ctrl+A
					if (m_SelectionStart != 0 || m_SelectionLength != m_MultilineText.Length)
					{
						m_SelectionStart = 0; m_SelectionLength = m_MultilineText.Length; action = true;
					}
					Size szz = this.ScrollToView();
					if (szz == Size.Empty)
					{
						if (action) { this.SoftInvalidate(); Caret_SetCaret(); }
					}
					break;
				#endregion
				case Keys.Left | Keys.Shift:
					#region Shift+Left
					// Shift+Left and Shift+Right change only the length, moving the caret end
					// while the anchor stays. The result is clamped so the end stays inside the
					// text.
					if (pSel > 1 && m_MultilineText[pSel - 2] == '\r' && m_MultilineText[pSel - 1] == '\n')
						tmp = Math.Max(-m_SelectionStart, m_SelectionLength - 2); else
						tmp = Math.Max(-m_SelectionStart, m_SelectionLength - 1);

					if (m_SelectionLength != tmp) { m_SelectionLength = tmp; action = true; }

					if (this.ScrollToView() == Size.Empty)
					{
						if (action) { this.SoftInvalidate(); Caret_SetCaret(); }
					}
					return true;
				#endregion
				// Selection (to Next line, to Before line, TO EOF, TO BOF)
				case Keys.Right | Keys.Shift:
					#region Right+Shift
					if (pSel < this.m_MultilineText.Length - 1 && m_MultilineText[pSel] == '\r' && m_MultilineText[pSel + 1] == '\n')
						tmp = Math.Min(m_MultilineText.Length - m_SelectionStart, m_SelectionLength + 2); else
						tmp = Math.Min(m_MultilineText.Length - m_SelectionStart, m_SelectionLength + 1);

					if (m_SelectionLength != tmp) { m_SelectionLength = tmp; action = true; }

					if (this.ScrollToView() == Size.Empty)
					{
						if (action) { this.SoftInvalidate(); Caret_SetCaret(); }
					}
					return true;
				#endregion
				case Keys.Up | Keys.Shift:
					#region Up+Shift
					Point pUpSh = CaretToCoor(pSel);

					// Shift+Up and Shift+Down recompute the length from the anchor to the index
					// one line above or below the caret end.
					tmp = CoorToCaret(pUpSh.X, pUpSh.Y - m_LineHeight) - m_SelectionStart;

					if (m_SelectionLength != tmp) { m_SelectionLength = tmp; action = true; }

					if (this.ScrollToView() == Size.Empty)
					{
						if (action) this.SoftInvalidate();
						Caret_SetCaret();
					}
					return true;
				#endregion
				case Keys.Down | Keys.Shift:
					#region down+Shift
					Point pDownSh = CaretToCoor(pSel);

					tmp = CoorToCaret(pDownSh.X, pDownSh.Y + m_LineHeight) - m_SelectionStart;

					if (m_SelectionLength != tmp) { m_SelectionLength = tmp; action = true; }

					if (this.ScrollToView() == Size.Empty)
					{
						if (action) this.SoftInvalidate();
						Caret_SetCaret();
					}
					return true;
				#endregion
				case Keys.End | Keys.Shift:
					#region End+Shift
					tmp = LineOfCaret(pSel);

					// Shift+End extends from the anchor to the end of the caret's line, so the
					// length can change sign.
					tmp = (tmp < settings.CRLFs.Length - 1 ? settings.CRLFs[tmp] - m_SelectionStart
					       : m_MultilineText.Length - m_SelectionStart);

					if (m_SelectionLength != tmp) { m_SelectionLength = tmp; action = true; }

					if (this.ScrollToView() == Size.Empty)
					{
						if (action) { this.SoftInvalidate(); Caret_SetCaret(); }
					}
					break;
				#endregion
				case Keys.Home | Keys.Shift:
					#region Home+Shift
					tmp = LineOfCaret(pSel);

					tmp = (tmp > 0 ? settings.CRLFs[tmp - 1] + 2 - m_SelectionStart : -m_SelectionStart);
					if (m_SelectionLength != tmp) { m_SelectionLength = tmp; action = true; }

					if (this.ScrollToView() == Size.Empty)
					{
						if (action) { this.SoftInvalidate(); Caret_SetCaret(); }
					}
					break;
				#endregion

				case Keys.PageUp:
					#region PageUp
					Point pUp_PgUp = CaretToCoor(pSel);
					// PageUp and PageDown move the caret by pageSize lines and ask the vertical
					// bar for a PageTop shifted by one page; ScrollToView then closes any
					// remaining gap.
					int newSelectionStart = CoorToCaret(pUp_PgUp.X, pUp_PgUp.Y - m_LineHeight * pageSize);
					int newSelectionLength = 0;

					if (m_SelectionStart != newSelectionStart || m_SelectionLength != newSelectionLength)
					{
						m_SelectionStart = newSelectionStart; m_SelectionLength = newSelectionLength; action = true;
					}

					tmp = scrollV.GetNewValue(pageSize * m_LineHeight);

					if (scrollV.PageTop != tmp) { scrollV.PageTop = tmp; action = true; }

					if (this.ScrollToView() == Size.Empty)
					{
						if (action) this.SoftInvalidate();
						Caret_SetCaret();
					}
					return true;
				#endregion
				case Keys.PageDown:
					#region PageDown
					Point pDown_PgDnPgDn = CaretToCoor(pSel);

					newSelectionStart = CoorToCaret(pDown_PgDnPgDn.X, pDown_PgDnPgDn.Y + m_LineHeight * pageSize);
					newSelectionLength = 0;

					if (m_SelectionStart != newSelectionStart || m_SelectionLength != newSelectionLength)
					{
						m_SelectionStart = newSelectionStart; m_SelectionLength = newSelectionLength; action = true;
					}

					tmp = scrollV.GetNewValue(-pageSize * m_LineHeight);

					if (scrollV.PageTop != tmp) { scrollV.PageTop = tmp; action = true; }

					if (this.ScrollToView() == Size.Empty)
					{
						if (action) this.SoftInvalidate();
						Caret_SetCaret();
					}
					return true;
				#endregion
				// Selection
				case Keys.Home | Keys.Shift | Keys.Control:
					#region CTRL+Shift+Home
					// Ctrl+Shift+Home and Ctrl+Shift+End extend from the anchor to the start or
					// end of the text.
					if (m_SelectionLength != -m_SelectionStart)
					{
						m_SelectionLength = -m_SelectionStart; action = true;
					}

					Size szq = this.ScrollToView();
					if (szq == Size.Empty)
					{
						if (action) { this.SoftInvalidate(); Caret_SetCaret(); }
					}
					break;
				#endregion
				case Keys.End | Keys.Shift | Keys.Control:
					#region CTRL+Shift+End
					if (m_SelectionLength != this.m_MultilineText.Length - m_SelectionStart)
					{
						m_SelectionLength = m_MultilineText.Length - m_SelectionStart; action = true;
					}

					Size szw = this.ScrollToView();
					if (szw == Size.Empty)
					{
						if (action) { this.SoftInvalidate(); Caret_SetCaret(); }
					}
					break;
				#endregion
				case Keys.Left | Keys.Shift | Keys.Control:
					#region CTRL+Shift+Left
					// Word-left target. At a line start it jumps over the preceding CRLF to the
					// end of the previous line. Otherwise it skips whitespace backwards, then
					// non-whitespace back to the word start; if only whitespace lay before the
					// caret on its line, it crosses into the previous line. Example: in 'ab cd'
					// with the caret at 5, start moves to 3.
					tmp = LineOfCaret(pSel);

					tmp = (tmp > 0 ? settings.CRLFs[tmp - 1] + 2 : 0);

					if (pSel == 0) start = 0;
					else if (pSel == tmp) start = tmp - 2;
					else
					{
						start = pSel;

						for (; start > tmp && Char.IsWhiteSpace(m_MultilineText[start - 1]); start--) ;

						if (start != tmp) for (; start > tmp && !Char.IsWhiteSpace(m_MultilineText[start - 1]); start--) ;
						else if (tmp != 0) start = start - 2;
					}

					length = start - m_SelectionStart;

					if (m_SelectionLength != length) { m_SelectionLength = length; action = true; }

					if (this.ScrollToView() == Size.Empty)
					{
						if (action) { this.SoftInvalidate(); Caret_SetCaret(); }
					}
					break;
				#endregion
				case Keys.Right | Keys.Shift | Keys.Control:
					#region CTRL+Shift+Right
					// Word-right target. At a line end it jumps past the CRLF. Otherwise it skips
					// whitespace, then the word, then the whitespace after it, landing at the next
					// word's start. Example: in 'ab cd' from 0 it stops at 3.
					tmp = LineOfCaret(pSel);

					tmp = (tmp < settings.CRLFs.Length - 1 ? settings.CRLFs[tmp] : m_MultilineText.Length);

					if (pSel == m_MultilineText.Length) start = m_MultilineText.Length;
					else if (pSel == tmp) start = tmp + 2;
					else
					{
						start = pSel;
						for (; start < tmp && Char.IsWhiteSpace(m_MultilineText[start]); start++) ;

						if (start != tmp)
						{
							for (; start < tmp && !Char.IsWhiteSpace(m_MultilineText[start]); start++) ;
							for (; start < tmp && Char.IsWhiteSpace(m_MultilineText[start]); start++) ;
						}
						else if (tmp != m_MultilineText.Length) start = start + 2;
					}

					length = start - m_SelectionStart;

					if (m_SelectionLength != length) { m_SelectionLength = length; action = true; }

					if (this.ScrollToView() == Size.Empty)
					{
						if (action) { this.SoftInvalidate(); Caret_SetCaret(); }
					}
					break;
				#endregion
				case Keys.PageUp | Keys.Shift:
					#region PgUp+Shift
					Point pUp_PgUpSh = this.CaretToCoor(pSel);

					tmp = this.CoorToCaret(pUp_PgUpSh.X, pUp_PgUpSh.Y - pageSize * m_LineHeight) - m_SelectionStart;

					// Shift+PgUp extends the selection by a page and scrolls up one page, never
					// above PageTop 0, repainting before ScrollToView adjusts.
					m_SelectionLength = tmp;
					scrollV.PageTop = Math.Min(0, scrollV.PageTop + pageSize * m_LineHeight);

					this.scrollV_OnScroll();

					this.ScrollToView();
					break;
				#endregion
				case Keys.PageDown | Keys.Shift:
					#region PgDown+Shift
					Point pDown_PgDnSh = CaretToCoor(pSel);

					tmp = CoorToCaret(pDown_PgDnSh.X, pDown_PgDnSh.Y + pageSize * m_LineHeight) - m_SelectionStart;
					m_SelectionLength = tmp;
					// The Shift+PgDn scroll is bounded below by ScreenHeight - PageHeight, so the
					// view does not scroll past the end of the text.
					scrollV.PageTop = Math.Min(0, Math.Max(scrollV.ScreenHeight - scrollV.PageHeight, scrollV.PageTop - pageSize * m_LineHeight));

					this.scrollV_OnScroll();

					this.ScrollToView();
					break;
				#endregion

				case Keys.Left | Keys.Control:
					#region CTRL+Left
					// Ctrl+Left and Ctrl+Right use the same word search as their Shift forms but
					// leave the caret at the target with no selection.
					tmp = LineOfCaret(pSel);

					tmp = (tmp > 0 ? settings.CRLFs[tmp - 1] + 2 : 0);

					if (pSel == 0) start = 0;
					else if (pSel == tmp) start = tmp - 2;
					else
					{
						start = pSel;

						for (; start > tmp && Char.IsWhiteSpace(m_MultilineText[start - 1]); start--) ;

						if (start != tmp) for (; start > tmp && !Char.IsWhiteSpace(m_MultilineText[start - 1]); start--) ;
						else if (tmp != 0) start = start - 2;
					}

					if (m_SelectionStart != start || m_SelectionLength != 0)
					{
						m_SelectionStart = start; m_SelectionLength = 0; action = true;
					}

					Size sxxxs = this.ScrollToView();
					if (sxxxs == Size.Empty)
					{
						if (action) { this.SoftInvalidate(); Caret_SetCaret(); }
					}
					break;
				#endregion
				case Keys.Right | Keys.Control:
					#region CTRL+Right
					tmp = LineOfCaret(pSel);

					tmp = (tmp < settings.CRLFs.Length - 1 ? settings.CRLFs[tmp] : m_MultilineText.Length);

					if (pSel == m_MultilineText.Length) start = m_MultilineText.Length;
					else if (pSel == tmp) start = tmp + 2;
					else
					{
						start = pSel;

						for (; start < tmp && Char.IsWhiteSpace(m_MultilineText[start]); start++) ; //убираем все идущие за текущей позицией пробелы

						if (start != tmp)
						{
							for (; start < tmp && !Char.IsWhiteSpace(m_MultilineText[start]); start++) ;
							for (; start < tmp && Char.IsWhiteSpace(m_MultilineText[start]); start++) ;
						}
						else if (tmp != m_MultilineText.Length) start = start + 2;
					}

					if (m_SelectionStart != start || m_SelectionLength != 0)
					{
						m_SelectionStart = start; m_SelectionLength = 0; action = true;
					}

					Size sxs = this.ScrollToView();
					if (sxs == Size.Empty)
					{
						if (action) { this.SoftInvalidate(); Caret_SetCaret(); }
					}
					break;
				#endregion
				#endregion

				case Keys.X | Keys.Control:
				// Cut, copy and paste also respond to Shift+Delete, Ctrl+Insert and Shift+Insert;
				// these cases break, so base processing still runs.
				case Keys.Delete | Keys.Shift: this.ActionCut(); break;
				case Keys.C | Keys.Control:
				case Keys.Insert | Keys.Control: this.ActionCopy(); break;
				case Keys.V | Keys.Control:
				case Keys.Insert | Keys.Shift: this.ActionPaste(); break;
				case Keys.Z | Keys.Control: this.ActionCancel(); break;

				// The menu key opens the context menu at the coordinates of the caret end.
				case Keys.Apps:
					ShowMenu(CaretToCoor(pSel));
					break;
				// Ctrl+Shift+Z and Shift+Tab are matched only so that they fall through to base
				// processing.
				case Keys.Z | Keys.Shift | Keys.Control:
					break;
				case Keys.Tab | Keys.Shift: break;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// overrited method
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Windows focuses a Selectable UserMouse control on a left press; Mono only makes it the
			// active control, which leaves it unfocused (typed keys lost) while its window is not active.
			if (e.Button == MouseButtons.Left) this.Focus();
			// A left press inside the text, but not over the find panel, starts a drag. With Shift
			// held, the anchor stays and only the caret end moves to the click.
			if (e.Button == MouseButtons.Left && this.RectScreen.Contains(e.X, e.Y) && !m_FindRectangle.Contains(e.X, e.Y))
			{
				this.m_Down = true;

				int start, length;

				if ((System.Windows.Forms.Control.ModifierKeys & Keys.Shift) != 0)
				{
					start = m_SelectionStart; length = CoorToCaret(e.X, e.Y) - m_SelectionStart;
				}
				else
				{
					start = CoorToCaret(e.X, e.Y); length = 0;
				}

				// caretMoved is true when the caret end moved. selectionChanged is true when the selected
				// range changed.
				bool caretMoved = !(((m_SelectionStart) + m_SelectionLength) == (start + length));

				bool selectionChanged = this.SelChanged(m_SelectionStart, m_SelectionLength, start, length);

				m_SelectionStart = start; m_SelectionLength = length;

				// If ScrollToView scrolled, it has already repainted; the caret is still
				// positioned again when its end moved.
				Size sz = this.ScrollToView();
				if (sz == Size.Empty)
				{
					if (selectionChanged) this.SoftInvalidate();
				}
				if (caretMoved) Caret_SetCaret();
			}

			// A right click opens the context menu only when the editor already has focus.
			if (e.Button == MouseButtons.Right && this.m_Focused) ShowMenu(new Point(e.X, e.Y));

			base.OnMouseDown(e);
		}

		/// <summary>
		/// overrited method
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Releasing any button ends a drag.
			this.m_Down = false;

			base.OnMouseUp(e);
		}

		/// <summary>
		/// overrited method
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (this.m_Down)
			{
				bool action = false;

				// While dragging, the anchor stays at the press point and the length follows the
				// pointer.
				int length = CoorToCaret(e.X, e.Y) - m_SelectionStart;

				if (m_SelectionLength != length) { m_SelectionLength = length; action = true; }

				Size sz = this.ScrollToView();
				if (sz == Size.Empty)
				{
					if (action) { this.SoftInvalidate(); Caret_SetCaret(); }
				}
			}
			else
			{
				// Without a drag, the cursor is the I-beam over the text area and the configured
				// Cursor elsewhere, including over the find panel.
				if (RectScreen.Contains(e.X, e.Y) && !m_FindRectangle.Contains(e.X, e.Y))
				{
					base.Cursor = Cursors.IBeam;
				}
				else
				{
					base.Cursor = this.m_Cursor;
				}
			}

			base.OnMouseMove(e);
		}

		/// <summary>
		/// overrited method
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			// Scrolls one line in the wheel's direction whatever the size of the delta, and only
			// when no modifier key is held. During a drag, the selection end is recomputed under
			// the pointer after scrolling.
			int old = scrollV.GetNewCorrectValue(this.m_LineHeight * Math.Sign(e.Delta));

			if (scrollV.PageTop != old && System.Windows.Forms.Control.ModifierKeys == 0)
			{
				scrollV.PageTop = old;

				if (m_Down)
				{
					int selStart = this.m_SelectionStart, selLength = this.CoorToCaret(e.X, e.Y) - this.m_SelectionStart;

					if (m_SelectionLength != selLength || m_SelectionStart != selStart)
					{
						m_SelectionStart = selStart; m_SelectionLength = selLength;
					}

					Size sz = this.ScrollToView();

					if (sz == Size.Empty)
					{
						this.SoftInvalidate(); this.Caret_SetCaret();
					}
				}
				else
				{
					this.SoftInvalidate(); this.Caret_SetCaret();
				}
			}

			base.OnMouseWheel(e);
		}

		/// <summary>
		/// overrited method
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			// A resize changes RectScreen, so the scroll ranges and PageTop limits are recomputed.
			this.UpdateScrollValues(this.m_TextSize);

			this.SoftInvalidate(); Caret_SetCaret();

			base.OnSizeChanged(e);
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			// Disabling closes the find panel and hides both scroll bars; enabling shows the bars
			// again.
			if (!this.Enabled)
			{
				this.m_FindEnabled = false;
				if (m_FindTextBox != null) m_FindTextBox.Visible = false;
			}

			this.scrollV.Visible = this.scrollH.Visible = this.Enabled;

			base.OnEnabledChanged(e);
		}

		public int PaintCount
		{
			// Paint statistics kept by OnPaint: the number of completed paints, plus the average
			// and last paint duration in TickCount milliseconds.
			get { return paintCounter; }
		}

		public float AvgTicks
		{
			get { return m_avgTicks; }
		}

		public float LastTicks
		{
			get { return m_lstTicks; }
		}

		int paintCounter = 0;

		float m_avgTicks = 0F;

		float m_lstTicks = 0F;

		/// <summary>
		/// overrited method
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				int tc = Environment.TickCount;

				Rectangle rectScreen = this.RectScreen, rectClient = this.RectClient;

				// A disabled editor is drawn as if all text were selected, so its text takes the
				// gray selection color while no selection background is painted.
				settings.SelStart = (this.Enabled ? m_SelectionStart : 0);
				settings.SelLength = (this.Enabled ? m_SelectionLength : m_MultilineText.Length);
				// Selected text uses SelectTextColor while the editor or its find box has focus,
				// and plain ForeColor otherwise.
				settings.SelColor = (this.Enabled ? (m_Focused || (m_FindEnabled && m_FindTextBox.Focused) ? this.m_SelectTextColor : this.ForeColor) : Color.Gray);

				// Between GetHdc and ReleaseHdc all drawing goes through GDI on the raw device
				// context.
				IntPtr hDC = e.Graphics.GetHdc();

				#region Paint Client
				// An empty DisabledBorderColor or DisabledBackColor keeps the normal color while
				// disabled.
				Color tmpBC = (Enabled || m_DisabledBorderColor == Color.Empty ? m_BorderColor : m_DisabledBorderColor);
				Color tmpBC2 = (m_BorderWidth > 0 ? tmpBC : BackColor);

				// With no border the frame is still drawn 1 px wide, in the back color, so one
				// rectangle fills the whole client area.
				int BW = (m_BorderWidth > 0 ? m_BorderWidth : 1);

				Rectangle borderRect = new Rectangle(BW / 2, BW / 2, ClientRectangle.Width - BW + 1, ClientRectangle.Height - BW + 1);
				Color tmpBGC = (Enabled || m_DisabledBackColor == Color.Empty ? BackColor : m_DisabledBackColor);

				// Colors are packed as Win32 COLORREF values: red in the low byte, then green,
				// then blue.
				IntPtr hPen = Gdi32.CreatePen(Gdi32.PenStyles.PS_SOLID, BW, tmpBC2.R + (tmpBC2.G << 8) + (tmpBC2.B << 16));
				IntPtr hBgrBrush = Gdi32.CreateSolidBrush(tmpBGC.R + (tmpBGC.G << 8) + (tmpBGC.B << 16));

				IntPtr hPenOld = Gdi32.SelectObject(hDC, hPen);
				IntPtr hBgrBrushOld = Gdi32.SelectObject(hDC, hBgrBrush);

				// GDI Rectangle outlines with the selected pen and fills with the selected brush,
				// so border and background are painted in one call.
				Gdi32.Rectangle(hDC, borderRect.Left, borderRect.Top, borderRect.Right, borderRect.Bottom);

				StrMeasure.SetBkMode(hDC, 0);
				#endregion
				if (this.Enabled && m_SelectionLength != 0)
				{
					#region paint Selection backs
					{
						int selStart = m_SelectionStart, selLength = m_SelectionLength;
						if (m_SelectionLength < 0) { selStart += selLength; selLength = -selLength; }

						// line1 and line2 are the first and last selected lines. line1_ and line2_
						// clip them to the rows visible in the viewport, using the distance
						// between the tops of RectScreen and the scrolled RectClient.
						int line1 = LineOfCaret(selStart), line2 = LineOfCaret(selStart + selLength);

						int line1_ = Math.Max(line1, (rectScreen.Top - rectClient.Top) / m_LineHeight);
						int line2_ = Math.Min(line2, (rectScreen.Bottom - rectClient.Top) / m_LineHeight);
						// то, что нарисуем

						if (line1_ <= line2_)
						{
							int selEnd = selStart + selLength;

							/* простое разделение на подсистемы
							* selStart <= caretPos < selEnd (SELECTED)
							* selEnd   <= caretPos < line.End (NOT SELECTED) END
							* line.Start <= caretPos < selStart (NOT SELECTED) START
							* else (NOT SELECTED) 
											 */


							Color selBGC = (m_Focused || (m_FindEnabled && m_FindTextBox.Focused) ? this.m_SelectColor :  /* если активирован или инициализрован поиск, то выделение */
							                Color.FromArgb(236, 233, 216)); /* иначе стандартный серый */

							IntPtr hSelPen = Gdi32.CreatePen(Gdi32.PenStyles.PS_SOLID, 1, selBGC.R + (selBGC.G << 8) + (selBGC.B << 16));
							IntPtr hSelBrush = Gdi32.CreateSolidBrush(selBGC.R + (selBGC.G << 8) + (selBGC.B << 16));

							Gdi32.SelectObject(hDC, hSelPen);
							Gdi32.SelectObject(hDC, hSelBrush);

							int padd = (m_BorderWidth > 0 ? m_BorderWidth : 0);

							Point p_SelStart = CaretToCoor(selStart), p_SelEnd = CaretToCoor(selEnd);

							int y1 = line1_ * m_LineHeight + rectClient.Top;

							for (int line = line1_; line <= line2_; line++)
							{
								// Inner lines are filled from the left text edge to the line's
								// measured end; the first line starts at the selection start and
								// the last ends at the selection end.
								int x1 = (line == line1 ? p_SelStart.X : padd + m_Padding);
								int x2 = (line == line2 ? p_SelEnd.X : (int)LineWidth(line) + padd + m_Padding + scrollH.PageTop);
								int y2 = y1 + m_LineHeight;

								Rectangle selRect = new Rectangle(x1, y1, x2 - x1, y2 - y1);

								selRect = Rectangle.Intersect(selRect, rectScreen); /* внутреннюю область скрываем полностью */

								// Empty intersections are skipped, so lines scrolled out
								// horizontally draw nothing.
								if (selRect.Left != selRect.Right)
								{
									Gdi32.Rectangle(hDC, selRect.Left, selRect.Top, selRect.Right, selRect.Bottom);
								}

								y1 += m_LineHeight;
							}
							// The frame pen and brush are selected again before the selection
							// objects are deleted, since a GDI object must not be deleted while
							// selected into a DC.
							Gdi32.SelectObject(hDC, hPen);
							Gdi32.SelectObject(hDC, hBgrBrush);
							Gdi32.DeleteObject(hSelBrush);
							Gdi32.DeleteObject(hSelPen);
						}
					}
					#endregion
				}

				#region компенсация псевдонеопрееленности hBgrPen, hBgrBrush - не изменились в цикле
				// The DC's original pen and brush are restored before the frame objects are
				// deleted.
				Gdi32.SelectObject(hDC, hPenOld);
				Gdi32.SelectObject(hDC, hBgrBrushOld);
				Gdi32.DeleteObject(hBgrBrush);
				Gdi32.DeleteObject(hPen);
				#endregion

				#region paint text
				settings.Force = false; /* не отрисовываем пустой виджет */

				mes.DrawStringMultiline(hDC, m_MultilineText, this.ForeColor, m_LineHeight, rectClient, rectScreen, settings);
				#endregion

				e.Graphics.ReleaseHdc(hDC);

				// The find panel is a rounded tab hanging from the top edge next to the vertical
				// scroll bar. It is filled with the parent's back color over a faint shadow and
				// outlined in the border color, and its bounds are saved in m_FindRectangle for
				// mouse hit tests.
				if (this.m_FindEnabled)
				{
					e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

					Color fc = (Parent != null ? Parent.BackColor : tmpBGC);

					int bw = (m_BorderWidth > 0 ? m_BorderWidth : 0); // Border Width

					// x2 is the panel's left reference point; FindTextBox and OnResize place the
					// box with the same formula, so the box stays inside the drawn panel.
					int x2 = Width - fWidth - 2 * fRadius - bw /** 1 чтобы не затевать на границу*/
					         - m_ScrollThick - (bw / 2) - rght;

					// closed dialog figure
					float x1 = (bw / 2) - (((bw + 1) % 2) * 0.5F), x1_ = -0.5F * ((bw % 2) + 1);

					GraphicsPath path = new GraphicsPath();

					// When the control is too narrow (x2 not above 1), the outline starts from the
					// left edge instead of with the left rounded corners.
					if (x2 > 1)
					{
						path.AddLine(x2 - bw + x1_, -bw / 2 - 1, x2 - bw + x1_, x1);

						path.AddArc(x2 - fRadius + x1_, x1, 2 * fRadius, 2 * fRadius, -90, 90);
						path.AddArc(x2 + fRadius + x1_, fHeight - 2 * fRadius + x1_, 2 * fRadius, 2 * fRadius, 180, -90);
					}
					else
					{
						path.AddLine(-bw / 2 - 1, -bw / 2 - 1, -bw / 2 - 1, -bw / 2);
						path.AddLine(-bw / 2 - 1, fHeight + fRadius + bw / 2 + 1, x1, fHeight + fRadius + bw / 2 + 1);

						path.AddArc(x1, fHeight + x1_, 2 * fRadius, 2 * fRadius, -180, 90);
					}

					path.AddArc(x2 - fRadius + fWidth + x1_, fHeight - 2 * fRadius + x1_, 2 * fRadius, 2 * fRadius, 90, -90);
					path.AddArc(x2 + fRadius + fWidth + x1_, x1, 2 * fRadius, 2 * fRadius, -180, 90);

					path.AddLine(x2 + 2 * fRadius + fWidth + x1_ + bw / 2 + 1, x1, x2 + 2 * fRadius + fWidth + x1_ + bw / 2 + 1, -bw / 2 - 1);

					// shadow
					int xp = fRadius + 2 + (bw / 2);
					int yp = fHeight + 2 + (bw / 2);
					int wp = fWidth + bw / 2 * 2 + 4;

					int x3 = Width - fWidth - 2 * xp - bw /** 1 чтобы не затевать на границу*/
					         - m_ScrollThick - (bw / 2) - rght;

					GraphicsPath shadow = new GraphicsPath();
					int bw_zv = -(bw % 2);

					shadow.AddLine(x3 + xp + bw_zv, x1 - 2, x3 + xp + bw_zv, x1 - 1);

					shadow.AddArc(x3 + xp + bw_zv, yp - 2 * xp - 1, 2 * xp, 2 * xp, 180, -90);
					shadow.AddArc(x3 - xp + wp - 1, yp - 2 * xp - 1, 2 * xp, 2 * xp, 90, -90);

					shadow.AddLine(x3 + wp + xp - 1, x1 - 1, x3 + wp + xp - 1, x1 - 2);

					using (SolidBrush shadowBrush = new SolidBrush(Color.FromArgb(15, 0, 0, 0)))
						e.Graphics.FillPath(shadowBrush, shadow);
					shadow.Dispose();

					using (SolidBrush tmpBrush = new SolidBrush(fc))
						e.Graphics.FillPath(tmpBrush, path);

					if (bw > 0) using (Pen tmpPen = new Pen(tmpBC2, bw)) e.Graphics.DrawPath(tmpPen, path);

					path.Dispose();

					// устанавливаем размер области для быстрого отнятия фокуса
					m_FindRectangle = new Rectangle(x2 + fRadius - (bw + 1) / 2, 0, fWidth + bw, fHeight + bw / 2);
				}
				else m_FindRectangle = Rectangle.Empty;

				// Running mean of paint durations: with an average of 4 over 3 paints and a new 8
				// ms paint, (8 + 4 * 3) / 4 = 5.
				m_lstTicks = Environment.TickCount - tc;
				m_avgTicks = (m_lstTicks + m_avgTicks * paintCounter) / (paintCounter + 1);

				paintCounter++;
			}

			catch (Exception ex)
			{
				// Paint errors are shown in a message box instead of propagating out of OnPaint.
				MessageBox.Show(ex.ToString(), "Возникло следующее исключение");
			}

			base.OnPaint(e);
		}

		private OTextBox m_FindTextBox = null;

		/// <summary>
		/// True while the find panel is open; Ctrl+F or F3 opens it, and Tab, Escape, focus moving
		/// elsewhere, disabling or a parent visibility change close it.
		/// </summary>
		private bool m_FindEnabled = false;

		private Rectangle m_FindRectangle = Rectangle.Empty;

		/// <summary>
		/// fRadius, rght, fWidth and fHeight set the find panel geometry in pixels: corner radius,
		/// right margin, box width and panel height.
		/// </summary>
		private int fRadius = 6;

		private int rght = 5;

		private int fWidth = 200;

		private int fHeight = 34;

		#region методы для поиска подстрок
		private void FindSubText(string subtext)
		{
			// Case-insensitive search, with both strings lowered, starting just after the current
			// selection's end. It wraps to the text start only when the search began at least
			// subtext.Length characters in. A hit becomes the selection, horizontal scroll resets
			// to 0 and ScrollToView brings it into view. Example: with 'ab' selected at 0 in 'ab
			// ab', the next search selects index 3.
			if (subtext != "")
			{
				int i = m_MultilineText.ToLower().IndexOf(subtext.ToLower(), m_SelectionStart + this.SelectionLength);

				if (i == -1 && m_SelectionStart + this.SelectionLength >= subtext.Length)
				{
					i = m_MultilineText.ToLower().IndexOf(subtext.ToLower(), 0);
				}

				if (i != -1)
				{
					m_SelectionStart = i; m_SelectionLength = subtext.Length;

					this.scrollH.PageTop = 0;

					if (ScrollToView() == Size.Empty) SoftRefresh();
				}
			}
		}
		#endregion

		#region FindTextBox_OnLoad
		private OTextBox FindTextBox
		{
			get
			{
				// Created on first access with this editor's font, border and selection colors,
				// anchored top-right inside the panel area and hidden. Its left edge is kept at
				// margin or more when the control is narrow.
				if (m_FindTextBox == null)
				{
					int bor = (m_BorderWidth > 0 ? m_BorderWidth : 0); // Border Width
					int bor2 = (bor % 2);

					int x2 = Width - fWidth - 2 * fRadius - bor /** 1 чтобы не затевать на границу*/
					         - m_ScrollThick - (bor / 2) - rght;

					int margin = fRadius + 1;

					int textLeft = Math.Max(margin, x2 + fRadius + margin - bor2);

					m_FindTextBox = new OTextBox();
					m_FindTextBox.TabIndex = 0;
					m_FindTextBox.Font = this.Font;
					m_FindTextBox.BorderWidth = this.BorderWidth;
					m_FindTextBox.BorderColor = this.m_BorderColor;
					m_FindTextBox.SelectColor = this.SelectColor;
					m_FindTextBox.SelectTextColor = this.SelectTextColor;
					m_FindTextBox.ForeColor = this.ForeColor;
					m_FindTextBox.BackColor = SystemColors.Info;
					m_FindTextBox.AutoSize = false;
					m_FindTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
					m_FindTextBox.Bounds = new Rectangle(textLeft, margin, fWidth + x2 - 1 - textLeft, fHeight - 2 * margin); /*границу не трогаем*/
					m_FindTextBox.Visible = false; m_FindTextBox.Parent = this;
					m_FindTextBox.GotFocus += new EventHandler(FindTextBox_GotFocus);
					m_FindTextBox.LostFocus += new EventHandler(FindTextBox_LostFocus);
				}

				return m_FindTextBox;
			}
		}
		#region работа с элементом
		private void FindTextBox_GotFocus(object sender, EventArgs e)
		{
			// Repaints so the selection keeps its focused colors while the find box holds focus.
			this.SoftRefresh();
		}

		private void FindTextBox_LostFocus(object sender, EventArgs e)
		{
		}
		#endregion

		protected override void OnParentVisibleChanged(EventArgs e)
		{
			// Whenever the parent's visibility changes, the query is cleared and an open panel is
			// closed.
			if (m_FindTextBox != null)
			{
				m_FindTextBox.Text = "";

				if (m_FindEnabled) { m_FindEnabled = false; m_FindTextBox.Visible = false; }
			}
			base.OnParentVisibleChanged(e);
		}
		#endregion

		protected override void OnResize(EventArgs e)
		{
			// Repositions the find box with the same geometry used when it was created; the drawn
			// panel follows in OnPaint.
			if (m_FindTextBox != null)
			{
				int bor = (m_BorderWidth > 0 ? m_BorderWidth : 0); // Border Width
				int bor2 = (bor % 2);

				int x2 = Width - fWidth - 2 * fRadius - bor /** 1 чтобы не задевать правую границу при перерисове*/
				         - m_ScrollThick - (bor / 2) - rght;

				int margin = fRadius + 1;

				int left2 = Math.Max(margin, x2 + fRadius + margin - bor2);

				m_FindTextBox.Bounds = new Rectangle(left2, margin, fWidth + x2 - 1 - left2, fHeight - 2 * margin); /*границу не трогаем*/
			}

			base.OnResize(e);
		}
	}
}
