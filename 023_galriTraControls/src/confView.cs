/*
 * Draws a scrollable list of conference members as fixed 22-pixel rows, each with a state icon, a
 * trimmed caption and up to two action icons at the right, plus an optional last row that opens an
 * inline editor for inviting numbers. Setting Items filters and sorts the members, then resizes
 * the control, updates the scroll bar and moves the editor. Painting, hit testing and the editor
 * all convert between rows and pixels as index * 22 minus the scroll value. Mouse down records
 * which row and action icon were pressed, and mouse up raises the permit, speak or help events
 * only when the release lands on that same row and icon. Actions, tooltips and the context menu
 * are offered only to the director, or to the creator while the director is not in the list, and a
 * half-second timer makes the raised-hand icon blink.
 */
using lanvaria.Objects;
using lanvaria.UI;
using galriTra;
using lanvariaConference;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using static CGraphic;

namespace galriTra.Controls
{
  /// <summary>
  /// Owner-drawn list: the only child controls are the scroll bar and the add editor; every member
  /// row is painted by OnPaint.
  /// </summary>
  public class confView : UserControl
  {
    private const int maxItems = 8;
    private IContainer components;
    private lanvariaScrollV_up scroll;
    private ContextMenu menu;
    /// <summary>
    /// Filtered, sorted Member list that every row index refers to; null means nothing is painted
    /// and the control shrinks to one pixel high.
    /// </summary>
    private ArrayList m_Items;
    private ToolTip hint;
    private System.Windows.Forms.Timer timerWantSpeak;
    private MenuItem menuSetDirector;
    private MenuItem menuDeleteUser;
    private MenuItem menuSeparator1;
    private MenuItem menuEnterUser;
    private MenuItem menuBanUser;
    private MenuItem menuSeparator2;
    private MenuItem menuEnableMicToAll;
    private MenuItem menuDisableMicToAll;
    private lanvariaTextEdit2 tAdd;
    /// <summary>
    /// True while the invite editor is open; painting then omits the add link text, draws the plus
    /// in gray and adds an enter-key glyph beside the editor.
    /// </summary>
    private bool m_AddActive = false;
    /// <summary>
    /// When set, one extra row after the last member holds the add link, so row counts used for
    /// height, scrolling and editor placement add one.
    /// </summary>
    private bool m_AllowAddCompetitors = false;
    /// <summary>
    /// Set only around the context menu's Show call, so MouseLeave raised while the menu is open
    /// keeps the highlighted row.
    /// </summary>
    private bool Popup;
    private SolidBrush selBrush = new SolidBrush(Color.FromArgb(240, 240, 245));
    private Conference m_CurrentConference = (Conference) null;
    private string m_LangPref = "cli.controls.conference.";
    /// <summary>
    /// Row under the mouse, highlighted by OnPaint; -1 means none, and the value equals Items.Count
    /// when the add row is hovered.
    /// </summary>
    private int m_SelectedIndex = -1;
    /// <summary>
    /// Number of visible rows before the scroll bar appears; the control height is capped at this
    /// many 22-pixel rows.
    /// </summary>
    private int m_MaxItems = 8;
    /// <summary>
    /// Hit area of the add link, rebuilt on every paint; it starts off-screen so no click can match
    /// it before the first paint.
    /// </summary>
    private Rectangle m_AddTextRectangle = new Rectangle(-10, -10, 1, 1);
    /// <summary>
    /// Compared with the conference's Director and Creator to decide whether this user may act on
    /// members.
    /// </summary>
    private Guid m_CurrentUser = Guid.Empty;
    private StrMeasure mes = new StrMeasure();
    /// <summary>
    /// Row and icon (1 for left, 2 for right) pressed on mouse down; mouse up acts only if both
    /// still match, then resets them to -1.
    /// </summary>
    private int ClickedIndex = -1;
    private int ClickedButton = -1;
    /// <summary>
    /// Last tooltip text set, so SetToolTip runs only when the text or the row changes.
    /// </summary>
    public string curHintText = "";
    /// <summary>
    /// Member the context menu was opened for; every menu click handler acts on this member.
    /// </summary>
    private Member menuMember = new Member();
    /// <summary>
    /// Blink phase flipped by timerWantSpeak; the hand icon is drawn only while it is true.
    /// </summary>
    private bool m_WantSet = true;

    public ArrayList Items
    {
      get => this.m_Items;
      set
      {
        if (value != null)
        {
          ArrayList arrayList = new ArrayList();
          for (int index = 0; index < value.Count; ++index)
          {
            // Keeps only Member objects and drops hidden members unless they are the user held by
            // ClientStatic.User; other element types are skipped.
            if (value[index] is Member member && (!member.IsHidden || member.UserID == ((CUserGroup) galriTra.ClientStatic.User).ID))
              arrayList.Add((object) member);
          }
          // Sorting uses Member's own comparison, so row order does not follow the input order.
          arrayList.Sort();
          this.m_Items = arrayList;
        }
        else
          this.m_Items = (ArrayList) null;
        // Height and scroll range are fixed first, the stale highlight is cleared, and the editor
        // is then moved to the new last row.
        this.ResizePlease();
        this.ScrollRefresh();
        this.m_SelectedIndex = -1;
        this.Invalidate();
        this.MoveEditor();
      }
    }

    public confView()
    {
      this.InitializeComponent();
      this.SetLanguage();
      // The control paints everything itself into a back buffer, which avoids flicker when the
      // blink timer repaints every half second.
      this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
      // The wheel handler is attached here because InitializeComponent does not hook it.
      this.MouseWheel += new MouseEventHandler(this.confView_MouseWheel);
      // The editor starts hidden and appears only through ShowEditor.
      this.tAdd.Visible = false;
      this.tAdd.UseColorGroup = false;
      this.tAdd.ColorGroup = EColorGroup.Blue;
      ((OTextBox) this.tAdd).BorderColor = galriTra.ClientColors.c_BorderSoftGray;
    }

