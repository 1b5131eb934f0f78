/*
 * Draws a custom push button whose whole look is worked out again on each paint. The appearance
 * properties and the input handlers only change state and call Invalidate. OnPaint then copies
 * that state into a CButtonProperties snapshot and passes it to the static DrawButton. DrawButton
 * paints, in order, a border gradient, a body gradient, a one-pixel highlight ring, an optional
 * picture, the text, an optional text shadow and a focus rectangle, all shaped by
 * GetPathByRectangle. Click is raised only by direct base.OnClick calls, on a mouse release inside
 * the control, on Enter, or on a Space release, because OnClick itself is overridden to do
 * nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using lanvaria.UI.Classes;

namespace lanvaria.UI.Components
{
	public class OButton : Control
	{
        #region Поля класса

        private bool m_Shadow;
		/// <summary>
		/// Alpha of the black text shadow, from 0 to 255.
		/// </summary>
		private byte m_ShadowOpacity = 15;
		private EAlign m_BitmapAlign;
		private Bitmap m_Picture;
		private TextRenderingHint m_TextRender = TextRenderingHint.ClearTypeGridFit;

		private EButtonRound m_ButtonRound = EButtonRound.All;
		private EBorder m_DrawBorder = EBorder.All;
		private Color m_GradientMinColor = Color.FromArgb(255, 240, 240, 240);
		private Color m_GradientMaxColor = Color.FromArgb(255, 180, 180, 180);
		private Color m_OverlayMinColor = Color.FromArgb(50, 220, 240, 255);
		private Color m_OverlayMaxColor = Color.FromArgb(50, 0, 150, 200);
		private Color m_BorderColor = Color.FromArgb(127, 127, 127);
		private float m_Radius = 4;
		private EOverlayStyle m_OverlayStyle;
		/// <summary>
		/// Input state read by OnPaint: hover follows the pointer inside the client area, down is
		/// set only by the left mouse button, and m_focused mirrors the focus events.
		/// </summary>
		private bool hover = false;
		private bool down = false;
		private bool m_focused = false;

		// Пробел был нажат
		private bool spacedown = false;
		private int m_RepaintCount;
		private int m_LastRepaintTime;
		private float m_AverageRepaintTime;
		/// <summary>
		/// Gates Enter and Space handling and the focus rectangle. The Selectable style set in the
		/// constructor lets the control take focus whatever this flag holds.
		/// </summary>
		private bool m_Focusable;

        #endregion

        #region Конструктор класса кнопки

        public OButton()
        {
            // SupportsTransparentBackColor must be set before BackColor becomes Transparent,
            // because WinForms rejects a transparent back color on a control without that style.
            // ResizeRedraw repaints the whole surface on every resize, so the centred layout stays
            // correct.
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.UserMouse | ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
            Font = new Font("Segoe UI", 12, FontStyle.Regular, GraphicsUnit.Pixel);
            DoubleBuffered = true;
        }

        #endregion

        #region Внеший вид кнопки

        /// <summary>
        /// The default matches the constructor's Transparent, so the designer does not serialize an
        /// unchanged value.
        /// </summary>
        [DefaultValue(typeof(Color), "Transparent")]
		public override Color BackColor
		{
			get { return base.BackColor; }
			set
			{
				if (BackColor != value)
				{
					base.BackColor = value;
					Invalidate();
				}
			}
		}

        /// <summary>
        /// Использование тени
        /// </summary>
		public bool Shadow
		{
			get { return m_Shadow; }
			set
			{
				if (m_Shadow != value)
				{
					m_Shadow = value;
					Invalidate();
				}
			}
		}

        /// <summary>
        /// Непрозрачность тени
        /// </summary>
		public byte ShadowOpacity
		{
			get { return m_ShadowOpacity; }
			set
			{
				if (m_ShadowOpacity != value)
				{
					m_ShadowOpacity = value;
					// Opacity is used only in the shadow pass, so the repaint is skipped while the
					// shadow is off.
					if (m_Shadow)
						Invalidate();
				}
			}
		}

        /// <summary>
        /// Выравнивание картинки
        /// </summary>
		public EAlign BitmapAlign
		{
			get { return m_BitmapAlign; }
			set
			{
				if (m_BitmapAlign != value)
				{
					m_BitmapAlign = value;
					Invalidate();
				}
			}
		}

        /// <summary>
        /// Картинка для кнопки
        /// </summary>
		public Bitmap Picture
		{
			get { return m_Picture; }
			set
			{
				if (m_Picture != value)
				{
					m_Picture = value;
					Invalidate();
				}
			}
		}

        /// <summary>
        /// Тип шрифта
        /// </summary>
		public TextRenderingHint TextRender
		{
			get { return m_TextRender; }
			set
			{
				if (m_TextRender != value)
				{
					m_TextRender = value;
					Invalidate();
				}
			}
		}

        /// <summary>
        /// Закруглённость кнопки
        /// </summary>
		public EButtonRound ButtonRound
		{
			get { return m_ButtonRound; }
			set
			{
				if (m_ButtonRound != value)
				{
					m_ButtonRound = value;
					Invalidate();
				}
			}
		}

        /// <summary>
        /// Рамка кнопки
        /// </summary>
		public EBorder DrawBorder
		{
			get { return m_DrawBorder; }
			set
			{
				if (m_DrawBorder != value)
				{
					m_DrawBorder = value;
					Invalidate();
				}
			}
		}

        /// <summary>
        /// Начальный цвет градиента кнопки
        /// </summary>
		public Color GradientMinColor
		{
			get { return m_GradientMinColor; }
			set
			{
				if (m_GradientMinColor != value)
				{
				    m_GradientMinColor = value;
					Invalidate();
				}
			}
		}

        /// <summary>
        /// Конечный цвет градиента кнопки
        /// </summary>
		public Color GradientMaxColor
		{
			get { return m_GradientMaxColor; }
			set
			{
				if (m_GradientMaxColor != value)
				{
                    m_GradientMaxColor = value;
                    Invalidate();
				}
			}
		}

        /// <summary>
        /// Стиль свечения кнопки при наведении мыши
        /// </summary>
		public EOverlayStyle OverlayStyle
		{
			get { return m_OverlayStyle; }
			set
			{
				if (m_OverlayStyle != value)
				{
					m_OverlayStyle = value;
					Invalidate();
				}
			}
		}

        /// <summary>
        /// Цвет свечения кнопки при наведении мыши
        /// ({-} или {Overlay})
        /// </summary>
		public Color OverlayMinColor
		{
			get { return m_OverlayMinColor; }
			set
			{
				if (m_OverlayMinColor != value)
				{
					m_OverlayMinColor = value;
					Invalidate();
				}
			}
		}

        /// <summary>
        /// Цвет свечения кнопки при наведении мыши
        /// ({+} или {Overlay})
        /// </summary>
		public Color OverlayMaxColor
		{
			get { return m_OverlayMaxColor; }
			set
			{
				if (m_OverlayMaxColor != value)
				{
					m_OverlayMaxColor = value;
					Invalidate();
				}
			}
		}

        /// <summary>
        /// Цвет границы кнопки
        /// </summary>
		public Color BorderColor
		{
			get { return m_BorderColor; }
			set
			{
				if (m_BorderColor != value)
				{
					m_BorderColor = value;
					Invalidate();
				}
			}
		}

        /// <summary>
        /// Радиус закруглённости границ кнопки
        /// </summary>
		public float Radius
		{
			get { return m_Radius; }
			set
			{
			    // Negative radii are rejected before the comparison, so they never reach the path
			    // builders. Zero is allowed and gives square corners.
			    if (value < 0) 
                    throw new ArgumentException();

				if (m_Radius != value)
				{
					m_Radius = value;
					Invalidate();
				}
			}
		}

        /// <summary>
        /// Шрифт, используемый при выводе надписи у кнопки
        /// </summary>
		[DefaultValue(typeof(Font), "Segoe UI, 12px")]
		public override Font Font
		{
			// Passes straight through to the base. The attribute mirrors the 12-pixel Segoe UI
			// font set in the constructor.
			get { return base.Font; }
			set { base.Font = value; }
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			m_focused = true;
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			// Clearing spacedown stops the button from staying drawn as pressed when focus leaves
			// while Space is held. It also means a later Space release cannot complete a click.
			spacedown = false;
			m_focused = false;
			Invalidate();
		}

        /// <summary>
        /// Действия при перемещении мыши над кнопкой
        /// </summary>
        /// <param name="e"></param>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Hover is recomputed from the pointer position because moves can arrive while the
			// pointer is outside the bounds, for example during a drag with the button held.
			// Leaving the area must drop hover, and with it the pressed look.
			var newHover = ClientRectangle.Contains(e.X, e.Y);
			if (hover != newHover)
			{
				hover = newHover;
				Invalidate();
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			var newHover = false;
			if (hover != newHover)
			{
				hover = newHover;
				Invalidate();
			}
			base.OnMouseLeave(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Only the left button arms a press. Other buttons pass to the base without changing
			// any state.
			if (e.Button == MouseButtons.Left)
			{
				var newDown = true;
				if (down != newDown)
				{
					down = newDown;
					Invalidate();
				}
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// A click needs a left-button release that follows a left press on this control, and
			// releasing outside the client area cancels it. Invalidate comes first so the pressed
			// look clears even when no click follows.
			if (e.Button == MouseButtons.Left && down)
			{
				down = false;
				Invalidate();
				if (ClientRectangle.Contains(e.X, e.Y))
					base.OnClick(e);
			}
			base.OnMouseUp(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (m_Focusable)
			{
				// Enter clicks at once on key down, so auto-repeat on a held key clicks
				// repeatedly. Space only arms a press, and only while no mouse button is held, so
				// mouse and keyboard presses do not mix.
				if (e.KeyCode == Keys.Return)
					base.OnClick(e);
				else if (e.KeyCode == Keys.Space && MouseButtons == MouseButtons.None)
				{
					spacedown = true;
					Invalidate();
				}
			}
			base.OnKeyDown(e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			// The click completes on the Space release, and only if no mouse button is down at
			// that moment. With m_Focusable off, nothing was armed and the release is ignored.
			if (m_Focusable && e.KeyCode == Keys.Space && spacedown)
			{
				spacedown = false;
				Invalidate();
				if (MouseButtons == MouseButtons.None)
					base.OnClick(e);
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			// New text changes both the layout and the glyphs, so the control repaints.
			Invalidate();
			base.OnTextChanged(e);
		}

		/// <summary>
		/// Kept empty so that anything reaching the virtual OnClick raises no event. The handlers
		/// above raise Click by calling base.OnClick directly.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
		}

		public int LastRepaintTime { get { return m_LastRepaintTime; } }
		public float AverageRepaintTime { get { return m_AverageRepaintTime; } }


		/// <summary>
		/// Builds a closed outline of rect, traced clockwise from the north-west corner, after
		/// first shifting it half a pixel up and left. Each corner set in ButtonRound gets an arc
		/// of diameter 2 × radius, and every other corner gets a one-pixel straight segment. Any
		/// side missing from DrawBorder is pushed one pixel outward, so the shape extends past that
		/// side. Example: rect (0,0,20,10) with radius 4 gives a north-west arc in an 8×8 box at
		/// (-0.5,-0.5), sweeping from 180° to 270°.
		/// </summary>
		public static GraphicsPath GetPathByRectangle(RectangleF rect, float radius, EBorder DrawBorder, EButtonRound ButtonRound)
		{
			rect.Offset(-0.5f, -0.5f);
			float roundX, roundY;
			float roundDiameter = radius * 2;
			// A radius of zero or less gives square corners.
			if (radius <= 0)
				ButtonRound = 0;
			// The returned path is a new GDI+ object, and the caller disposes it after use.
			var path = new GraphicsPath();
			// north-west
			roundX = rect.Left;
			if ((DrawBorder & EBorder.Left) == 0)
				roundX--;
			roundY = rect.Top;
			if ((DrawBorder & EBorder.Top) == 0)
				roundY--;
			if ((ButtonRound & EButtonRound.NW) == 0)
				path.AddLine(roundX, roundY, roundX + 1, roundY);
			else
				path.AddArc(roundX, roundY, roundDiameter, roundDiameter, 180, 90);
			// north-east
			roundX = rect.Right;
			if ((DrawBorder & EBorder.Right) == 0)
				roundX++;
			roundY = rect.Top;
			if ((DrawBorder & EBorder.Top) == 0)
				roundY--;
			if ((ButtonRound & EButtonRound.NE) == 0)
				path.AddLine(roundX, roundY, roundX, roundY + 1);
			else
				path.AddArc(roundX - roundDiameter, roundY, roundDiameter, roundDiameter + 1, -90, 90);
			// south-east
			roundX = rect.Right;
			if ((DrawBorder & EBorder.Right) == 0)
				roundX++;
			roundY = rect.Bottom;
			if ((DrawBorder & EBorder.Bottom) == 0)
				roundY++;
			if ((ButtonRound & EButtonRound.SE) == 0)
				path.AddLine(roundX, roundY, roundX - 1, roundY);
			else
				path.AddArc(roundX - roundDiameter - 1, roundY - roundDiameter - 1, roundDiameter + 1, roundDiameter + 1, 0, 90);
			// south-west
			roundX = rect.Left;
			if ((DrawBorder & EBorder.Left) == 0)
				roundX--;
			roundY = rect.Bottom;
			if ((DrawBorder & EBorder.Bottom) == 0)
				roundY++;
			if ((ButtonRound & EButtonRound.SW) == 0)
				path.AddLine(roundX, roundY, roundX, roundY - 1);
			else
				path.AddArc(roundX, roundY - roundDiameter, roundDiameter + 1, roundDiameter, 90, 90);
			// Joins the south-west corner back to the north-west one, which closes the left side.
			path.CloseFigure();
			return path;
		}

        #endregion

        #region Внешний вид компонента

		/// <summary>
        /// Может ли кнопка получать фокус и нажиматься с клавиатуры
        /// </summary>
		[Category("Appearance")]
		[Browsable(true)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
		public bool Focusable
		{
			get { return m_Focusable; }
			// Repaints because the focus rectangle depends on this flag as well as on focus.
			set { if (m_Focusable != value) { m_Focusable = value; Invalidate(); } }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// A zero-sized control has nothing to draw. Returning early also avoids building paths
			// and a gradient bitmap of height zero.
			if (Width == 0 || Height == 0)
			{
				base.OnPaint(e);
				return;
			}
			var button = new CButtonProperties();
			button.client = ClientRectangle;
			button.borderColor = BorderColor;
			button.borders = DrawBorder;
			button.rounds = ButtonRound;
			button.radius = Radius;
			button.gradMinColor = GradientMinColor;
			button.gradMaxColor = GradientMaxColor;
			// A held Space counts as both hover and down, so a keyboard press looks the same as a
			// mouse press over the button.
			button.hover = hover || spacedown;
			button.down = down || spacedown;
			button.picture = Picture;
			button.bitmapAlign = BitmapAlign;
			button.text = Text;
			button.font = Font;
			button.foreColor = ForeColor;
			button.shadow = Shadow;
			button.shadowOpacity = ShadowOpacity;
			button.enabled = Enabled;
			button.overlayStyle = OverlayStyle;
			button.overlayMinColor = OverlayMinColor;
			button.overlayMaxColor = OverlayMaxColor;
			// The focus rectangle appears only when the control has focus, accepts keyboard input
			// and is enabled.
			button.Focused = m_focused && m_Focusable && Enabled;
			// DrawButton is public and static, and it reads only this snapshot and the Graphics
			// passed in.
			DrawButton(e.Graphics, button);
			base.OnPaint(e);
		}

        #endregion

	    #region Вид кнопок

        /// <summary>
        /// Свойства кнопки
        /// </summary>
		public class CButtonProperties
		{
			/// <summary>
			/// OnPaint assigns every field, so these initializers matter only to other code that
			/// builds a snapshot for DrawButton. Several of them differ from OButton's own
			/// defaults, such as the border and gradient colours.
			/// </summary>
			public Rectangle client;
			public bool hover;
			public bool down;
			public Bitmap picture;
			public EAlign bitmapAlign;
			public Color borderColor = Color.FromArgb(49, 49, 35);
			public EBorder borders = EBorder.All;
			public EButtonRound rounds = EButtonRound.All;
			public float radius = 4;
			public Color gradMinColor = Color.FromArgb(134, 138, 142);
			public Color gradMaxColor = Color.FromArgb(55, 61, 64);
			public bool shadow = false;
			public byte shadowOpacity = 15;
			public string text = "";
			public Font font = CStatic.GetFont(12);
			public Color foreColor = Color.Black;
			public bool enabled = true;
			public EOverlayStyle overlayStyle = EOverlayStyle.None;
			public Color overlayMinColor = Color.FromArgb(50, 220, 240, 255);
			public Color overlayMaxColor = Color.FromArgb(50, 0, 150, 200);
			public bool Focused = false;
		}

		/// <summary>
		/// Chooses how hover changes the body gradient in DrawButton. None lightens only the start
		/// colour, and only while the button is not pressed. Overlay composites overlayMinColor and
		/// overlayMaxColor over both gradient colours.
		/// </summary>
		public enum EOverlayStyle
		{
			None,
			Overlay
		}

        /// <summary>
        /// Рисование кнопки
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="button"></param>
        public static void DrawButton(Graphics graphics, CButtonProperties button)
		{
			// Antialiasing smooths the rounded outlines. NearestNeighbor sets how DrawImage
			// samples the picture.
			graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
			graphics.PixelOffsetMode = PixelOffsetMode.None;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;

			var bitmapAlign = button.bitmapAlign;
			var picture = button.picture;
			var gradMinColor = button.gradMinColor;
			var gradMaxColor = button.gradMaxColor;
			var borderColor = button.borderColor;
			float radius = button.radius;
			var borders = button.borders;
			var rounds = button.rounds;
			var text = button.text;
			var font = button.font;
			var shadow = button.shadow;
			byte shadowOpacity = button.shadowOpacity;
			var foreColor = button.foreColor;
			var client = button.client;
			var hover = button.hover;
			var down = button.down;
			bool enabled = button.enabled;

			const float disabledOpacity = 0.4f;

			// The outer outline uses radius + 1 and the body, inset one pixel, uses radius, so the
			// curves stay concentric and the band between them forms the border. The highlight
			// ring uses radius and radius - 1. Example: Radius 1 gives outer 2, body 1 and ring
			// inner 0, so the ring's inner outline has square corners.
			var buttonPath = GetPathByRectangle(client, radius + 1, borders, rounds);
			// The border gradient runs vertically from borderColor mixed with black at 0.25 to
			// borderColor mixed with white at 0.25, and both ends keep the border's own alpha.
			var topBorderColor = CStatic.ColorMix(borderColor, Color.FromArgb(borderColor.A, Color.Black), 0.25f);
			var botBorderColor = CStatic.ColorMix(borderColor, Color.FromArgb(borderColor.A, Color.White), 0.25f);
			if (!enabled)
			{
				// The factor is compounded: 1 - 0.6 × 0.6 = 0.64. The disabled border therefore
				// moves further toward transparent than the body and text, which use 0.4.
				float dopacity = 1 - (1 - disabledOpacity) * (1 - disabledOpacity);
				topBorderColor = CStatic.ColorMix(topBorderColor, Color.Transparent, dopacity);
				botBorderColor = CStatic.ColorMix(botBorderColor, Color.Transparent, dopacity);
			}
			// The whole outer path is filled here, and the body painted next covers all of it
			// except the one-pixel rim.
			using (var borderBrush = new LinearGradientBrush(client, topBorderColor, botBorderColor, LinearGradientMode.Vertical))
				graphics.FillPath(borderBrush, buttonPath);
			RectangleF buttonRect = client;
			buttonRect.Inflate(-1, -1);
			var fillingPath = GetPathByRectangle(buttonRect, radius, borders, rounds);
			var minColor = gradMinColor;
			var maxColor = gradMaxColor;
			switch (button.overlayStyle)
			{
				case EOverlayStyle.None:
					if (hover && !down)
						minColor = CStatic.ColorLight(minColor, .1f);
					break;
				case EOverlayStyle.Overlay:
					if (hover)
					{
						minColor = CStatic.ColorOver(button.overlayMinColor, minColor);
						maxColor = CStatic.ColorOver(button.overlayMaxColor, maxColor);
					}
					break;
			}
			if (!enabled)
			{
				minColor = CStatic.ColorMix(minColor, Color.Transparent, disabledOpacity);
				maxColor = CStatic.ColorMix(maxColor, Color.Transparent, disabledOpacity);
			}
			// The body brush comes from CStatic.GetBrush, applied to a bitmap one pixel wide and
			// client.Height tall that is built from minColor and maxColor.
			var bitmap = CStatic.GetCalridexBitmap(1, client.Height, minColor, maxColor, 0.48f, 0.25f);
			var xbrush = CStatic.GetBrush(bitmap, client.Left, client.Top);
			graphics.FillPath(xbrush, fillingPath);
			RectangleF leftTopInner = client;
			leftTopInner.Inflate(-1, -1);
			var lightPath = GetPathByRectangle(leftTopInner, radius, borders, rounds);
			var rightBottomInner = leftTopInner;
			rightBottomInner.Inflate(-1, -1);
			// The second outline sits one pixel further in with radius - 1. Under the default
			// alternate fill mode, filling both outlines paints only the one-pixel ring between
			// them.
			lightPath.AddPath(GetPathByRectangle(rightBottomInner, radius - 1, borders, rounds), true);
			// The sunken look needs both down and hover, so dragging the pointer off a pressed
			// button shows it raised again. A held Space sets both flags.
			if (down && hover)
			{
				using (var pressBrush = new LinearGradientBrush(client, Color.FromArgb(50, Color.Black), Color.FromArgb(100, Color.White), LinearGradientMode.Vertical))
					graphics.FillPath(pressBrush, lightPath);
			}
			else
			{
				var fillBrushColor = Color.FromArgb(50, Color.White);
				if (!enabled)
					fillBrushColor = CStatic.ColorMix(fillBrushColor, Color.Transparent, disabledOpacity);
				graphics.FillPath(CStatic.GetBrush(fillBrushColor), lightPath);
			}
			lightPath.Dispose();
			var pictureSize = picture != null ? new Size(picture.Width, picture.Height) : Size.Empty;
			// A width of 0 sets no wrapping limit. Ceiling then rounds the measured size up to
			// whole pixels.
			var textSize = graphics.MeasureString(text, font, 0, CStatic.StringFormatCC);
			var textSizeA = new Size((int)Math.Ceiling(textSize.Width), (int)Math.Ceiling(textSize.Height));
			
			// Only one offset survives. Top keeps the picture height as a vertical offset, and
			// every other alignment keeps the picture width as a horizontal offset.
			var offsetX = pictureSize.Width;
				var offsetY = pictureSize.Height;
				switch (bitmapAlign)
				{
					case EAlign.Top:
						offsetX = 0;
						break;
					default:
						offsetY = 0;
						break;
				}

			// The text is centred in the space left after the offset, which centres the picture
			// and the text as one group. Example: client width 100, text width 40, picture width
			// 16, alignment not Top: left = 16 + (100 - 40 - 16 + 1) / 2 = 38. The picture then
			// spans 22 to 38 and the text 38 to 78.
			var textRect = new Rectangle(client.Left + offsetX + (client.Width - textSizeA.Width - offsetX + 1) / 2,
				client.Top + offsetY + (client.Height - textSizeA.Height - offsetY + 1) / 2,
				textSizeA.Width, textSizeA.Height);
			if (picture != null)
			{
				// Serializes this drawing with any other code that locks the same Bitmap instance.
				lock (picture)
				{
					switch (bitmapAlign)
					{
						case EAlign.Top:
							// The picture is centred above the text, with its bottom two pixels
							// below textRect.Top. The text is then raised two pixels, so the two
							// boxes overlap by four pixels.
							graphics.DrawImage(picture, textRect.Left + (textRect.Width - picture.Width + 1) / 2, 2 + textRect.Top - picture.Height, picture.Width, picture.Height);
							textRect.Offset(0, -2);
							break;
						default:
							// Any alignment other than Top puts the picture directly left of the
							// text, centred on it vertically.
							graphics.DrawImage(picture, textRect.Left - picture.Width, textRect.Top + (textRect.Height - picture.Height + 1) / 2, picture.Width, picture.Height);
							break;
					}
				}
			}
			graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
			if (!enabled)
				foreColor = CStatic.ColorMix(foreColor, Color.Transparent, disabledOpacity);
			graphics.DrawString(text, 
				font, 
				CStatic.GetBrush(foreColor), 
				textRect, 
				CStatic.StringFormatCC);
			// The shadow is drawn after the text, one pixel up and to the left, in black at
			// shadowOpacity alpha. It is skipped while the button is disabled.
			if (shadow)
			{
				if (enabled)
				{
					textRect.Offset(-1, -1);
					var shadowColor = Color.FromArgb(shadowOpacity, Color.Black);
					graphics.DrawString(text, 
						font, 
						CStatic.GetBrush(shadowColor), 
						textRect, 
						CStatic.StringFormatCC);
				}
			}
			if (button.Focused)
			{
				// The focus rectangle is built from the client size at origin (0,0) and inset by
				// two pixels. Antialiasing is turned off just before drawing it, so the dots stay
				// crisp.
				var dotRect = new Rectangle(0, 0, client.Width - 1, client.Height - 1);
				dotRect.Inflate(-2, -2);
				graphics.SmoothingMode = SmoothingMode.None;
				graphics.DrawRectangle(DashPen, dotRect);
			}
			buttonPath.Dispose();
			fillingPath.Dispose();
		}
		/// <summary>
		/// A single dotted pen of black at alpha 102 is created on first use and shared by all
		/// instances.
		/// </summary>
		static private Pen DashPen
		{
			get
			{
				if (m_DashPen == null)
				{
					m_DashPen = new Pen(Color.FromArgb(102, Color.Black));
					m_DashPen.DashStyle = DashStyle.Dot;
				}
				return m_DashPen;
			}
		}
		private static Pen m_DashPen;

        #endregion
	}
}
