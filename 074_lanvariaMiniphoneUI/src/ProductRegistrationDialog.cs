/*
 * Trial-expiry and serial-entry dialog with two overlapping panels in the same spot, a notice
 * panel showing the remaining demo days and an entry panel for the serial, with only one visible
 * at a time. The constructor and the Remain setter fill the notice texts through SetRemain, and
 * the edit button swaps to the entry panel. The Ready button raises ReadyClick so a subscriber can
 * accept the serial or cancel with an error text. The buy button is moved into whichever panel is
 * shown, and OnClosed puts everything back so the same instance can be shown again.
 */
using System;
using System.Collections.Generic;

namespace lanvaria.Miniphone.UI
{
    public partial class ProductRegistrationDialog : Forms.FSetings
    {
        /// <summary>
        /// Writing this field directly does not refresh the labels; only the Remain setter calls
        /// SetRemain.
        /// </summary>
        public int m_Remain = 0;
        /// <summary>
        /// Cancel starts false, so a ReadyClick handler rejects the serial by setting Cancel to
        /// true and filling ErrorText for display under the text box.
        /// </summary>
        public class ErrorEventArgs : System.ComponentModel.CancelEventArgs
        {
            public string ErrorText
            {
                get { return m_ErrorText; }
                set { if (m_ErrorText != value) { m_ErrorText = value; } }
            }
            private string m_ErrorText = "";
        }

        public ProductRegistrationDialog()
        {
            InitializeComponent();

            pnlEdit.Visible = false;
            pnlNotify.Visible = true;

            txtSerial.TextChanged += new EventHandler(txtSerial_TextChanged);
            txtSerial.KeyDown += new System.Windows.Forms.KeyEventHandler(txtSerial_KeyDown);
            pnlNotify.VisibleChanged += new EventHandler(pnlNotify_VisibleChanged);
            btnBay.Click += new EventHandler(btnBay_Click);
           

            
            // With m_Remain still 0 here, the dialog starts with the expired wording until Remain
            // is assigned.
            SetRemain();
            MoveButtonTo(pnlNotify);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                ChangeFocus();
            }
        }

        private void ChangeFocus()
        {
            // When the demo has run out, btnContinue is disabled, so focus goes to the buy button
            // instead.
            if (Remain <= 0)
            {
                SetActiveControl(btnBay);
            }
            else
            {
                SetActiveControl(btnContinue);
            }
        }

        private void SetActiveControl(System.Windows.Forms.Control control)
        {
            if (ActiveControl != control)
            {
                ActiveControl = control;
            }
        }