    /// <summary>
    /// The selection brush belongs to this control and not to the components container, so it is
    /// released here with the container.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        this.selBrush.Dispose();
        if (this.components != null)
          this.components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Places the scroll bar at the right edge, adds the menu items in fixed order with captions
    /// that SetLanguage replaces, and starts the blink timer at 500 ms; the tooltip and the timer
    /// are registered with components so Dispose frees them.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = (IContainer) new Container();
      this.scroll = new lanvariaScrollV_up();
      this.menu = new ContextMenu();
      this.menuSetDirector = new MenuItem();
      this.menuDeleteUser = new MenuItem();
      this.menuSeparator1 = new MenuItem();
      this.menuEnterUser = new MenuItem();
      this.menuBanUser = new MenuItem();
      this.menuSeparator2 = new MenuItem();
      this.menuEnableMicToAll = new MenuItem();
      this.menuDisableMicToAll = new MenuItem();
      this.tAdd = new lanvariaTextEdit2();
      this.hint = new ToolTip(this.components);
      this.timerWantSpeak = new System.Windows.Forms.Timer(this.components);
      this.SuspendLayout();
      this.scroll.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
      this.scroll.ArrowColor = Color.FromArgb(220, 235, 240);
      this.scroll.BarColor = Color.FromArgb(222, 226, 233);
      ((LanvariaScrollV) this.scroll).ColorGroup = EColorGroup.Blue;
      this.scroll.EmptyColor = Color.FromArgb(248, 249, 250);
      this.scroll.Location = new Point(216, 0);
      this.scroll.Name = "scroll";
      this.scroll.Size = new Size(17, 248);
      this.scroll.TabIndex = 16;
      this.scroll.Visible = false;
      this.scroll.Scroll += new ScrollEventHandler(this.scroll_Scroll);
      this.menu.MenuItems.AddRange(new MenuItem[8]
      {
        this.menuSetDirector,
        this.menuDeleteUser,
        this.menuSeparator1,
        this.menuEnterUser,
        this.menuBanUser,
        this.menuSeparator2,
        this.menuEnableMicToAll,
        this.menuDisableMicToAll
      });
      this.menuSetDirector.Index = 0;
      this.menuSetDirector.Text = "#Передать управление";
      this.menuSetDirector.Click += new EventHandler(this.menuSetDirector_Click);
      this.menuDeleteUser.Index = 1;
      this.menuDeleteUser.Text = "#Исключить";
      this.menuDeleteUser.Click += new EventHandler(this.menuDeleteUser_Click);
      this.menuSeparator1.Enabled = false;
      this.menuSeparator1.Index = 2;
      this.menuSeparator1.Text = "-";
      this.menuEnterUser.Index = 3;
      this.menuEnterUser.Text = "#Разрешить войти";
      this.menuEnterUser.Click += new EventHandler(this.menuEnterUser_Click);
      this.menuBanUser.Index = 4;
      this.menuBanUser.Text = "#Отказать во входе";
      this.menuBanUser.Click += new EventHandler(this.menuBanUser_Click);
      this.menuSeparator2.Enabled = false;
      this.menuSeparator2.Index = 5;
      this.menuSeparator2.Text = "-";
      this.menuEnableMicToAll.Index = 6;
      this.menuEnableMicToAll.Text = "#Включить все микрофоны";
      this.menuEnableMicToAll.Click += new EventHandler(this.menuEnableMicToAll_Click);
      this.menuDisableMicToAll.Index = 7;
      this.menuDisableMicToAll.Text = "#Отключить все микрофоны";
      this.menuDisableMicToAll.Click += new EventHandler(this.menuDisableMicToAll_Click);
      this.timerWantSpeak.Enabled = true;
      this.timerWantSpeak.Interval = 500;
      this.timerWantSpeak.Tick += new EventHandler(this.timerWantSpeak_Tick);
      this.tAdd.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      ((OTextBox) this.tAdd).AutoSize = false;
      ((OTextBox) this.tAdd).BorderColor = Color.FromArgb(152, 192, 109);
      this.tAdd.EditValue = (object) "";
      this.tAdd.Location = new Point(128, 32);
      this.tAdd.MainColor = Color.Empty;
      this.tAdd.Name = "tAdd";
      ((OTextBox) this.tAdd).SelectionLength = 0;
      ((OTextBox) this.tAdd).SelectionStart = 0;
      ((OTextBox) this.tAdd).Size = new Size(96, 18);
      this.tAdd.TabIndex = 39;
      this.tAdd.KeyPress += new KeyPressEventHandler(this.tAdd_KeyPress);
      this.tAdd.LostFocus += new EventHandler(this.tAdd_LostFocus);
      this.Controls.Add((Control) this.scroll);
      this.Controls.Add((Control) this.tAdd);
      this.Name = nameof (confView);
      this.Size = new Size(232, 248);
      this.MouseUp += new MouseEventHandler(this.confView_MouseUp);
      this.MouseMove += new MouseEventHandler(this.confView_MouseMove);
      this.MouseLeave += new EventHandler(this.confView_MouseLeave);
      this.MouseDown += new MouseEventHandler(this.confView_MouseDown);
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Each menu caption is looked up under the control's key prefix, and the built-in text is
    /// passed as the default.
    /// </summary>
    private void SetLanguage()
    {
      this.menuSetDirector.Text = Lang.Get(this.m_LangPref + "commands.changedirector", "Передать управление");
      this.menuDeleteUser.Text = Lang.Get(this.m_LangPref + "commands.excludecompetitor", "Исключить");
      this.menuEnterUser.Text = Lang.Get(this.m_LangPref + "commands.permitaccess", "Разрешить войти");
      this.menuBanUser.Text = Lang.Get(this.m_LangPref + "commands.denyaccess", "Отказать во входе");
      this.menuEnableMicToAll.Text = Lang.Get(this.m_LangPref + "commands.enablemictoall", "Включить все микрофоны");
      this.menuDisableMicToAll.Text = Lang.Get(this.m_LangPref + "commands.disablemictoall", "Отключить все микрофоны");
    }

    /// <summary>
    /// Height follows the row count, including the add row, up to MaxItems rows, and never drops
    /// below 1 pixel.
    /// </summary>
    private void ResizePlease()
    {
      if (this.Items != null)
      {
        int count = this.Items.Count;
        if (this.m_AllowAddCompetitors)
          ++count;
        // Example: 5 members plus the add row gives 6 * 22 = 132; 12 members with MaxItems 8 gives
        // 8 * 22 = 176.
        this.Height = Math.Max(1, Math.Min(count * 22, this.m_MaxItems * 22));
      }
      else
        this.Height = 1;
    }

