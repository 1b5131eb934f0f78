/*
 * Puts a web-page element on a designer form. When the data constructor runs under a Runner, the
 * element hosts a live page made by BrowserPage.CreateControl and sized from the DataBrowser
 * model. In every other case it shows a PictureBox placeholder painted with white stripes and a
 * centered picture. DataSync copies width, height and address from the model, rejecting sizes
 * below 300 by 150, and the Url setter forwards address changes to the live page. The placeholder
 * image is cached in BmpMain and rebuilt only after a size change, and Dispose releases the page
 * before the base control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;
using lanvaria.Service.ScriptLogicSpace.Talk.Common;
using lanvaria.Objects;

using System.Threading;

using galriTra.Controls;
using galriTra.FormDesigner.DataElements;
using galriTra.Controls.FormObjectInspector;
using galriTra.Browser;

using IDataObject = lanvaria.Service.ScriptLogicSpace.Talk.Common.IDataObject;

namespace galriTra.FormDesigner.Controls
{

	//класс браузер
	public class FormBrowser : AbstractFormUICompositControl, IDisposable
	{
		//типы браузера
		private const int m_set_nBrowserAx = 1;
		private const int m_set_nBrowserNet = 2;
		private const int m_set_nBrowserCef = 4;
		//режимы размера
		private const int m_set_nSizeMultiple = 1;
		private const int m_set_nSizeMultipleByWidth = 2;

		private int m_nRealHeight = m_set_nDefaultrealHeight;
		private int m_nRealWidth = m_set_nDefaultrealWidth;
		/// <summary>
		/// Height last given to SizeHeight, mirrored onto m_Control.Height.
		/// </summary>
		private int m_nSizeHeight;
		/// <summary>
		/// Starts true so the first paint builds BmpMain; Control_SizeChanged sets it again and
		/// Control_Paint clears it after each rebuild.
		/// </summary>
		private bool m_bNeedRedraw = true;
		
		private IBrowserPage m_browserPage;
		/// <summary>
		/// Loaded once on first paint and kept for the life of the element.
		/// </summary>
		private Bitmap CenterBitmap;//картинка пустого
		private Bitmap BmpMain;
		/// <summary>
		/// Starts as about:blank, so a first null or empty Url does not navigate.
		/// </summary>
		private string m_sUrl = "about:blank";
		/// <summary>
		/// Must name the engine of the live page, because StartBrowser and DisposeBrowser both cast
		/// m_browserPage by this code.
		/// </summary>
		private int m_nBrowserType = m_set_nBrowserCef;
		//размеры браузера по умолчанию
		public const int m_set_nDefaultrealWidth = 300;
		public const int m_set_nDefaultrealHeight = 150;


		//конструктор для загрузки данных.
		public FormBrowser(FormCell Parent, IDataObject Data) : base(Parent, m_set_StartLocation, "") 
		{
			// Only a Runner gets a live browser; the designer and any other executer see the
			// painted placeholder.
			if (Executer is Runner)
				this.StartBrowser(Data as DataBrowser);
			else
				Init();

			//загружаем данные
			this.Data = Data;
			InitAfter_Data();

			// The element has no subscription caption: the label is blanked and pushed behind, and
			// the check box is hidden.
			HasSubscription = false;
			if (m_LabelSubscription != null) {
				m_LabelSubscription.Text = String.Empty;
				m_LabelSubscription.SendToBack();
			}
			if (m_Check != null)
				m_Check.Visible = false;

		}
		
		//конструктор элемента со стандартными параметрами
		public FormBrowser(FormCell  Parent, Point Location) : base(Parent, Location, "#Поле ввода")
		{
			Init();


			// A new element gets its own DataBrowser model, registered with the parent cell's item
			// collection before DataSync validates and applies it.
			Data = new DataBrowser(Parent.Data,this.DefaultText);
			Parent.Data.ItemCollection.Add(Data);
			InitAfter();
			HasSubscription = false;
			if (m_LabelSubscription != null) {
				m_LabelSubscription.Text = String.Empty;
				m_LabelSubscription.SendToBack();
			}
			if (m_Check != null)
				m_Check.Visible = false;
			

			this.DataSync();
		}
		
		//конструктор элемента со стандартными параметрами 
		public FormBrowser(FormCell  Parent) : this(Parent,m_set_StartLocation)
		{
		}

		//параметры по умолчанию
		void Init()
		{
			m_Type = EFormObject.Browser;
			
			// The configured engine is recorded even for the placeholder, so BrowserType reports
			// it.
			this.m_nBrowserType = ClientStatic.GetBrowserType();
			
			PictureBox pictureBox = new PictureBox();
			this.m_Control = pictureBox;
			m_Control.Parent = this.Panel;
			
			pictureBox.Width = m_set_nDefaultrealWidth;
			pictureBox.Height = m_set_nDefaultrealHeight;
			pictureBox.SizeMode = PictureBoxSizeMode.AutoSize;

			//размер элемента
			if (m_Control.Width < m_set_MinWidth)
				m_Control.Width = m_set_MinWidth;
			// m_nWidth mirrors the control width after the minimum-width clamp.
			m_nWidth = m_Control.Width;
			//обработчики мыши
			if (Executer is Designer)
				m_Control.MouseMove += new MouseEventHandler(browser_MouseMove);

			// Paint copies the cached BmpMain; SizeChanged only marks it stale.
			m_Control.Paint += new PaintEventHandler(Control_Paint);
			m_Control.SizeChanged += new EventHandler(Control_SizeChanged);
			
		}


		void StartBrowser(DataBrowser Data)
		{
			// The page is made by the configured engine, so the cast below follows it too.
			this.m_nBrowserType = ClientStatic.GetBrowserType();
			this.m_browserPage = BrowserPage.CreateControl();

			Control ctrl;
			// The Cef page, also used for unknown codes, is sized from the model before it is
			// parented; every engine is then sized again through m_Control.
			switch(m_nBrowserType)
			{
				case m_set_nBrowserAx:
					ctrl = (BrowserPageAx)m_browserPage;
					break;
				case m_set_nBrowserNet:
					ctrl = (BrowserPageNET)m_browserPage;
					break;
				case m_set_nBrowserCef:
				default:
					ctrl = (BrowserPageCef)m_browserPage;
					(ctrl as BrowserPageCef).Width = Data.SizeWidth;
					(ctrl as BrowserPageCef).Height = Data.SizeHeight;
					break;
			}
			this.m_Control = ctrl;
			m_Control.Parent = this.Panel;
			m_Control.Width = Data.SizeWidth;
			m_Control.Height = Data.SizeHeight;
			m_Control.Refresh();
			m_nWidth = m_Control.Width;
		}
		
		void DisposeBrowser()
		{
			// Returns at once when no live page exists, which covers the placeholder and a
			// repeated call.
			if(m_browserPage == null)
				return;

			switch(m_nBrowserType)
			{
				case m_set_nBrowserAx:
				{
					BrowserPageAx ctrl = (BrowserPageAx)m_browserPage;
					ctrl.Dispose();
					break;
				}
				case m_set_nBrowserNet:
				{
					BrowserPageNET ctrl = (BrowserPageNET)m_browserPage;
					ctrl.Dispose();
					break;
				}
				case m_set_nBrowserCef:
				default:
				{
					BrowserPageCef ctrl = (BrowserPageCef)m_browserPage;
					ctrl.Dispose();
					break;
				}
			}
			// Clearing the reference makes later calls return early and keeps Url from navigating
			// a released page.
			m_browserPage = null;
		}

		//обновить цвета со слоя
		protected override void UpdateColors()
		{
		}

		protected override void SetInnerControlBackColor(Control ctrl, Color color)
		{
			// Background changes from the base class are ignored for the placeholder PictureBox;
			// other inner controls get them as usual.
			if (ctrl is PictureBox)
				return;
			base.SetInnerControlBackColor(ctrl, color);
		}

		
		public override void UpdateSize(IFormControl sender)
		{
			base.UpdateSize(sender);
		}

		public override void UpdateLayout()
		{
			base.UpdateLayout();
		}

		//переопределим размер
		public override void Resize()
		{
			// After the base resize, the inner control is repositioned at LeftInterval and the
			// size is recomputed with no sender.
			base.Resize();
			SetControl(this.LeftInterval);
			UpdateSize(null);

		}

		//обработчик двойного щелчка мыши для переименования
		public override void UserPaintPanel_MouseDown(object sender, MouseEventArgs e)
		{
			
			base.UserPaintPanel_MouseDown(sender, e);
		}

		//перемещение мышки для браузера
		void browser_MouseMove(object sender, MouseEventArgs e)
		{

			m_Panel_MouseMove(sender, e);
		}


		//синхронизация объекта
		public override void DataSync()
		{
			//применяем заголовок и подписку
			base.DataSync();
            // The base sync runs first. Width is checked and applied before height, so a bad
            // height throws after the width has already changed. The limits equal the default 300
            // by 150: a width of 299 throws, 300 passes.
            DataBrowser t_Data = this.Data as DataBrowser;
            if (t_Data.SizeWidth < m_set_nDefaultrealWidth)
            {
                String Error = "Недопустимая ширина для браузера";
                Error = Lang.Get("cli.modules.admin.scripts.formdesigner.notify.browserwidthincorrect", Error);
                throw new InvalidPropertyValueException(Error);
            }
            this.SizeWidth = t_Data.SizeWidth;
            if (t_Data.SizeHeight < m_set_nDefaultrealHeight)
            {
                String Error = "Недопустимая высота для браузера";
                Error = Lang.Get("cli.modules.admin.scripts.formdesigner.notify.browserheightincorrect", Error);
                throw new InvalidPropertyValueException(Error);
            }
            this.SizeHeight = t_Data.SizeHeight;
            // The stored Url argument is resolved to a string, and the Url setter then decides
            // whether to navigate.
            Url = GetArgumentStringByTypeForLayout(t_Data.Url);
		}

		
		//координаты группы контролов по умолчанию.
		public static readonly Point m_set_StartLocation = new Point(1, 1);

		//нарисовать полосы фона. 
		private void DrawLines(int nMode, Graphics G, Size ParentSize, int nLineWidth)
		{
			// Draws white lines nLineWidth thick on every other band: mode 1 on even bands, mode 2
			// on odd ones. With width 6 and height 150 the loop runs i = 0, 2, ..., 24, so mode 1
			// centers lines at y = 3, 15, ..., 147 and mode 2 at y = 9, 21, ..., 153. Other modes
			// draw nothing.
			Pen p = new Pen(Color.FromArgb(255,255,255), nLineWidth);
			p.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

			for (int i = 0; i < ParentSize.Height / nLineWidth + 1; i += 2)
			{
				if (nMode == 1) 
				{
					G.DrawLine(p, 
						new PointF(0, i * nLineWidth + nLineWidth / 2),
						new PointF(ParentSize.Width, i * nLineWidth + nLineWidth / 2));
				}
				else if (nMode == 2)
				{
					G.DrawLine(p,
						new PointF(0, (i+1) * nLineWidth + nLineWidth / 2),
						new PointF(ParentSize.Width, (i + 1) * nLineWidth + nLineWidth / 2));
				}

			}
			p.Dispose();
		}

		//отрисовка контрола
		private void Control_Paint(object sender, PaintEventArgs e)
		{
			if (sender == null) return;

			PictureBox t_Box = sender as PictureBox;
			
			// The striped image is rebuilt only on the first paint and after each size change;
			// other paints just copy BmpMain.
			if (m_bNeedRedraw) 
			{
				if (BmpMain != null) 
					BmpMain.Dispose();
				BmpMain = new Bitmap(t_Box.ClientRectangle.Width, t_Box.ClientRectangle.Height);
				//подключаем полотно
				Graphics t_g = Graphics.FromImage(BmpMain);

				try 
				{
					//ширина
					int nLineWidth = 6;
					DrawLines(1, t_g, BmpMain.Size, nLineWidth);
					// Together the two passes cover every 6-pixel band.
					DrawLines(2, t_g, BmpMain.Size, nLineWidth);
					//картинка пустого браузера
					if (CenterBitmap == null)
						CenterBitmap = XmlResource.GetImageByName("FORM_browserempty");
					int nImageWidth = 0;
					int nImageHeight = 0;

					// The picture's size is read under a Monitor lock on the bitmap object itself;
					// lockTaken makes Exit run only if Enter succeeded.
					bool lockTaken = false;
					try
					{
						 Monitor.Enter(CenterBitmap, ref lockTaken);
						 nImageHeight = CenterBitmap.Height;
						 nImageWidth = CenterBitmap.Width;
					}
					finally
					{
						if (lockTaken)
							Monitor.Exit(CenterBitmap);
					}
					//рисуем картинку
					try
					{
                       

						// Centers the picture, shifted 1 pixel left and 2 up; an axis falls back
						// to 0 when the canvas half is not larger than the picture half less that
						// shift. For a 300 by 150 canvas and a 64 by 64 picture: center (150, 75),
						// origin (150-32-1, 75-32-2) = (117, 41).
						Point cpt_prev = new Point(BmpMain.Width / 2, BmpMain.Height / 2);
						Point pt = new Point(
							(cpt_prev.X > (CenterBitmap.Width / 2 - 1))? cpt_prev.X - nImageWidth/2 - 1: 0,
							(cpt_prev.Y > (CenterBitmap.Height / 2 - 2))? cpt_prev.Y - nImageHeight/2 - 2: 0);
						Rectangle r = new Rectangle(pt, new Size(nImageWidth, nImageHeight));
						CGraphic.DrawResourceImage(t_g, CenterBitmap, r);
					}
					catch
					{
					}

				}
				catch (Exception Ex)
				{

					// Other errors while building the image are logged; the flag is still cleared
					// below, so a failing build is not retried on every paint.
					ClientStatic.Log("_Designer", Ex);


				}

				finally
				{
		
					t_g.Dispose();
				}
				
				m_bNeedRedraw = false;

			}
			e.Graphics.DrawImage(BmpMain, t_Box.ClientRectangle, 0, 0, BmpMain.Width, BmpMain.Height, GraphicsUnit.Pixel);



		}
		
		public int SizeHeight
		{
			set 
			{ 
				m_nSizeHeight = value;
				this.m_Control.Height = value;
				
			}
			get { return m_nSizeHeight; }
		}
		
		
		public string Url
		{
			set 
			{ 
				// Null or empty compares as about:blank, but the value stored is the one given;
				// the page navigates only when the address changes and a live page exists.
				string temp = string.IsNullOrEmpty(value)?"about:blank":value;	
				bool empty = m_sUrl != temp;
				if (empty)
				{
					this.m_sUrl = value;
					
					if(m_browserPage!=null)
						m_browserPage.Navigate(m_sUrl);
				}
			}
			get { return this.m_sUrl; }
		}
		
		//режим размера элемента
		public override int SizeType
		{
			get { return m_nSizeType; }
			set 
			{ 
				// Mode 1 fixes both dimensions from SizeHeight and SizeWidth. Mode 2 calls
				// SetSizeTypeNoFixed and fixes only the height. Other codes are just stored. Both
				// modes switch a placeholder PictureBox to StretchImage.
				m_nSizeType = value;
				switch (m_nSizeType)
				{
					case m_set_nSizeMultiple:
					{
						if (m_Control is PictureBox)
							(m_Control as PictureBox).SizeMode = PictureBoxSizeMode.StretchImage;
						m_Control.Height = this.SizeHeight;
						m_Control.Width = this.SizeWidth;
						break;
					}
					case m_set_nSizeMultipleByWidth:
					{
						if (m_Control is PictureBox)
							(m_Control as PictureBox).SizeMode = PictureBoxSizeMode.StretchImage;
						this.SetSizeTypeNoFixed();
						m_Control.Height = this.SizeHeight;
						break;
					}
				}

				

			
			}
		}

		//определение из какого браузера создаем браузер
		public int BrowserType
		{
			get { return m_nBrowserType; }
			set { m_nBrowserType = value; }
		}
		
		private void Control_SizeChanged(object sender, EventArgs e)
		{
			m_bNeedRedraw = true;
		}

		public override void Dispose()
		{
			// The live browser page is released before the base control releases its own
			// resources.
			DisposeBrowser();
			base.Dispose();
		}
	}
}