        private void btnBay_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://shop.example/");
        }

        private void txtSerial_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // Return follows the enabled state of btnReady, so an empty or blank serial is not
                // submitted from the keyboard either.
                case System.Windows.Forms.Keys.Return:
                    if (btnReady.Enabled)
                    {
                        btnReady_Click(btnReady, new EventArgs());
                    }
                    break;
                case System.Windows.Forms.Keys.Escape:
                    DialogResult = System.Windows.Forms.DialogResult.Cancel;
                    Close();
                    break;
            }
        }
        
        public int Remain
        {
            get
            {
                return m_Remain;
            }
            set
            {
                if (m_Remain != value)
                {
                    m_Remain = value;
                    SetRemain();
                }
            }
        }

        public string Serial
        {
            get
            {
                return txtSerial.Text;
            }
            set
            {
                if (txtSerial.Text != value)
                {
                    txtSerial.Text = value;
                    // Runs the text handler so upper-casing, error reset and btnReady enablement
                    // follow the new value.
                    txtSerial_TextChanged(txtSerial, new EventArgs());
                }
            }
        }

        /// <summary>
        ///  метод возвращает 0 - единственное число (1 день); метод возвращает 1 - родительный падеж единственного числа (2 дня); метод возвращает 2 - родительный падеж множественного числа (5 дней).
        /// </summary>
        public static int GetNumberTypeRus(int x)
        {
            int n = 2;
            // Only the last two digits matter, and 5..20 always take the plural form; for example
            // 12 stays 12 and gives 2, 21 becomes 1 and gives 0, 103 becomes 3 and gives 1, and 0
            // or 100 give 2. Negative input keeps a negative remainder and gives 2.
            x = x % 100;
            if (x < 5 || x > 20)
            {
                x = x % 10;
                if (x == 1)
                {
                    n = 0;
                }
                else if (x > 1 && x < 5)
                {
                    n = 1;
                }
                else
                {
                    n = 2;
                }
            }
            return n;
        }
        


        private void SetRemain()
        {
            // Focus is chosen first so that a count dropping to zero moves focus off btnContinue
            // before it is disabled.
            ChangeFocus();
            int remain = GetNumberTypeRus(m_Remain);
            btnContinue.Enabled = m_Remain > 0;
            if (m_Remain <= 0)
            {
                lbl1.Text = "К сожалению, бесплатный демо-режим уже законился.";
                lbl3.Text = "Для продолжения работы, необходимо ввести серийный номер.";
                lblRemain.Visible = false;
            }
            else
            {
                lbl3.Text = "Оцените возможность сосредоточиться на разговоре, а не на телефоне.";
                lblRemain.Visible = true;
                switch (remain)
                {
                    // Only the singular form (for example 1 or 21) takes the other verb ending, to
                    // agree with the count that follows.
                    case 0:
                        lbl1.Text = "До завершения бесплатного демо-режима остался";
                        break;
                    default:
                        lbl1.Text = "До завершения бесплатного демо-режима осталось";
                        break;
                }

                // lbl1 sizes itself to its text, so the count label is re-placed after lbl1
                // changes.
                SetPosition();

                switch (remain)
                {
                    // Examples: 21 gives "21 день.", 3 gives "3 дня.", 11 gives "11 дней.".
                    case 0:
                        lblRemain.Text = m_Remain + " день.";
                        break;
                    case 1:
                        lblRemain.Text = m_Remain + " дня.";
                        break;
                    default:
                        lblRemain.Text = m_Remain + " дней.";
                        break;
                }
            }
        }

        private void pnlNotify_VisibleChanged(object sender, EventArgs e)
        {
            if (pnlNotify.Visible)
            {
                SetPosition();
            }
        }

        private void SetPosition()
        {
            lblRemain.BringToFront();
            // Puts the count just after the end of lbl1's text on the same top line, overlapping
            // by 5 pixels; BringToFront keeps it drawn over lbl1.
            lblRemain.Location = new System.Drawing.Point(lbl1.Right - 5, lbl1.Top);

        }

        private void txtSerial_TextChanged(object sender, EventArgs e)
        {
            this.lblError.Visible = false;
            txtSerial.BorderColorDark = System.Drawing.Color.FromArgb(150, 0, 0, 0);
            txtSerial.BorderColorLight = System.Drawing.Color.FromArgb(30, 0, 0, 0);
            txtSerial.BackColor = System.Drawing.SystemColors.Window;
            // The selection is saved because assigning Text moves the caret; if the assignment
            // raises TextChanged again, the nested call finds the text already upper-case and
            // stops.
            int start = txtSerial.SelectionStart;
            int len = txtSerial.SelectionLength;
            string text = txtSerial.Text.ToUpper();
            if (text != txtSerial.Text)
            {
                txtSerial.Text = text;
                txtSerial.SelectionStart = start;
                txtSerial.SelectionLength = len;

            }
            btnReady.Enabled = txtSerial.Text.Trim() != "";
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            // The buy button is moved before the notice panel is hidden, because hiding a panel
            // hides the controls inside it.
            MoveButtonTo(pnlEdit);
            pnlEdit.Visible = true;
            txtSerial.Focus();
            pnlNotify.Visible = false;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        private void btnReady_Click(object sender, EventArgs e)
        {
            ErrorEventArgs er = new ErrorEventArgs();
           
            // With no subscriber Cancel stays false, so any non-blank serial closes the dialog
            // with OK.
            OnReadyClick(er );
            if (!er.Cancel)
            {
                DialogResult = System.Windows.Forms.DialogResult.OK;
                Close();
            }
            else
            {
                this.lblError.Text = er.ErrorText;
                this.lblError.Visible=true;
                // Red border and yellow background mark the rejected serial; the next edit in
                // txtSerial_TextChanged restores the normal look.
                txtSerial.BorderColorDark = System.Drawing.Color.FromArgb(250, 255, 0, 0);
                txtSerial.BorderColorLight = System.Drawing.Color.FromArgb(50, 255, 0, 0);
                txtSerial.BackColor = System.Drawing.Color.LightYellow;
                
                txtSerial.Focus();
               
            }
        }
        public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
        public event ErrorEventHandler ReadyClick;

        protected virtual void OnReadyClick(ErrorEventArgs e)
        {
            if (ReadyClick != null)
            {
                ReadyClick(this, e);
            }
        }
        

        private void btnContinue_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        private void MoveButtonTo(System.Windows.Forms.Control parent)
        {
            if (btnBay.Parent != parent)
            {
                // Keeps the button at the same screen spot while changing its parent; with the
                // designer layout, the form point (28, 191) becomes (0, 107) inside either panel,
                // both of which sit at (28, 84).
                btnBay.Bounds = parent.RectangleToClient(btnBay.RectangleToScreen(btnBay.ClientRectangle));
                btnBay.Parent.Controls.Remove(btnBay);
                parent.Controls.Add(btnBay);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Serial is cleared once the dialog has closed, so callers have to read it in
            // ReadyClick or before closing.
            Serial = "";
            txtSerial.BorderColorDark = System.Drawing.Color.FromArgb(150, 0, 0, 0);
            txtSerial.BorderColorLight = System.Drawing.Color.FromArgb(30, 0, 0, 0);
            txtSerial.BackColor = System.Drawing.SystemColors.Window;
            this.lblError.Visible = false;
            pnlEdit.Visible = false;
            pnlNotify.Visible = true;
            MoveButtonTo(pnlNotify);
        }

    }
}