    private void ScrollRefresh()
    {
      if (this.Items == null)
      {
        ((LanvariaScrollV) this.scroll).Value = 0;
        this.scroll.Visible = false;
      }
      else
      {
        int count = this.Items.Count;
        if (this.m_AllowAddCompetitors)
          ++count;
        // Example: 10 members plus the add row with MaxItems 8 gives Maximum 241 and LargeChange
        // 176, so the largest reachable Value is (11 - 8) * 22 = 66; the current Value is clamped
        // to that so a shrinking list keeps a valid offset.
        if (count > this.m_MaxItems)
        {
          ((LanvariaScrollV) this.scroll).Value = Math.Min(((LanvariaScrollV) this.scroll).Value, (count - this.MaxItems) * 22);
          ((LanvariaScrollV) this.scroll).Maximum = 22 * count - 1;
          ((LanvariaScrollV) this.scroll).LargeChange = 22 * this.m_MaxItems;
          ((LanvariaScrollV) this.scroll).SmallChange = 22;
          this.scroll.Visible = true;
        }
        else
        {
          ((LanvariaScrollV) this.scroll).Value = 0;
          this.scroll.Visible = false;
        }
        // The editor follows the new offset; if it is open and the list scrolls, the view jumps to
        // the bottom so the editor stays visible.
        this.MoveEditor();
        if (!this.scroll.Visible || !this.m_AddActive)
          return;
        this.ScrollToEditor();
      }
    }

    /// <summary>
    /// The setter only stores the value; height and scroll range use it the next time Items or
    /// AllowAddCompetitors is set.
    /// </summary>
    [DefaultValue(8)]
    public int MaxItems
    {
      get => this.m_MaxItems;
      set => this.m_MaxItems = value;
    }

    public bool AllowAddCompetitors
    {
      get => this.m_AllowAddCompetitors;
      set
      {
        this.m_AllowAddCompetitors = value;
        // An open editor is closed first because the add row it sits on may be removed.
        if (this.m_AddActive)
          this.HideEditor();
        // With no items there is nothing to lay out, so only the flag changes.
        if (this.m_Items == null)
          return;
        this.ResizePlease();
        this.ScrollRefresh();
        this.m_SelectedIndex = -1;
        this.Invalidate();
        this.MoveEditor();
      }
    }

    public Guid CurrentUser
    {
      get => this.m_CurrentUser;
      set => this.m_CurrentUser = value;
    }

    public Conference CurrentConference
    {
      get => this.m_CurrentConference;
      set => this.m_CurrentConference = value;
    }

    public bool IsDirector => this.m_CurrentConference != null && this.m_CurrentConference.Director == this.m_CurrentUser;

    public bool IsCreator => this.m_CurrentConference != null && this.m_CurrentConference.Creator == this.m_CurrentUser;

    /// <summary>
    /// Operator precedence makes this IsDirector || (IsCreator &amp;&amp; DirectorIsAbsent): the
    /// creator gains the controls only while the director is not listed.
    /// </summary>
    public bool IsTempDirector => this.IsDirector || this.IsCreator && this.DirectorIsAbsent;

    /// <summary>
    /// Linear scan of the filtered list; it returns true when Items is null, and a hidden director
    /// filtered out by Items also counts as absent.
    /// </summary>
    public bool DirectorIsAbsent
    {
      get
      {
        bool flag = true;
        if (this.Items != null)
        {
          for (int index = 0; index < this.Items.Count; ++index)
          {
            if ((this.Items[index] as Member).UserID == this.CurrentConference.Director)
            {
              flag = false;
              break;
            }
          }
        }
        return flag;
      }
    }

