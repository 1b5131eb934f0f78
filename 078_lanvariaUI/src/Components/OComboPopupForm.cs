/*
 * Shows a borderless popup under or over an owner control and grows it open over idle ticks.
 * Setting OwnerControl hooks the control's MouseDown, MouseUp and VisibleChanged events. ShowPopup
 * picks a direction and height, then shows a 1-pixel-high window without activating it. It also
 * hooks the owner form's events, starts the stopwatch and captures the mouse on the owner form.
 * Application_Idle then grows the window along an easing curve. While capture holds, the owner
 * form's mouse handlers map points and forward them to the popup or to the control under the
 * cursor; ClosePopup undoes hooks and capture and hides the window.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using static lanvaria.UI.Classes.CStatic;

#endregion Using Directives

namespace lanvaria.UI.Components
{
  public class OComboPopupForm : Form
  {
    #region Constants
    /// <summary>
    /// Win32 flags for mouse_event; only the left-button-down flag is passed in the shown code.
    /// </summary>
    private const int MOUSEEVENTF_MOVE = 0x0001;
		private const int MOUSEEVENTF_LEFTDOWN = 0x0002;
		private const int MOUSEEVENTF_LEFTUP = 0x0004;
		private const int MOUSEEVENTF_RIGHTDOWN = 0x0008;
		private const int MOUSEEVENTF_RIGHTUP = 0x0010;
		private const int MOUSEEVENTF_MIDDLEDOWN = 0x0020;
		private const int MOUSEEVENTF_MIDDLEUP = 0x0040;

    /// <summary>
    /// Window messages sent through SendMessage to forward mouse input to the popup or to a control
    /// on the owner form.
    /// </summary>
    private const int WM_MOUSEMOVE    = 0x0200;
    private const int WM_LBUTTONDOWN  = 0x0201;
    private const int WM_RBUTTONDOWN  = 0x0204;

    private const int WM_MOUSELEAVE = 0x02A3;

    private const int SW_SHOWNOACTIVATE = 4;
    #endregion Constants


    #region Constructors

    /// <summary>
    /// The size uses m_PopupHeight, which its initializer sets to 100 before this body runs. Idle
    /// events drive the open animation for the whole life of the form, not just while it is shown.
    /// </summary>
    public OComboPopupForm()
      : base()
    {
      SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

      StartPosition = FormStartPosition.Manual;
      FormBorderStyle = FormBorderStyle.None;
      ShowInTaskbar = false;
      Size = new Size(160, m_PopupHeight);
      Application.Idle += new EventHandler(Application_Idle);

    }

    #endregion Constructors


    #region Overrides

    /// <summary>
    /// Closing is always cancelled, so the form object survives a close request; hiding goes
    /// through ClosePopup instead.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
      base.OnClosing(e);
      e.Cancel = true;
    }

    /// <summary>
    /// Removing a newly built delegate works because delegate equality compares target and method.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
        Application.Idle -= new EventHandler(Application_Idle);
      base.Dispose(disposing);
    }

    protected override void OnActivated(EventArgs e)
    {
      // Runs on every activation of the popup and uses m_OwnerForm, which is only set inside
      // ShowPopup.
      SendMessage(m_OwnerForm.Handle, 0x86, 1, 0);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      if (Visible)
        StartCapture();
    }

    protected override void WndProc(ref Message m)
    {
      //Пока мышь захвачена, WM_MOUSELEAVE пропускаем.

      if (m.Msg == WM_MOUSELEAVE && m_IsCaptureStarting)
      {
        //обработано
      }
      else
      {
        // All messages other than the filtered WM_MOUSELEAVE take the normal Form path.
        base.WndProc(ref m);
      }
    }
    #endregion Overrides


    #region Events

    /// <summary>
    /// Needs m_OwnerForm from ShowPopup and a non-null OwnerControl. The cached delegate properties
    /// give the same instances here and in UnsubscribeEvents, so each -= removes exactly what +=
    /// added.
    /// </summary>
    private void SubscribeEvents()
    {
      if (m_OwnerForm != null)
      {
        m_OwnerForm.Resize += HFormResize;
        m_OwnerForm.Move += HFormMove;
        m_OwnerForm.MouseWheel += HFormMouseWheel;
        m_OwnerForm.Deactivate += HFormDeactivate;
        m_OwnerForm.MouseDown += HFormMouseDown;
        m_OwnerForm.MouseMove += HFormMouseMove;
      }

      m_OwnerControl.LostFocus += HOwnerLostFocus;
    }

    private void UnsubscribeEvents()
    {
      if (m_OwnerForm != null)
      {
        m_OwnerForm.Resize -= HFormResize;
        m_OwnerForm.Move -= HFormMove;
        m_OwnerForm.MouseWheel -= HFormMouseWheel;
        m_OwnerForm.Deactivate -= HFormDeactivate;
        m_OwnerForm.MouseDown -= HFormMouseDown;
        m_OwnerForm.MouseMove -= HFormMouseMove;
      }

      m_OwnerControl.LostFocus -= HOwnerLostFocus;
    }
    #endregion Events


    #region Functions

    /// <summary>
    /// Returns early if already shown, and also when the owner control is hidden, since there is
    /// nothing to anchor to.
    /// </summary>
    public void ShowPopup()
    {
      if (Visible || !m_OwnerControl.Visible)
        return;

      // Placement is measured against the primary screen's working area only.
      m_Screen = Screen.PrimaryScreen.WorkingArea;
      //---------------------------------------------
      SetStyle(ControlStyles.UserMouse, false);
      //---------------------------------------------

      m_OwnerForm = m_OwnerControl.FindForm();

      // Focus stays on the owner control; its LostFocus later closes the popup.
      m_OwnerControl.Focus();


      // Setting Owner keeps the popup above the owner form in z-order.
      Owner = m_OwnerForm;

      // Opening starts from 1 pixel; Application_Idle grows it to m_curPopupHeight.
      int height = 1;

      Rectangle rect;
      Rectangle ownerrect = m_OwnerControl.RectangleToScreen( new Rectangle(0, 0, m_OwnerControl.Width, m_OwnerControl.Height));

      // Free space below and above the control. Example: working area 0..1040, control 980..1000
      // gives rollDown 40 and rollUp 980. With PopupHeight 100 it opens upward at full height.
      int rollDown = m_Screen.Bottom - ownerrect.Bottom;
      int rollUp = ownerrect.Top - m_Screen.Top;
      m_curPopupHeight = m_PopupHeight;
      if (rollDown >= m_PopupHeight)
        m_RollDown = true;
      else if (rollUp >= m_PopupHeight)
        m_RollDown = false;
      else
      {
        // Neither side fits, so the larger side wins and the height shrinks to that space. A zero
        // or negative space keeps the requested height.
        if (rollDown >= rollUp)
        {
          m_RollDown = true;
          if (rollDown > 0)
          {
            m_curPopupHeight = rollDown;
          }
        }
        else
        {
          m_RollDown = false;
          if (rollUp > 0)
          {
            m_curPopupHeight = rollUp;
          }
        }
      }

      int width = ownerrect.Width;
      int left = ownerrect.Left;
      // Keeps the popup inside the screen horizontally. Example: right edge 1920, width 200, left
      // 1800 gives min(1720, 1800) = 1720, then max with 0.
      left = Math.Min(m_Screen.Right - width, left);
      left = Math.Max(0, left);

      if (m_RollDown)
      {
        rect = new Rectangle( left, ownerrect.Bottom, width, height);
        // When opening downward, m_Opening is the part of the full height not yet shown. Upward it
        // is 0 because the window grows from its top edge.
        m_Opening = m_curPopupHeight - height;
      }
      else
      {
        rect = new Rectangle(left, ownerrect.Top - height, width, height);
        m_Opening = 0;
      }
      //---------------------------------------------
      if (Bounds != rect)
        Bounds = rect;
      // Shows without activation so the owner form keeps activation and keyboard focus.
      ShowWindow(Handle, SW_SHOWNOACTIVATE);
      //---------------------------------------------

      SubscribeEvents();
      // The stopwatch is the clock for Application_Idle; PopupHeight does not resize the window
      // while it runs.
      m_StopWatch.Start();
      // If the owner control already holds capture, such as during a press, capture is deferred
      // until owner_MouseUp.
      if (!m_OwnerControl.Capture)
        StartCapture();
    }

    /// <summary>
    /// Safe to call repeatedly; it does nothing once the popup is hidden.
    /// </summary>
    public void ClosePopup()
    {
      if (!Visible)
        return;

      //---------------------------------------------
      UnsubscribeEvents();
      StopCapture();
      //---------------------------------------------
      Hide();

    }

    /// <summary>
    /// Capture goes to the owner form, so the Form_Mouse* handlers see clicks and moves even over
    /// the popup. The flag only changes when the owner form is known.
    /// </summary>
    public void StartCapture()
    {
      if (m_OwnerForm != null)
      {
        m_OwnerForm.Capture = true;
        m_IsCaptureStarting = true;
      }
    }

    private void StopCapture()
    {
      if (m_OwnerForm != null)
      {
        m_OwnerForm.Capture = false;
        m_IsCaptureStarting = false;
      }
    }
    #endregion Functions


    #region Event forms handlers

    [DllImport("user32.dll")]
    static extern int SendMessage(IntPtr hWnd, int Msg, uint wParam, uint lParam);


    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(
      IntPtr hWnd,               //  Handle to window
      IntPtr hWndInsertAfter,    //  Placement-order handle (handle of previous window)
      int X,                     //  Horizontal position
      int Y,                     //  Vertical position
      int cx,                    //  Width
      int cy,                    //  Height
      uint uFlags);              //  Window positioning flags

    [DllImport("user32.dll")]
    static extern bool ShowWindow(IntPtr hWnd, int cmdShow);



    /// <summary>
    /// Each cached-delegate property builds its handler once and then returns the same instance.
    /// This lets subscribe and unsubscribe pair up across calls.
    /// </summary>
    EventHandler m_HFormResize = null;
    EventHandler HFormResize
    {
      get
      {
        if (m_HFormResize == null)
        {
          m_HFormResize = new EventHandler(Form_Resize);
        }
        return m_HFormResize;
      }
    }


    EventHandler m_HFormMove = null;
    EventHandler HFormMove
    {
      get
      {
        if (m_HFormMove == null)
        {
          m_HFormMove = new EventHandler(Form_Move);
        }
        return m_HFormMove;
      }
    }


    EventHandler m_HFormDeactivate = null;
    EventHandler HFormDeactivate
    {
      get
      {
        if (m_HFormDeactivate == null)
        {
          m_HFormDeactivate = new EventHandler(Form_Deactivate);
        }
        return m_HFormDeactivate;
      }
    }


    MouseEventHandler m_HFormMouseWheel = null;
    MouseEventHandler HFormMouseWheel
    {
      get
      {
        if (m_HFormMouseWheel == null)
        {
          m_HFormMouseWheel = new MouseEventHandler(Form_MouseWheel);
        }
        return m_HFormMouseWheel;
      }
    }

    MouseEventHandler m_HFormMouseDown = null;
    MouseEventHandler HFormMouseDown
    {
      get
      {
        if (m_HFormMouseDown == null)
        {
          m_HFormMouseDown = new MouseEventHandler(Form_MouseDown);
        }
        return m_HFormMouseDown;
      }
    }


    MouseEventHandler m_HFormMouseMove = null;
    MouseEventHandler HFormMouseMove
    {
      get
      {
        if (m_HFormMouseMove == null)
        {
          m_HFormMouseMove = new MouseEventHandler(Form_MouseMove);
        }
        return m_HFormMouseMove;
      }
    }
    #endregion Event forms handlers


    #region Event Owner Control Handlers

    EventHandler m_HOwnerLostFocus;
    EventHandler HOwnerLostFocus
    {
      get
      {
        if (m_HOwnerLostFocus == null)
        {
          m_HOwnerLostFocus = new EventHandler(owner_LostFocus);
        }
        return m_HOwnerLostFocus;
      }
    }



    MouseEventHandler m_HOwnerMouseDown;
    MouseEventHandler HOwnerMouseDown
    {
      get
      {
        if (m_HOwnerMouseDown == null)
        {
          m_HOwnerMouseDown = new MouseEventHandler(owner_MouseDown);
        }
        return m_HOwnerMouseDown;
      }
    }

    MouseEventHandler m_HOwnerMouseUp;
    MouseEventHandler HOwnerMouseUp
    {
      get
      {
        if (m_HOwnerMouseUp == null)
        {
          m_HOwnerMouseUp = new MouseEventHandler(owner_MouseUp);
        }
        return m_HOwnerMouseUp;
      }
    }
    EventHandler m_HOwnerVisibleChanged;
    EventHandler HOwnerVisibleChanged
    {
      get
      {
        if (m_HOwnerVisibleChanged == null)
        {
          m_HOwnerVisibleChanged = new EventHandler(owner_VisibleChanged);
        }
        return m_HOwnerVisibleChanged;
      }
    }




    #endregion Event Owner Control Handlers


    #region Property

    /// <summary>
    /// Moves the three owner-control handlers from the old control to the new one. Assigning the
    /// same control again changes nothing.
    /// </summary>
    public Control OwnerControl
    {
      get { return m_OwnerControl; }
      set
      {
        if (value != m_OwnerControl)
        {
          //Убираем наши обработчики событий родителя
          if (m_OwnerControl != null)
          {
            m_OwnerControl.MouseDown -= HOwnerMouseDown;
            m_OwnerControl.MouseUp -= HOwnerMouseUp;
            m_OwnerControl.VisibleChanged -= HOwnerVisibleChanged;
          }

          m_OwnerControl = value;

          //Подключаем обработчики событий родителя
          if (m_OwnerControl != null)
          {
            m_OwnerControl.MouseDown +=HOwnerMouseDown;
            m_OwnerControl.MouseUp += HOwnerMouseUp;
            m_OwnerControl.VisibleChanged += HOwnerVisibleChanged;
          }


        }

      }
    }

    public bool SmartClose
    {
      set{m_SmartClose = value;}
      get{return m_SmartClose;}
    }

    /// <summary>
    /// While the animation runs, the new value is stored and only Application_Idle changes the
    /// height. Note that the animation targets m_curPopupHeight, fixed when ShowPopup ran.
    /// </summary>
    public int PopupHeight
    {
      get { return m_PopupHeight; }
      set
      {
        m_PopupHeight = value;
        if (Visible && !m_StopWatch.IsRunning)
        {
          Height = m_PopupHeight;
        }

      }
    }
    #endregion Property

    #region Member
    private Form m_OwnerForm = null;
    private Control m_OwnerControl = null;
    private Rectangle m_Screen = Rectangle.Empty;
    /// <summary>
    /// Height chosen for the current showing; it may be smaller than m_PopupHeight when the screen
    /// lacks room.
    /// </summary>
    int m_curPopupHeight = 100;
    private int m_PopupHeight = 100;
    private bool m_SmartClose = false;
    private bool m_RollDown = false;

    CStopwatch m_StopWatch = new CStopwatch();
    /// <summary>
    /// True while the owner form holds capture on the popup's behalf. It gates the forwarding
    /// handlers and the WM_MOUSELEAVE filter.
    /// </summary>
    private bool m_IsCaptureStarting = false;
    #endregion Member

    /// <summary>
    /// Tracks whether the cursor was last over the popup, so hover and leave are raised once per
    /// crossing.
    /// </summary>
    private bool m_MouseOverPopup = false;
    private bool m_lockmousemove = false;

    void Form_Resize(object sender, EventArgs e)
    {
    }

    void Form_Move(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Closes the popup when the owner form loses activation.
    /// </summary>
    void Form_Deactivate(object sender, EventArgs e)
    {
      ClosePopup();
    }



    /// <summary>
    /// Capture is released first, so any click ends the captured mode. The point is then checked
    /// against the owner control and after that the popup.
    /// </summary>
    void Form_MouseDown(object sender, MouseEventArgs e)
    {
      if (!m_IsCaptureStarting)
        return;

      StopCapture();

      Point pt_client = m_OwnerForm.PointToScreen(new Point(e.X, e.Y));
      Point ownerpt = OwnerControl.PointToClient(pt_client);
      Rectangle ownerrect = OwnerControl.ClientRectangle;
      if (ownerrect.Contains(ownerpt))
      {
        // A click on the owner control is replayed as a system left-button press, which now
        // reaches the control normally since capture is gone.
        mouse_event(MOUSEEVENTF_LEFTDOWN, pt_client.X, pt_client.Y, 0, 0);
        return;
      }
      else if (Visible)
      {
        Point pt = PointToClient(pt_client);
        if (ClientRectangle.Contains(pt))
        {

          if (e.Button == MouseButtons.Left)
          {
            // Packs client coordinates as x in the low word and y in the high word. Example: (5,
            // 20) gives 5 | (20 << 16) = 0x00140005.
            uint lParam = (uint)pt.X | (uint)(pt.Y << 16);
            SendMessage(Handle, WM_LBUTTONDOWN, 0, lParam);
          }
          else if (e.Button == MouseButtons.Right)
          {
            uint lParam = (uint)pt.X | (uint)(pt.Y << 16);
            SendMessage(Handle, WM_RBUTTONDOWN, 0, lParam);
          }

          return;
        }
      }

      // Outside both, a left click closes the popup. Another button leaves it open but without
      // capture.
      if (e.Button == MouseButtons.Left)
        ClosePopup();

    }

    void Form_MouseMove(object sender, MouseEventArgs e)
    {
      if (!m_IsCaptureStarting)
        return;

      // Guards against re-entry while this handler forwards messages synchronously with
      // SendMessage.
      if (m_lockmousemove)
        return;

      m_lockmousemove = true;

      uint lParam;

      Point ptform_client = m_OwnerForm.PointToScreen(new Point(e.X, e.Y));
      Point popupptclient = this.PointToClient(ptform_client);
      if (ClientRectangle.Contains(popupptclient))
      {
        if (!m_MouseOverPopup)
        {
          // Hover is raised only on the move that enters the popup, then m_MouseOverPopup blocks
          // repeats.
          OnMouseHover(e);
          m_MouseOverPopup = true;
        }

        lParam = (uint)popupptclient.X | (uint)(popupptclient.Y << 16);
        SendMessage(Handle, WM_MOUSEMOVE, 0, lParam);
        Cursor = Cursor; //поключаем курсор Cursor родителя
      }
      else
      {
        if (m_MouseOverPopup)
        {
          OnMouseLeave(e);
          m_MouseOverPopup = false;
        }

        Point pt = new Point(e.X, e.Y);

        // Walks down GetChildAtPoint, turning pt into each child's client coordinates, until no
        // deeper child is found. mainform ends as the innermost control under the cursor.
        Control child = m_OwnerForm;
        Control mainform;
        do
        {
          mainform = child;
          child = mainform.GetChildAtPoint(pt);
          if (child != null)
            pt = child.PointToClient(mainform.PointToScreen(pt));
        } while (child != null);

        lParam = (uint)pt.X | (uint)(pt.Y << 16);
        // That innermost control gets the move in its own client coordinates, as if capture were
        // not active.
        SendMessage(mainform.Handle, WM_MOUSEMOVE, 0, lParam);
        mainform.Cursor = mainform.Cursor;//поключаем курсор Cursor от дочерней формы
      }
      m_lockmousemove = false;

    }

    void Form_MouseWheel(object sender, MouseEventArgs e)
    {
      if (!m_IsCaptureStarting)
        return;

      // Points arrive in owner form client coordinates and are turned into popup client
      // coordinates before the popup's own wheel logic runs.
      Point pt = this.PointToClient(m_OwnerForm.PointToScreen(new Point(e.X, e.Y)));

      MouseEventArgs my_e = new MouseEventArgs(e.Button, e.Clicks, pt.X, pt.Y, e.Delta);
      this.OnMouseWheel(my_e);
    }




    /// <summary>
    /// Focus leaving the owner control closes the popup.
    /// </summary>
    void owner_LostFocus(object sender, EventArgs e)
    {
      ClosePopup();

    }

    void owner_MouseDown(object sender, MouseEventArgs e)
    {
    }

    /// <summary>
    /// Capture starts after the button is released, which covers the case ShowPopup deferred
    /// because the control held capture.
    /// </summary>
    void owner_MouseUp(object sender, MouseEventArgs e)
    {
      if (Visible)
        StartCapture();
    }

    /// <summary>
    /// Any visibility change of the owner control, shown or hidden, closes the popup.
    /// </summary>
    void owner_VisibleChanged(object sender, EventArgs e)
    {
      ClosePopup();
    }

    /// <summary>
    /// Pixels of the full height not yet revealed when opening downward; 0 when opening upward.
    /// </summary>
    protected int Opening { get { return m_Opening; } }
    private int m_Opening = 0;

    private void Application_Idle(object sender, EventArgs e)
    {
      if (m_StopWatch.IsRunning)
      {
        double a = 100;

        double t = Math.Min(a, m_StopWatch.Elapsed);
        // With a = 100, t is capped at 100 and height = (t - t²/200) * 2 * H / 100. For H = 100: t
        // = 0 gives 0, t = 50 gives 75, t = 100 gives 100, so growth slows near the end.
        int height = (int)System.Math.Round((t - t * t / (2d * a)) * 2d * m_curPopupHeight / a); // y = x - x^2/(2a) - квадратичное замедление


        Rectangle rect;

        // Position is recalculated on each tick from the owner control, so the popup follows it
        // while opening.
        Rectangle ownerrect = m_OwnerControl.RectangleToScreen(new Rectangle(0, 0, m_OwnerControl.Width, m_OwnerControl.Height));

        int width = ownerrect.Width;
        int left = ownerrect.Left;
        left = Math.Min(m_Screen.Right - width, left);
        left = Math.Max(0, left);

        if (m_RollDown)
        {
          rect = new Rectangle(left, ownerrect.Bottom, width, height);
          m_Opening = m_curPopupHeight - height;
        }
        else
        {
          rect = new Rectangle(left, ownerrect.Top - height, width, height);
          m_Opening = 0;
        }



        if (Bounds != rect)
          Bounds = rect;
        Invalidate();

        // At t = 100 the formula gives exactly m_curPopupHeight, so the stopwatch stops and later
        // idle ticks do nothing.
        if (height >= m_curPopupHeight)
          m_StopWatch.Stop();
      }
    }


    [DllImport("user32.dll")]
    private static extern void mouse_event(
         int dwFlags,
			int dx,
			int dy,
			int dwData,
			int dwExtraInfo
        );

  }


}
