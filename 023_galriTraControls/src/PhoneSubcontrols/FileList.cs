/*
 * Draws a scrollable list of the current caller's incoming files, one row each, and turns clicks,
 * right-click menu choices and wheel turns into open, open-folder, copy, delete and abort actions.
 * UpdateInnerList rebuilds m_FileData from m_Caller.incomingfiles, loads icons through
 * RefreshIcons and sets the height and scroll range. FileList_Paint lays out the rows and records
 * hit rectangles in m_RowRects and m_LinkRects, and the mouse handlers test against those, so hit
 * testing always reflects the last paint. Caller must be set before Start or UpdateFileInfo,
 * because UpdateInnerList reads it without a null check. File actions build a path under the temp
 * directory joined with the connected caller's idchain, fetch missing files from the server, then
 * act on the local copy.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace galriTra.Controls.PhoneSubcontrols
{
	/// <summary>
	/// Summary description for FileList.
	/// </summary>
	public class FileList : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components = null;
		private lanvariaScrollV_up vScroll;
		private ContextMenu cMenu;
		private MenuItem miCopy;
		private MenuItem miOpenDir;
		private MenuItem miDelete;
		private MenuItem miOpen;

		/// <summary>
		/// Prefix for Lang.Get keys; each menu text and warning appends its own key to it.
		/// </summary>
		private string m_LangPref = "cli.modules.phone.filelist.";

		/// <summary>
		/// Rebuilt by UpdateInnerList with one CIncomingStreamData per incomingfiles entry, in the
		/// same order; painting, the folder action and icon loading walk it.
		/// </summary>
		private ArrayList m_FileData = new ArrayList();
		private lanvaria.Objects.CAbonentInfo m_Caller;
		/// <summary>
		/// Icons shared by every file with the same lowercased extension, keyed with the dot, e.g.
		/// ".txt".
		/// </summary>
		private Hashtable m_IconHashExt = new Hashtable();
		/// <summary>
		/// Icons for individual files, keyed by lowercased file name; painting checks this cache
		/// before the extension cache, and the Caller setter disposes and clears it.
		/// </summary>
		private Hashtable m_IconHashFile = new Hashtable();
		/// <summary>
		/// Pixel offset of content scrolled above the top edge; painting subtracts it from each
		/// row's y. Only vScroll_Scroll copies it from vScroll.Value.
		/// </summary>
		private int m_ScrollVShift;
		private bool m_ScrollVisible;

		/// <summary>
		/// X where the progress box of an unfinished file starts; ResizeControls recomputes it on
		/// every size change.
		/// </summary>
		private int m_MiddleX;
		private int m_LowIndentsLevel;

		/// <summary>
		/// Up to this many rows the control grows to fit them; beyond it, the height is fixed and
		/// the scrollbar appears.
		/// </summary>
		private int maxrows = 4;
		private int wcross = 7;
		private int rowheight = 20;
		private int iconsize = 16;
		private int crossoffs = 3;
		private int boxoffs = 5;
		private int hbox = 11;
		private int topbottommargins = 1;
		private int fntsize = 11;

		private Color m_ColorHovered = Color.Empty;


		private lanvaria.Objects.CIncomingStreamData m_FocusedFileData;
		/// <summary>
		/// Clickable areas from the last paint, each {bool, Rectangle, data}: true marks a finished
		/// file's underlined name, false a cross.
		/// </summary>
		private ArrayList m_LinkRects = new ArrayList();
		/// <summary>
		/// Whole-row rectangles from the last paint, each {Rectangle, filename, data}, used for
		/// hover focus.
		/// </summary>
		private ArrayList m_RowRects = new ArrayList();
		/// <summary>
		/// Hovered row, matched by file name, so entries sharing a name highlight together.
		/// </summary>
		private string m_FocusedFile = "";

		/// <summary>
		/// Press point grown by 3 px on each side; a release outside it is not treated as a click.
		/// Its initial zero size contains no point, so a release before any press is ignored.
		/// </summary>
		private Rectangle m_MouseClickRect = new Rectangle(-1, -1, 0, 0);
		/// <summary>
		/// Item under the press point; a release acts only if the same object is found there again.
		/// </summary>
		private lanvaria.Objects.CIncomingStreamData m_MouseClickData;


		/// <summary>
		/// Set while the modal context menu is open, so the MouseLeave it causes keeps the hovered
		/// row.
		/// </summary>
		private bool m_IsShowingMenu;
		/// <summary>
		/// Entry the context menu acts on, taken from the hovered row when the right button is
		/// released.
		/// </summary>
		private lanvaria.Objects.CIncomingStreamData m_MenuFile;


		public FileList()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Opaque plus AllPaintingInWmPaint leave all drawing to FileList_Paint, which is why
			// it fills the clip area with BackColor itself.
			this.SetStyle(ControlStyles.Opaque |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.DoubleBuffer |
				ControlStyles.ResizeRedraw, true);

			// Replaces the designer texts with localized menu captions.
			SetLanguage();
			m_ColorHovered = ClientColors.c_GridFocusedRowBackColor[(int)EColorGroup.cgOffice];
			vScroll.ColorGroup = EColorGroup.cgOffice;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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
			this.vScroll = new lanvariaScrollV_up();
			this.cMenu = new ContextMenu();
			this.miOpen = new MenuItem();
			this.miOpenDir = new MenuItem();
			this.miCopy = new MenuItem();
			this.miDelete = new MenuItem();
			this.SuspendLayout();
			// 
			// vScroll
			// 
			this.vScroll.ArrowColor = System.Drawing.Color.Empty;
			this.vScroll.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(241)), ((System.Byte)(245)));
			this.vScroll.BarColor = System.Drawing.Color.Empty;
			this.vScroll.ColorGroup = EColorGroup.Default;
			this.vScroll.Dock = System.Windows.Forms.DockStyle.Left;
			this.vScroll.EmptyColor = System.Drawing.Color.Empty;
			this.vScroll.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(151)), ((System.Byte)(158)), ((System.Byte)(166)));
			this.vScroll.FramesPerSecond = 15;
			this.vScroll.Horizontal = false;
			this.vScroll.LargeChange = 10;
			this.vScroll.Location = new System.Drawing.Point(0, 0);
			this.vScroll.Maximum = 100;
			this.vScroll.Minimum = 0;
			this.vScroll.Name = "vScroll";
			this.vScroll.PageHeight = 100;
			this.vScroll.PageTop = 0;
			this.vScroll.ScreenHeight = 10;
			this.vScroll.ScrollBarAutoSize = true;
			this.vScroll.Size = new System.Drawing.Size(13, 80);
			this.vScroll.SmallChange = 1;
			this.vScroll.TabIndex = 0;
			this.vScroll.Value = 0;
			this.vScroll.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScroll_Scroll);
			// 
			// cMenu
			// 
			this.cMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.miOpen,
																				   this.miOpenDir,
																				   this.miCopy,
																				   this.miDelete});
			// 
			// miOpen
			// 
			this.miOpen.Index = 0;
			this.miOpen.Text = "#Открыть";
			this.miOpen.Click += new System.EventHandler(this.miOpen_Click);
			// 
			// miOpenDir
			// 
			this.miOpenDir.Index = 1;
			this.miOpenDir.Text = "#Открыть папку";
			this.miOpenDir.Click += new System.EventHandler(this.miOpenDir_Click);
			// 
			// miCopy
			// 
			this.miCopy.Index = 2;
			this.miCopy.Text = "#Копировать";
			this.miCopy.Click += new System.EventHandler(this.miCopy_Click);
			// 
			// miDelete
			// 
			this.miDelete.Index = 3;
			this.miDelete.Text = "#Удалить";
			this.miDelete.Click += new System.EventHandler(this.miDelete_Click);
			// 
			// FileList
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.vScroll);
			this.Name = "FileList";
			this.Size = new System.Drawing.Size(392, 80);
			this.SizeChanged += new System.EventHandler(this.FileList_SizeChanged);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.FileList_MouseUp);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.FileList_Paint);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FileList_MouseMove);
			this.MouseLeave += new System.EventHandler(this.FileList_MouseLeave);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FileList_MouseDown);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Each caption comes from its language key, falling back to the given text when the key
		/// has no entry.
		/// </summary>
		private void SetLanguage()
		{
			miOpen.Text = lanvaria.Objects.Lang.Get(m_LangPref + "miopen", "Открыть");
			miOpenDir.Text = lanvaria.Objects.Lang.Get(m_LangPref + "miopenfilder", "Открыть папку");
			miCopy.Text = lanvaria.Objects.Lang.Get(m_LangPref + "micopy", "Копировать");
			miDelete.Text = lanvaria.Objects.Lang.Get(m_LangPref + "midelete", "Удалить");
		}

		/// <summary>
		/// Color.Empty means "leave as is", so a caller can change only some of the colors.
		/// </summary>
		public void SetColors(Color back, Color scrollarrow, Color scrollbar, Color scrollempty)
		{
			if (back != Color.Empty) this.BackColor = back;
			if (scrollarrow != Color.Empty) vScroll.ArrowColor = scrollarrow;
			if (scrollbar != Color.Empty) vScroll.BarColor = scrollbar;
			if (scrollempty != Color.Empty) vScroll.EmptyColor = scrollempty;
		}

		#region Properties

		public lanvaria.Objects.CAbonentInfo Caller
		{
			get
			{
				return m_Caller;
			}
			// Per-file icons are dropped because their names belong to the previous caller;
			// extension icons stay cached.
			set
			{
				m_Caller = value;

				// очистить кеш иконок для открытых файлов
				if (m_IconHashFile.Count > 0)
				{
					// Entries are copied out before Clear so each icon is disposed after it leaves
					// the table.
					DictionaryEntry[] entries = new DictionaryEntry[m_IconHashFile.Count];
					m_IconHashFile.CopyTo(entries, 0);
					m_IconHashFile.Clear();
					for (int i=0; i<entries.Length; i++)
					{
						Icon iconop = entries[i].Value as Icon;
						iconop.Dispose();
					}
				}
			}
		}

		#endregion Properties

		/// <summary>
		/// Rebuilds and repaints synchronously on the calling thread.
		/// </summary>
		public void Start()
		{
			UpdateInnerList();
			this.Refresh();
		}

		public void UpdateFileInfo()
		{
			// With a message loop it rebuilds directly; otherwise it posts the rebuild to the
			// parent control with BeginInvoke and does not wait, and does nothing when that parent
			// has no handle yet.
			if (System.Windows.Forms.Application.MessageLoop)
			{
				// WinForms App style: 
				// Windows Message Loop is there, we can call Invoke() or BeginInvoke(). 
				this.UpdateFileInfo_thread();
			}
			else
			{
				// Console App style: 
				// We are running with no Windows Message Loop and must start one manually 
				// before any Control can be safely accessed from this thread.
				if (galriTra.ClientStatic.GetParentCtrl(this).IsHandleCreated)
				{
					galriTra.ClientStatic.GetParentCtrl(this).BeginInvoke(new System.Windows.Forms.MethodInvoker(this.UpdateFileInfo_thread)); //без ожидани
				}
			}
		}

		private void UpdateFileInfo_thread()
		{
			UpdateInnerList();
			this.Refresh();
		}

		/// <summary>
		/// Each incomingfiles item is an object[] {filename, stream data or null}. Null data means
		/// the file is complete, so a new record with only the name and isfinished set is stored;
		/// otherwise the given stream object itself is stored, with its own filename.
		/// </summary>
		private void UpdateInnerList()
		{
			this.m_FileData.Clear();
			// Height 0 hides the control when the caller has no file list.
			if (m_Caller.incomingfiles == null)
			{
				this.Height = 0;
				return;
			}
			for (int i=0; i<m_Caller.incomingfiles.Count; i++)
			{
				object[] data = m_Caller.incomingfiles[i] as object[];
				string filename = (string)data[0];
				lanvaria.Objects.CIncomingStreamData sd = data[1] as lanvaria.Objects.CIncomingStreamData;

				lanvaria.Objects.CIncomingStreamData newdata = new lanvaria.Objects.CIncomingStreamData();
				newdata.filename = filename;

				if (sd == null)
					newdata.isfinished = true;
				else
					newdata = sd;

				m_FileData.Add(newdata);
			}

			RefreshIcons();

			// size
			bool ScrollAtBottom = !(m_ScrollVisible && vScroll.Value + vScroll.LargeChange < (vScroll.Maximum));
			int newheight = 0;
			if (this.m_FileData.Count <= maxrows)
			{
				// E.g. 3 files: 1*2 + 20*3 = 62 px, with no scrollbar.
				newheight = topbottommargins * 2 + rowheight * this.m_FileData.Count;
				m_ScrollVisible = false;
				m_ScrollVShift = 0;
				vScroll.Visible = false;
			}
			else
			{
				// check if we are at bottom
				newheight = topbottommargins * 2 + rowheight * maxrows + rowheight / 2;

				// With more than four rows the height is 2 + 80 + 10 = 92 px, showing half of a
				// fifth row. LargeChange is that visible height and Maximum the full content
				// height, e.g. 2 + 20*6 = 122 for six files.
				vScroll.LargeChange = newheight;
				vScroll.SmallChange = 3;
				vScroll.Minimum = 0;
				vScroll.Maximum = topbottommargins * 2 + rowheight * this.m_FileData.Count;
				if (ScrollAtBottom)
				{
					// Six files: 122 - 92 + 1 = 31, which places the last row at the bottom.
					vScroll.Value = vScroll.Maximum - vScroll.LargeChange + 1;
				}
				else
				{
					vScroll.Value = m_ScrollVShift;
				}
				vScroll.Visible = true;
				m_ScrollVisible = true;

				// Called with null args to copy Value into m_ScrollVShift and repaint.
				vScroll_Scroll(vScroll, null);
			}

			// A changed height raises SizeChanged, which recomputes m_MiddleX.
			this.Height = newheight;
		}

		private void FileList_SizeChanged(object sender, EventArgs e)
		{
			ResizeControls();
		}

		/// <summary>
		/// Splits the width the same way as the phone buttons: a command panel plus three digit
		/// buttons, sized by the PhoneVisualControl coefficients. Narrow widths shrink margins, and
		/// the narrowest also the left offset. The panel is then recomputed as the remainder so
		/// panel and buttons fill updwidth after integer division; e.g. updwidth 301 with buttons
		/// of 70 gives a panel of 91.
		/// </summary>
		private void ResizeControls()
		{
			
			int offsetleft = PhoneVisualControl.OffsetBtnLeft;
			int btnmargs = 8;
			int outeroffs = 12;
			int offsetright = PhoneVisualControl.RightMargin;

			m_LowIndentsLevel = 0;
			if (this.Width < PhoneVisualControl.WidthToLowIndents2)
				m_LowIndentsLevel = 2;

			else if (this.Width < PhoneVisualControl.WidthToLowIndents1)
				m_LowIndentsLevel = 1;

			if (m_LowIndentsLevel > 0)
			{
				btnmargs = 4;
				outeroffs = 8;
			}
			if (m_LowIndentsLevel == 2)
			{
				offsetleft = 8;
			}

			int allwidth = this.Width - offsetleft - offsetright;
			int updwidth = allwidth - outeroffs - btnmargs * 2;
			
			int panelwidthall = updwidth * PhoneVisualControl.BtnCmdSizeCoef / (PhoneVisualControl.BtnCmdSizeCoef + PhoneVisualControl.BtnDigitSizeCoef * 3);
			int innerbtnsize = (updwidth - panelwidthall) / 3;
			panelwidthall = updwidth - innerbtnsize * 3;

			m_MiddleX = this.Width - offsetright - panelwidthall;

			// Invalidate plus Refresh repaints at once rather than on the next idle paint.
			this.Invalidate();
			this.Refresh();
		}

		/// <summary>
		/// Rows are laid out downward from 1 - m_ScrollVShift; rows wholly out of view are skipped
		/// but still advance y. The hit lists are built in local lists and swapped in at the end,
		/// so on an exception the previous ones stay and the error is only logged.
		/// </summary>
		private void FileList_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				// back
				Brush backbrush = new System.Drawing.SolidBrush(this.BackColor);
				e.Graphics.FillRectangle(backbrush, e.ClipRectangle);
				backbrush.Dispose();

				// anti alias
				e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
				e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

				// vScroll docks left, so content moves right by its width only while it is
				// visible.
				int scrollvisiblewidth = m_ScrollVisible ? vScroll.Width : 0;

				int x0 = PhoneVisualControl.LeftMargin + scrollvisiblewidth;
				int ytop = topbottommargins;

				Rectangle r;

				Pen pencross = new Pen(Color.Brown, 1.7f);
				Font fntlink = CGraphic.GetFontInPixel(fntsize, System.Drawing.FontStyle.Underline);
				Font fntname = CGraphic.GetFontInPixel(fntsize);

				ArrayList rectarr = new ArrayList();
				ArrayList rowarr = new ArrayList();

				int ycur = ytop - m_ScrollVShift;
				for (int i=0; i<m_FileData.Count; i++)
				{
					lanvaria.Objects.CIncomingStreamData data = m_FileData[i] as lanvaria.Objects.CIncomingStreamData;

					int xcur = x0;
					int ycur_cur = ycur;
					if (ycur_cur + rowheight < 0 || ycur_cur > this.Height)
					{
						ycur += rowheight;
						continue;
					}

					// 1st part - name with press to open
					int widthnamebig = m_MiddleX - 8 - xcur - iconsize - 2;

					// 2nd part - progress and cross
					int widthprgnbig = this.Width - PhoneVisualControl.RightMargin - xcur - crossoffs - wcross - iconsize - 2;

					// progress
					int prgbrdx0 = this.Width - PhoneVisualControl.RightMargin - boxoffs - wcross - m_MiddleX;

					
					// row back 
					e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
					// Spans from the scrollbar to the right edge and is recorded for every drawn
					// row, including empty names.
					r = new Rectangle(scrollvisiblewidth, ycur_cur, this.Width - scrollvisiblewidth, rowheight);
					rowarr.Add(new object[] {r, data.filename, data});
					if (data.filename == this.m_FocusedFile)
					{
						Brush focusbrush = new System.Drawing.SolidBrush(m_ColorHovered);
						e.Graphics.FillRectangle(focusbrush, r);
						focusbrush.Dispose();
					}
					e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

					// file type icon
					string ext = System.IO.Path.GetExtension(data.filename).ToLower();
					string fnlowercase = data.filename.ToLower();
					// A per-file icon wins over the extension icon; with neither, the icon column
					// stays empty but keeps its width.
					Icon ifile = (Icon) m_IconHashFile[fnlowercase];
					if (ifile == null)
						ifile = (Icon) m_IconHashExt[ext];
					if (ifile != null)
					{
						// Centers the icon vertically: (20 - 16) / 2 = 2 px below the row top.
						int xoffst = ycur_cur + (rowheight - iconsize)/2;
						r = new Rectangle(xcur, xoffst, iconsize, iconsize);
						e.Graphics.DrawIcon(ifile, r);
					}
					xcur += (iconsize + 2);

					// 1st part - file name
					if (data.isfinished)
					{
						if (data.filename != "")
						{
							// The link may extend up to the cross, and its hit rectangle is only
							// as wide as the measured text, so clicks past the text do nothing.
							SizeF size = e.Graphics.MeasureString(data.filename, fntlink, widthprgnbig, ClientStatic.SF_NearCenter_dots);
							r = new Rectangle(xcur, ycur_cur, (int)Math.Ceiling(size.Width), rowheight);
							e.Graphics.DrawString(data.filename, fntlink, Brushes.DodgerBlue, r, ClientStatic.SF_NearCenter_dots);
							ycur += rowheight;
							rectarr.Add(new object[] {true, r, data});
						}

						// Puts the cross at Width - RightMargin - wcross, since x0 + 18 +
						// widthprgnbig + crossoffs adds up to exactly that.
						xcur += widthprgnbig + crossoffs;

						// 2nd part - cross at right side
						int crossy1 = ycur_cur + (rowheight - wcross)/2;
						r = new Rectangle(xcur, crossy1, wcross, wcross);
						e.Graphics.DrawLine(pencross, r.Left, r.Top, r.Right, r.Bottom);
						e.Graphics.DrawLine(pencross, r.Left, r.Bottom, r.Right, r.Top);
						// False marks the cross; a click on it deletes the finished file.
						rectarr.Add(new object[] {false, r, data});
					}
					else
					{
						if (data.filename != "")
						{
							// Limited to widthnamebig, so after the name column plus 8 px xcur
							// lands exactly on m_MiddleX, where the progress box begins.
							SizeF size = e.Graphics.MeasureString(data.filename, fntname, widthnamebig, ClientStatic.SF_NearCenter_dots);
							r = new Rectangle(xcur, ycur_cur, (int)Math.Ceiling(size.Width), rowheight);
							e.Graphics.DrawString(data.filename, fntname, Brushes.DarkGray, r, ClientStatic.SF_NearCenter_dots);
							ycur += rowheight;
						}

						// 2nd part - progress and cross
						xcur += widthnamebig + 8;

						// progress
						int prgbrdy0 = ycur_cur + (rowheight - hbox)/2;
						// Filled width is the loaded fraction of the box, e.g. 30 of 120 bytes in
						// an 80 px box gives 20 px.
						int prgsize = (int)(prgbrdx0 * ((float) data.loadedsize / data.filesize));
						r = new Rectangle(xcur, prgbrdy0, prgsize, hbox); 
						e.Graphics.FillRectangle(Brushes.Silver, r);
						r = new Rectangle(xcur, prgbrdy0, prgbrdx0, hbox); 
						e.Graphics.DrawRectangle(Pens.DimGray, r);
						xcur += r.Width + boxoffs;

						// cross
						int crossy1 = ycur_cur + (rowheight - wcross)/2;
						r = new Rectangle(xcur, crossy1, wcross, wcross);
						e.Graphics.DrawLine(pencross, r.Left, r.Top, r.Right, r.Bottom);
						e.Graphics.DrawLine(pencross, r.Left, r.Bottom, r.Right, r.Top);
						// On an unfinished file the cross aborts the transfer.
						rectarr.Add(new object[] {false, r, data});
					}
				}
				this.m_LinkRects = rectarr;
				this.m_RowRects = rowarr;

				fntlink.Dispose();
				fntname.Dispose();
				pencross.Dispose();
			}
			catch (Exception ex)
			{
				galriTra.ClientStatic.Log(ex);
			}
		}

		/// <summary>
		/// The only place m_ScrollVShift is updated; the event args are ignored, so internal
		/// callers pass null.
		/// </summary>
		private void vScroll_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			m_ScrollVShift = vScroll.Value;
			this.Refresh();
		}

		/// <summary>
		/// Tracks the hovered row and repaints only when the hovered name changes. A row partly
		/// outside the view is scrolled in, e.g. a top at -5 lowers Value by 6.
		/// </summary>
		private void FileList_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Point p = new Point(e.X, e.Y);

			// location
			bool focusfound = false;
			for (int i=0; i<m_RowRects.Count; i++)
			{
				object[] data = m_RowRects[i] as object[];
				Rectangle rr = (Rectangle)data[0];
				if (rr.Contains(p))
				{
					// scroll if needed
					if (rr.Top < 0)
					{
						vScroll.Value = vScroll.Value + (rr.Top - 1);
						vScroll_Scroll(vScroll, null);
					}
					else if (rr.Bottom > this.Height)
					{
						vScroll.Value = vScroll.Value + (rr.Bottom - this.Height + 2);
						vScroll_Scroll(vScroll, null);
					}

					focusfound = true;
					string filename = (string)data[1];
					if (m_FocusedFile == filename)
						break;

					m_FocusedFile = filename;
					m_FocusedFileData = data[2] as lanvaria.Objects.CIncomingStreamData;
					this.Refresh();
					break;
				}
			}

			// Leaving all rows clears focus but does not repaint.
			if (!focusfound)
			{
				m_FocusedFile = "";
				m_FocusedFileData = null;
			}

			// hand cursor
			bool linkready = false;
			// Hand cursor over any clickable area, name link or cross.
			for (int i=0; i<m_LinkRects.Count; i++)
			{
				object[] data = m_LinkRects[i] as object[];
				Rectangle r = (Rectangle)data[1];
				if (r.Contains(p))
				{
					linkready = true;
					break;
				}
			}
			if (linkready)
			{
				galriTra.ClientStatic.CursorCheckControl(Cursors.Hand, this);
			}
			else
			{
				galriTra.ClientStatic.CursorClearToControl(this);
			}
		}

		private void FileList_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Point p = new Point(e.X, e.Y);
			// The press area is a 0-size rectangle at the pointer grown to 7x7, so small movement
			// still counts as a click.
			m_MouseClickRect = new Rectangle(e.X, e.Y, 0, 0);
			m_MouseClickRect.Inflate(3, 3);

			for (int i=0; i<m_LinkRects.Count; i++)
			{
				object[] data = m_LinkRects[i] as object[];
				Rectangle r = (Rectangle)data[1];
				if (r.Contains(p))
				{
					m_MouseClickData = data[2] as lanvaria.Objects.CIncomingStreamData;
					break;
				}
			}
		}

		/// <summary>
		/// Right release opens the menu for the hovered row; Show blocks until the menu closes, so
		/// the flag covers its whole lifetime. Other buttons act only when released within 3 px of
		/// the press.
		/// </summary>
		private void FileList_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				m_MenuFile = m_FocusedFileData;
				if (m_MenuFile == null)
					return;

				m_IsShowingMenu = true;
				cMenu.Show(this, new Point(e.X, e.Y));
				m_IsShowingMenu = false;
				return;
			}
			if (!m_MouseClickRect.Contains(new Point(e.X, e.Y)))
				return;

			// Shrinking back restores the exact press point, so hit testing uses where the button
			// went down, not where it came up.
			m_MouseClickRect.Inflate(-3, -3);
			Point p = m_MouseClickRect.Location;
			
			for (int i=0; i<m_LinkRects.Count; i++)
			{
				object[] data = m_LinkRects[i] as object[];
				Rectangle r = (Rectangle)data[1];
				if (r.Contains(p))
				{
					bool filemode = (bool) data[0];
					lanvaria.Objects.CIncomingStreamData file = data[2] as lanvaria.Objects.CIncomingStreamData;
					// Reference comparison with the item found at press time; a repaint in between
					// may have rebuilt the lists.
					if (file != m_MouseClickData)
						return;

					if (filemode)
					{
						ClickOnFile(file);
					}
					else
					{
						ClickOnCross(file);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Resets cursor and hover unless the context menu caused the leave.
		/// </summary>
		private void FileList_MouseLeave(object sender, System.EventArgs e)
		{
			if (m_IsShowingMenu)
				return;

			galriTra.ClientStatic.CursorClearToControl(this);
			m_FocusedFile = "";
			m_FocusedFileData = null;
			this.Refresh();
		}

		/// <summary>
		/// Windows mouse-wheel message id.
		/// </summary>
		private int WM_MOUSEWHEEL = 522;		// 0x20A
		protected override void WndProc(ref Message m) 
		{
			if (m.Msg == WM_MOUSEWHEEL)
			{
				// The wheel delta is the high word of WParam; the arithmetic shift keeps its sign.
				// On 64-bit the value is first cut to 32 bits.
				int delta = 0;
				if(IntPtr.Size == 8)
					delta = ((int)m.WParam.ToInt64() >> 16);
				else
					delta = (m.WParam.ToInt32() >> 16);

				// LParam packs x in the low and y in the high word, in screen coordinates; the
				// Point(int) constructor unpacks them.
				Point p = new Point((int)m.LParam.ToInt64());
				MouseEventArgs margs = new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, delta);

				MouseWheelDetected(this, margs);
			}
			// The base WndProc still runs for every message, the wheel included.
			base.WndProc(ref m);
		}




		/// <summary>
		/// Only the delta's sign matters: each message moves 10 px, clamped to 0 and Maximum -
		/// LargeChange + 1, e.g. 31 for six files. Nothing happens while the scrollbar is hidden.
		/// </summary>
		protected void MouseWheelDetected(object sender, MouseEventArgs e)
		{
			if (!vScroll.Visible) return;
			try
			{
				int new_sv_value = 0;
				int res = e.Delta;

				if (res > 0)
				{
					new_sv_value = vScroll.Value - 10;
				}
				else if (res < 0)
				{
					new_sv_value = vScroll.Value + 10;
				}

				if (new_sv_value > vScroll.Maximum - vScroll.LargeChange + 1)
				{
					new_sv_value = vScroll.Maximum - vScroll.LargeChange + 1;
				}
				else if (new_sv_value < 0)
				{
					new_sv_value = 0;
				}
				vScroll.Value = new_sv_value;
				vScroll_Scroll(vScroll, null);

				this.vScroll.Refresh();
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}
	
		#region кнопки через меню ПКМ

		/// <summary>
		/// Only finished files can be opened.
		/// </summary>
		private void miOpen_Click(object sender, System.EventArgs e) // открыть
		{
			if (!m_MenuFile.isfinished)
				return;

			ClickOnFile(m_MenuFile);
		}

		private void miOpenDir_Click(object sender, System.EventArgs e) // открыть папку
		{
			// The folder belongs to the connected caller's chain, not to the menu entry.
			Guid id = PhoneActionBase.CallerConnected.idchain;
			string tempdir = lanvaria.Objects.LanvariaApp.TempDirectory;
			tempdir = System.IO.Path.Combine(tempdir, id.ToString());
			// Every finished listed file missing on disk is fetched before the folder opens, so
			// the folder shows them all.
			for (int i=0; i<m_FileData.Count; i++)
			{
				lanvaria.Objects.CIncomingStreamData data = m_FileData[i] as lanvaria.Objects.CIncomingStreamData;
				if (!data.isfinished)
					continue;
				string path = GetFilePath(tempdir, data.filename);
				if (path == null)
					continue;
				CheckDownload(data, path);
			}
			// Opens the folder through the shell.
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(tempdir));
		}

		/// <summary>
		/// Makes sure the file is present locally, then puts it on the clipboard as a file-drop
		/// list; true keeps the data after the application exits.
		/// </summary>
		private void miCopy_Click(object sender, System.EventArgs e) // копировать
		{
			Guid id = PhoneActionBase.CallerConnected.idchain;
			string tempdir = lanvaria.Objects.LanvariaApp.TempDirectory;
			tempdir = System.IO.Path.Combine(tempdir, id.ToString());
			string path = GetFilePath(tempdir, m_MenuFile.filename);
			if (path == null)
				return;
			CheckDownload(m_MenuFile, path);

			DataObject dataObject = new DataObject(DataFormats.FileDrop, new string[] { path });
			Clipboard.SetDataObject(dataObject, true);
		}

		/// <summary>
		/// Same as clicking the cross: deletes a finished file and aborts an unfinished one.
		/// </summary>
		private void miDelete_Click(object sender, System.EventArgs e) // удалить
		{
			ClickOnCross(m_MenuFile);
		}

		#endregion кнопки через меню ПКМ
	
	
	
		#region wor with files

		/// <summary>
		/// Only the last name component is kept, so "docs/a.txt" maps to tempdir\a.txt; empty
		/// names, "." and "..", and any resolved path that does not start with the temp folder plus
		/// a separator (compared case-insensitively), yield null. It returns the combined path, not
		/// the normalized one.
		/// </summary>
		private static string GetFilePath(string tempdir, string filename)
		{
			string name = System.IO.Path.GetFileName(filename);
			if (string.IsNullOrEmpty(name) || name == "." || name == "..")
				return null;

			string combined = System.IO.Path.Combine(tempdir, name);
			string basedir = System.IO.Path.GetFullPath(tempdir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
			string fullpath = System.IO.Path.GetFullPath(combined);
			if (!fullpath.StartsWith(basedir, StringComparison.OrdinalIgnoreCase))
				return null;

			return combined;
		}

		/// <summary>
		/// Tries to cache an icon for each listed file and repaints once if any cache gained one,
		/// with the same thread handling as UpdateFileInfo.
		/// </summary>
		public void RefreshIcons()
		{
			bool refreshreq = false;
			Guid id = PhoneActionBase.CallerConnected.idchain;
			string tempdir = lanvaria.Objects.LanvariaApp.TempDirectory;
			tempdir = System.IO.Path.Combine(tempdir, id.ToString());
			for (int i=0; i<this.m_FileData.Count; i++)
			{
				lanvaria.Objects.CIncomingStreamData data = m_FileData[i] as lanvaria.Objects.CIncomingStreamData;
				if (data == null)
					continue;

				string path = GetFilePath(tempdir, data.filename);
				if (path == null)
					continue;
				bool refresh = RefreshIcon(data, path);
				refreshreq |= refresh;
			}
	
			if (refreshreq)
			{
				if (System.Windows.Forms.Application.MessageLoop)
				{
					this.Refresh();
				}
				else
				{
					if (galriTra.ClientStatic.GetParentCtrl(this).IsHandleCreated)
					{
						galriTra.ClientStatic.GetParentCtrl(this).BeginInvoke(new System.Windows.Forms.MethodInvoker(this.Refresh)); //без ожидани
					}
				}
			}
		}
	
		/// <summary>
		/// Returns true only when a cache gained a new icon. Whether the file or its extension is
		/// already cached is read before extraction, so a later duplicate is disposed instead of
		/// replacing the cached one.
		/// </summary>
		private bool RefreshIcon(lanvaria.Objects.CIncomingStreamData data, string filepath)
		{
			string fnlowercase = data.filename.ToLower();
			string ext = System.IO.Path.GetExtension(data.filename).ToLower();

			if (m_IconHashFile.Contains(fnlowercase))
				return false;

			bool contextr = m_IconHashExt.Contains(ext);
			bool fileloaded = System.IO.File.Exists(filepath);
	
			bool found = false;
			Icon newicon = lanvaria.Objects.IconExtractor.GetIconByFileName(filepath, ref found);
			if (newicon == null)
				return false;
	
			if (found)
			{
				// Exe and ico files can carry their own image, so their icons are cached per file
				// name.
				if (ext.EndsWith("exe") || ext.EndsWith("ico"))
				{
					m_IconHashFile[fnlowercase] = newicon;
					return true;
				}

				// if such icon already
				if (contextr)
				{
					newicon.Dispose();
					return false;
				}
				m_IconHashExt[ext] = newicon;
				return true;
			}
	
			// The file is on disk, so its icon is kept for this name only.
			if (fileloaded)
			{
				// download icon, cache by filename
				m_IconHashFile[fnlowercase] = newicon;
				return true;
			}
			else
			{
				// temporary icon, cache by extension
				// check if such icon already!
				if (contextr)
				{
					newicon.Dispose();
					return false;
				}
				m_IconHashExt[ext] = newicon;
				return true;
			}
		}
	
		/// <summary>
		/// Fetches when the entry is not marked downloaded or its local file is missing, sending
		/// the MD5 of that path together with idchain and name. A null reply shows a warning and
		/// leaves the flag unset; a reply of size 0 writes nothing but still sets the flag. A new
		/// icon may then be available, so the icon cache is refreshed.
		/// </summary>
		private void CheckDownload(lanvaria.Objects.CIncomingStreamData data, string filepath)
		{
			if (!data.downloadedtoclient || !System.IO.File.Exists(filepath))
			{
				string md5 = lanvaria.Objects.FileOperator.GetFileMD5(filepath);
				lanvaria.Objects.CFileData fd = galriTra.ClientStatic.CP.IncomingFiles_DownloadFileFromChain(data.idchain, data.filename, md5);
				if (fd == null)
				{
					string err = "Файл не обнаружен на сервере";
					err = lanvaria.Objects.Lang.Get(m_LangPref + "filenotfoundserver", err);
					galriTra.ClientStatic.Notify.ShowWarning(err);
					return;
				}
				if (fd.Size != 0)
				{
					lanvaria.Objects.FileOperator.PutFileToPath(filepath, fd);
				}
				data.downloadedtoclient = true;

				bool refresh = RefreshIcon(data, filepath);
				if (refresh)
					this.Refresh();
			}
		}
	
		/// <summary>
		/// Fetches if needed, then opens the file with the shell "Open" verb only if it now exists;
		/// any exception is logged and shown as a localized warning.
		/// </summary>
		private void ClickOnFile(lanvaria.Objects.CIncomingStreamData data)
		{
			try
			{
				Guid id = PhoneActionBase.CallerConnected.idchain;
				string tempdir = lanvaria.Objects.LanvariaApp.TempDirectory;
				tempdir = System.IO.Path.Combine(tempdir, id.ToString());
				string path = GetFilePath(tempdir, data.filename);
				if (path == null)
					return;
				CheckDownload(data, path);

				// start downloaded
				if (System.IO.File.Exists(path))
				{
					System.Diagnostics.Process proc = new System.Diagnostics.Process();
					proc.StartInfo.FileName = path;
					proc.StartInfo.Verb = "Open";
					proc.Start();
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex.ToString());
				string err = "При открытии файла возникла ошибка";
				err = lanvaria.Objects.Lang.Get(m_LangPref + "fileopenerror", err);
				ClientStatic.Notify.ShowWarning(err);
			}
		}
	
		/// <summary>
		/// A finished file is deleted on the server, its local copy removed when present, and the
		/// list rebuilt. An unfinished one only gets an abort request, and the list is not rebuilt
		/// here.
		/// </summary>
		private void ClickOnCross(lanvaria.Objects.CIncomingStreamData data)
		{
			try
			{
				Guid id = PhoneActionBase.CallerConnected.idchain;
				if (data.isfinished)
				{
					string tempdir = lanvaria.Objects.LanvariaApp.TempDirectory;
					tempdir = System.IO.Path.Combine(tempdir, id.ToString());
					string path = GetFilePath(tempdir, data.filename);

					// send delete 
					PhoneActionBase.IncomingFiles_Delete(id, data);
				
					if (path != null && System.IO.File.Exists(path))
					{
						System.IO.File.Delete(path);
					}
					UpdateFileInfo();
				}
				else
				{
					// send abort 
					PhoneActionBase.IncomingFiles_AbortDownload(id, data);
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex.ToString());
				string err = "При удалении файла возникла ошибка";
				err = lanvaria.Objects.Lang.Get(m_LangPref + "filedeleteerror", err);
				ClientStatic.Notify.ShowWarning(err);
			}
		}
	
		#endregion wor with files
	}
}