    /// <summary>
    /// Paints in three passes: the highlight, then all text through a raw device context, then
    /// icons with Graphics after the context is released, because Graphics drawing cannot be used
    /// while GetHdc holds the context.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      if (this.m_Items == null)
        return;
      // Rows sit at index * 22 minus the scroll value; for example row 3 with Value 44 starts at y
      // = 22, and a row is drawn only if part of it falls inside the control height.
      int selectedTop = this.m_SelectedIndex * 22 - ((LanvariaScrollV) this.scroll).Value;
      if (this.m_SelectedIndex != -1 && selectedTop + 22 > 0 && selectedTop < this.Height)
        e.Graphics.FillRectangle((Brush) this.selBrush, 0, selectedTop, this.Width, 22);
      // x of the first action icon; captions are trimmed so they end before it.
      int rightPoint = this.GetRightPoint();
      int textLeft = 16;
      IntPtr hdc = e.Graphics.GetHdc();
      StrMeasure.SetBkMode(hdc, 0);
      int index;
      for (index = 0; index < this.Items.Count; ++index)
      {
        int top = index * 22 - ((LanvariaScrollV) this.scroll).Value;
        if (top + 22 > 0 && top < this.Height)
        {
          Member member = this.Items[index] as Member;
          // Bold marks the client user's own row in ghost conferences and the director's row
          // otherwise.
          if (this.CurrentConference.IsGhost)
          {
            if (member.UserID == ((CUserGroup) galriTra.ClientStatic.User).ID)
              this.mes.SetFont(this.Font.FontFamily, 11f, FontStyle.Bold);
            else
              this.mes.SetFont(this.Font.FontFamily, 11f, FontStyle.Regular);
          }
          else if (member.UserID == this.CurrentConference.Director)
            this.mes.SetFont(this.Font.FontFamily, 11f, FontStyle.Bold);
          else
            this.mes.SetFont(this.Font.FontFamily, 11f, FontStyle.Regular);
          Color textColor;
          // Entrance requests use a reddish tone, online and ghost members black, and inactive,
          // offline and other states gray.
          switch (member.State)
          {
            case Member.CompetitorState.OnlineTalking:
            case Member.CompetitorState.OnlineListener:
              textColor = Color.Black;
              break;
            case Member.CompetitorState.EntranceRequest:
              textColor = Color.FromArgb(200, 50, 50);
              break;
            case Member.CompetitorState.Ghost:
              textColor = Color.Black;
              break;
            case Member.CompetitorState.GhostInactive:
              textColor = Color.Gray;
              break;
            default:
              textColor = Color.Gray;
              break;
          }
          string caption;
          if (member.CallerName != "")
            caption = member.CallerName;
          else if (member.UserID != Guid.Empty)
            caption = member.UserName;
          else if (member.LineID != Guid.Empty)
          {
            caption = member.LineNum;
            if (member.Number != "")
              caption = caption + " - " + member.Number;
            else if (member.CallerId != "")
              caption = caption + " - " + member.CallerId;
          }
          else
            caption = member.Number != "" ? member.Number : member.CallerId;
          string text = caption;
          // Trimming is skipped when the control is too narrow to leave any room for text.
          if (rightPoint > textLeft)
            text = this.TrimToDots(text, rightPoint - textLeft);
          this.mes.DrawString(hdc, text, textColor, (float) textLeft, (float) (top + 4));
        }
      }
      // The link is drawn underlined only while the editor is closed, and its extent is saved so
      // the mouse handlers can test clicks against it.
      if (this.m_AllowAddCompetitors && !this.m_AddActive)
      {
        int addTop = this.Items.Count * 22 - ((LanvariaScrollV) this.scroll).Value;
        string text = Lang.Get(this.m_LangPref + "commands.addcompetitor", "Добавить участника");
        if (rightPoint > textLeft)
          text = this.TrimToDots(text, rightPoint - textLeft);
        this.mes.SetFont(this.Font.FontFamily, 11f, FontStyle.Underline);
        int textWidth = (int) Math.Ceiling((double) this.mes.StrLen(text));
        // The hit rectangle starts 2 px from the left and ends at the text's end (x 16 + text
        // width), 13 px high, starting one pixel below the text's top.
        this.m_AddTextRectangle = new Rectangle(2, addTop + 5, textWidth + textLeft - 2 + 2, 13);
        this.mes.DrawString(hdc, text, galriTra.ClientColors.c_TextSoftBlue, (float) textLeft, (float) (addTop + 4));
      }
      // The context must be released here, before any Graphics drawing below.
      e.Graphics.ReleaseHdc(hdc);
      for (index = 0; index < this.Items.Count; ++index)
      {
        int top = index * 22 - ((LanvariaScrollV) this.scroll).Value;
        if (top + 22 > 0 && top < this.Height)
        {
          Member member = this.Items[index] as Member;
          Bitmap image;
          int imageWidth;
          int imageHeight;
          switch (member.State)
          {
            case Member.CompetitorState.OnlineTalking:
            case Member.CompetitorState.OnlineListener:
              // In ghost conferences an online member shows an eye in monitor mode, a green person
              // in talk mode or when it is the director, and an eye otherwise.
              if (!this.CurrentConference.IsGhost)
              {
                image = XmlResource.GetImageByName("ICON_personal_small_green");
                // The size is read from the bitmap under a lock, and the person icons are drawn at
                // their own size while the other icons use a fixed 12 by 12.
                lock (image)
                {
                  imageHeight = image.Height;
                  imageWidth = image.Width;
                }
                e.Graphics.DrawResourceImage(image, new Rectangle(1, top + 4, imageWidth, imageHeight));
                break;
              }
              bool isDirectorMember = member.IsDirector || this.CurrentConference.Director == member.UserID;
              bool isTalkMode = this.CurrentConference.GhostMode == Conference.EGhostMode.Talk;
              bool isMonitorMode = this.CurrentConference.GhostMode == Conference.EGhostMode.Monitor;
              if (isMonitorMode)
              {
                e.Graphics.DrawResourceImage(XmlResource.GetImageByName("ICON_conf_eye"), new Rectangle(1, top + 5, 12, 12));
                break;
              }
              if (isTalkMode || isDirectorMember)
              {
                image = XmlResource.GetImageByName("ICON_personal_small_green");
                lock (image)
                {
                  imageHeight = image.Height;
                  imageWidth = image.Width;
                }
                e.Graphics.DrawResourceImage(image, new Rectangle(1, top + 4, imageWidth, imageHeight));
                break;
              }
              e.Graphics.DrawResourceImage(XmlResource.GetImageByName("ICON_conf_eye"), new Rectangle(1, top + 5, 12, 12));
              break;
            case Member.CompetitorState.Offline:
              image = XmlResource.GetImageByName("ICON_personal_small_gray");
              lock (image)
              {
                imageHeight = image.Height;
                imageWidth = image.Width;
              }
              e.Graphics.DrawResourceImage(image, new Rectangle(1, top + 4, imageWidth, imageHeight));
              break;
            case Member.CompetitorState.Ghost:
              image = XmlResource.GetImageByName("ICON_personal_small_green");
              lock (image)
              {
                imageHeight = image.Height;
                imageWidth = image.Width;
              }
              e.Graphics.DrawResourceImage(image, new Rectangle(1, top + 4, imageWidth, imageHeight));
              break;
            case Member.CompetitorState.GhostInactive:
              e.Graphics.DrawResourceImage(XmlResource.GetImageByName("ICON_conf_music"), new Rectangle(1, top + 5, 12, 12));
              break;
            case Member.CompetitorState.EntranceRequest:
              e.Graphics.DrawResourceImage(XmlResource.GetImageByName("ICON_conf_bell"), new Rectangle(1, top + 5, 12, 12));
              break;
            default:
              e.Graphics.DrawResourceImage(XmlResource.GetImageByName("ICON_conf_music"), new Rectangle(1, top + 5, 12, 12));
              break;
          }
          // First action icon: megaphone for talking, point for listening, tick for entrance
          // requests, and for ghosts a lifebuoy only in help mode when IsLifebuoy is set.
          switch (member.State)
          {
            case Member.CompetitorState.OnlineTalking:
              e.Graphics.DrawResourceImage(XmlResource.GetImageByName("ICON_conf_megaphone"), new Rectangle(rightPoint, top + 3, 16, 16));
              break;
            case Member.CompetitorState.OnlineListener:
              e.Graphics.DrawResourceImage(XmlResource.GetImageByName("ICON_conf_point"), new Rectangle(rightPoint, top + 3, 16, 16));
              break;
            case Member.CompetitorState.Ghost:
            case Member.CompetitorState.GhostInactive:
              if (this.CurrentConference.GhostMode == Conference.EGhostMode.Help && member.IsLifebuoy)
              {
                e.Graphics.DrawResourceImage(XmlResource.GetImageByName("ICON_conf_lifebuoy"), new Rectangle(rightPoint, top + 3, 16, 16));
                break;
              }
              break;
            case Member.CompetitorState.EntranceRequest:
              e.Graphics.DrawResourceImage(XmlResource.GetImageByName("ICON_conf_tick"), new Rectangle(rightPoint, top + 3, 16, 16));
              break;
          }
          // Second icon, at rightPoint + 20: the hand blinks with m_WantSet for members who want
          // to speak, and entrance requests show a slash there whenever the hand is not drawn.
          if (member.WantSpeak && this.m_WantSet)
            e.Graphics.DrawResourceImage(XmlResource.GetImageByName("ICON_conf_hand"), new Rectangle(rightPoint + 20, top + 3, 16, 16));
          else if (member.State == Member.CompetitorState.EntranceRequest)
            e.Graphics.DrawResourceImage(XmlResource.GetImageByName("ICON_conf_slash"), new Rectangle(rightPoint + 20, top + 3, 16, 16));
        }
      }
      // The plus in the add row is a 12 px box shrunk by 4 on each side into a 4 px cross shifted
      // down 1 px, blue while idle and gray while editing.
      if (this.m_AllowAddCompetitors)
      {
        int plusTop = this.Items.Count * 22 - ((LanvariaScrollV) this.scroll).Value;
        int iconWidth = 12;
        int iconHeight = 12;
        Pen pen = !this.m_AddActive ? new Pen(galriTra.ClientColors.c_TextSoftBlue, 1f) : new Pen(Color.Gray, 1f);
        Rectangle rect = new Rectangle(1, plusTop + 4, iconWidth, iconHeight);
        rect.Inflate(-4, -4);
        rect.Offset(0, 1);
        e.Graphics.DrawLine(pen, rect.Left, (rect.Top + rect.Bottom) / 2, rect.Right, (rect.Top + rect.Bottom) / 2);
        e.Graphics.DrawLine(pen, (rect.Left + rect.Right) / 2, rect.Top, (rect.Left + rect.Right) / 2, rect.Bottom);
        pen.Dispose();
        // With the editor open, a small enter-key arrow is drawn 4 px right of it with
        // antialiasing, and the previous smoothing mode is restored afterwards.
        if (this.m_AddActive)
        {
          SmoothingMode smoothingMode = e.Graphics.SmoothingMode;
          e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
          int right = this.tAdd.Right + 4;
          Point[] points = new Point[5]
          {
            new Point(right, rect.Top + 5),
            new Point(right + 12, rect.Top + 5),
            new Point(right + 12, rect.Top - 2),
            new Point(right + 2, rect.Top + 4),
            new Point(right + 2, rect.Top + 6)
          };
          Pen black = Pens.Black;
          e.Graphics.DrawLine(black, points[0], points[1]);
          e.Graphics.DrawLine(black, points[1], points[2]);
          e.Graphics.DrawLine(black, points[0], points[3]);
          e.Graphics.DrawLine(black, points[0], points[4]);
          e.Graphics.DrawLine(black, points[3], points[4]);
          e.Graphics.SmoothingMode = smoothingMode;
        }
      }
      // Replays a mouse move at the current cursor position so the highlight, cursor and tooltip
      // follow rows that moved under a still mouse, such as after scrolling or a list change; any
      // exception here is caught and ignored.
      try
      {
        Point client = this.PointToClient(Control.MousePosition);
        if (!this.ClientRectangle.Contains(client))
          return;
        this.confView_MouseMove((object) this, new MouseEventArgs(MouseButtons.None, 0, client.X, client.Y, 0));
      }
      catch
      {
      }
    }

