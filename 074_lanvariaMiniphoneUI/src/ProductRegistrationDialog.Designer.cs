namespace lanvaria.Miniphone.UI
{
    partial class ProductRegistrationDialog
    {
        /// <summary>
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Обязательный метод для поддержки конструктора - не изменяйте
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlEdit = new lanvaria.Miniphone.UI.Controls.MPanel();
            this.lblError = new lanvaria.Miniphone.UI.Controls.MLabel();
            this.btnClose = new lanvaria.UI.Components.OButton();
            this.btnReady = new lanvaria.UI.Components.OButton();
            this.label1 = new lanvaria.Miniphone.UI.Controls.MLabel();
            this.txtSerial = new lanvaria.Miniphone.UI.Controls.SFRoundTextBox();
            this.btnBay = new lanvaria.UI.Components.OButton();
            this.pnlNotify = new lanvaria.Miniphone.UI.Controls.MPanel();
            this.lblRemain = new lanvaria.Miniphone.UI.Controls.MLabel();
            this.lbl3 = new lanvaria.Miniphone.UI.Controls.MLabel();
            this.lbl1 = new lanvaria.Miniphone.UI.Controls.MLabel();
            this.btnContinue = new lanvaria.UI.Components.OButton();
            this.btnEdit = new lanvaria.UI.Components.OButton();
            this.pnlEdit.SuspendLayout();
            this.pnlNotify.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlEdit
            // 
            this.pnlEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlEdit.BackColor = System.Drawing.Color.Transparent;
            this.pnlEdit.Controls.Add(this.lblError);
            this.pnlEdit.Controls.Add(this.btnClose);
            this.pnlEdit.Controls.Add(this.btnReady);
            this.pnlEdit.Controls.Add(this.label1);
            this.pnlEdit.Controls.Add(this.txtSerial);
            this.pnlEdit.Location = new System.Drawing.Point(28, 84);
            this.pnlEdit.Name = "pnlEdit";
            this.pnlEdit.Size = new System.Drawing.Size(464, 136);
            this.pnlEdit.TabIndex = 1000009;
            this.pnlEdit.Visible = false;
            // 
            // lblError
            // 
            this.lblError.BackColor = System.Drawing.Color.Transparent;
            this.lblError.Font = new System.Drawing.Font("Segoe UI", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblError.ForeColor = System.Drawing.Color.Red;
            this.lblError.Location = new System.Drawing.Point(-1, 54);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(63, 17);
            this.lblError.TabIndex = 1000014;
            this.lblError.Text = "Error text";
            this.lblError.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblError.Visible = false;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.BitmapAlign = lanvaria.UI.Components.EAlign.Left;
            this.btnClose.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(3)))), ((int)(((byte)(4)))), ((int)(((byte)(4)))));
            this.btnClose.ButtonRound = lanvaria.UI.Components.EButtonRound.All;
            this.btnClose.DrawBorder = ((lanvaria.UI.Components.EBorder)((((lanvaria.UI.Components.EBorder.Left | lanvaria.UI.Components.EBorder.Top)
            | lanvaria.UI.Components.EBorder.Right)
            | lanvaria.UI.Components.EBorder.Bottom)));
            this.btnClose.Focusable = true;
            this.btnClose.Font = new System.Drawing.Font("Segoe UI", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnClose.GradientMaxColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(225)))), ((int)(((byte)(229)))));
            this.btnClose.GradientMinColor = System.Drawing.Color.White;
            this.btnClose.Location = new System.Drawing.Point(369, 107);
            this.btnClose.Name = "btnClose";
            this.btnClose.OverlayMaxColor = System.Drawing.Color.FromArgb(((int)(((byte)(50)))), ((int)(((byte)(0)))), ((int)(((byte)(150)))), ((int)(((byte)(200)))));
            this.btnClose.OverlayMinColor = System.Drawing.Color.FromArgb(((int)(((byte)(50)))), ((int)(((byte)(220)))), ((int)(((byte)(240)))), ((int)(((byte)(255)))));
            this.btnClose.OverlayStyle = lanvaria.UI.Components.OButton.EOverlayStyle.Overlay;
            this.btnClose.Picture = null;
            this.btnClose.Radius = 3F;
            this.btnClose.Shadow = true;
            this.btnClose.ShadowOpacity = ((byte)(20));
            this.btnClose.Size = new System.Drawing.Size(95, 29);
            this.btnClose.TabIndex = 5;
            this.btnClose.Text = "Отмена";
            this.btnClose.TextRender = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnReady
            // 
            this.btnReady.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnReady.BitmapAlign = lanvaria.UI.Components.EAlign.Left;
            this.btnReady.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(3)))), ((int)(((byte)(4)))), ((int)(((byte)(4)))));
            this.btnReady.ButtonRound = lanvaria.UI.Components.EButtonRound.All;
            this.btnReady.DrawBorder = ((lanvaria.UI.Components.EBorder)((((lanvaria.UI.Components.EBorder.Left | lanvaria.UI.Components.EBorder.Top)
            | lanvaria.UI.Components.EBorder.Right)
            | lanvaria.UI.Components.EBorder.Bottom)));
            this.btnReady.Enabled = false;
            this.btnReady.Focusable = true;
            this.btnReady.Font = new System.Drawing.Font("Segoe UI", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnReady.GradientMaxColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(225)))), ((int)(((byte)(229)))));
            this.btnReady.GradientMinColor = System.Drawing.Color.White;
            this.btnReady.Location = new System.Drawing.Point(254, 107);
            this.btnReady.Name = "btnReady";
            this.btnReady.OverlayMaxColor = System.Drawing.Color.FromArgb(((int)(((byte)(50)))), ((int)(((byte)(0)))), ((int)(((byte)(150)))), ((int)(((byte)(200)))));
            this.btnReady.OverlayMinColor = System.Drawing.Color.FromArgb(((int)(((byte)(50)))), ((int)(((byte)(220)))), ((int)(((byte)(240)))), ((int)(((byte)(255)))));
            this.btnReady.OverlayStyle = lanvaria.UI.Components.OButton.EOverlayStyle.Overlay;
            this.btnReady.Picture = null;
            this.btnReady.Radius = 3F;
            this.btnReady.Shadow = true;
            this.btnReady.ShadowOpacity = ((byte)(20));
            this.btnReady.Size = new System.Drawing.Size(95, 29);
            this.btnReady.TabIndex = 4;
            this.btnReady.Text = "Готово";
            this.btnReady.TextRender = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            this.btnReady.Click += new System.EventHandler(this.btnReady_Click);
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label1.ForeColor = System.Drawing.Color.DimGray;
            this.label1.Location = new System.Drawing.Point(-1, -2);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(169, 17);
            this.label1.TabIndex = 1000013;
            this.label1.Text = "Серийный номер продукта";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtSerial
            // 
            this.txtSerial.AutoSize = false;
            this.txtSerial.BorderColorDark = System.Drawing.Color.FromArgb(((int)(((byte)(150)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.txtSerial.BorderColorLight = System.Drawing.Color.FromArgb(((int)(((byte)(30)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.txtSerial.BorderWidth = 0;
            this.txtSerial.Font = new System.Drawing.Font("Segoe UI", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.txtSerial.Location = new System.Drawing.Point(1, 20);
            this.txtSerial.Name = "txtSerial";
            this.txtSerial.SelectionLength = 0;
            this.txtSerial.SelectionStart = 0;
            this.txtSerial.Size = new System.Drawing.Size(463, 34);
            this.txtSerial.TabIndex = 1;
            // 
            // btnBay
            // 
            this.btnBay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnBay.BitmapAlign = lanvaria.UI.Components.EAlign.Left;
            this.btnBay.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(3)))), ((int)(((byte)(4)))), ((int)(((byte)(4)))));
            this.btnBay.ButtonRound = lanvaria.UI.Components.EButtonRound.All;
            this.btnBay.DrawBorder = ((lanvaria.UI.Components.EBorder)((((lanvaria.UI.Components.EBorder.Left | lanvaria.UI.Components.EBorder.Top)
            | lanvaria.UI.Components.EBorder.Right)
            | lanvaria.UI.Components.EBorder.Bottom)));
            this.btnBay.Focusable = true;
            this.btnBay.Font = new System.Drawing.Font("Segoe UI", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnBay.ForeColor = System.Drawing.Color.White;
            this.btnBay.GradientMaxColor = System.Drawing.Color.FromArgb(((int)(((byte)(101)))), ((int)(((byte)(148)))), ((int)(((byte)(61)))));
            this.btnBay.GradientMinColor = System.Drawing.Color.FromArgb(((int)(((byte)(183)))), ((int)(((byte)(218)))), ((int)(((byte)(124)))));
            this.btnBay.Location = new System.Drawing.Point(28, 191);
            this.btnBay.Name = "btnBay";
            this.btnBay.OverlayMaxColor = System.Drawing.Color.FromArgb(((int)(((byte)(50)))), ((int)(((byte)(0)))), ((int)(((byte)(200)))), ((int)(((byte)(0)))));
            this.btnBay.OverlayMinColor = System.Drawing.Color.FromArgb(((int)(((byte)(50)))), ((int)(((byte)(0)))), ((int)(((byte)(200)))), ((int)(((byte)(0)))));
            this.btnBay.OverlayStyle = lanvaria.UI.Components.OButton.EOverlayStyle.Overlay;
            this.btnBay.Picture = null;
            this.btnBay.Radius = 3F;
            this.btnBay.Shadow = true;
            this.btnBay.ShadowOpacity = ((byte)(20));
            this.btnBay.Size = new System.Drawing.Size(95, 29);
            this.btnBay.TabIndex = 2;
            this.btnBay.Text = "Купить";
            this.btnBay.TextRender = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            // 
            // pnlNotify
            // 
            this.pnlNotify.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlNotify.BackColor = System.Drawing.Color.Transparent;
            this.pnlNotify.Controls.Add(this.lblRemain);
            this.pnlNotify.Controls.Add(this.lbl3);
            this.pnlNotify.Controls.Add(this.lbl1);
            this.pnlNotify.Controls.Add(this.btnContinue);
            this.pnlNotify.Controls.Add(this.btnEdit);
            this.pnlNotify.Location = new System.Drawing.Point(28, 84);
            this.pnlNotify.Name = "pnlNotify";
            this.pnlNotify.Size = new System.Drawing.Size(464, 136);
            this.pnlNotify.TabIndex = 1000010;
            // 
            // lblRemain
            // 
            this.lblRemain.AutoSize = true;
            this.lblRemain.Font = new System.Drawing.Font("Segoe UI Semibold", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblRemain.ForeColor = System.Drawing.Color.Black;
            this.lblRemain.Location = new System.Drawing.Point(354, 10);
            this.lblRemain.Name = "lblRemain";
            this.lblRemain.Size = new System.Drawing.Size(63, 19);
            this.lblRemain.TabIndex = 11;
            this.lblRemain.Text = "14 дней.";
            this.lblRemain.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbl3
            // 
            this.lbl3.AutoSize = true;
            this.lbl3.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lbl3.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.lbl3.Location = new System.Drawing.Point(-1, 35);
            this.lbl3.Name = "lbl3";
            this.lbl3.Size = new System.Drawing.Size(469, 19);
            this.lbl3.TabIndex = 10;
            this.lbl3.Text = "Оцените возможность сосредоточиться на разговоре, а не на телефоне.";
            this.lbl3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbl1
            // 
            this.lbl1.AutoSize = true;
            this.lbl1.BackColor = System.Drawing.Color.Transparent;
            this.lbl1.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lbl1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.lbl1.Location = new System.Drawing.Point(-1, 10);
            this.lbl1.Name = "lbl1";
            this.lbl1.Size = new System.Drawing.Size(341, 19);
            this.lbl1.TabIndex = 9;
            this.lbl1.Text = "До завершения бесплатного демо-режима осталось";
            this.lbl1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnContinue
            // 
            this.btnContinue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnContinue.BitmapAlign = lanvaria.UI.Components.EAlign.Left;
            this.btnContinue.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(3)))), ((int)(((byte)(4)))), ((int)(((byte)(4)))));
            this.btnContinue.ButtonRound = lanvaria.UI.Components.EButtonRound.All;
            this.btnContinue.DrawBorder = ((lanvaria.UI.Components.EBorder)((((lanvaria.UI.Components.EBorder.Left | lanvaria.UI.Components.EBorder.Top)
            | lanvaria.UI.Components.EBorder.Right)
            | lanvaria.UI.Components.EBorder.Bottom)));
            this.btnContinue.Focusable = true;
            this.btnContinue.Font = new System.Drawing.Font("Segoe UI", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnContinue.GradientMaxColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(225)))), ((int)(((byte)(229)))));
            this.btnContinue.GradientMinColor = System.Drawing.Color.White;
            this.btnContinue.Location = new System.Drawing.Point(284, 107);
            this.btnContinue.Name = "btnContinue";
            this.btnContinue.OverlayMaxColor = System.Drawing.Color.FromArgb(((int)(((byte)(50)))), ((int)(((byte)(0)))), ((int)(((byte)(150)))), ((int)(((byte)(200)))));
            this.btnContinue.OverlayMinColor = System.Drawing.Color.FromArgb(((int)(((byte)(50)))), ((int)(((byte)(220)))), ((int)(((byte)(240)))), ((int)(((byte)(255)))));
            this.btnContinue.OverlayStyle = lanvaria.UI.Components.OButton.EOverlayStyle.Overlay;
            this.btnContinue.Picture = null;
            this.btnContinue.Radius = 3F;
            this.btnContinue.Shadow = true;
            this.btnContinue.ShadowOpacity = ((byte)(20));
            this.btnContinue.Size = new System.Drawing.Size(180, 29);
            this.btnContinue.TabIndex = 6;
            this.btnContinue.Text = "Продолжить демо-режим";
            this.btnContinue.TextRender = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            this.btnContinue.Click += new System.EventHandler(this.btnContinue_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnEdit.BitmapAlign = lanvaria.UI.Components.EAlign.Left;
            this.btnEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(3)))), ((int)(((byte)(4)))), ((int)(((byte)(4)))));
            this.btnEdit.ButtonRound = lanvaria.UI.Components.EButtonRound.All;
            this.btnEdit.DrawBorder = ((lanvaria.UI.Components.EBorder)((((lanvaria.UI.Components.EBorder.Left | lanvaria.UI.Components.EBorder.Top)
            | lanvaria.UI.Components.EBorder.Right)
            | lanvaria.UI.Components.EBorder.Bottom)));
            this.btnEdit.Focusable = true;
            this.btnEdit.Font = new System.Drawing.Font("Segoe UI", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnEdit.GradientMaxColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(225)))), ((int)(((byte)(229)))));
            this.btnEdit.GradientMinColor = System.Drawing.Color.White;
            this.btnEdit.Location = new System.Drawing.Point(115, 107);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.OverlayMaxColor = System.Drawing.Color.FromArgb(((int)(((byte)(50)))), ((int)(((byte)(0)))), ((int)(((byte)(150)))), ((int)(((byte)(200)))));
            this.btnEdit.OverlayMinColor = System.Drawing.Color.FromArgb(((int)(((byte)(50)))), ((int)(((byte)(220)))), ((int)(((byte)(240)))), ((int)(((byte)(255)))));
            this.btnEdit.OverlayStyle = lanvaria.UI.Components.OButton.EOverlayStyle.Overlay;
            this.btnEdit.Picture = null;
            this.btnEdit.Radius = 3F;
            this.btnEdit.Shadow = true;
            this.btnEdit.ShadowOpacity = ((byte)(20));
            this.btnEdit.Size = new System.Drawing.Size(95, 29);
            this.btnEdit.TabIndex = 3;
            this.btnEdit.Text = "Ввести код";
            this.btnEdit.TextRender = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // ProductRegistrationDialog
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(520, 240);
            this.ControlButtons = false;
            this.Controls.Add(this.btnBay);
            this.Controls.Add(this.pnlNotify);
            this.Controls.Add(this.pnlEdit);
            this.Name = "ProductRegistrationDialog";
            this.Text = "ProductRegistrationDialog";
            this.Controls.SetChildIndex(this.pnlEdit, 0);
            this.Controls.SetChildIndex(this.pnlNotify, 0);
            this.Controls.SetChildIndex(this.btnBay, 0);
            this.pnlEdit.ResumeLayout(false);
            this.pnlNotify.ResumeLayout(false);
            this.pnlNotify.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private Controls.MPanel pnlEdit;
        private Controls.MLabel label1;
        private Controls.SFRoundTextBox txtSerial;
        private lanvaria.UI.Components.OButton btnBay;
        private lanvaria.UI.Components.OButton btnClose;
        private lanvaria.UI.Components.OButton btnReady;
        private Controls.MPanel pnlNotify;
        private lanvaria.UI.Components.OButton btnContinue;
        private lanvaria.UI.Components.OButton btnEdit;
        private Controls.MLabel lbl1;
        private Controls.MLabel lblRemain;
        private Controls.MLabel lbl3;
        private Controls.MLabel lblError;
    }
}
