/*
 * A scrollable list control that draws chapters, groups and option items into an off-screen bitmap
 * and copies that bitmap to the picture box when it paints. RedrawPicture lays out every row from
 * top to bottom, starting at the negated scroll offset. It records hit rectangles for
 * hover-enabled groups and sizes the vertical scroll bar to the total content height. The mouse,
 * wheel, scroll and resize handlers update shared state (pointer position, button-down flag,
 * offset) and call RedrawFullSelf, which rebuilds the bitmap and repaints. Clicks are matched
 * against the rectangles saved by the most recent redraw and passed to the owning group's
 * MakeClicked.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

using galriTra.Controls.OptionListSpace;

namespace galriTra.Controls
{
	public class OptionList : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The setter only swaps the collection and does not redraw, so callers must call
		/// RedrawFullSelf afterwards.
		/// </summary>
		public OptionListSpace.ChapterCollection Items
		{
			get { return m_Items; }
			set { m_Items = value; }
		}
		private OptionListSpace.ChapterCollection	m_Items = new OptionListSpace.ChapterCollection();

		/// <summary>
		/// (-1,-1) means the pointer is not over the control; it lies left of every row rectangle,
		/// which start at x 16 or 28.
		/// </summary>
		Point m_MousePosition = new Point(-1, -1);
		/// <summary>
		/// Keys are row, button or link rectangles in control coordinates at the current scroll
		/// offset, and values are object[]{option item, group}; the map is cleared and refilled on
		/// each redraw.
		/// </summary>
		Hashtable m_HashedRectangles = new Hashtable();
	
		private lanvariaScrollV_up vScroll;

		private PictureBoxMouseWheel pBox;

		/// <summary>
		/// The value indexes the ClientColors arrays used for hover, button and border colors, and
		/// it is also copied to the scroll bar; setting it does not redraw.
		/// </summary>
		public EColorGroup ColorGroup
		{
			get { return m_ColorGroup; }
			set 
			{ 
				m_ColorGroup = value;
				vScroll.ColorGroup = value;
			}
		}
		private EColorGroup m_ColorGroup;

		private System.Drawing.Bitmap m_FillBmp;

		/// <summary>
		/// The number of pixels the content is scrolled up; RedrawPicture resets or clamps it
		/// against the content height.
		/// </summary>
		int	m_OffsetY	= 0;

		/// <summary>
		/// Set by each redraw when any group has DoHover; while it is false, the mouse move, leave,
		/// click, down and up handlers return at once, so they never redraw.
		/// </summary>
		bool	m_HasHoveredItems = false;

		/// <summary>
		/// True from mouse down until mouse up; used to draw a hovered button in its pressed
		/// colors.
		/// </summary>
		bool	m_ButtonDown = false;

		public OptionList()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Goes through the property so the scroll bar gets the same color group; vScroll must
			// already exist, so this follows InitializeComponent.
			ColorGroup = EColorGroup.cgCallcenter;

			// Stays hidden until a redraw finds content taller than the control.
			vScroll.Visible = false;

			pBox.MouseWheelCustom	+= new MouseEventHandler(pBox_MouseWheelCustom);
			pBox.MouseMove			+= new MouseEventHandler(pBox_MouseMove);
			pBox.MouseLeave			+= new EventHandler(pBox_MouseLeave);
			pBox.MouseDown			+= new MouseEventHandler(pBox_MouseDown);
			pBox.MouseUp			+= new MouseEventHandler(pBox_MouseUp);
			pBox.MouseClick			+= new MouseEventHandler(pBox_MouseClick);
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
			this.pBox = new PictureBoxMouseWheel();
			this.SuspendLayout();
			// 
			// vScroll
			// 
			this.vScroll.ArrowColor = System.Drawing.Color.Empty;
			this.vScroll.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)),((System.Byte)(241)),((System.Byte)(245)));
			this.vScroll.BarColor = System.Drawing.Color.Empty;
			this.vScroll.ColorGroup = EColorGroup.cgCallcenter;
			this.vScroll.Dock = System.Windows.Forms.DockStyle.Right;
			this.vScroll.EmptyColor = System.Drawing.Color.Empty;
			this.vScroll.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(151)),((System.Byte)(158)),((System.Byte)(166)));
			this.vScroll.FramesPerSecond = 15;
			this.vScroll.Horizontal = false;
			this.vScroll.LargeChange = 10;
			this.vScroll.Location = new System.Drawing.Point(475, 0);
			this.vScroll.Maximum = 100;
			this.vScroll.Minimum = 0;
			this.vScroll.Name = "vScroll";
			this.vScroll.PageHeight = 100;
			this.vScroll.PageTop = 0;
			this.vScroll.ScreenHeight = 10;
			this.vScroll.ScrollBarAutoSize = true;
			this.vScroll.Size = new System.Drawing.Size(13, 256);
			this.vScroll.SmallChange = 1;
			this.vScroll.TabIndex = 0;
			this.vScroll.Value = 0;
			this.vScroll.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScroll_Scroll);
			// 
			// pBox
			// 
			this.pBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pBox.Location = new System.Drawing.Point(0, 0);
			this.pBox.Name = "pBox";
			this.pBox.Size = new System.Drawing.Size(475, 256);
			this.pBox.TabIndex = 1;
			this.pBox.TabStop = false;
			this.pBox.Paint += new System.Windows.Forms.PaintEventHandler(this.pBox_Paint);
			// 
			// OptionList
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.pBox);
			this.Controls.Add(this.vScroll);
			this.Name = "OptionList";
			this.Size = new System.Drawing.Size(488, 256);
			this.SizeChanged += new System.EventHandler(this.OptionList_SizeChanged);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Also called with null arguments from MouseWheelDetected, so it reads the scroll bar's
		/// value directly instead of using the event args.
		/// </summary>
		private void vScroll_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			m_OffsetY = vScroll.Value;
			// Past Maximum - LargeChange the offset is stepped back by one; RedrawPicture then
			// clamps it to full height minus control height, which equals the same bound.
			if(m_OffsetY > vScroll.Maximum - vScroll.LargeChange)
			{
				m_OffsetY--;
			}
			RedrawFullSelf();
		}

		/// <summary>
		/// Builds a rounded rectangle into the caller's path and returns that same path; the caller
		/// disposes it.
		/// </summary>
		protected System.Drawing.Drawing2D.GraphicsPath CreateRegion(System.Drawing.Drawing2D.GraphicsPath path, Rectangle r)
		{
			int w = r.Width;
			int h = r.Height;

			Point[] points = 
				new Point[8] {	
									new Point(r.Left + 1, r.Top),
									new Point(r.Left + w - 1, r.Top),
									new Point(r.Left + w, r.Top + 1),
									new Point(r.Left + w, r.Top + h - 2),
									new Point(r.Left + w - 2, r.Top + h),
									new Point(r.Left + 2, r.Top + h ), 
									new Point(r.Left, r.Top + h - 2),
									new Point(r.Left, r.Top + 1)
								};


			path.Reset();
			path.AddLines(points);
			path.CloseFigure();

			// Four 90-degree arcs of radius 3 go clockwise from the top-left corner, and
			// CloseFigure joins them with straight edges; the bottom arcs are one pixel wider so
			// the lower corners sit just inside the rectangle.
			int radius = 3;
			path.Reset();
			path.AddArc(r.Left, r.Top, 2*radius, 2*radius, 180.0f, 90.0f); 
			path.AddArc(r.Left + w - 2*radius - 1, r.Top, 2*radius, 2*radius, 270.0f, 90.0f); 
			path.AddArc(r.Left + w - 2*radius - 2, r.Top + h - 2*radius - 2, 2*radius + 1, 2*radius + 1, 0.0f, 90.0f); 
			path.AddArc(r.Left, r.Top + h - 2*radius - 2, 2*radius + 1, 2*radius + 1, 90.0f, 90.0f); 
			path.CloseFigure();
			return path;
		}

		/// <summary>
		/// The iStep, strText, rcText and i1 to i3 values only record the current position for the
		/// error log in the catch block.
		/// </summary>
		private void RedrawPicture()
		{
			int iStep = 0;
			string strText = "";
			Rectangle rcText = new Rectangle(0,0,0,0);

			// debug
			int i1 = 0;
			int i2 = 0;
			int i3 = 0;
	
			try
			{
				int nWidth = this.Width;
				int nHeight = this.Height;

				// A zero-sized control leaves the bitmap and hit map unchanged.
				if(nWidth <= 0 || nHeight <= 0)
				{
					return;
				}

				if(m_FillBmp == null)
				{
					m_FillBmp = new Bitmap(nWidth, nHeight);
				}

				// The bitmap always matches the control size, so a resize disposes it and
				// allocates a new one.
				if(m_FillBmp.Width != nWidth || m_FillBmp.Height != nHeight)
				{
					m_FillBmp.Dispose();
					m_FillBmp = new Bitmap(nWidth, nHeight);
				}

				Graphics graph = Graphics.FromImage(m_FillBmp);

				graph.FillRectangle(Brushes.White, 0,0,nWidth,nHeight);
				graph.TextRenderingHint = CGraphic.TextRenderingHint;

				// Rows use 16-pixel side margins, and option rows are indented to x 28.
				int MarginBig = 16;
				int MarginSmall = MarginBig;

				int ShiftBig = 12 + MarginBig;
				int LabelWidth = 150;

				Font fontNormalSmall	= CGraphic.GetFont(8f);
				Font fontBoldSmall		= CGraphic.GetFont(8f);

				Pen penDot = new Pen(Brushes.Gray, 1);
				penDot.DashStyle = DashStyle.Dot;

				m_HasHoveredItems = false;

				// Rectangles from an earlier offset must not stay clickable after scrolling.
				m_HashedRectangles.Clear();

				Rectangle rcItem;

				Brush brHover = new SolidBrush(galriTra.ClientColors.c_GridFocusedRowBackColor[(int)m_ColorGroup]);

				// y starts at -offset so scrolled-off rows get negative coordinates and are
				// clipped.
				int nSaltedY = -m_OffsetY;

				for(int iChapter=0;iChapter<m_Items.Count;iChapter++)
				{
					OptionListSpace.ChapterItem item = m_Items[iChapter];

					i1 = iChapter;

					nSaltedY += MarginSmall;

					// For chapter 0, y is -offset + 16. Later chapters undo that 16, draw a dotted
					// line at the current y, and then move down 8.
					if(iChapter > 0)
					{
						nSaltedY -= MarginSmall;
						graph.DrawLine(penDot, MarginBig, nSaltedY, nWidth - MarginBig, nSaltedY);
						nSaltedY += MarginSmall / 2;
					}

					for(int iGroup=0;iGroup<item.Items.Count;iGroup++)
					{
						OptionListSpace.GroupItem groupItem = item.Items[iGroup];

						i2 = iGroup;

						// DoHover enables highlighting and hit areas for this group's items.
						bool bHasHoveredItemInGroup = groupItem.DoHover;
						m_HasHoveredItems |= bHasHoveredItemInGroup;

						OptionListSpace.GroupItem.EHoverMode HoverMode = groupItem.HoverMode;

						SizeF sizHoverText = graph.MeasureString(groupItem.HoverTextExtra, fontNormalSmall, 180);

						if(iChapter > 0)
						{
							nSaltedY += 4;
						}

						// The caption box is 24 high, but y advances only 20 before the first
						// option.
						rcItem = new Rectangle(MarginBig,nSaltedY,nWidth - MarginBig * 2,24);

						iStep = 1;
						strText = groupItem.Caption;
						rcText = rcItem;

						graph.DrawString(groupItem.Caption, fontBoldSmall, Brushes.Black, rcItem, ClientStatic.SF_NearNear_dots);

						nSaltedY += 20;

						for(int iOptionItem=0;iOptionItem<groupItem.Items.Count;iOptionItem++)
						{
							IOptionItem optionItem = groupItem.Items[iOptionItem];

							i3 = iOptionItem;

							// Hidden items take no vertical space.
							if(optionItem.Visible == false)
							{
								continue;
							}

							switch(optionItem.OptionType)
							{
								case EOptionType.Label1:
								{
									rcItem = new Rectangle(ShiftBig,nSaltedY,nWidth - MarginBig*2 - 14,24);
									bool bThis = bHasHoveredItemInGroup && rcItem.Contains(m_MousePosition);

									if(bThis)
									{
										graph.FillRectangle(brHover, rcItem);
										// None makes the whole row clickable. Button draws a
										// rounded button after the caption text, and Link draws
										// underlined blue text there; in both cases only that
										// drawn area is clickable.
										switch(HoverMode)
										{
											case OptionListSpace.GroupItem.EHoverMode.None:
											{
												m_HashedRectangles[rcItem] = new object[]{optionItem, groupItem};
											}
											break;

											case OptionListSpace.GroupItem.EHoverMode.Button:
											{
												SizeF sizeTitle = graph.MeasureString(optionItem.Caption, fontNormalSmall, rcItem.Width);

												// Example: with a caption 60 wide and a hover text
												// 40 wide, the button starts at 28+60+16=104, is 56
												// wide, and is 19 high, 3 below the row top.
												Rectangle rect = new Rectangle(
													rcItem.Left + (int)sizeTitle.Width + MarginBig,
													rcItem.Top + 3, 
													(int)sizHoverText.Width + MarginBig, 
													rcItem.Height - 5);	

												Color clrStart = galriTra.ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
												Color clrEnd = galriTra.ClientColors.c_ButtonBackColor[(int)m_ColorGroup];

												// The pressed look needs the button held down and
												// the pointer still inside the button.
												if(m_ButtonDown && rect.Contains(m_MousePosition))
												{
													// pressed button look
													clrEnd = clrStart;
													clrStart = galriTra.ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
												}
			
												LinearGradientBrush brBottom = new LinearGradientBrush(rect, clrStart, clrEnd, LinearGradientMode.Vertical);
		
												Pen pnBorderBottom = new Pen(galriTra.ClientColors.c_MainColor[(int)m_ColorGroup], 1);

												GraphicsPath pathBottom = new GraphicsPath();
												CreateRegion(pathBottom, rect);

												graph.FillPath(brBottom, pathBottom);
												graph.DrawPath(pnBorderBottom, pathBottom);

												pathBottom.Reset();
												pathBottom.Dispose();

												pnBorderBottom.Dispose();
												brBottom.Dispose();
			
												graph.DrawString(groupItem.HoverTextExtra, fontNormalSmall, Brushes.Black, rect, ClientStatic.SF_CenterCenter_dots);	
										
												m_HashedRectangles[rect] = new object[]{optionItem, groupItem};

											}
											break;

											case OptionListSpace.GroupItem.EHoverMode.Link:
											{
												Font fontUnderlined = new Font(fontNormalSmall, FontStyle.Underline);

												SizeF sizeTitle = graph.MeasureString(optionItem.Caption, fontNormalSmall, rcItem.Width);

												Rectangle rect = new Rectangle(
													rcItem.Left + (int)sizeTitle.Width + MarginBig,
													rcItem.Top, 
													(int)sizHoverText.Width + 2, 
													rcItem.Height);

												graph.DrawString(groupItem.HoverTextExtra, fontUnderlined, Brushes.Blue, rect, ClientStatic.SF_NearCenter_dots);	
												m_HashedRectangles[rect] = new object[]{optionItem, groupItem};
												fontUnderlined.Dispose();
											}
											break;
										}
									}

									iStep = 2;
									strText = optionItem.Caption;
									rcText = rcItem;

									if(bThis)
									{
										graph.DrawString(optionItem.Caption, fontNormalSmall, Brushes.Black, rcItem, ClientStatic.SF_NearCenter_dots);
									}
									else
									{
										graph.DrawString(optionItem.Caption, fontNormalSmall, Brushes.Gray, rcItem, ClientStatic.SF_NearCenter_dots);
									}

									optionItem.RectLocation = rcItem;
									nSaltedY += 24;
								}
								break;

								case EOptionType.Label2:
								{
									// If the item is not an OptionItemLabel, the cast yields null
									// and the caption read throws, which the catch logs with place
									// 3.
									OptionItemLabel itemLabel = optionItem as OptionItemLabel;

									// The hover and hit area spans the full row, but captions are
									// then drawn in two columns: a 150-pixel label and the value
									// to its right.
									rcItem = new Rectangle(ShiftBig,nSaltedY,nWidth - ShiftBig - MarginBig - 14,24);
									bool bThis = bHasHoveredItemInGroup && rcItem.Contains(m_MousePosition);
									if(bThis)
									{
										graph.FillRectangle(brHover, rcItem);
										m_HashedRectangles[rcItem] = new object[]{optionItem, groupItem};
									}

									rcItem = new Rectangle(ShiftBig,nSaltedY,LabelWidth,24);

									iStep = 3;
									strText = itemLabel.Caption;
									rcText = rcItem;

									if(bThis)
									{
										graph.DrawString(itemLabel.Caption, fontNormalSmall, Brushes.Black, rcItem, ClientStatic.SF_NearCenter_dots);
									}
									else
									{
										graph.DrawString(itemLabel.Caption, fontNormalSmall, Brushes.Gray, rcItem, ClientStatic.SF_NearCenter_dots);
									}


									rcItem = new Rectangle(LabelWidth + ShiftBig,nSaltedY,nWidth - LabelWidth - ShiftBig - MarginBig,24);

									iStep = 4;
									strText = itemLabel.Value;
									rcText = rcItem;

									if(bThis)
									{
										graph.DrawString(itemLabel.Value, fontNormalSmall, Brushes.Black, rcItem, ClientStatic.SF_NearCenter_dots);
									}
									else
									{
										graph.DrawString(itemLabel.Value, fontNormalSmall, Brushes.Black, rcItem, ClientStatic.SF_NearCenter_dots);
									}

									// For this type, RectLocation holds the value column, not the
									// whole row.
									optionItem.RectLocation = rcItem;
									nSaltedY += 24;
								}
								break;
							}
						}
					}
				}

				// Adding the offset back gives the content height from the top, plus 24 of bottom
				// padding; for example, rows ending at y 476 with offset 100 give 600.
				int nFullHeight = nSaltedY + 24 + m_OffsetY;

				// When everything fits, scrolling resets and the bar hides; LargeChange equal to
				// Maximum leaves no range to scroll.
				if(nFullHeight <= nHeight)
				{
					m_OffsetY = 0;

					vScroll.Minimum		= 0;
					vScroll.Maximum		= nFullHeight;
					vScroll.SmallChange = 10;
					vScroll.LargeChange = nFullHeight;
					vScroll.Value		= m_OffsetY;

					vScroll.Visible		= false;
				}
				else
				{
					// For example, with a full height of 600 and a control height of 400, the
					// offset is capped at 200. This frame was already drawn with the uncapped
					// offset, so the cap first shows on the next redraw.
					m_OffsetY = Math.Min(m_OffsetY, nFullHeight - nHeight);
					
					vScroll.Minimum		= 0;
					vScroll.Maximum		= nFullHeight;
					vScroll.SmallChange = 10;
					vScroll.LargeChange = nHeight;
					vScroll.Value		= m_OffsetY;

					vScroll.Visible		= true;
				}


				brHover.Dispose();
				penDot.Dispose();

				fontNormalSmall.Dispose();
				fontBoldSmall.Dispose();
				graph.Dispose();
			}
			catch(System.Exception e)
			{
				// The log names the last drawing step, its text and rectangle, and the chapter,
				// group and option indexes.
				ClientStatic.Log(string.Format("OptionList (place={0}, text={1}, rect={2}, i1={3}, i2={4}, i3={5}). {6}",
					iStep, strText, rcText, i1, i2, i3, e.ToString()));
			}
		}

		/// <summary>
		/// Public entry point: rebuilds the bitmap, then forces an immediate synchronous repaint of
		/// the picture box.
		/// </summary>
		public void RedrawFullSelf()
		{
			RedrawPicture();
			pBox.Invalidate();
			pBox.Refresh();
		}

		/// <summary>
		/// At run time this only copies the prepared bitmap; all drawing happens in RedrawPicture.
		/// </summary>
		private void pBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if(!this.DesignMode)
			{
				try
				{
					if(m_FillBmp != null)
					{		
						e.Graphics.DrawImage(m_FillBmp, 0, 0);		
					}
				}
				catch(Exception exception)
				{
					ClientStatic.Log(exception);
				}
			}			
			else
			{
				// In designer, draw only frame
				e.Graphics.FillRectangle(Brushes.White, this.ClientRectangle);

				Rectangle rc1 = this.ClientRectangle;
				rc1.Width--;
				rc1.Height--;

				e.Graphics.DrawRectangle(Pens.Gray, rc1);
			}
		}

		private void OptionList_SizeChanged(object sender, System.EventArgs e)
		{
			RedrawFullSelf();
		}

		private void pBox_MouseWheelCustom(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			MouseWheelDetected(this, e);
		}

		/// <summary>
		/// One wheel notch (delta 120) moves the value by 60, clamped to [Minimum, Maximum -
		/// LargeChange]; for example, value 100 with delta -120 becomes 160. The scroll handler is
		/// then called directly to apply the value and redraw.
		/// </summary>
		protected void MouseWheelDetected(object sender, System.Windows.Forms.MouseEventArgs e) 
		{
			int iValue;
			
			if(vScroll.Visible == false)
			{ return; }

			try
			{
				iValue = e.Delta;
                        
				vScroll.Value = System.Math.Max(System.Math.Min(vScroll.Value - iValue / 2, vScroll.Maximum - vScroll.LargeChange), vScroll.Minimum);
						
				vScroll.Update();
				vScroll_Scroll(null,null);
			}
			catch(System.Exception exception)
			{ ClientStatic.Log(exception);}
		}

		/// <summary>
		/// Clears the pointer so no row stays highlighted after the pointer leaves.
		/// </summary>
		private void pBox_MouseLeave(object sender, EventArgs e)
		{
			if(!m_HasHoveredItems)
			{
				return;
			}

			m_MousePosition = new Point(-1, -1);
			RedrawFullSelf();
		}

		/// <summary>
		/// Every move rebuilds the whole bitmap so the hover highlight follows the pointer.
		/// </summary>
		private void pBox_MouseMove(object sender, MouseEventArgs e)
		{
			if(!m_HasHoveredItems)
			{
				return;
			}

			m_MousePosition = new Point(e.X, e.Y);
			RedrawFullSelf();
		}

		private void pBox_MouseClick(object sender, MouseEventArgs e)
		{
			if(!m_HasHoveredItems)
			{
				return;
			}

			Point ptClick = new Point(e.X, e.Y);

			// The first rectangle from the last redraw that contains the point decides the item;
			// clicks outside all recorded areas do nothing.
			foreach(DictionaryEntry de in m_HashedRectangles)
			{
				Rectangle rc = (Rectangle)de.Key;
				if(rc.Contains(ptClick))
				{
					// operate
					
					object[] objs = de.Value as object[];

					IOptionItem item	= objs[0] as IOptionItem;
					GroupItem group		= objs[1] as GroupItem;
					

					group.MakeClicked(item);
					break;
				}
			}
		}

		private void pBox_MouseDown(object sender, MouseEventArgs e)
		{
			if(!m_HasHoveredItems)
			{
				return;
			}

			// The flag is set even when the press misses every hit area.
			m_ButtonDown = true;

			Point ptClick = new Point(e.X, e.Y);

			foreach(DictionaryEntry de in m_HashedRectangles)
			{
				Rectangle rc = (Rectangle)de.Key;
				if(rc.Contains(ptClick))
				{
					// operate
					
					object[] objs = de.Value as object[];

					IOptionItem item	= objs[0] as IOptionItem;
					GroupItem group		= objs[1] as GroupItem;
					
					// Only buttons change look when pressed, so other modes skip the redraw.
					if(group.HoverMode == GroupItem.EHoverMode.Button)
					{
						RedrawFullSelf();
					}

					break;
				}
			}
		}

		private void pBox_MouseUp(object sender, MouseEventArgs e)
		{
			if(!m_HasHoveredItems)
			{
				return;
			}

			// No redraw happens here, so the pressed look stays until the next mouse move or leave
			// triggers one.
			m_ButtonDown = false;
		}






	}
}