    /// <summary>
    /// Icons take the last 36 px plus a margin that grows from 2 to 20 when there are more members
    /// than MaxItems; for example width 232 with 10 members and MaxItems 8 gives 232 - 36 - 20 =
    /// 176.
    /// </summary>
    private int GetRightPoint()
    {
      int offset = 2;
      if (this.Items.Count > this.m_MaxItems)
        offset = 20;
      return this.Width - 36 - offset;
    }

    /// <summary>
    /// Drops characters until the text measures under width; if anything was cut, it drops more
    /// until the text plus "..." fits, trims spaces and appends "...". Text that already fits comes
    /// back unchanged, and the result is empty when no character fits.
    /// </summary>
    private string TrimToDots(string text, int width)
    {
      string trimmed = text;
      while (this.mes.StrLen(trimmed) >= width)
        trimmed = trimmed.Substring(0, trimmed.Length - 1);
      if (trimmed != text && trimmed != "")
      {
        while (this.mes.StrLen(trimmed + "...") >= width)
          trimmed = trimmed.Substring(0, trimmed.Length - 1);
        trimmed = trimmed.Trim() + "...";
      }
      return trimmed;
    }

    /// <summary>
    /// Shrinking the height by one pixel and restoring it forces a resize pass when the control is
    /// shown, so layout and the ResizeRedraw repaint run again.
    /// </summary>
    protected override void OnVisibleChanged(EventArgs e)
    {
      base.OnVisibleChanged(e);
      if (!this.Visible)
        return;
      int height = this.Height;
      this.Height = height - 1;
      this.Height = height;
    }

    /// <summary>
    /// The editor must move with the rows, or it would stay at its old pixel position.
    /// </summary>
    private void scroll_Scroll(object sender, ScrollEventArgs e)
    {
      this.Invalidate();
      this.MoveEditor();
    }

    /// <summary>
    /// Raised with an ID (the user ID, or the line ID when the member has no user), the competitor
    /// ID, and true to admit or false to refuse.
    /// </summary>
    public event PermitHandler OnPermit;

    /// <summary>
    /// Raised with the member's user and competitor IDs and whether its microphone is to be turned
    /// on.
    /// </summary>
    public event PermitHandler OnCanSpeak;

    /// <summary>
    /// The third argument is the new help-channel state, the inverse of the member's current
    /// IsLifebuoy.
    /// </summary>
    public event PermitHandler OnGhostHelp;

    /// <summary>
    /// True enables every microphone, false disables them, as chosen from the context menu.
    /// </summary>
    public event Action<bool> OnMicAll;

    /// <summary>
    /// Raised from the context menu with the conference and the user ID chosen to receive control.
    /// </summary>
    public event CheckDirectorHandler OnCheckDirector;

    /// <summary>
    /// Raised from the context menu with the conference and the competitor ID to exclude.
    /// </summary>
    public event ConferenceUserHandler OnExitToUser;

    /// <summary>
    /// Raised once for each non-empty comma-separated entry typed into the add editor.
    /// </summary>
    public event ConferenceNumberHandler OnInviteNumber;

