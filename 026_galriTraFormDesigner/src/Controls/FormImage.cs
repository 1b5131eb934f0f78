/*
 * Displays a picture in a form, inside a PictureBox that sits on the base class panel. The picture
 * is loaded from a file under the running script's local directory or from a stream, and each load
 * records the bitmap's pixel width and height. DataSync copies the size limits and image source
 * from the bound DataImage into the control. SizeType then uses the stored real width and height
 * to choose how the PictureBox is sized. While the file name is "Default", the Paint handler draws
 * a cached striped placeholder with a centered resource icon, and rebuilds it only after the
 * control's size changes.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;
using galriTra.Controls;
using galriTra;
using galriTra.Controls.FormObjectInspector;

namespace galriTra.FormDesigner.Controls
{
    public class FormImage : AbstractFormUICompositControl, IFormUIControl, galriTra.Controls.FormObjectInspector.IForm
    {
        /// <summary>
        /// Location that the constructors use when no location is given.
        /// </summary>
        public static readonly Point m_set_StartLocation = new Point(1, 1);

        // Устанавливаемая высота для контрола 
        private int m_nSizeHeight;
        // Устанавливаемая высота для контрола 
        public int SizeHeight
        {
            get { return m_nSizeHeight; }
            set
            {
                // Applied straight to the PictureBox; SizeType cases 3 and 5 read it back as the
                // fixed height.
                m_nSizeHeight = value;
                this.m_Control.Height = value;
            }
        }

        // реальные высота и ширина для контрола
        public const int m_set_nDefaultrealWidth = 100;
        public const int m_set_nDefaultrealHeight = 100;

        /// <summary>
        /// Pixel size of the last loaded bitmap, used as the aspect ratio by SizeType 2, 3 and 4
        /// and by Resize; it stays 100x100, a 1:1 ratio, until a picture loads.
        /// </summary>
        private int m_nRealHeight = m_set_nDefaultrealHeight;
        private int m_nRealWidth = m_set_nDefaultrealWidth;

        /// <summary>
        /// Set by Control_SizeChanged and cleared once Control_Paint has rebuilt BmpMain.
        /// </summary>
        private bool m_bNeedRedraw = true;

        private bool m_bLockDefaultPainting = false;     // отключает двойное отображение PictureBox-а (внешняя рамка)
        /// <summary>
        /// Write-only; true makes Control_Paint skip the placeholder even in the "Default" state.
        /// </summary>
        public bool LockDefaultPainting
        {
            set { this.m_bLockDefaultPainting = value; }
        }

        private string m_sFileName;      // имя файла картинки
        public String FileName
        {
            get { return m_sFileName; }
            set
            {
                m_sFileName = value;
                // "Default" means no picture: the name is stored so Control_Paint draws the
                // placeholder, and no file is read.
                if (m_sFileName == "Default")
                {
                    return;
                }

                try
                {
                    if (m_sFileName != null
                        && m_sFileName != String.Empty)
                    {
                        string sPath = String.Empty;
                        // Without an attached script the name is only stored and no file is read.
                        if (null != Executer.Form.Script)
                        {
                            // For a name "a.png" the path is LocalDirectory\_StaticImage\a.png.
                            sPath = Path.Combine(((CScript)Executer.Form.Script).LocalDirectory, "_StaticImage", m_sFileName);
                            Bitmap bmpPicture = new Bitmap(sPath);
                            this.m_nRealHeight = bmpPicture.Height;
                            this.m_nRealWidth = bmpPicture.Width;
                            (this.m_Control as PictureBox).Image = bmpPicture;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Load errors such as a missing file are logged and not rethrown, so the real
                    // sizes keep their previous values.
                    ClientStatic.Log("_Designer", ex);
                }
            }
        }
        public Stream ImageStream
        { 
            set 
            {
                try
                {
                    // Updates the real size and the image the same way FileName does, but leaves
                    // m_sFileName unchanged, so the placeholder logic still follows the file name.
                    Bitmap bmpPicture = new Bitmap(value);
                    this.m_nRealHeight = bmpPicture.Height;
                    this.m_nRealWidth = bmpPicture.Width;
                    (this.m_Control as PictureBox).Image = bmpPicture;
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("_Designer", ex);
                }
            }
        }

        /// <summary>
        /// тип устанвки размера внутренних контрол
        /// </summary>
        public override int SizeType
        {
            set
            {
                m_nSizeType = value;
                // Only codes 1 to 5 change the control; any other value is only stored.
                switch (m_nSizeType)
                {
                    // Code 1 lets the PictureBox size itself to the picture; in the "Default"
                    // state it is first reset to 100x100.
                    case 1:
                        {
                            if (FileName == "Default")
                            {
                                m_Control.Width = m_set_nDefaultrealWidth;
                                m_Control.Height = m_set_nDefaultrealHeight;
                            }
                            (this.m_Control as PictureBox).SizeMode = PictureBoxSizeMode.AutoSize;
                            break;
                        }
                    // Code 5 uses both fixed sizes and stretches the picture into them, so the
                    // aspect ratio is not kept.
                    case 5:
                        {
                            (this.m_Control as PictureBox).SizeMode = PictureBoxSizeMode.StretchImage;
                            m_Control.Height = SizeHeight;
                            m_Control.Width = SizeWidth;
                            break;
                        }
                    // Code 3 fixes the height and derives the width from the aspect ratio: real
                    // 200x100 with SizeHeight 50 gives a width of 200*50/100 = 100, truncated by
                    // integer division.
                    case 3:
                        {
                            (this.m_Control as PictureBox).SizeMode = PictureBoxSizeMode.StretchImage;
                            m_Control.Height = SizeHeight;
                            m_Control.Width = m_nRealWidth * SizeHeight / m_nRealHeight;
                            break;
                        }
                    // Code 4 fixes the width: real 300x150 with SizeWidth 120 gives a height of
                    // 150*120/300 = 60.
                    case 4:
                        {
                            (this.m_Control as PictureBox).SizeMode = PictureBoxSizeMode.StretchImage;
                            m_Control.Width = SizeWidth;
                            m_Control.Height = m_nRealHeight * SizeWidth / m_nRealWidth;
                            break;
                        }
                    // Code 2 leaves the width to the base class and derives the height from it;
                    // Resize repeats this after every layout pass.
                    case 2:
                        {
                            (this.m_Control as PictureBox).SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
                            SetSizeTypeNoFixed();
                            m_Control.Height = m_nRealHeight * m_Control.Width / m_nRealWidth;
                            break;
                        }
                }
            }
            get { return m_nSizeType; }
        } 

        //Конструкторы объекта
        public FormImage(FormCell Parent, lanvaria.Service.ScriptLogicSpace.Talk.Common.IDataObject Data)
            : base(Parent, FormImage.m_set_StartLocation, string.Empty)
        {
            // Init has to run first, because it creates m_Control, which the setters used by data
            // binding write to.
            Init();

            // Wraps an existing data object: it is not added to the parent's item collection, and
            // DataSync is not called here.
            this.Data = Data;
            InitAfter_Data();

            // The caption is not used, so the label is emptied and sent behind, and the stored
            // subscription text is cleared.
            this.HasSubscription = false;
            if (null != m_LabelSubscription)
            {
                m_LabelSubscription.Text = string.Empty;
                m_LabelSubscription.SendToBack();
            }
            if (null !=
                    ((DataImage)this.Data).Subscription)
            {
                ((DataImage)this.Data).Subscription.Value = string.Empty;
            }
            if (null != m_Check)
            {
                this.m_Check.Visible = false;
            }
        }

        public FormImage(FormCell Parent, Point Location)
            : base(Parent, Location, "#Поле ввода")
        {
            Init();

            // A new DataImage is created and registered in the parent's item collection, so this
            // constructor creates a new item, unlike the one above.
            this.Data = new DataImage(Parent.Data, DefaultText);
            Parent.Data.ItemCollection.Add(this.Data);
            InitAfter();

            this.HasSubscription = false;
            if (null != m_LabelSubscription)
            {
                m_LabelSubscription.Text = string.Empty;
                m_LabelSubscription.SendToBack();
            }
            if (null != m_Check)
            {
                this.m_Check.Visible = false;
            }
            // Pulls the default sizes and source; it throws InvalidPropertyValueException if
            // either size is below 50.
            DataSync();
        }

        public FormImage(FormCell Parent)
            : this(Parent, FormImage.m_set_StartLocation) { }
        
        private void Init() 
        {
            m_Type = lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines.EFormObject.FormImage;

            PictureBox PB = new PictureBox();
            m_Control = PB;
            // The PictureBox is placed on the base panel, so the panel's layout positions it.
            PB.Parent = this.Panel;

            PB.Width = m_set_nDefaultrealWidth;
            PB.Height = m_set_nDefaultrealHeight;
            PB.SizeMode = PictureBoxSizeMode.AutoSize;

            // Starts in the placeholder state before any data is bound.
            FileName = "Default";

            #region define size
            // Enforces the base minimum width before recording it in m_nWidth.
            if (m_Control.Width < m_set_MinWidth)
            {
                m_Control.Width = m_set_MinWidth;
            }
            m_nWidth = m_Control.Width;
            #endregion

            // In the designer, mouse moves over the picture are passed to the panel handler, so
            // the panel's mouse-move logic also runs while the pointer is over the picture.
            if (this.Executer is Designer)
            {
                m_Control.MouseMove += new MouseEventHandler(this.PBox_MouseMove);
            }
            m_Control.Paint += new PaintEventHandler(Control_Paint);
            m_Control.SizeChanged += new EventHandler(Control_SizeChanged);
        }

        /// <summary>
        /// Empty on purpose for this control: colour updates change nothing here.
        /// </summary>
        protected override void UpdateColors()
        {
        }

        protected override void SetInnerControlBackColor(Control ctrl,Color color)
        {
            // The PictureBox keeps its own background, and every other inner control takes the
            // base colouring.
            if (ctrl is PictureBox)
            {
                return;
            }
            else
            {
                base.SetInnerControlBackColor(ctrl, color);
            }
        }

        public override void UpdateSize(IFormControl sender)
        {
            base.UpdateSize(sender);
        }

        public override void UpdateLayout()
        {
            base.UpdateLayout();
        }

        public override void Resize()
        {
            base.Resize();

            // The base resize may change the width, so in mode 2 the height is recomputed from the
            // aspect ratio afterwards.
            if (this.m_nSizeType == 2)
            {
                m_Control.Height = m_nRealHeight * m_Control.Width / m_nRealWidth;
            }

            // Repositions the control with the new size and then updates the layout.
            base.SetControl(LeftInterval);
            UpdateSize(null);
        }

        public override void UserPaintPanel_MouseDown(object sender, MouseEventArgs e)
        {
            base.UserPaintPanel_MouseDown(sender, e);
        }

        private void PBox_MouseMove(object sender, MouseEventArgs e)
        {
            base.m_Panel_MouseMove(sender, e);
        }

        public override void DataSync()
        {
            DataImage D = this.Data as DataImage;
            // Values below 50 are rejected with a localized message. The width is assigned before
            // the height is checked, so a bad height leaves the new width in place.
            if (D.SizeWidth < 50)
            {
                String sMessageWidth = "Недопустимая ширина для картинки";
                sMessageWidth = Lang.Get("cli.modules.admin.scripts.formdesigner.notify.imagewidthincorrect", sMessageWidth);
                throw new InvalidPropertyValueException(sMessageWidth);
            }
            this.SizeWidth = D.SizeWidth;

            if (D.SizeHeight < 50)
            {
                String sMessageHeight = "Недопустимая высота для картинки";
                sMessageHeight = Lang.Get("cli.modules.admin.scripts.formdesigner.notify.imageheightincorrect", sMessageHeight);
                throw new InvalidPropertyValueException(sMessageHeight);
            }
            this.SizeHeight = D.SizeHeight;

            // Only a file-name source with a non-empty name loads a picture, and the file is read
            // again only when the name changes.
            if (D.ImageSource.DataType == EImageDataType.FileName && D.ImageSource.FileName != string.Empty)
            {
                if (this.FileName != D.ImageSource.FileName)
                {
                    this.FileName = D.ImageSource.FileName;
                }
            }
            else
            {
                // Any other source type, or an empty name, goes back to the placeholder.
                this.FileName = "Default";
            }

            base.DataSync();
        }

        /// <summary>
        /// отрисовка линий на пикчере(вместо стандартной отрисовки)
        /// </summary>
        private void DrawLines(int nMode, Graphics G, Size ParentSize, int nLineWidth)
        {
            // Mode 1 draws the even bands and mode 2 the odd bands, so two calls fill the area
            // with alternating stripes. With a width of 6, mode 1 lines are centered at y = 3, 15,
            // 27… and mode 2 lines at y = 9, 21, 33….
            Pen P = null;
            if (nMode == 1)
            {
                P = new Pen(Color.FromArgb(244, 244, 244), nLineWidth);
            }
            else if (nMode == 2)
            {
                P = new Pen(Color.FromArgb(248, 248, 248), nLineWidth);
            }
            P.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

            // Height/width+1 bands are enough to cover the last partial stripe.
            for (int i = 0; i < ParentSize.Height / nLineWidth + 1; i = i + 2)
            {
                if (nMode == 1)
                {
                    G.DrawLine(P, new PointF(0, i * nLineWidth + nLineWidth / 2), new PointF(ParentSize.Width, i * nLineWidth + nLineWidth / 2));
                }
                else if (nMode == 2)
                {
                    G.DrawLine(P, new PointF(0, (i + 1) * nLineWidth + nLineWidth / 2), new PointF(ParentSize.Width, (i + 1) * nLineWidth + nLineWidth / 2));
                }
            }
            P.Dispose();
        }

        /// <summary>
        /// CenterBitmap is fetched from resources once and reused; BmpMain caches the rendered
        /// placeholder for the current size.
        /// </summary>
        Bitmap CenterBitmap = null;
        Bitmap BmpMain = null;
        private void Control_Paint(object sender, PaintEventArgs e)
        {
            // Nothing is drawn here once a real picture is named or painting is locked, so the
            // PictureBox paints the image normally.
            if (this.m_sFileName != "Default" || this.m_bLockDefaultPainting)
            {
                return;
            }

            PictureBox PB = sender as PictureBox;      
            // The placeholder is rebuilt only after a size change; other repaints reuse BmpMain.
            if (m_bNeedRedraw)
            {
                if (BmpMain != null)
                {
                    BmpMain.Dispose();
                }
                BmpMain = new Bitmap(PB.ClientRectangle.Width, PB.ClientRectangle.Height);
                using (Graphics G = Graphics.FromImage(BmpMain))
                {
                    try
                    {
                        int nLineWidth = 6;
                        DrawLines(1, G, BmpMain.Size, nLineWidth);
                        DrawLines(2, G, BmpMain.Size, nLineWidth);
                        //Центрирование картинкина экране
                        if (CenterBitmap == null)
                        {
                            CenterBitmap = XmlResource.GetImageByName("FORM_imageempty");
                        }
                        int real_W = 0;
                        int real_H = 0;
                        lock (CenterBitmap)
                        {
                            real_H = CenterBitmap.Height;
                            real_W = CenterBitmap.Width;
                        }
                        try
                        {
                            // The icon is offset from the center by half its size, and set to 0 on
                            // any axis where the control is too small.
                            Point CenterP = new Point(BmpMain.Width / 2, BmpMain.Height / 2);
                            Point DefP = new Point(CenterP.X > CenterBitmap.Width / 2 - 1 ? CenterP.X - real_H / 2 - 1 : 0,
                                                                CenterP.Y > CenterBitmap.Height / 2 - 2 ? CenterP.Y - real_W / 2 - 2 : 0);
                            Rectangle Reccc = new Rectangle(DefP, new Size(real_W, real_H));

                            // Errors while drawing the icon are ignored, so the stripes still
                            // show.
                            CGraphic.DrawResourceImage(G, CenterBitmap, Reccc);
                        }
                        catch
                        {
                        }
                    }
                    catch (Exception ex)
                    {
                        ClientStatic.Log("_Designer", ex);
                    }
                }//using

                // Cleared even if drawing failed, so a failed render is not retried until the next
                // size change.
                m_bNeedRedraw = false;
            }

            Bitmap BMPP = BmpMain;
            // The cached bitmap is drawn scaled to the client rectangle.
            e.Graphics.DrawImage(BMPP, PB.ClientRectangle, 0, 0, BmpMain.Width, BmpMain.Height, GraphicsUnit.Pixel);
        }

        public override void Dispose()
        {
            // The shared resource icon is only dereferenced, not disposed; the placeholder bitmap
            // that this control owns is disposed.
            CenterBitmap = null;
            if (BmpMain != null)
            {
                BmpMain.Dispose();
                BmpMain = null;
            }
            base.Dispose();
        }

        private void Control_SizeChanged(object sender, EventArgs e)
        {
            // Marks the placeholder as stale so the next Paint rebuilds it at the new size.
            m_bNeedRedraw = true;
        }
    }
}
