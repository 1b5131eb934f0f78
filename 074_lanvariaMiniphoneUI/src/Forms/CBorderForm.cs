/*
 * Provides a borderless form that fades in when shown and fades out before it closes. Fading runs
 * from Application.Idle, with a null message posted after each step so idle fires again until the
 * stopwatch passes the fade length. The first close request is cancelled: the form saves its
 * DialogResult, snapshots and hides its child controls, fades out, then ClosePlease closes for
 * real and restores them. Derived classes paint the snapshot through DrawControls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using lanvaria.UI.Classes;
using lanvaria.Miniphone.UI.Classes;
using System.Runtime.InteropServices;
using lanvaria.Miniphone.UI.Properties;

namespace lanvaria.Miniphone.UI.Forms
{
    public class CBorderForm : Form
    {
        
        /// <summary>
        /// Posting message 0 (WM_NULL) wakes the message loop, so Application.Idle is raised again
        /// once the queue drains.
        /// </summary>
        [DllImport("user32.dll")]
        extern static bool PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        private const double maxopacity = 1.0;
        /// <summary>
        /// Fade length in the unit CStopwatch.Elapsed reports; both fade curves reach their end
        /// value at this elapsed.
        /// </summary>
        private const double opacityelapsed = 200.0;
        private const double opacityelapsedinv = 1.0 / opacityelapsed;

        public CBorderForm()
            : base()
        {
            CStatic.StrMeasure.LastChar = 10000;
            this.Icon = Resources.miniphoneicon;
            this.Size = new Size(520, 350);
            this.AutoScaleMode = AutoScaleMode.None;
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.DoubleBuffered = true;

            // With Opaque set and OnPaintBackground left empty, this form never erases its own
            // background; OnPaint only draws the frame.
            this.SetStyle(ControlStyles.Opaque, true);
        }

        protected override void SetVisibleCore(bool value)
        {
            if (value == true)
            {
                Application.Idle += new EventHandler(Application_Idle);
                // Opacity drops to zero before the base makes the form visible, so it does not
                // appear at full opacity before the first idle step.
                this.SetOpacity(0.0);
                DoIdle();
            }
            base.SetVisibleCore(value);
        }

        /// <summary>
        /// Shared by fade-in and fade-out; OnClosing rewrites its elapsed value when a close
        /// interrupts a fade-in.
        /// </summary>
        private CStatic.CStopwatch opacitystopwatch = new CStatic.CStopwatch();

        private double ShowOpacityFromElapsed(double elapsed)
        {
            // Ease-out curve: elapsed 100 gives temp 0.5 and opacity 0.75, and anything from 200
            // up gives 1.0.
            double temp = (1.0 - Math.Min(1.0, elapsed * opacityelapsedinv));
            return (maxopacity * (1.0 - temp * temp));
        }
        private double HideOpacityFromElapsed(double elapsed)
        {
            double temp = (1.0 - Math.Min(1.0, elapsed * opacityelapsedinv));
            // Mirror of the show curve: elapsed 100 gives 0.25, and 200 or more gives 0.
            return (maxopacity * temp * temp);
        }
        private double ElapsedFromHideOpacity(double opacity)
        {
            // Inverse of HideOpacityFromElapsed: opacity 0.75 gives sqrt 0.866, temp 0.134,
            // elapsed about 26.8, where the hide curve returns 0.75 again.
            double temp = (1.0 - Math.Sqrt(opacity / maxopacity));
            return (temp * opacityelapsed);
        }

        private void Application_Idle(object sender, EventArgs e)
        {
            if (this.IsDisposed)
            {
                Application.Idle -= new EventHandler(Application_Idle);
                return;
            }

            if (!opacitystopwatch.IsRunning)
            {
                opacitystopwatch.Start();
            }

            double elapsed = opacitystopwatch.Elapsed;

            if (closing)
            {
                double opacity = HideOpacityFromElapsed(elapsed);
                this.SetOpacity(opacity);
                // At the end of the fade the form hides, then closes through ClosePlease; before
                // that, each tick posts another message to get the next idle.
                if (elapsed >= opacityelapsed)
                {
                    opacitystopwatch.Stop();
                    Application.Idle -= new EventHandler(Application_Idle);
                    this.Hide();
                    ClosePlease();
                }
                else
                {
                    DoIdle();
                }
            }
            else
            {
                double opacity = ShowOpacityFromElapsed(elapsed);
                this.SetOpacity(opacity);
                if (elapsed >= opacityelapsed)
                {
                    opacitystopwatch.Stop();
                    Application.Idle -= new EventHandler(Application_Idle);
                }
                else
                {
                    DoIdle();
                }
            }
        }

        private void SetOpacity(double opacity)
        {
            if (this.Opacity != opacity)
            {
                this.Opacity = opacity;
            }
        }
        private void DoIdle()
        {
            PostMessage(this.Handle, 0, 0, 0);
        }

        private bool closing;
        private bool closable;
        private DialogResult saveDialogResult;
        private void ClosePlease()
        {
            // closable makes OnClosing return at once, so Closing handlers are not raised a second
            // time and the close is not cancelled again.
            closable = true;
            // Reapplies the result captured at the first close request, which was cancelled to run
            // the fade.
            this.DialogResult = saveDialogResult;
            this.Close();
            closing = false;
            closable = false;
            if (bmpPrintScreen != null)
            {
                bmpPrintScreen.Dispose();
                bmpPrintScreen = null;
                for (int i = 0; i < saveControls.Count; i++)
                {
                    saveControls[i].Visible = true;
                }
                saveControls = null;
            }
        }
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        private Bitmap bmpPrintScreen;
        private List<Control> saveControls;
        private void PrintScreen()
        {
            if (this.Controls == null || this.Controls.Count == 0)
            {
                return;
            }
            if (bmpPrintScreen != null)
            {
                bmpPrintScreen.Dispose();
            }

            bmpPrintScreen = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height);
            PrintScreen(this.Controls);

            saveControls = new List<Control>();
            // Only top-level visible controls are hidden and remembered for ClosePlease to
            // restore; nested controls disappear with their parents.
            for (int i = this.Controls.Count - 1; i >= 0; i--)
            {
                Control cntrl = this.Controls[i];
                if (cntrl != null && cntrl.Visible)
                {
                    saveControls.Add(cntrl);
                    cntrl.Visible = false;
                }
            }
        }
        private void PrintScreen(Control.ControlCollection controls)
        {
            // Walks from the last index down, drawing each visible control and then its children
            // over it, at its client area mapped into form coordinates.
            for (int i = controls.Count - 1; i >= 0; i--)
            {
                Control cntrl = controls[i];
                if (cntrl != null && cntrl.Visible)
                {
                    cntrl.DrawToBitmap(bmpPrintScreen, this.RectangleToClient(cntrl.RectangleToScreen(cntrl.ClientRectangle)));
                    if (cntrl.Controls.Count > 0)
                    {
                        PrintScreen(cntrl.Controls);
                    }
                }
            }
        }
        protected void DrawControls(Graphics graphics)
        {
            if (bmpPrintScreen != null)
            {
                graphics.ResetTransform();
                graphics.DrawImage(bmpPrintScreen, this.ClientRectangle);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (closable)
            {
                return;
            }
            base.OnClosing(e);
            if (e.Cancel)
            {
                return;
            }
            // A repeat close request during the fade is swallowed, and keeps the result saved by
            // the first one.
            if (closing)
            {
                e.Cancel = true;
                return;
            }

            saveDialogResult = this.DialogResult;

            this.PrintScreen();
            closing = true;
            Application.Idle += new EventHandler(Application_Idle);
            if (opacitystopwatch.IsRunning)
            {
                // Closing mid-fade-in converts the elapsed to the fade-out point with equal
                // opacity: elapsed 100 shows 0.75 and maps to about 26.8, so nothing jumps.
                opacitystopwatch.Elapsed = this.ElapsedFromHideOpacity(this.ShowOpacityFromElapsed(opacitystopwatch.Elapsed));
            }
            else
            {
                opacitystopwatch.Start();
            }
            DoIdle();
            // Always cancelled here; the real close happens later in ClosePlease.
            e.Cancel = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle recClient = this.ClientRectangle;
            recClient.Inflate(-1, -1);
            // The gray frame is drawn only when the clip reaches the one-pixel edge band; on a
            // 520x350 form a clip inside (1,1,518,348) skips it.
            if (!recClient.Contains(e.ClipRectangle))
            {
                e.Graphics.DrawRectangle(Pens.Gray, 0, 0, this.Width - 1, this.Height - 1);
            }
        }
    }
}