    /// <summary>
    /// Completes a click started in MouseDown: the row and icon column under the release must match
    /// the recorded press, otherwise the press is discarded.
    /// </summary>
    private void confView_MouseUp(object sender, MouseEventArgs e)
    {
      int rightPoint = this.GetRightPoint();
      // Button 1 covers [rightPoint, rightPoint + 16) and button 2 covers [rightPoint + 20,
      // rightPoint + 36); in the 4 px gap between them btn stays -1.
      bool onFirstButton = e.X >= rightPoint && e.X < rightPoint + 16;
      bool onSecondButton = e.X >= rightPoint + 20 && e.X < rightPoint + 16 + 20;
      int btn = -1;
      if (onFirstButton)
        btn = 1;
      if (onSecondButton)
        btn = 2;
      // Row index includes the scroll offset; for example y 30 with Value 22 gives 52 / 22 = row
      // 2.
      int index = (e.Y + ((LanvariaScrollV) this.scroll).Value) / 22;
      if (!this.ClientRectangle.Contains(e.X, e.Y) || this.Items == null || index >= this.Items.Count || index < 0 || this.ClickedIndex != index || this.ClickedButton != btn)
      {
        this.ClickedIndex = -1;
        this.ClickedButton = -1;
      }
      else
      {
        if (this.IsTempDirector && (onFirstButton || onSecondButton))
        {
          Member competitor = this.Items[index] as Member;
          bool isEntranceRequest = competitor.State == Member.CompetitorState.EntranceRequest;
          bool isSelector = this.CurrentConference.Type == Conference.ConferenceType.Selector;
          bool isTalking = competitor.State == Member.CompetitorState.OnlineTalking;
          bool isListener = competitor.State == Member.CompetitorState.OnlineListener;
          bool ghostHelp = this.CurrentConference.IsGhost && this.CurrentConference.GhostMode == Conference.EGhostMode.Help && competitor.IsGhost;
          bool micSwitchable = isSelector && (isTalking || isListener);
          // The same eligibility test appears in MouseDown and MouseMove and must be changed in
          // all three together; here offline members are also excluded.
          if ((onFirstButton && (isEntranceRequest || micSwitchable || ghostHelp) || onSecondButton && (isEntranceRequest || competitor.WantSpeak)) && competitor.State != Member.CompetitorState.Offline)
          {
            switch (competitor.State)
            {
              // Either button turns on a listener's microphone; with Ctrl alone held, every other
              // talking member except the current user is muted first, so this member is left as
              // the only talker.
              case Member.CompetitorState.OnlineListener:
                if (Control.ModifierKeys == Keys.Control)
                {
                  for (int i = 0; i < this.Items.Count; ++i)
                  {
                    Member member = this.Items[i] as Member;
                    if (member.UserID != this.CurrentUser && member.State == Member.CompetitorState.OnlineTalking && this.OnCanSpeak != null)
                      this.OnCanSpeak(member.UserID, member.IDCompetitor, false);
                  }
                }
                if (this.OnCanSpeak != null)
                {
                  this.OnCanSpeak(competitor.UserID, competitor.IDCompetitor, true);
                  break;
                }
                break;
              // A talking member is muted only from button 1; button 2 does nothing for it.
              case Member.CompetitorState.OnlineTalking:
                if (onFirstButton && this.OnCanSpeak != null)
                {
                  this.OnCanSpeak(competitor.UserID, competitor.IDCompetitor, false);
                  break;
                }
                break;
              // Button 1 admits and button 2 refuses, with members that have no user identified by
              // line ID.
              case Member.CompetitorState.EntranceRequest:
                if (this.OnPermit != null)
                {
                  if (competitor.UserID == Guid.Empty)
                  {
                    this.OnPermit(competitor.LineID, competitor.IDCompetitor, onFirstButton);
                    break;
                  }
                  this.OnPermit(competitor.UserID, competitor.IDCompetitor, onFirstButton);
                  break;
                }
                break;
              // Button 1 toggles the ghost's help channel by sending the inverse of its current
              // IsLifebuoy.
              case Member.CompetitorState.Ghost:
              case Member.CompetitorState.GhostInactive:
                if (onFirstButton)
                {
                  bool isLifebuoy = competitor.IsLifebuoy;
                  if (this.OnGhostHelp != null)
                  {
                    this.OnGhostHelp(competitor.UserID, competitor.IDCompetitor, !isLifebuoy);
                    break;
                  }
                  break;
                }
                break;
            }
          }
        }
        // Reset after every release so a later release cannot reuse this press.
        this.ClickedIndex = -1;
        this.ClickedButton = -1;
      }
    }

    private void confView_MouseDown(object sender, MouseEventArgs e)
    {
      int index = (e.Y + ((LanvariaScrollV) this.scroll).Value) / 22;
      // Valid rows are 0 to Count - 1, plus Count for the add row when it is allowed.
      if (!this.ClientRectangle.Contains(e.X, e.Y) || this.Items == null || index < 0 || index > this.Items.Count || index == this.Items.Count && !this.m_AllowAddCompetitors)
      {
        this.ClickedIndex = -1;
        this.ClickedButton = -1;
      }
      else if (index == this.Items.Count)
      {
        // Only a left click on the link text, not the whole row, opens the editor.
        if (e.Button != MouseButtons.Left || !this.m_AddTextRectangle.Contains(new Point(e.X, e.Y)))
          return;
        this.ShowEditor();
      }
      else if ((Control.MouseButtons & MouseButtons.Right) != MouseButtons.None)
      {
        // The context menu exists only for the director, or for the creator while the director is
        // absent.
        if (!this.IsTempDirector)
          return;
        this.menuMember = this.Items[index] as Member;
        bool showMenu = false;
        // Exclude and hand-over are offered only for other members and never in ghost conferences;
        // on the user's own row they are hidden.
        if (this.menuMember.UserID != this.CurrentUser)
        {
          bool canManage = !this.CurrentConference.IsGhost;
          this.menuDeleteUser.Visible = canManage;
          this.menuSetDirector.Visible = canManage;
          showMenu = canManage;
        }
        else
          this.menuDeleteUser.Visible = this.menuSetDirector.Visible = false;
        if (this.menuMember.State == Member.CompetitorState.EntranceRequest)
        {
          this.menuSeparator1.Visible = true;
          this.menuEnterUser.Visible = true;
          this.menuBanUser.Visible = true;
          showMenu = true;
        }
        else
        {
          this.menuSeparator1.Visible = false;
          this.menuEnterUser.Visible = false;
          this.menuBanUser.Visible = false;
        }
        // Selector conferences always get the microphone items, so the menu opens even with
        // nothing else on it, and the separator shows only when items come before it.
        if (this.CurrentConference.Type == Conference.ConferenceType.Selector)
        {
          this.menuSeparator2.Visible = showMenu;
          this.menuEnableMicToAll.Visible = true;
          this.menuDisableMicToAll.Visible = true;
          showMenu = true;
        }
        else
        {
          this.menuSeparator2.Visible = false;
          this.menuEnableMicToAll.Visible = false;
          this.menuDisableMicToAll.Visible = false;
        }
        if (!showMenu)
          return;
        // Popup brackets the Show call so MouseLeave during the menu leaves the highlight alone.
        this.Popup = true;
        this.menu.Show((Control) this, new Point(e.X, e.Y));
        this.Popup = false;
      }
      else
      {
        // A left press only records the row and icon, and only when that icon offers an action for
        // this member; MouseUp carries out the action.
        if (!this.IsTempDirector)
          return;
        int rightPoint = this.GetRightPoint();
        bool onFirstButton = e.X >= rightPoint && e.X < rightPoint + 16;
        bool onSecondButton = e.X >= rightPoint + 20 && e.X < rightPoint + 16 + 20;
        Member member = this.Items[index] as Member;
        bool isEntranceRequest = member.State == Member.CompetitorState.EntranceRequest;
        bool isSelector = this.CurrentConference.Type == Conference.ConferenceType.Selector;
        bool isTalking = member.State == Member.CompetitorState.OnlineTalking;
        bool isListener = member.State == Member.CompetitorState.OnlineListener;
        bool ghostHelp = this.CurrentConference.IsGhost && this.CurrentConference.GhostMode == Conference.EGhostMode.Help && member.IsGhost;
        bool micSwitchable = isSelector && (isTalking || isListener);
        if (!(onFirstButton && (isEntranceRequest || micSwitchable || ghostHelp) || onSecondButton && (isEntranceRequest || member.WantSpeak)))
          return;
        if (onFirstButton)
          this.ClickedButton = 1;
        else
          this.ClickedButton = 2;
        this.ClickedIndex = index;
      }
    }

