/*
 * Mouse handling for the script editor's picture box, plus helpers for drawing and resizing region
 * frames and for picking free names, ids and layers. When m_Editor is false, a press only changes
 * the single selection and reports it. In edit mode, MouseDown picks a gesture from the button,
 * click count, Ctrl, Shift and held digit keys: rubber-band selection, move, transfer drag, region
 * creation, region resize, new object or context menu. MouseMove updates the active gesture,
 * scrolls near the edges and draws its frame. MouseUp commits the gesture and clears every
 * overlay. The handlers share state through the m_Is* flags, MBLeft/MBRight, and
 * StartSelection/EndSelection, which are content coordinates (client position plus offsX/offsY);
 * pt_TempStartSelection/pt_TempEndSelection hold the same rectangle normalized to top-left and
 * bottom-right.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Linq;

using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service;

using galriTra.Controls;



namespace galriTra.Management.ScriptRedactors
{
    /// <summary>
    /// Summary description for ScriptRedactor.
    /// </summary>
    public partial class ScriptRedactor : UserControl, IRedactorProperties, IClientKeyDown, IgalriTraKeyUp
    {
        #region Обработчики мыши
			/// <summary>
			/// Entry point for every press. It hides the player, takes focus and then branches on
			/// mode, click count and button; an exception from any branch is logged rather than
			/// shown.
			/// </summary>
			private void pBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
			{
				ClientPlayer.HidePlayer();
				this.Focus();
				try
				{
                    #region в режиме выполнения
				    // In run mode a press only replaces the selection with the object under the
				    // cursor. MakeChangeSelection fires only when the new first selected object
				    // differs from the one that was selected alone before the click.
				    if (!m_Editor)
				    {
				        ResetFlags();
				        // Releases any cursor clip left by an earlier gesture before selecting.
				        Cursor.Clip = CGraphic.ScreenBounds;
				        UnselectObjects();
				        CObject oldSel = null;
				        // oldSel is captured only when exactly one object is selected. With zero
				        // or several selected it stays null, so any hit counts as a change.
				        if (SelectedObjects.Count == 1) oldSel = (CObject)SelectedObjects[0];
				        MouseSingleSelection(sender, e);
				        ResetFlags();
				        if (SelectedObjects.Count > 0)
				        {
				            CObject newSel = (CObject)SelectedObjects[0];
				            if (newSel!=oldSel) MakeChangeSelection(newSel);
				            RedrawWindowSelf();
				        }
                        return;
				    }
                    #endregion

				    bool CtrlDown = (Control.ModifierKeys & Keys.Control) == Keys.Control;
                    bool ShiftDown = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
				    // Maps the held digit key to 1..9, with the 0 key giving 10 and no key giving
				    // -1. The first held key in the order 1..9, 0 wins, so holding 3 and 5 gives
				    // 3.
				    int idx = KeyInt1 ? 1 : KeyInt2 ? 2 : KeyInt3 ? 3 : KeyInt4 ? 4 : KeyInt5 ? 5 : KeyInt6 ? 6 : KeyInt7 ? 7 : KeyInt8 ? 8 : KeyInt9 ? 9 : KeyInt0 ? 10 : -1;
				    CObject singsel = null;
				    // A double click replaces the selection with the hit object and passes it to
				    // MakeDblClickedObject. Its errors are shown in a message box instead of being
				    // logged, and the handler returns without running the button logic.
				    if (e.Clicks > 1) //DoubleClick
				    {
				        try
				        {
				            ResetFlags();
				            Cursor.Clip = CGraphic.ScreenBounds;
				            UnselectObjects(); 
						
				            CtrlDown = false;
                            ShiftDown = false;
				            singsel = MouseSingleSelection(sender, e);
				            ResetFlags();
				            if (SelectedObjects.Count > 0)
				            {
				                CObject o = (CObject) SelectedObjects[0];
				                MakeDblClickedObject(o);
				                RedrawWindowSelf();
				            }
				        }
				        catch (Exception dblex)
				        {
				            lanvariaMB.ShowError(dblex.ToString());
				        }
				        return;
				    }
					if (e.Button == System.Windows.Forms.MouseButtons.Left) //прямоугольник
					{
						MBLeft = true;
                        // m_CanResize is set by MouseMove while the pointer hovers a corner of the
                        // single selected region. A left press then starts resizing instead of
                        // selecting.
                        if (m_CanResize)
                        {
                            StartResizingRegion();
                            return;
                        }
						// When the parent does not implement IRedactorChangeParent, ElTypesel
						// stays 0, and the switch takes whichever case has that value, if any.
						ERedactorObject ElTypesel = 0;
						if (this.Parent is IRedactorChangeParent)
							ElTypesel = ((IRedactorChangeParent)Parent).GetCurrentElementTypeSelected();
						switch (ElTypesel)
						{
							case ERedactorObject.Objects:
								// The count is taken before the click changes the selection, so a
								// click on empty space reports a change only when something was
								// selected before.
								int oldSelCount = SelCount;
								singsel = MouseSingleSelection(sender, e);
								if (singsel!=null)
								{//Выбрали 1 объект
									// With Shift held, the hit object is selected but
									// MakeClickedObject is not called.
									if (!ShiftDown) MakeClickedObject(singsel);
								}else //Щелкнули на пустом месте и снимаем выделение тоже
                                {
                                    if (oldSelCount!=0) MakeChangeSelection(null);
                                }
								// Ctrl or a held digit key on a hit object, without Shift, turns
								// the press into a left transfer drag. idx is passed on, so Ctrl
								// alone passes -1.
								if (idx > 0 || CtrlDown)
								{
									if (!ShiftDown && singsel!=null)
									{
										StartTransfer(true, idx);
										return;
									}
								}
								// If the click left a rubber-band selection active, its frame is
								// drawn once and the cursor is clipped to the picture box, so the
								// drag cannot leave it until MouseUp releases the clip.
								if (m_IsSelecting)
								{
									if(!m_SelectionFrameDrawn) DrawSelectionFrame();
									SmartInvalidate();
									Cursor.Clip = pBox.RectangleToScreen(pBox.ClientRectangle);
								}
								break;
							case ERedactorObject.NewElement:
								int type2 = 0;
								type2 = ((IRedactorChangeParent)Parent).GetCurrentObjectTypeSelected();
								// Region creation is a drag: this branch only records the start
								// point and returns, and MouseUp finishes it through
								// StopCreatingRegion.
								if (type2==(int)EObjectH.Region)//Кадр
								{
									UnselectObjects(true);
									// Converts the click to content coordinates: a click at X=50
									// with offsX=200 starts the frame at 250.
									Point pt = new Point(e.X + offsX, e.Y + offsY);
									StartCreatingRegion(pt.X, pt.Y);
									return;
								}else
								{
									UnselectObjects();
									// Other object types are created at once at the click, and
									// CreateNewObject receives the raw client coordinates rather
									// than offset ones. The new object becomes the only selection.
									CObject newobj = CreateNewObject(type2,e.X,e.Y);
									SelectedObjects.Add(newobj);
									(Parent as IRedactorChangeParent).SetSelectionObjectActive();
							
									MakeChangeSelection(newobj);
								}
								// Only the immediate-creation path reaches this line, because the
								// region path has already returned.
								ModifiedFlag = true;
								break;
						}
					}else if (e.Button == System.Windows.Forms.MouseButtons.Right) //Выделение прямоугольника/перемещение/перетаскивание объекта
					{
						MBRight = true;
						// During a move, each right press toggles copy mode and its hand cursor.
						// MouseUp on the left button then copies the objects before moving them.
						if (m_IsMoving)
						{
							m_IsCopying = !m_IsCopying;
                            if (m_IsCopying)
                                ClientStatic.CursorSetToControl(Cursors.Hand, this);
                            else
                                ClientStatic.CursorClearToControl(this);
						}else if (!MBLeft)
						{
							singsel = MouseSingleSelection(sender, e);
							m_IsSelecting = false;
							m_IsMoving = false;
							// Ctrl+right on an object, without Shift, starts a right transfer with
							// no index. Otherwise the context menu opens.
							if (CtrlDown && !ShiftDown && singsel != null)
							{
								StartTransfer(false, -1);
							}else
							{
							    // Menu availability follows the selection count and the paste
							    // buffer. The Cut/Copy/Paste flags mirror it for code outside
							    // these handlers.
							    menuCut.Enabled = SelCount > 0;
							    menuCopy.Enabled = SelCount > 0;
							    menuPaste.Enabled = (Buffer.Count > 1);
							    menuDel.Enabled = SelCount > 0;

							    bool runmenu = false;
								// The play items appear only when exactly one object is selected
								// and it is a Line or PhoneLine.
								if (SelectedObjects.Count == 1)
								{
									var o = SelectedObjects[0] as CObjectH;
									if (o.TypeH==EObjectH.Line || o.TypeH==EObjectH.PhoneLine)
										runmenu = true;
								}
								menuPlay.Visible = menuPlayLine.Visible = runmenu;
								CutEn = menuCut.Enabled;
								CopyEn = menuCopy.Enabled;
								PasteEn = menuPaste.Enabled;
                                // Stores the press position in picture-box client coordinates for
                                // use by the menu commands.
                                PopupMouseX = e.X;
                                PopupMouseY = e.Y;
								// The menu is shown on the parent form, so the point goes from
								// picture-box client to screen and then to form client
								// coordinates.
								contextMenu.Show(this.ParentForm,
                                    this.ParentForm.PointToClient(pBox.PointToScreen(new Point(e.X, e.Y))));
							}
						}
					}
				}
				catch(Exception ex)
				{
					ClientStatic.Log(ex.ToString());
				} 		
			}

			/// <summary>
			/// Tracks the active gesture; in run mode moves are ignored.
			/// </summary>
			private void pBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
			{
				if (!m_Editor) return;
				try
				{
				    bool CtrlDown = (Control.ModifierKeys & Keys.Control) == Keys.Control;
				    // Autoscroll during any drag. Within 10 px of an edge, the view shifts by 20
				    // px that way: with a width of 400, X=395 exceeds 390 and gives +20. Left and
				    // up scrolling are cancelled once the offset is already at 0 or below.
				    if (m_IsSelecting || m_IsMoving || m_IsTransferLeft || m_IsTransferRight || m_TransferIdx > 0)
					{
						Rectangle re = pBox.ClientRectangle;
						m_ShouldOffsetX = 0;
						m_ShouldOffsetY = 0;
						if (e.X > re.Width - 10)
							m_ShouldOffsetX = 20;
						if (e.Y > re.Height - 10)
							m_ShouldOffsetY = 20;
						if (e.X < 10)
							m_ShouldOffsetX = -20;
						if (e.Y < 10)
							m_ShouldOffsetY = -20;
						if((m_ShouldOffsetX < 0)&&(offsX <= 0)) m_ShouldOffsetX = 0;
						if((m_ShouldOffsetY < 0)&&(offsY <= 0)) m_ShouldOffsetY = 0;
						if ((m_ShouldOffsetX != 0)||(m_ShouldOffsetY != 0))
						{
							MoveImage(m_ShouldOffsetX, m_ShouldOffsetY);
						}
					}

					// EndSelection follows the pointer in content coordinates and the rectangle is
					// normalized. Start (100,80) dragged to (40,120) gives top-left (40,80) and
					// bottom-right (100,120). SelectObjects runs on every move, so the selection
					// follows the frame live.
					if (m_IsSelecting)
					{
						Point p1 = new Point(EndSelection.X, EndSelection.Y);
						EndSelection.X = e.X + offsX;
						EndSelection.Y = e.Y + offsY;
						pt_TempStartSelection.X = Math.Min(StartSelection.X, EndSelection.X);
						pt_TempStartSelection.Y = Math.Min(StartSelection.Y, EndSelection.Y);
						pt_TempEndSelection.X = Math.Max(StartSelection.X, EndSelection.X);
						pt_TempEndSelection.Y = Math.Max(StartSelection.Y, EndSelection.Y);
						SelectObjects(); //Мгновенно выделяем объекты
						if (!m_SelectionFrameDrawn)
							DrawSelectionFrame();
						SmartInvalidate();
					}else 
					{
						if (m_IsMoving)
						{
                            // Until the first real move, holding Ctrl turns the drag into a
                            // transfer. Once m_WasMoved is set, Ctrl is ignored.
                            // pt_TempStartSelection here holds the last pointer position, and a
                            // repeat event at the same point is skipped until the objects have
                            // moved.
                            if (m_WasMoved || !CtrlDown)
							{
								Point p = new Point(e.X + offsX, e.Y + offsY);
								if ((m_WasMoved)||(pt_TempStartSelection != p))
								{
									pt_TempStartSelection = p;
									MoveSelectedObjects(false);
								}
							}else //Перетаскиваем объект в другой
							{
								int idx = KeyInt1 ? 1 : KeyInt2 ? 2 : KeyInt3 ? 3 : KeyInt4 ? 4 : KeyInt5 ? 5 : KeyInt6 ? 6 : KeyInt7 ? 7 : KeyInt8 ? 8 : KeyInt9 ? 9 : KeyInt0 ? 10 : -1;								
								// The button that began the drag decides between a left and a
								// right transfer.
								if (MBLeft) StartTransfer(true, idx);
								else if (MBRight) StartTransfer(false, idx);
							}
						}else if (m_IsTransferLeft || m_IsTransferRight || m_TransferIdx > 0)
						{
							// SelectObjects returns the object under the pointer. It becomes the
							// transfer target only if it is not being transferred itself and is
							// not a Region. m_ObjTransferTo is cleared on each move, so leaving a
							// valid target drops it.
							EndSelection.X = e.X + offsX;
							EndSelection.Y = e.Y + offsY;
							var o = (CObjectH)SelectObjects();
							m_ObjTransferTo = null;
							if (o!=null && !m_TransferingObjects.Contains(o) && o.TypeH!=EObjectH.Region)
							{
								m_ObjTransferTo = o;
								if (!m_TransferSelectedDrawn) DrawTransferSelected();
							}
							if (!m_TransferDrawn) DrawTransfer();
							SmartInvalidate();
						}else if (m_IsCreatingRegion)
						{
							// Same normalization as the rubber band. StartSelection stays at the
							// press point set by StartCreatingRegion.
							Point p1 = new Point(EndSelection.X, EndSelection.Y);
							Point p2 = new Point(e.X + offsX, e.Y + offsY);
							EndSelection.X = p2.X;
							EndSelection.Y = p2.Y;
							pt_TempStartSelection.X = Math.Min(StartSelection.X, EndSelection.X);
							pt_TempStartSelection.Y = Math.Min(StartSelection.Y, EndSelection.Y);
							pt_TempEndSelection.X = Math.Max(StartSelection.X, EndSelection.X);
							pt_TempEndSelection.Y = Math.Max(StartSelection.Y, EndSelection.Y);

							if (!m_RegionFrameDrawn)
								DrawRegionFrame();
							SmartInvalidate();
						}else if (m_IsResizing)
						{
							// StartSelection is the fixed opposite corner set by
							// CanResizingRegion, so the normalized rectangle grows or shrinks from
							// it even when dragged past it.
							Point p1 = new Point(EndSelection.X, EndSelection.Y);
							Point p2 = new Point(e.X + offsX, e.Y + offsY);
							EndSelection.X = p2.X;
							EndSelection.Y = p2.Y;
							pt_TempStartSelection.X = Math.Min(StartSelection.X, EndSelection.X);
							pt_TempStartSelection.Y = Math.Min(StartSelection.Y, EndSelection.Y);
							pt_TempEndSelection.X = Math.Max(StartSelection.X, EndSelection.X);
							pt_TempEndSelection.Y = Math.Max(StartSelection.Y, EndSelection.Y);

							if (!m_RegionResizingFrameDrawn)
								DrawRegionResizingFrame();
							SmartInvalidate();
						}else 
							if (SelCount == 1)
							{
								m_CanResize = false;
								if (this.Parent is IRedactorChangeParent)
									((IRedactorChangeParent)Parent).GetCurrentElementTypeSelected();
								CObjectH o1 = (CObjectH)(SelectedObjects[0]);
								if (o1.TypeH == EObjectH.Region)
								{
									int x = (e.X + offsX);
									int y = (e.Y + offsY);
									if (CanResizingRegion(o1, x, y))
										m_CanResize = true;
								}
							}
					}
					// Clears the sizing cursor whenever no resize is pending, so it disappears
					// once the pointer leaves a corner.
					if (!m_CanResize) ClientStatic.CursorClearToControl(this);
				}catch(Exception ex)
				{
					ClientStatic.Log(ex.ToString());
				} 						
    
			}

			/// <summary>
			/// Replaces the selected objects with copies and rebuilds their links. Because
			/// originals are removed from the end and copies are appended, Buffer2 ends up aligned
			/// with SelectedObjects when every entry is Selected. [A,B,C] becomes SelectedObjects
			/// [C',B',A'] and Buffer2 [C,B,A], so Buffer2.IndexOf(original) is the index of its
			/// copy.
			/// </summary>
			private void CopyMovedByMouseObjects()
			{
			    try
			    {
			        // Collects each line with an end among the selected objects, once each.
			        for (int i=0;i<m_ScriptH.LineList.Count;i++)
			        {
			            var p = (CTransferLine) m_ScriptH.LineList[i];
			            if (SelectedObjects.Contains(p.object1) || SelectedObjects.Contains(p.object2)) 
			                if (!BufferForMouseCopying.Contains(p))
			                    BufferForMouseCopying.Add(p);
			        }
			        Buffer2.Clear();
			        for (int i = SelectedObjects.Count - 1; i >= 0; i--)
			        {
			            var o = ((CObject) SelectedObjects[i]);
			            if (o.Selected)
			            {
			                CObject newobj = CopyObject(o, false);
			                o.Selected = false;
			                o.PrevSelected = false;
			                SelectedObjects.RemoveAt(i);
			                Buffer2.Add(o);
			                newobj.Selected = true;
			                newobj.PrevSelected = true;
			                SelectedObjects.Add(newobj);
			            }
			        }
			        for (int i = 0; i < BufferForMouseCopying.Count; i++)
			        {
			            var t = (CTransferLine) BufferForMouseCopying[i];
			            // Both ends were copied. The copy's Transfer* property is pointed at the
			            // copied target, and its Pairs* entries whose Object.Id matches the
			            // original target are redirected. A new line is then built between the
			            // copies with the same sense and title.
			            if (Buffer2.Contains(t.object1) && Buffer2.Contains(t.object2))//Если это линия и ее концы были в буфере
			            {
			                int index1  = Buffer2.IndexOf(t.object1);
			                int index2 = Buffer2.IndexOf(t.object2);
			                //Создаем новую линию
			                String pname = t.PropertyName;
			                // An empty PropertyName is derived from the line's Sense. The prefix
			                // then decides whether the link is a single Transfer reference or a
			                // menu pair array.
			                if (pname == "") pname = Redactor.GetPropNameBySense(t.Sense);
			                //объекту в PropertyName 
			                if (pname.StartsWith("Transfer"))
			                {
			                    Type objType = SelectedObjects[index1].GetType();
			                    PropertyInfo prop = objType.GetProperty(pname);
			                    if (prop != null)
			                    {
			                        prop.SetValue(SelectedObjects[index1], (CObject) SelectedObjects[index2], null);
			                    }
			                }else if (pname.StartsWith("Pairs"))
			                {
			                    Type objType = SelectedObjects[index1].GetType();
			                    PropertyInfo prop = objType.GetProperty(pname);
			                    if (prop != null)
			                    {
			                        var pairs = (CMenuPairArray)prop.GetValue(SelectedObjects[index1], null);
			                        for (int i2=pairs.Arr.Count-1;i2 >= 0;i2--)
			                        {
			                            var pair = (CMenuPair) pairs.Arr[i2];
			                            if (pair.Object.Id == t.object2.Id) 
			                            {
			                                pair.Object = (CObjectH)SelectedObjects[index2];
			                                pairs.Arr[i2] = pair;
			                            }
			                        }
			                        prop.SetValue(SelectedObjects[index1], pairs, null);
			                    }
			                }
			            
				
			                CObject o1 = (CObject)SelectedObjects[index1];
			                CObject o2 = (CObject)SelectedObjects[index2];
			                BuildTransferLine(o1, o2, t.Sense, t.Title, pname);
			            }else if (Buffer2.Contains(t.object1))
			            {
			                int index1 = Buffer2.IndexOf(t.object1);
			                String pname = t.PropertyName;
			                if (pname == "") pname = Redactor.GetPropNameBySense(t.Sense);
			                
			                if (pname.StartsWith("Transfer"))
			                {
			                    Type objType = SelectedObjects[index1].GetType();
			                    PropertyInfo prop = objType.GetProperty(pname);
			                    if (prop != null)
			                    {
			                        prop.SetValue(SelectedObjects[index1], null, null);
			                    }
			                }else if (pname.StartsWith("Pairs"))
			                {
			                    Type objType = SelectedObjects[index1].GetType();
			                    PropertyInfo prop = objType.GetProperty(pname);
			                    if (prop != null)
			                    {
			                        var pairs = (CMenuPairArray)prop.GetValue(SelectedObjects[index1], null);
			                        // Iterates backwards so RemoveAt does not shift entries that
			                        // have not been checked yet.
			                        for (int i2=pairs.Arr.Count-1;i2 >= 0;i2--)
			                        {
			                            var pair = (CMenuPair) pairs.Arr[i2];
			                            if (pair.Object.Id == t.object2.Id) pairs.Arr.RemoveAt(i2);
                                    }
			                        prop.SetValue(SelectedObjects[index1], pairs, null);
			                    }
			                }
			            }
			        }
			    }
			    catch (Exception ex)
			    {
			        ClientStatic.Log(ex.ToString());
			    }
			}

			/// <summary>
			/// Commits the gesture. The cursor clip is released first, even in run mode.
			/// </summary>
			private void pBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
			{
				System.Windows.Forms.Cursor.Clip = CGraphic.ScreenBounds;
				if (!m_Editor)
			        return;
				try
				{
					if (e.Button == System.Windows.Forms.MouseButtons.Left) //прямоугольник
					{
						MBLeft = false;
					    // Copy mode copies first. The move committed just below then acts on
					    // SelectedObjects, which now hold the copies, so the originals stay in
					    // place.
					    if (m_IsCopying)
					    {
					        m_IsCopying = false;
                            ClientStatic.CursorClearToControl(this);
					        CopyMovedByMouseObjects();
					        MakeChangeSelectionArray(SelectedObjects);
					        ModifiedFlag = true;
					    }

						// A left or digit-key transfer ends here. The selection is reported with
						// the force variant even if it did not change.
						if(m_IsTransferLeft || m_TransferIdx > 0)
						{
							StopTransfer();
							ModifiedFlag = true;
							MakeChangeSelectionArrayForce(SelectedObjects);
						}else if (m_IsMoving && m_WasMoved)
						{
							// Commits the drag with MoveSelectedObjects(true) only if the objects
							// actually moved. A press without motion falls through to the state
							// reset.
							m_MovingFrameDrawn = false;
							m_IsMoving = false;
							if (SelectedObjects.Count>0)
							{
								MoveSelectedObjects(true);
							}
							RedrawWindowSelf();
							m_WasMoved = false;
							Cursor.Clip = CGraphic.ScreenBounds;
							ModifiedFlag = true;
						}else if (m_IsSelecting)
						{
							SmartInvalidate();

							ClearSelectionFrame();
							Cursor.Clip = CGraphic.ScreenBounds;
							if (SelectedObjects.Count>0) MakeChangeSelectionArray(SelectedObjects);
						}else if (m_IsCreatingRegion)
						{
							StopCreatingRegion();
							Cursor.Clip = CGraphic.ScreenBounds;
							(Parent as IRedactorChangeParent).SetSelectionObjectActive();
						}else if (m_IsResizing)
						{
							StopResizing();
							Cursor.Clip = CGraphic.ScreenBounds;
						}
						// Marks every selected object as PrevSelected at the end of a left
						// gesture.
						for (int i = 0; i < m_ScriptH.ObjectList.Count; i++)
						{
							CObject o1 = ((CObject)m_ScriptH.ObjectList[i]);
							if (o1.Selected) o1.PrevSelected = true;
						}

						// Resets the gesture state so the next press starts clean. m_IsResizing is
						// reset separately by StopResizing.
						m_ShouldOffsetX = 0;
						m_ShouldOffsetY = 0;
						m_IsSelecting = false;
						m_IsMoving = false;
						m_IsCreatingRegion = false;
						StartSelection.X = 0;
						StartSelection.Y = 0;
						EndSelection.X = 0;
						EndSelection.Y = 0;						
						SmartInvalidate();
					}else if (e.Button == System.Windows.Forms.MouseButtons.Right) //Выделение прямоугольника/перемещение/перетаскивание объекта
					{
						MBRight = false;
						if (m_IsTransferRight)
						{
							StopTransfer();
							ModifiedFlag = true;
							MakeChangeSelectionArrayForce(SelectedObjects);
						}
						if (!MBLeft)
						{
							m_IsSelecting = false;
							m_IsMoving = false;
						}
					}
					
					// The menus and parent buttons are refreshed after a release of either button.
					menuCut.Enabled = SelCount > 0;
					menuCopy.Enabled = SelCount > 0;
					menuPaste.Enabled = (Buffer.Count > 1);
					menuDel.Enabled = SelCount > 0;
					CutEn = menuCut.Enabled;
					CopyEn = menuCopy.Enabled;
					PasteEn = menuPaste.Enabled;
					if (this.Parent is IRedactorChangeParent)
					{
						IRedactorChangeParent t = (IRedactorChangeParent)this.Parent;
						t.EnableButtons();
					}

					//Снимаем красное выделение перетаскивания и рамки выделения
					ClearSelectionFrame();
					ClearTransfer();
					ClearTransferSelected();
					ClearMovingFrame(); //Это если ранее была нажата кнопка
                    ClearRegionFrame();
                    ClearRegionResizingFrame();
				}catch(Exception ex)
				{
					ClientStatic.Log(ex.ToString());
				} 		
			}
        #endregion

        #region Логика рамки
            /// <summary>
            /// Collapses all four points to the press point, so the frame starts at zero size, and
            /// clips the cursor to the picture box for the drag.
            /// </summary>
            private void StartCreatingRegion(int StartX, int StartY)
            {
                StartSelection.X = StartX;
                StartSelection.Y = StartY;
                EndSelection.X = StartX;
                EndSelection.Y = StartY;
                pt_TempStartSelection.X = StartX;
                pt_TempStartSelection.Y = StartY;
                pt_TempEndSelection.X = StartX;
                pt_TempEndSelection.Y = StartY;
            
                m_IsCreatingRegion = true;
                if (!m_RegionFrameDrawn)
                    DrawRegionFrame();
                SmartInvalidate();
                Cursor.Clip = pBox.RectangleToScreen(pBox.ClientRectangle);
            }

            private void StopCreatingRegion()
            {
                Cursor.Clip = CGraphic.ScreenBounds;
                if (m_RegionFrameDrawn)
                    ClearRegionFrame();

                // Frames narrower or shorter than 30 content pixels are discarded: a 100x20 drag
                // creates nothing.
                if ((pt_TempEndSelection.X - pt_TempStartSelection.X < 30) || (pt_TempEndSelection.Y - pt_TempStartSelection.Y < 30))
                    return;

                // Position and size come from the normalized rectangle, so dragging up-left still
                // gives a positive width and height.
                CreateNewRegion(10, pt_TempStartSelection.X, pt_TempStartSelection.Y, pt_TempEndSelection.X - pt_TempStartSelection.X, pt_TempEndSelection.Y - pt_TempStartSelection.Y);
            }

            /// <summary>
            /// Releases the clip and erases the frame without creating a region.
            /// </summary>
            private void AbortCreatingRegion()
            {
                Cursor.Clip = CGraphic.ScreenBounds;
                if (m_RegionFrameDrawn)
                    ClearRegionFrame();
           }

            /// <summary>
            /// Relies on StartSelection and EndSelection having been set by CanResizingRegion while
            /// the pointer hovered the corner.
            /// </summary>
            private void StartResizingRegion()
            { 
                m_IsResizing = true;
                Cursor.Clip = pBox.RectangleToScreen(pBox.ClientRectangle);
            }

            /// <summary>
            /// Tests the four corners, top-left first, with a ±2 px tolerance (a 5x5 box). On a hit
            /// it sets the matching diagonal cursor, puts the opposite corner in StartSelection as
            /// the fixed anchor and the grabbed corner in EndSelection. For Left=100, Top=50,
            /// Width=200, Height=80 and a pointer at (301,129), the bottom-right hits:
            /// Start=(100,50), End=(300,130).
            /// </summary>
            private bool CanResizingRegion(CObjectH obj, int x, int y)
            {
                bool ret = false;
                int s = 2;
                if ((x >= obj.Left - s && x <= obj.Left + s) && (y >= obj.Top - s && y <= obj.Top + s))
                {
                    ClientStatic.CursorSetToControl(Cursors.SizeNWSE, this);
                    StartSelection.X = obj.Left + obj.Width;
                    StartSelection.Y = obj.Top + obj.Height;
                    EndSelection.X = obj.Left;
                    EndSelection.Y = obj.Top;
                    ret = true;
                }
                else if ((x >= obj.Left - s && x <= obj.Left + s) && (y >= (obj.Top + obj.Height) - s && y <= (obj.Top + obj.Height) + s))
                {
                    ClientStatic.CursorSetToControl(Cursors.SizeNESW, this);
                    this.Cursor = Cursors.SizeNESW;
                    StartSelection.X = obj.Left + obj.Width;
                    StartSelection.Y = obj.Top;
                    EndSelection.X = obj.Left;
                    EndSelection.Y = obj.Top + obj.Height;
                    ret = true;
                }
                else if ((x >= (obj.Left + obj.Width) - s && x <= (obj.Left + obj.Width) + s) && (y >= obj.Top - s && y <= obj.Top + s))
                {
                    ClientStatic.CursorSetToControl(Cursors.SizeNESW, this);
                    this.Cursor = Cursors.SizeNESW;
                    StartSelection.X = obj.Left;
                    StartSelection.Y = obj.Top + obj.Height;
                    EndSelection.X = obj.Left + obj.Width;
                    EndSelection.Y = obj.Top;
                    ret = true;
                }
                else if ((x >= (obj.Left + obj.Width) - s && x <= (obj.Left + obj.Width) + s) && (y >= (obj.Top + obj.Height) - s && y <= (obj.Top + obj.Height) + s))
                {
                    ClientStatic.CursorSetToControl(Cursors.SizeNWSE, this);
                    StartSelection.X = obj.Left;
                    StartSelection.Y = obj.Top;
                    EndSelection.X = obj.Left + obj.Width;
                    EndSelection.Y = obj.Top + obj.Height;
                    ret = true;
                }
                else
                {
                    ret = false;
                }
                return ret;
            }

            /// <summary>
            /// Writes the normalized rectangle into the first selected object. After grabbing the
            /// top-left of the region above (anchor (300,130)) and dragging to (350,140), the
            /// result is Left=300, Top=130, Width=50, Height=10.
            /// </summary>
            private void StopResizing()
            {
                if (m_RegionResizingFrameDrawn)
                    ClearRegionResizingFrame();
                CObjectH obj = (SelectedObjects[0] as CObjectH);
                obj.Left = pt_TempStartSelection.X;
                obj.Top = pt_TempStartSelection.Y;
                obj.Width = pt_TempEndSelection.X - pt_TempStartSelection.X;
                obj.Height = pt_TempEndSelection.Y - pt_TempStartSelection.Y;
                m_IsResizing = false;
                m_CanResize = false;
                
                RedrawWindowSelf();

                Cursor.Clip = CGraphic.ScreenBounds;
                ClientStatic.CursorClearToControl(this);
            }

            /// <summary>
            /// Erases the resize frame and resets flags without changing the region.
            /// </summary>
            private void AbortResizing()
            {
                if (m_RegionResizingFrameDrawn)
                    ClearRegionResizingFrame();
                ResetFlags();
                Cursor.Clip = CGraphic.ScreenBounds;
                ClientStatic.CursorClearToControl(this);
            }
        #endregion

        #region Получение имен/ID/слоя

			private string GetEmptyName(int type2, string FirstName, string CheckName)
			{
				int maxsize=0;
				bool nameexists = false;
				if (CheckName == "") nameexists = true;
				for (int i=0; i < m_ScriptH.ObjectList.Count; i++)
				{
					string cn = ((CObject)m_ScriptH.ObjectList[i]).Name;
					if (!nameexists)
						if (cn == CheckName)
						{
							nameexists = true;
						}
					if (cn.Length > FirstName.Length)
						if (cn.Substring(0, FirstName.Length) == FirstName)
						{
							int number;
							try
							{
								// A suffix that is not a number or overflows int throws and is
								// ignored, so such names never raise the counter.
								number = int.Parse(cn.Substring(FirstName.Length, cn.Length - FirstName.Length));
								if (number > maxsize) maxsize = number;
							}
							catch{}
						}
				}
				maxsize ++;
				string ret = FirstName + maxsize.ToString();
				if (!nameexists) ret = CheckName;
				return ret;
			}

			/// <summary>
			/// Keeps CheckId if it is non-zero and unused, raising MaxId to at least it. Otherwise
			/// it takes MaxId+1. With MaxId 12, a taken id 5 gives 13, and a free id 20 returns 20
			/// and sets MaxId to 20.
			/// </summary>
			private int GetEmptyId(int CheckId)
			{
				bool idexists = false;
				if (CheckId == 0) idexists = true;
				if (!idexists)
					for (int i=0; i < m_ScriptH.ObjectList.Count; i++)
						if (((CObject)m_ScriptH.ObjectList[i]).Id == CheckId)
						{
							idexists = true;
							break;
						}			
				if (!idexists)
				{
					m_ScriptH.MaxId = Math.Max(CheckId, m_ScriptH.MaxId);
					return CheckId;
				}else
				{
					m_ScriptH.MaxId ++;
					return m_ScriptH.MaxId;
				}
			}

			/// <summary>
			/// Each call raises the script's MaxLayer, so successive objects get increasing layers.
			/// </summary>
			private int GetNextLayer()
			{
				m_ScriptH.MaxLayer ++;
				return m_ScriptH.MaxLayer;
			}

			private string GetName(int type2, string RealName)
			{
				string rt = CObjectH.GetDefaultName(type2).TrimStart('#');
				string rtKey = "cli.modules.admin.scripts.objects." + type2.ToString() + ".defaultname";
				rt = lanvaria.Objects.Lang.Get(rtKey, rt);
				if(!rt.EndsWith(" "))
					rt = rt + " ";
				return GetEmptyName(type2, rt, RealName);
			}
        #endregion
	}
}
