/*
 * Turns mouse input on the drawing picture box into editor operations: click and rubber-band
 * selection, dragging objects and line points, drawing relation lines, creating and resizing
 * regions, and building the right-click menu. MouseDown picks an operation from the button, the
 * click count and the current panel type, and sets one of the m_Is* mode flags. MouseMove reads
 * those flags in a fixed order to update EndSelection and redraw the matching temporary frame.
 * MouseUp finishes the active mode and resets the shared selection points. Mouse coordinates are
 * shifted by offsX/offsY into drawing coordinates before any hit test or stored point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Microsoft.Win32;
using Timer = System.Timers.Timer;
using lanvaria.Objects;
using galriTra.Controls;
using System.Linq;

namespace galriTra.Admin.Workplaces.Drawing
{
	public partial class WPEditorControl : UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
	{
        /// <summary>
        /// Double clicks edit the selected line's points, or pass an object selection to
        /// ObjectForm. Single clicks dispatch on the button. With the left button, a pending resize
        /// wins; otherwise the current panel type decides between selecting, starting a line,
        /// creating an object and starting a region. The right button rebuilds and shows the
        /// context menu for whatever lies under the cursor.
        /// </summary>
        private void pBox_MouseDown(object sender, MouseEventArgs e)
		{
			Focus();
			pBox.Focus();
			bool fControl = (Control.ModifierKeys & Keys.Control) == Keys.Control;
			bool fAlt = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
			bool fShift = (Control.ModifierKeys & Keys.Alt) == Keys.Alt;
			CObjectWP obj = null;
			if (e.Clicks > 1)
			{
                try {
                    ResetFlags();
                    // Client point to drawing point: a click at (50, 40) with offsX = 200 and
                    // offsY = 0 gives (250, 40).
                    Point ePoint = new Point(e.X, e.Y);
                    ePoint.Offset(offsX, offsY);
                    if (SelectedLine != null) {
                        // Start and end collapse to the click point, giving a zero-size selection
                        // at the double-click position.
                        StartSelection.X = ePoint.X;
                        StartSelection.Y = ePoint.Y;
                        EndSelection.X = ePoint.X;
                        EndSelection.Y = ePoint.Y;
                        // An inner point hit means the double click removes that point; a miss
                        // falls through to the segment test, which inserts a point instead.
                        SelectedLinePoint = SelectedLine.InSelectionPoint(1, 1, ePoint.X, ePoint.Y);
                        if (SelectedLinePoint < 0) {
                            int index = SelectedLine.InSelectionInterval(1, 1, ePoint.X, ePoint.Y);
                            if (index >= 0) {
                                // Segment index n joins Points[n] and Points[n + 1], so the new
                                // point goes between them; for index 2 it becomes Points[3]. It is
                                // then made the moving point, and the cursor is clipped to the box
                                // so the drag that follows moves it until MouseUp releases the
                                // clip.
                                SelectedLine.Points.Insert(index + 1, ePoint);
                                RedrawWindowSelf();
                                SelectedLinePoint = index + 1;
                                m_IsMovingPoint = true;
                                Cursor.Clip = pBox.RectangleToScreen(pBox.ClientRectangle);
                            }
                        }
                        else if (SelectedLinePoint > 0 && SelectedLinePoint < SelectedLine.Points.Count - 1) {
                            // Only inner points are removed; end points at index 0 and Count - 1
                            // stay attached to their objects.
                            SelectedLine.Points.RemoveAt(SelectedLinePoint);
                            RedrawWindowSelf();
                            SelectedLinePoint = -1;
                        }
                    }
                    else if (SelCount > 0) {
                        ObjectForm.SetSelection();
                    }
                } catch {
                }
            }
			else
			{
				switch(e.Button)
				{
					case MouseButtons.Left:
						// m_CanResize is set by MouseMove only while the cursor hovers over an
						// edge of a single selected region or room.
						if (m_CanResize)
						{
							StartResizingRegion();
						}
						else
						{
							EObjectWPPanelType type = EObjectWPPanelType.pt_Select;
							// The active tool comes from the parent when it implements
							// IWPEditorParent; otherwise it comes from ObjectForm.
							if (this.Parent is IWPEditorParent)
								type = ((IWPEditorParent)this.Parent).CurrentType;
							else
								type = ObjectForm.CurrentType;
							if (type == EObjectWPPanelType.pt_Select)
							{
								obj = this.MouseSingleSelection(sender, e);
								// A null hit with m_IsSelecting set means the click landed on
								// empty space and a rubber band has started. Its frame is drawn
								// once, and the cursor is kept inside the box for the drag.
								if (obj == null && m_IsSelecting)
								{
									if (!m_SelectionFrameDrawn)
									{
										DrawSelectionFrame();
									}

									SmartInvalidate();
									Cursor.Clip = pBox.RectangleToScreen(pBox.ClientRectangle);
								}
							}
							else
							{
								switch(type)
								{
									case EObjectWPPanelType.ptGeneralLine:
									case EObjectWPPanelType.ptTCPLine:
									case EObjectWPPanelType.ptFXSLine:
									case EObjectWPPanelType.ptUSBLine:
									case EObjectWPPanelType.ptLogicLine:
                                        {
                                            // In long mode a line is built click by click: the
                                            // first click starts from the clicked object, and each
                                            // later click adds a bend point.
                                            if (m_TransferLong)
                                            {
                                                if (m_IsLongTransfer)
                                                {
                                                    Point p0 = new Point(e.X + offsX, e.Y + offsY);
                                                    if (m_AttachMovingPosition)
                                                    {
                                                        // With attach enabled, the point is moved to the
                                                        // nearest point of an existing line of the active
                                                        // relation type.
                                                        p0 = SearchForNearestLinePoint(p0, ActiveRelation);
                                                    }
                                                    // With Control held, the new point is passed to
                                                    // GetPointArranged together with the previous point.
                                                    // That reference is the last bend point or, before
                                                    // any bend exists, the centre of the first source
                                                    // object; an object at Left 100, Top 50, 24 by 24
                                                    // gives (112, 62).
                                                    if ((fControl) && (m_IsLongTransfer))
                                                    {
                                                        Point p1 = new Point();
                                                        if (m_CreatingPoints.Count > 0)
                                                        {
                                                            p1 = (Point)m_CreatingPoints[m_CreatingPoints.Count - 1];
                                                        }
                                                        else
                                                        {
                                                            CObjectWP ob1 = TransferingObjects[0] as CObjectWP;
                                                            p1 = new Point(ob1.Left + ob1.Width / 2, ob1.Top + ob1.Height / 2);
                                                        }

                                                        p0 = this.GetPointArranged(p0, p1);
                                                    }

                                                    AddPointToLongTransfer(p0.X, p0.Y);
                                                }
                                                else
                                                {
                                                    obj = this.MouseSingleSelection(sender, e);
                                                    // The panel value is cast straight to ERelationType,
                                                    // so these line panel types double as relation
                                                    // types.
                                                    this.ActiveRelation = (ERelationType)type;
                                                    m_IsLongTransfer = true;
                                                    // When CheckTransfer refuses, the long-transfer flag
                                                    // is dropped again so MouseMove draws no line
                                                    // preview.
                                                    if (CheckTransfer())
                                                    {
                                                        StartLongTransfer(e.X + offsX, e.Y + offsY);
                                                        m_IsSelecting = false;
                                                        m_IsMoving = false;
                                                    }
                                                    else
                                                    {
                                                        m_IsLongTransfer = false;
                                                        m_IsMoving = false;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Drag-style drawing: m_IsTransferLeft keeps the
                                                // preview alive through MouseMove, and StopTransfer
                                                // completes the line on MouseUp.
                                                obj = this.MouseSingleSelection(sender, e);
                                                this.ActiveRelation = (ERelationType)type;
                                                m_IsTransferLeft = true;
                                                if (CheckTransfer())
                                                {
                                                    StartTransfer(true, e.X + offsX, e.Y + offsY);
                                                    m_IsMoving = false;
                                                    m_IsSelecting = false;
                                                }
                                                else
                                                {
                                                    m_IsTransferLeft = false;
                                                    m_IsMoving = false;
                                                }
                                            }
                                        }
										break;
                                    case EObjectWPPanelType.ptVirtualPhone:
                                    case EObjectWPPanelType.ptAnalogPhone:
									case EObjectWPPanelType.ptServer:
                                    case EObjectWPPanelType.ptSipGate:
                                    case EObjectWPPanelType.ptUSBPhone:
									case EObjectWPPanelType.ptIpPhone:
									case EObjectWPPanelType.ptComputer:
										// Object tools create one object at the click point, with
										// grid arrangement unless fShift is set.
										UnselectObjects(false);
										Point ableP = new Point(e.X + offsX, e.Y + offsY);
										if (!fShift)
										{
											ableP = GetPointArrangedCreating(ableP);
										}
										// The new object's position is offset 12 units up and left
										// of the arranged point. Width and height are passed as
										// zero.
										CObjectWP newObj = CreateNewObject((EObjectWPType)type, ableP.X - 12, ableP.Y - 12, 0, 0, true);
										// Servers keep the level CreateNewObject gave them; every
										// other created object is put on the current level.
										if (newObj.Type != EObjectWPType.wptypeServer)
										{
											newObj.Level = m_CurrentLevel;
										}
										if (this.Parent is IWPEditorParent)
											((IWPEditorParent)this.Parent).SetObjectCreated();
										else ObjectForm.SetObjectCreated();


                                        // Without the DebugMapCreateIpPhone setting, this break
                                        // leaves the switch right away, so the RedrawWindowSelf
                                        // below is skipped. ModifiedFlag is still set after the
                                        // switch.
                                        string number = lanvaria.Classes.AppConfiguration.AppSettings["DebugMapCreateIpPhone"];
                                        if (number == null)
                                        {
                                            break;
                                        }
                                        int iNumber = Int32.Parse(number);
                                        EObjectWPType myType = (EObjectWPType)type;
                                        if (fAlt)
                                        {
                                            if (fShift)
                                            {
                                                if (fControl && myType == EObjectWPType.wptypeIpPhone)
                                                {
                                                    Random rnd = new Random();
                                                    char c = (char)('a' + rnd.Next(26));
                                                    CObjectWPServer baseSrv = null;
                                                    // The first server found in the level list becomes
                                                    // the far end of every generated relation.
                                                    for (int g = 0; g < m_LevelObjectList.Count; g++)
                                                    {
                                                        baseSrv = m_LevelObjectList[g] as CObjectWPServer;
                                                        if (baseSrv != null)
                                                        {
                                                            break;
                                                        }
                                                    }

                                                    // Generated phones form a grid of 20 per row with 60
                                                    // units between them. Number 25 lands in column 5,
                                                    // row 1, offset by (300, 60). Iteration 0 reuses the
                                                    // object already created above.
                                                    for (int i = 0; i < iNumber; i++)
                                                    {
                                                        int xo = ableP.X - 12 + (i % 20) * 60;
                                                        int yo = ableP.Y - 12 + (i / 20) * 60;
                                                        if (i > 0)
                                                        {
                                                            newObj = CreateNewObject((EObjectWPType)type, xo, yo, 0, 0, false);
                                                            newObj.Level = m_CurrentLevel;
                                                        }

                                                        CObjectWPIpPhone ipPhone = newObj as CObjectWPIpPhone;
                                                        // The caption joins the random letter to a
                                                        // three-digit index, so letter 'k' with i = 7 gives
                                                        // "k007".
                                                        string caption = c.ToString() + i.ToString("000");
                                                        ipPhone.Name = caption;
                                                        ipPhone.UseRegistration = true;
                                                        ipPhone.AccountName = caption;
                                                        ipPhone.AccountPass = caption;
                                                        CRelationLine relation = BuildRelationLine(ipPhone, baseSrv, ERelationType.rtypeTCP, "");

                                                        if (relation != null)
                                                        {
                                                            // Every insert goes to index 1 and pushes earlier
                                                            // inserts further along. Between the first and last
                                                            // points, the bends therefore end up in reverse
                                                            // insert order: server corner, (10, server top +
                                                            // 20), (10, click Y - 50), (click X - 10, click Y -
                                                            // 50), (xo - 10, click Y - 50), (xo - 10, yo).
                                                            relation.Points.Insert(1, new Point(xo - 10, yo));
                                                            relation.Points.Insert(1, new Point(xo - 10, ableP.Y - 50));
                                                            relation.Points.Insert(1, new Point(ableP.X - 10, ableP.Y - 50));
                                                            relation.Points.Insert(1, new Point(10, ableP.Y - 50));
                                                            relation.Points.Insert(1, new Point(10, baseSrv.Top + 20));
                                                            relation.Points.Insert(1, new Point(baseSrv.Left + 20, baseSrv.Top + 20));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        RedrawWindowSelf();
										break;
									case EObjectWPPanelType.ptRegion:
									case EObjectWPPanelType.ptRoom:
										// Region and room tools clear the selection and start a
										// frame at the (optionally arranged) point. MouseMove
										// grows the frame, and MouseUp ends it with
										// StopCreatingRegion.
										UnselectObjects(true);
										Point beginP = new Point(e.X + offsX, e.Y + offsY);
										if (!fShift)
										{
											beginP = GetPointArrangedCreating(beginP);
										}
										StartCreatingRegion(beginP.X, beginP.Y);
										break;
								}
								// Any non-select tool marks the script modified, including a line
								// start that CheckTransfer refused.
								ModifiedFlag = true;
							}
						}
						break;
					case MouseButtons.Right:
                        // Pending operations are cancelled first. A click outside the current
                        // selection selects what was hit and clears the drag flags, so the
                        // following moves and mouse-up do nothing.
                        ClearReversAll();
                        CancelOperation();
						if (!ClickedOnSelection())
						{
							MouseSingleSelection(sender, e);
							m_IsMoving = false;
							m_IsMovingPoint = false;
							m_IsResizing = false;
							m_IsSelecting = false;
						}
						// Every menu item is first reset to a default visibility. The checks below
						// then switch items on according to what lies under the cursor.
						miUndo.Visible = false;
						miL1.Visible = false;
						miObjects.Visible = false;
						miObjectAdd.Visible = false;
						miObjectDelete.Visible = false;
						miObjectDeleteGroup.Visible = false;
						miLines.Visible = false;
						miPointAdd.Visible = false;
						miPointDelete.Visible = false;
						miLevels.Visible = true;
						miMoveToLevel.Visible = false;
						miL2.Visible = false;
						miArrange.Visible = false; 
						miProperties.Visible = false;
                        miTest.Visible = false;
						miL3.Visible = true;
						miRebuild.Visible = true;
						miByDevice.Visible = true;
						miByPlace.Visible = true;
						miByRoom.Visible = true;
                        miSaveImage.Visible = true;

						// bObjects stays true unless the click hits an inner point or a segment of
						// the selected line, or falls inside the single selected object; in that
						// case "add object" is offered.
						bool bObjects = true;
						if (SelectedLine != null)
						{
							int nPointIndex = SelectedLine.InSelectionPoint(1, 1, e.X + offsX, e.Y + offsY);
							// As with double-click removal, only inner points can be deleted; a
							// hit on an end point falls through to the segment test.
							if (nPointIndex > 0 && nPointIndex < SelectedLine.Points.Count - 1)
							{
								miLines.Visible = true;
								miPointDelete.Visible = true;
								bObjects = false;
							}
							else
							{
								int nIndex = SelectedLine.InSelectionInterval(1, 1, e.X + offsX, e.Y + offsY);
								if (nIndex >= 0)
								{
									miLines.Visible = true;
									miPointAdd.Visible = true;
									bObjects = false;
								}
							}
						}
						else
						{
							if (SelCount == 1)
							{
								CObjectWP objTest = SelectedObjects[0] as CObjectWP;
								if (objTest.InSelection(1, 1, e.X + offsX, e.Y + offsY))
								{
									miProperties.Visible = true;
									miL2.Visible = true;
									bObjects = false;
								}

								// The test item depends only on the selected object being an
								// analog phone, not on whether the click fell inside it.
								var type = objTest.Type;
								if (type == EObjectWPType.wptypeAnalogPhone)
								{
									miTest.Visible = true;
									miL2.Visible = true;
									
								}
							}
							else if (SelCount > 1)
							{
								miArrange.Visible = true;
							}
						}

						// bInsideWork is true only when the selection is non-empty and every
						// selected object is a region or room; only then is group delete offered.
						bool bInsideWork = SelCount > 0;
						for (int i = 0; i < SelCount; i++)
						{
							CObjectWP obj1 = (CObjectWP)SelectedObjects[i];
							if ((obj1.Type != EObjectWPType.wptypeRegion) && (obj1.Type != EObjectWPType.wptypeRoom))
							{
								bInsideWork = false;
								break;
							}
						}

						if ((SelCount > 0) || (SelectedLine != null))
						{
							miObjects.Visible = true;
							miObjectDelete.Visible = true;
						}

						if (bInsideWork)
						{
							miObjects.Visible = true;
							miObjectDeleteGroup.Visible = true;
						}

						if (bObjects)
						{
							miObjects.Visible = true;
							miObjectAdd.Visible = true;
						}

						// The level submenu is rebuilt on every right click. It is filled only
						// when the script has more than one level and something is selected.
						miMoveToLevel.MenuItems.Clear();
						if (m_Script.Levels.Count > 1 && SelectedObjects.Count > 0)
						{
							miMoveToLevel.Visible = true;
							ArrayList alMenu = new ArrayList();
							IDictionaryEnumerator ienum = m_Script.Levels.GetEnumerator();
							while (ienum.MoveNext())
							{
								// Levels are enumerated as index keys with name values.
								// ArrayList.Sort orders them by CObjectString's own comparison.
								int index = (int)ienum.Key;
								string strLevelName = (string)ienum.Value;
								alMenu.Add(new CObjectString(index, strLevelName));
							}

							alMenu.Sort();

							int c = 0;
							int nSelColor = 0;
							for (int i = 0; i < alMenu.Count; i++)
							{
								CObjectString objOS = alMenu[i] as CObjectString;
								int nLevelIndex = (int)objOS.ObjIndex;
								if (nLevelIndex != m_CurrentLevel)
								{
									if (nSelColor < nLevelIndex)
									{
										nSelColor = nLevelIndex;
									}

									MenuItem miLevel = new MenuItem();
									miMoveToLevel.MenuItems.Add(miLevel);
									miLevel.Text = objOS.Caption;
									// c counts only the items actually added, because the current
									// level is skipped. With levels 0, 1 and 2 and current level
									// 1, menu item 0 maps to level 0 and item 1 to level 2 in
									// m_HashMiIndex. Every item shares miLevelDyn_Click.
									miLevel.Index = c++;
									m_HashMiIndex[miLevel.Index] = nLevelIndex;
									miLevel.Click += new EventHandler(miLevelDyn_Click);
									miLevel.Visible = true;
								}
							}
						}

						// The popup position is stored in client coordinates, without the scroll
						// offset.
						PopupMouseX = e.X;
						PopupMouseY = e.Y;
						context.Show(this, new Point(e.X, e.Y));
						break;
				}
			}
		}

		/// <summary>
		/// Does nothing outside editor mode. While an operation runs, the view scrolls near the
		/// edges. The first matching mode then updates EndSelection and its preview: selecting,
		/// line transfer, moving, region creation, point moving, resizing. With no mode set,
		/// hovering a single selected region or room updates m_CanResize.
		/// </summary>
		private void pBox_MouseMove(object sender, MouseEventArgs e)
		{
			if (!m_Editor)
			{
				return;
			}

			bool fControl = (Control.ModifierKeys & Keys.Control) == Keys.Control;
			bool fShift = (Control.ModifierKeys & Keys.Alt) == Keys.Alt;
			// Auto-scroll applies only while one of these operations is running.
			bool fOper = m_IsSelecting || m_IsMoving || m_IsTransferLeft || m_IsCreatingRegion || m_IsLongTransfer;
			#region [c.MOVING AND OPERATION SECTION BY MOUSE MOVE]
			if (fOper)		//[c.MOVING AND OPERATION SECTION BY MOUSE MOVE]
			#endregion
			{
				Rectangle rect = pBox.ClientRectangle;
				ShouldOffsetX = 0;
				ShouldOffsetY = 0;

				#region [d.OFFSET REGION]
				// Within 10 pixels of an edge the view shifts 20 units; with a box width of 500,
				// e.X = 495 gives ShouldOffsetX = 20. Left and top checks run last, so they win
				// when both apply.
				if (e.X > rect.Width - 10)
				{
					ShouldOffsetX = 20;
				}
				if (e.Y > rect.Height - 10)
				{
					ShouldOffsetY = 20;
				}
				if (e.X < 10)
				{
					ShouldOffsetX = -20;
				}
				if (e.Y < 10)
				{
					ShouldOffsetY = -20;

				}
				// Scrolling left or up is cancelled once the offset is already at zero or below.
				if (ShouldOffsetX < 0)
				{
					if (offsX <= 0)
					{
						ShouldOffsetX = 0;
					}
				}

				if (ShouldOffsetY < 0)
				{
					if (offsY <= 0)
					{
						ShouldOffsetY = 0;
					}

				}

				if ((ShouldOffsetX != 0) || (ShouldOffsetY != 0))
				{
					MoveImage(ShouldOffsetX, ShouldOffsetY);
				}
				#endregion			//[d.OFFSET REGION]
			}

			#region [f.SELECTION IN DRAW];
			if (m_IsSelecting)		//[f.SELECTION IN DRAW];
			{
				// The Temp points hold the normalized rectangle. Start (100, 80) with end (40,
				// 120) gives TempStart (40, 80) and TempEnd (100, 120). SelectObjects uses them
				// for the frame test.
				EndSelection.X = e.X + offsX;
				EndSelection.Y = e.Y + offsY;
				TempStartSelection.X = Math.Min(StartSelection.X, EndSelection.X);
				TempStartSelection.Y = Math.Min(StartSelection.Y, EndSelection.Y);
				TempEndSelection.X = Math.Max(StartSelection.X, EndSelection.X);
				TempEndSelection.Y = Math.Max(StartSelection.Y, EndSelection.Y);
				SelectObjects();
				if (!m_SelectionFrameDrawn)
				{
					DrawSelectionFrame();
				}

				SmartInvalidate();
			}
			#endregion
            else if (m_IsTransferLeft || m_IsLongTransfer)
            {
                // Line preview: EndSelection follows the mouse, optionally snapped to an existing
                // line point.
                Point mousePoint = new Point(e.X + offsX, e.Y + offsY);
                if (m_AttachMovingPosition)
                {
                    mousePoint = SearchForNearestLinePoint(mousePoint, ActiveRelation);
                }

				Point p0;

                EndSelection.X = mousePoint.X;
                EndSelection.Y = mousePoint.Y;

                // Control arrangement applies only to long transfers. It uses the same reference
                // point as MouseDown, so the preview matches the point a click would add.
                if ((fControl) && (m_IsLongTransfer))
                {
                    p0 = new Point();
                    if (m_CreatingPoints.Count > 0)
                    {
                        p0 = (Point)m_CreatingPoints[m_CreatingPoints.Count - 1];
                    }
                    else
                    {
                        CObjectWP ob1 = TransferingObjects[0] as CObjectWP;
                        p0 = new Point(ob1.Left + ob1.Width / 2, ob1.Top + ob1.Height / 2);
                    }

                    mousePoint = this.GetPointArranged(mousePoint, p0);
                    EndSelection.X = mousePoint.X;
                    EndSelection.Y = mousePoint.Y;
                }

                // With a non-zero selection in a transfer mode, SelectObjects returns the object
                // or line under the cursor as a possible target.
                object obj = SelectObjects();

                // Targets are recomputed from scratch on every move.
                m_TransferToObj = null;
                m_TransferToLine = null;
                bool bSelectObjFront = false;
                bool bSelectLineFront = false;
				if (obj != null)
				{
					if (obj is CObjectWP)
					{
						CObjectWP objNew = obj as CObjectWP;
						m_TransferToObj = objNew;
						this.TransferTo = obj;
						// TransferTo is assigned before the checks. Only the highlight depends on
						// the type being in RelationTypesAllowed and on the object not being one
						// of the sources.
						if (this.RelationTypesAllowed.Contains(objNew.Type))
						{
							if (!this.TransferingObjects.Contains(objNew))
							{
								bSelectObjFront = true;
								if (!m_TransferSelectedDrawn)
								{
									DrawTransferSelected();
								}
							}
						}
						else
						{
							objNew = null;
						}
					}
					else if (obj is CRelationLine)
					{
						bool bOk = true;
						Point mouseP = new Point(e.X + offsX, e.Y + offsY);
						// While no bend point exists, a line under the cursor is rejected if the
						// cursor is within half a source's width plus 10 of its centre. For a
						// 24-wide object, that is 22 units.
						for (int i = 0; i < this.TransferingObjects.Count; i++)
						{
							CObjectWP obj1 = this.TransferingObjects[i] as CObjectWP;
							Point obp = new Point(obj1.Left + obj1.Width / 2, obj1.Top + obj1.Height / 2);
							if ((m_CreatingPoints.Count == 0) && (this.GetPointDistance(obp, mouseP) < (obj1.Width / 2 + 10)))
							{
								this.TransferTo = null;
								bOk = false;
								break;
							}
						}

						if (bOk)
						{
							CRelationLine line = obj as CRelationLine;
							// The end whose type has the lower enum value is compared with the
							// first selected object. The line becomes the target only when
							// GetRelationIndex returns a value above zero.
							CObjectWP obj1 = (int)line.Object1.Type <= (int)line.Object2.Type ? line.Object1 : line.Object2;
							CObjectWP objCheck = SelectedObjects[0] as CObjectWP;
							int index = GetRelationIndex(obj1, objCheck);
							if (index > 0)
							{
								this.TransferTo = obj;
							}
							else
							{
								this.TransferTo = null;
							}

							m_TransferToLine = line;
							if (TransferTo != null)
							{
								bSelectLineFront = true;
								if (!m_TransferSelectedDrawn)
								{
									DrawTransferSelectedLine();
								}
							}
						}
					}
					else
					{
						this.TransferTo = null;
					}
				}
				else
				{
					this.TransferTo = null;
				}

				// Highlights not confirmed on this move are cleared, so an earlier target does not
				// stay highlighted.
				if (!bSelectObjFront)
				{
					ClearTransferSelected();
				}

				if (!bSelectLineFront)
				{
					ClearTransferSelectedLine();
				}

				// Drag transfers draw their straight preview; long transfers draw the interval
				// from the last point to the mouse.
				if (m_IsTransferLeft)
				{
					if (!m_TransferDrawn)
					{
						DrawTransfer();
					}
				}
				else
				{
					if (!m_LineNewIntervalDrawn)
					{
						DrawNewLineIntervalFrame();
					}
				}

				SmartInvalidate();
            }
            else if (m_IsMoving)
            {
                // Control arranges the mouse point relative to where the drag began.
                Point mousePoint = new Point(e.X + offsX, e.Y + offsY);
                if (fControl)
                {
                    CObjectWP mainOb = SelectedObjects[0] as CObjectWP;
                    mousePoint = this.GetPointArranged(mousePoint, m_MovingMouseStartPoint);
                }

                // Arrangement applies to the object's top-left corner, not to the mouse. An object
                // at (100, 100) grabbed at (110, 105) has a grab offset of (10, 5). A mouse at
                // (157, 133) gives a corner of (147, 128), which is arranged, and the offset is
                // added back.
                if (!fShift)
                {
                    Point moveP = new Point(m_MovingMouseStartPoint.X - m_MovingStartPoint.X, m_MovingMouseStartPoint.Y - m_MovingStartPoint.Y);
                    Point p3 = new Point(mousePoint.X - moveP.X, mousePoint.Y - moveP.Y);
                    p3 = GetPointArrangedCreating(p3);
                    mousePoint.X = p3.X + moveP.X;
                    mousePoint.Y = p3.Y + moveP.Y;
                }

                // Objects are moved only when the resulting point changes, so repeated events at
                // the same spot cost nothing.
                if (mousePoint != TempStartSelection)
                {
                    TempStartSelection = mousePoint;
                    MoveSelectedObjects(false);
                }
            }
            #region [l.BUILDING REGION MAIN]
            else if (m_IsCreatingRegion)		//[l.BUILDING REGION MAIN]
			{
				// Region creation uses the same normalized rectangle as selection, with the free
				// corner arranged unless fShift is set.
				Point ableP = new Point(e.X + offsX, e.Y + offsY);
				if (!fShift)
				{
					ableP = GetPointArrangedCreating(ableP);
				}
				EndSelection.X = ableP.X;
				EndSelection.Y = ableP.Y;
				TempStartSelection.X = Math.Min(StartSelection.X, EndSelection.X);
				TempStartSelection.Y = Math.Min(StartSelection.Y, EndSelection.Y);
				TempEndSelection.X = Math.Max(StartSelection.X, EndSelection.X);
				TempEndSelection.Y = Math.Max(StartSelection.Y, EndSelection.Y);
				if (!m_RegionFrameDrawn)
				{
					DrawRegionFrame();
				}

				SmartInvalidate();
			}
			#endregion
			else if (m_IsMovingPoint)
			{
				Point pMouse = new Point(e.X + offsX, e.Y + offsY);
                if (m_AttachMovingPosition)
                {
                    // Snapping uses the selected line's own relation type.
                    pMouse = SearchForNearestLinePoint(pMouse, SelectedLine.Type);
                }

				EndSelection.X = pMouse.X;
				EndSelection.Y = pMouse.Y;
				if (!m_MovingPointDrawn)
				{
					DrawMovingPointFrame();
				}

				SmartInvalidate();
			}
            #region [.RESIZE MAIN]
            else if (m_IsResizing)		//[.RESIZE MAIN]
			{
				// Resizing follows the same pattern as region creation, with its own preview
				// frame.
				Point pMouse = new Point(e.X + offsX, e.Y + offsY);
				if (!fShift)
				{
					pMouse = GetPointArrangedCreating(pMouse);
				}

				EndSelection.X = pMouse.X;
				EndSelection.Y = pMouse.Y;
				TempStartSelection.X = Math.Min(StartSelection.X, EndSelection.X);
				TempStartSelection.Y = Math.Min(StartSelection.Y, EndSelection.Y);
				TempEndSelection.X = Math.Max(StartSelection.X, EndSelection.X);
				TempEndSelection.Y = Math.Max(StartSelection.Y, EndSelection.Y);
				if (!m_RegionResizingFrameDrawn)
				{
					DrawRegionResizingFrame();
				}

				SmartInvalidate();
			}
			#endregion
			#region [g.CURSOR SHAPING ON REGION]
			else if (SelCount == 1)		//[g.CURSOR SHAPING ON REGION]
			{
				// Reset on every idle move, so m_CanResize is true only while the cursor is over a
				// resizable edge of a single selected region or room.
				m_CanResize = false;
				EObjectWPPanelType wpType = EObjectWPPanelType.pt_Select;
				if (this.Parent is IWPEditorParent)
					wpType = ((IWPEditorParent)this.Parent).CurrentType;
				else
					wpType = ObjectForm.CurrentType;

				CObjectWP obj = (CObjectWP)SelectedObjects[0];
				if (obj.Type == EObjectWPType.wptypeRegion || obj.Type == EObjectWPType.wptypeRoom)
				{
					int mX = e.X + offsX;
					int mY = e.Y + offsY;
					if (this.CanResizingRegion(obj, mX, mY))
						m_CanResize = true;
				}
			}
			#endregion
			// Outside a resize edge, the control's cursor is reset.
			if (!m_CanResize)
			{
				ClientStatic.CursorClearToControl(this);
			}
		}

		/// <summary>
		/// The cursor clip is released before anything else, even outside editor mode. A left
		/// release finishes the active mode, then stores the selection in PrevSelected and resets
		/// the shared selection points. A long transfer that has not reached a valid target returns
		/// early.
		/// </summary>
		private void pBox_MouseUp(object sender, MouseEventArgs e)
		{
            Cursor.Clip = CGraphic.ScreenBounds;

            if (!m_Editor)
            {
                return;
            }

			switch(e.Button)
			{
                case MouseButtons.Left:
                    #region [d.STOP TRANSFER]
                    if (m_IsTransferLeft)		//[d.STOP TRANSFER]
                    {
                        if (StopTransfer())
                        {
                            ModifiedFlag = true;
                            if (this.Parent is IWPEditorParent)
                                ((IWPEditorParent)this.Parent).SetObjectCreated();
                            else ObjectForm.SetObjectCreated();
                        }
                    }
                    #endregion
                    else if (m_IsLongTransfer)
                    {
                        // The clip is restored here, and the early return below skips the final
                        // release and ClearReversAll. Between clicks, the long transfer therefore
                        // keeps its points, its flags and the clipped cursor.
                        Cursor.Clip = pBox.RectangleToScreen(pBox.ClientRectangle);
                        bool bEnd = false;
                        if (this.TransferTo != null && this.CanBuildLine())
                        {
                            if (StopLongTransfer())
                            {
                                ModifiedFlag = true;
                                if (this.Parent is IWPEditorParent) ((IWPEditorParent)this.Parent).SetObjectCreated();
                                else ObjectForm.SetObjectCreated();
                                bEnd = true;
                            }
                        }

                        if (!bEnd)
                        {
                            return;
                        }
                    }
                    else if (m_IsMoving && m_WasMoved)
                    {
                        // MoveSelectedObjects(true) commits the move; MouseMove only called it
                        // with false.
                        m_MovingFrameDrawn = false;
                        m_IsMoving = false;
                        if (SelectedObjects.Count > 0)
                        {
                            CObjectWP mainObj = SelectedObjects[0] as CObjectWP;
                            MoveSelectedObjects(true);
                        }

                        RedrawWindowSelf();
                        m_WasMoved = false;
                        Cursor.Clip = CGraphic.ScreenBounds;
                        ModifiedFlag = true;
                    }
                    else if (m_IsSelecting)
                    {
                        SmartInvalidate();
                        ClearSelectionFrame();
                        Cursor.Clip = CGraphic.ScreenBounds;
                        cbLevel.Refresh();
                    }
                    #region [l.STOP CREATING REGION]
                    else if (m_IsCreatingRegion)		//[l.STOP CREATING REGION]
                    {
                        StopCreatingRegion();
                        Cursor.Clip = CGraphic.ScreenBounds;
                        if (this.Parent is IWPEditorParent) ((IWPEditorParent)this.Parent).SetObjectCreated();
                        else ObjectForm.SetObjectCreated();
                    }
                    #endregion
                    else if (m_IsMovingPoint)
                    {
                        StopMovingPoint();
                    }
                    #region [h.STOP MENUALL RESIZING]
                    else if (m_IsResizing)		//[h.STOP MENUALL RESIZING]
                    {
                        StopResizing();
                        Cursor.Clip = CGraphic.ScreenBounds;
                    }
                    #endregion

                    // Objects selected now are marked PrevSelected, so the next rubber-band drag
                    // does not drop them when they fall outside its frame.
                    for (int i = 0; i < m_LevelObjectList.Count; i++)
                    {
                        CObjectWP obj = (CObjectWP)m_LevelObjectList[i];
                        if (obj.Selected == true)
                        {
                            obj.PrevSelected = true;
                        }
                    }

                    ShouldOffsetX = 0;
                    ShouldOffsetY = 0;
                    // Only the selecting, moving and region-creation flags are cleared here.
                    // Transfer, point-moving and resizing flags are not touched by this block.
                    m_IsSelecting = false;
                    m_IsMoving = false;
                    m_IsCreatingRegion = false;
                    StartSelection.X = 0;
                    StartSelection.Y = 0;
                    EndSelection.X = 0;
                    EndSelection.Y = 0;
                    SmartInvalidate();

                    // Double clicks reach pBox_DoubleClick through this call after the release is
                    // handled.
                    if (e.Clicks > 1)
                    {
                        pBox_DoubleClick(sender, e);
                    }

                    break;
                case MouseButtons.Right:
                    break;
            }

            Cursor.Clip = CGraphic.ScreenBounds;

            // The object form is refreshed after every mouse release while it is shown.
            if (ObjectForm != null && ObjectForm.Visible)
            {
                ObjectForm.Refresh();
            }

            ClearReversAll();
		}

		/// <summary>
		/// Opens the properties only when exactly one object is selected and the current mouse
		/// position, converted to drawing coordinates, lies inside it. Exceptions are logged.
		/// </summary>
		private void pBox_DoubleClick(object sender, EventArgs e)
		{
            try
            {
                bool fSet = false;
                if (SelCount == 1)
                {
                    Point p = new Point(Control.MousePosition.X, Control.MousePosition.Y);
                    p = pBox.PointToClient(p);
                    CObjectWP obj = (CObjectWP)SelectedObjects[0];
                    if (obj.InSelection(1, 1, (p.X + offsX), (p.Y + offsY)))
                    {
                        fSet = true;
                    }
                }

                if (fSet)
                {
                    SetProperties();
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
		}

		private void Select(CObjectWP obj)
		{
		}

		private void Unselect(CObjectWP obj)
		{
		}

		/// <summary>
		/// Called from MouseMove. A zero-size selection acts as a click hit test that can select a
		/// line, select or toggle objects, and start a move or rubber band. A non-zero one either
		/// finds a transfer target or applies the rubber-band frame. Returns the hit object or
		/// line, or null.
		/// </summary>
		private object SelectObjects()
		{
			bool fShift = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
			object res = null;
			bool fSel = false;
			bool fDeSel = false;
			bool fUpdateAll = false;
			int nOldCount = SelCount;

			// Equal start and end points mean a click rather than a drag.
			if ((StartSelection.X == EndSelection.X) && (StartSelection.Y == EndSelection.Y))
			{
				res = ClickedOnObject(ref fSel, ref fDeSel);
				if (res is CRelationLine)
				{
					bool bNeedReDraw = false;
					if (SelectedLine != res)
					{
						UnselectObjects(false);
						SelectedLine = res as CRelationLine;
						bNeedReDraw = true;
					}

					// On the clicked line, an inner point starts point dragging. End points are
					// found but not dragged.
					SelectedLinePoint = SelectedLine.InSelectionPoint(1, 1, TempStartSelection.X, TempStartSelection.Y);
					if (SelectedLinePoint >= 0)
					{
						if ((SelectedLinePoint != 0) && (SelectedLinePoint != SelectedLine.Points.Count - 1))
						{
							m_IsMovingPoint = true;
							Cursor.Clip = pBox.RectangleToScreen(pBox.ClientRectangle);
						}
					}

					if (bNeedReDraw)
					{
						RedrawWindowSelf();
					}

					return res;
				}
				else
				{
					// Clicking any non-line object drops the line selection; clicking empty space
					// leaves it to be cleared below.
					if ((!(res is CRelationLine)) && (res != null))
					{
						SelectedLine = null;
					}
				}

				if (res is CObjectWP)
				{
					CObjectWP obp = res as CObjectWP;
					// Shift toggles membership. Without Shift, clicking an object that is already
					// selected keeps the whole group so it can be dragged together.
					if (fShift)
					{
						if (obp.Selected)
						{
							obp.Selected = false;
							SelectedObjects.Remove(obp);
						}
						else
						{
							obp.Selected = true;
							SelectedObjects.Add(obp);
						}

						fUpdateAll = true;
					}
					else
					{
						if (!SelectedObjects.Contains(obp))
						{
							UnselectObjects(false);
							obp.Selected = true;
							SelectedObjects.Add(obp);
							fUpdateAll = true;
						}
					}
				}

				if (fUpdateAll)
				{
					RedrawWindowSelf();
				}

				if (res != null)
				{
					// A move starts only without Shift. It records the first selected object's
					// top-left and the mouse start, from which MouseMove derives the grab offset.
					if ((SelCount > 0) && (!fShift))
					{
						m_IsMoving = true;
						CObjectWP mainObject = SelectedObjects[0] as CObjectWP;
						m_MovingStartPoint.X = mainObject.Left;
						m_MovingStartPoint.Y = mainObject.Top;
						m_MovingMouseStartPoint.X = StartSelection.X;
						m_MovingMouseStartPoint.Y = StartSelection.Y;
					}

					return res;
				}
				else
				{
					// On empty space, a click without Shift clears any selection. With Shift only
					// a selected line is cleared, keeping the objects. Either way a rubber band
					// starts.
					if (fShift)
					{
						if (SelectedLine != null)
						{
							UnselectObjects(true);
						}
					}
					else if ((nOldCount > 0) || (SelectedLine != null))
					{
						UnselectObjects(true);
					}
					m_IsSelecting = true;
					return null;
				}
			}
			else
			{
				// During line drawing the drag finds the target under the cursor. For the listed
				// terminal source types, when CanBuildLine rejects that target, a line of the
				// form's current relation type is tried instead.
				if (m_IsTransferLeft || m_IsLongTransfer)
				{
					if (TransferingObjects.Count > 0)
					{
						res = OverObject(ref fSel, ref fDeSel);
						CObjectWP obj = TransferingObjects[0] as CObjectWP;
						switch (obj.Type)
						{
							case EObjectWPType.wptypeSipGate:
							case EObjectWPType.wptypeComputer:
							case EObjectWPType.wptypeAnalogPhone:
							case EObjectWPType.wptypeUSBPhone:
							case EObjectWPType.wptypeIpPhone:
                            case EObjectWPType.wptypeVirtualPhone:

								if (!this.CanBuildLine(TransferingObjects[0], res, false))
								{
									res = OverLine((ERelationType)ObjectForm.CurrentType);
								}

								break;
						}
					}
				}
				else
				{
					// Objects fully inside the frame on the current level are added. Objects
					// outside it are removed unless they were selected before this drag, which
					// lets a Shift-started band extend an earlier selection.
					for (int i = m_LevelObjectList.Count - 1; i >= 0; i--)
					{
						CObjectWP obj = (CObjectWP)m_LevelObjectList[i];
						if (obj.InSelectionFull(1, 1, TempStartSelection.X, TempStartSelection.Y, TempEndSelection.X, TempEndSelection.Y, m_CurrentLevel))
						{
							if (!obj.Selected)
							{
								obj.Selected = true;
								SelectedObjects.Add(obj);
								fUpdateAll = true;
								if (fSel)
								{
									Select(obj);
								}
							}
						}
						else
						{
							if (obj.Selected && (!obj.PrevSelected))
							{
								obj.Selected = false;
								SelectedObjects.Remove(obj);
								fUpdateAll = true;
								if (fDeSel)
								{
									Unselect(obj);
								}
							}
						}
					}
				}

				if (fUpdateAll)
				{
					RedrawWindowSelf();
				}

				// In rubber-band mode res stays null, because no single target is returned.
				return res;
			}
		}
	}
}