    private void confView_MouseMove(object sender, MouseEventArgs e)
    {
      // Same row mapping as the click handlers, so hover, highlight and click always refer to the
      // same row.
      int rowIndex = (e.Y + ((LanvariaScrollV) this.scroll).Value) / 22;
      if (!this.ClientRectangle.Contains(e.X, e.Y) || this.Items == null || rowIndex < 0 || rowIndex > this.Items.Count || rowIndex == this.Items.Count && !this.m_AllowAddCompetitors)
        return;
      // Over the add row the hand cursor shows only above the link text while the editor is
      // closed, and member tooltips are switched off.
      if (rowIndex == this.Items.Count)
      {
        if (!this.m_AddActive && this.m_AddTextRectangle.Contains(new Point(e.X, e.Y)))
          galriTra.ClientStatic.CursorSetToControl(Cursors.Hand, (Control) this);
        else if (!galriTra.ClientStatic.CursorCheckControl(Cursors.Default, (Control) this))
          galriTra.ClientStatic.CursorClearToControl((Control) this);
        if (this.hint.Active)
          this.hint.Active = false;
      }
      else if (this.IsTempDirector)
      {
        int rightPoint = this.GetRightPoint();
        bool onFirstButton = e.X >= rightPoint && e.X < rightPoint + 16;
        bool onSecondButton = e.X >= rightPoint + 20 && e.X < rightPoint + 16 + 20;
        Member member = this.Items[rowIndex] as Member;
        bool isEntranceRequest = member.State == Member.CompetitorState.EntranceRequest;
        bool isSelector = this.CurrentConference.Type == Conference.ConferenceType.Selector;
        // Each hover over a member row also copies the conference type into
        // VideoConferenceControl's static IsSelector.
        VideoConferenceControl.IsSelector = isSelector;
        bool isTalking = member.State == Member.CompetitorState.OnlineTalking;
        bool isListener = member.State == Member.CompetitorState.OnlineListener;
        bool ghostHelp = this.CurrentConference.IsGhost && this.CurrentConference.GhostMode == Conference.EGhostMode.Help && member.IsGhost;
        bool micSwitchable = isSelector && (isTalking || isListener);
        if (onFirstButton && (isEntranceRequest || micSwitchable || ghostHelp) || onSecondButton && (isEntranceRequest || member.WantSpeak))
        {
          if (!galriTra.ClientStatic.CursorCheckControl(Cursors.Hand, (Control) this))
            galriTra.ClientStatic.CursorSetToControl(Cursors.Hand, (Control) this);
          // Text starts empty, so an eligible icon with no matching case gets an empty tooltip,
          // such as button 2 on a talking member who wants to speak.
          string text = "";
          if (onSecondButton)
          {
            if (isListener && member.WantSpeak)
              text = Lang.Get(this.m_LangPref + "commands.enablemic", "Включить микрофон");
          }
          if (micSwitchable)
          {
            if (onFirstButton)
            {
              if (isTalking)
                text = Lang.Get(this.m_LangPref + "commands.disablemic", "Отключить микрофон");
              else if (isListener)
                text = Lang.Get(this.m_LangPref + "commands.enablemic", "Включить микрофон");
            }
          }
          else if (isEntranceRequest)
          {
            if (onFirstButton)
              text = Lang.Get(this.m_LangPref + "commands.permitaccess", "Разрешить войти");
            else
              text = Lang.Get(this.m_LangPref + "commands.denyaccess", "Отказать во входе");
          }
          else if (ghostHelp && onFirstButton)
          {
            if (member.IsLifebuoy)
              text = Lang.Get(this.m_LangPref + "commands.disablelifebuoy", "Выключить канал помощи");
            else
              text = Lang.Get(this.m_LangPref + "commands.enablelifebuoy", "Включить канал помощи");
          }
          if (!this.hint.Active)
            this.hint.Active = true;
          // The tooltip is reset when the text changes or the mouse reaches another row; this
          // check runs before m_SelectedIndex is updated below.
          if (text != this.curHintText || rowIndex != this.m_SelectedIndex)
          {
            this.hint.SetToolTip((Control) this, text);
            this.curHintText = text;
          }
        }
        else
        {
          if (!galriTra.ClientStatic.CursorCheckControl(Cursors.Default, (Control) this))
            galriTra.ClientStatic.CursorClearToControl((Control) this);
          if (this.hint.Active)
            this.hint.Active = false;
        }
      }
      else if (!galriTra.ClientStatic.CursorCheckControl(Cursors.Default, (Control) this))
        galriTra.ClientStatic.CursorClearToControl((Control) this);
      // The highlight follows the row under the mouse, including the add row, and repaints only
      // when the row changes.
      if (rowIndex == this.m_SelectedIndex)
        return;
      this.m_SelectedIndex = rowIndex;
      this.Invalidate();
    }

    /// <summary>
    /// While the context menu is open the highlight stays on the member the menu belongs to.
    /// </summary>
    private void confView_MouseLeave(object sender, EventArgs e)
    {
      if (this.m_SelectedIndex == -1 || this.Popup)
        return;
      this.m_SelectedIndex = -1;
      this.Invalidate();
    }

    private void confView_MouseWheel(object sender, MouseEventArgs e)
    {
      if (!this.scroll.Visible)
        return;
      int count = this.Items.Count;
      if (this.m_AllowAddCompetitors)
        ++count;
      int oldValue = ((LanvariaScrollV) this.scroll).Value;
      // Steps one row and snaps to row boundaries: scrolling down rounds up to the next multiple
      // of 22, capped at the last offset, and scrolling up goes to the previous multiple. For
      // example Value 30 gives 22 when scrolling up and 44 when scrolling down.
      int newValue = e.Delta <= 0 ? Math.Min((oldValue / 22 + 1) * 22, (count - this.MaxItems) * 22) : Math.Max((oldValue - 1) / 22 * 22, 0);
      if (newValue == ((LanvariaScrollV) this.scroll).Value)
        return;
      ((LanvariaScrollV) this.scroll).Value = newValue;
      // The content moved under the mouse, so the row under the pointer becomes the highlighted
      // one.
      int hoveredIndex = (e.Y + ((LanvariaScrollV) this.scroll).Value) / 22;
      if (hoveredIndex != this.m_SelectedIndex)
        this.m_SelectedIndex = hoveredIndex;
      this.Invalidate();
      this.MoveEditor();
    }

    /// <summary>
    /// Runs every 500 ms while the control is visible, flipping the hand phase and repainting the
    /// whole control.
    /// </summary>
    private void timerWantSpeak_Tick(object sender, EventArgs e)
    {
      if (!this.Visible)
        return;
      this.m_WantSet = !this.m_WantSet;
      this.Invalidate();
    }

    /// <summary>
    /// Hands control to the menu's member and, if that member was still asking to enter, also
    /// admits them by user ID.
    /// </summary>
    private void menuSetDirector_Click(object sender, EventArgs e)
    {
      if (this.OnCheckDirector != null)
        this.OnCheckDirector(this.CurrentConference, this.menuMember.UserID);
      if (this.menuMember.State != Member.CompetitorState.EntranceRequest)
        return;
      this.OnPermit(this.menuMember.UserID, this.menuMember.IDCompetitor, true);
    }

    /// <summary>
    /// Excludes the menu's member by competitor ID; nothing happens when no handler is attached.
    /// </summary>
    private void menuDeleteUser_Click(object sender, EventArgs e)
    {
      if (this.OnExitToUser == null)
        return;
      this.OnExitToUser(this.CurrentConference, this.menuMember.IDCompetitor);
    }

    /// <summary>
    /// Admits the menu's member, using the line ID when the member has no user ID.
    /// </summary>
    private void menuEnterUser_Click(object sender, EventArgs e)
    {
      this.OnPermit(this.menuMember.UserID == Guid.Empty ? this.menuMember.LineID : this.menuMember.UserID, this.menuMember.IDCompetitor, true);
    }

    /// <summary>
    /// Refuses entry to the menu's member, using the line ID when the member has no user ID.
    /// </summary>
    private void menuBanUser_Click(object sender, EventArgs e)
    {
      this.OnPermit(this.menuMember.UserID == Guid.Empty ? this.menuMember.LineID : this.menuMember.UserID, this.menuMember.IDCompetitor, false);
    }

    private void menuEnableMicToAll_Click(object sender, EventArgs e)
    {
      this.OnMicAll(true);
    }

    private void menuDisableMicToAll_Click(object sender, EventArgs e)
    {
      this.OnMicAll(false);
    }

    /// <summary>
    /// Enter splits the text on commas and raises OnInviteNumber once per non-empty trimmed entry,
    /// so " 101, ,102" invites "101" and "102"; the editor is then cleared but stays open and in
    /// view for more entries. Enter on blank text is consumed with no action.
    /// </summary>
    private void tAdd_KeyPress(object sender, KeyPressEventArgs e)
    {
      switch (e.KeyChar)
      {
        case '\r':
          string text = ((Control) this.tAdd).Text.Trim();
          if (!(text == ""))
          {
            foreach (string str in text.Split(new char[1]{ ',' }))
            {
              text = str.Trim();
              if (!(text == ""))
                this.OnInviteNumber(this.CurrentConference, text);
            }
            ((Control) this.tAdd).Text = "";
            ((Control) this.tAdd).Focus();
            this.ScrollToEditor();
          }
          e.Handled = true;
          break;
        // Escape closes the editor and discards its text.
        case '\x001B':
          this.HideEditor();
          e.Handled = true;
          break;
      }
    }

    /// <summary>
    /// Losing focus closes the editor, so text not confirmed with Enter is discarded.
    /// </summary>
    private void tAdd_LostFocus(object sender, EventArgs e) => this.HideEditor();

    /// <summary>
    /// Refresh repaints at once, so the add link and blue plus return right away.
    /// </summary>
    private void HideEditor()
    {
      this.m_AddActive = false;
      ((Control) this.tAdd).Visible = false;
      ((Control) this.tAdd).Text = "";
      this.Invalidate();
      this.Refresh();
    }

    /// <summary>
    /// The editor is moved before it becomes visible so it appears in the add row, and it gets
    /// focus last so typing goes straight into it.
    /// </summary>
    private void ShowEditor()
    {
      this.m_AddActive = true;
      this.MoveEditor();
      ((Control) this.tAdd).Visible = true;
      ((Control) this.tAdd).Text = "";
      this.Invalidate();
      this.Refresh();
      ((Control) this.tAdd).Focus();
    }

    /// <summary>
    /// Puts the editor on the last row at top = 22 * (rows - 1) - scroll + 2; for example 3 members
    /// with no scroll gives 22 * 3 + 2 = 68. Its width is the room up to the icons minus 12, capped
    /// at 112.
    /// </summary>
    private void MoveEditor()
    {
      if (!this.m_AllowAddCompetitors || this.Items == null)
        return;
      int count = this.Items.Count;
      if (this.m_AllowAddCompetitors)
        ++count;
      int rightPoint = this.GetRightPoint();
      int left = 16;
      ((Control) this.tAdd).Left = left;
      ((Control) this.tAdd).Top = 22 * (count - 1) - ((LanvariaScrollV) this.scroll).Value + 2;
      ((Control) this.tAdd).Height = 18;
      ((Control) this.tAdd).Width = Math.Min(rightPoint - left - 12, 112);
    }

    /// <summary>
    /// Scrolls to the largest offset, (rows - MaxItems) * 22, so the add row becomes the bottom
    /// visible row.
    /// </summary>
    private void ScrollToEditor()
    {
      if (!this.scroll.Visible)
        return;
      int count = this.Items.Count;
      if (this.m_AllowAddCompetitors)
        ++count;
      ((LanvariaScrollV) this.scroll).Value = (count - this.MaxItems) * 22;
      this.Invalidate();
      this.MoveEditor();
    }
  }
}
