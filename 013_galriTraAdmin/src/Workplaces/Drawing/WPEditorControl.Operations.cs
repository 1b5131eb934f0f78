/*
 * Implements the editing operations of the workplace map editor: creating and deleting placed
 * objects and relation lines, cancelling mouse-driven operations, keyboard commands, text search
 * and export dialogs. The operations share several stores. `m_Script.ObjectList` and
 * `m_Script.LineList` hold the whole map, and `m_LevelObjectList` and `m_LevelLineList` hold the
 * current level. `SelectedObjects` holds the selection, `ObjectLineHash` maps an object Id to its
 * lines, and the `m_Is*` flags track the active operation. Creation and deletion must update all
 * of these together, and both object lists are kept ordered with regions first, then rooms, then
 * everything else. Search results are kept in `m_SearchObjects`, and F3 walks through them using
 * `m_SearchNext`.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Admin.Workplaces.Drawing
{
	public partial class WPEditorControl : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
	{
		#region Methods
		/// <summary>
		/// Builds an object of the requested type with a name from `GetName`, a free Id from
		/// `GetEmptyId(0)` and the next layer. It selects the object and inserts it into both
		/// object lists. It returns null when the control is not in editor mode. Constructors take
		/// the vertical coordinate before the horizontal one.
		/// </summary>
		CObjectWP CreateNewObject(EObjectWPType type, int x, int y, int width, int height, bool redraw)
		{
			if (!m_Editor) return null;

			CObjectWP obj = null;
			string Name = GetName(type, "");			
			int Id = GetEmptyId (0);
			int layer = GetNextLayer();
			int X = x;
			int Y = y;
			int W = width;
			int H = height;

			// The scroll extent grows by the caller's width and height, not by the fixed type size
			// chosen below. Example: RealMaxX 520, X 500, width 40 gives 540.
			if (RealMaxX < X + width)
				RealMaxX = X + width;
			if (RealMaxY < Y + height)
				RealMaxY = Y + height;

			switch (type)
			{
				case EObjectWPType.wptypeServer:
					// Servers and SIP gates are shifted up and left by a third of their fixed
					// size, so the click point falls inside the icon rather than at its corner.
					// Example: a size of 90 by 60 clicked at (300,200) places it at (270,180).
					CObjectWPServer svr = new CObjectWPServer(Id, Name, Y - StaticWP.m_SizeServerY / 3, X - StaticWP.m_SizeServerX / 3, layer);
					// Servers also get a free server number, which is separate from the object Id.
					svr.ServerNum = GetEmptyServerNum();
					obj = svr;
					W = StaticWP.m_SizeServerX;
					H = StaticWP.m_SizeServerY;
					break;
				case EObjectWPType.wptypeComputer:
					CObjectWPComputer comp = new CObjectWPComputer(Id, Name, Y, X, layer);
					obj = comp;
					W = StaticWP.m_SizeComputerX;
					H = StaticWP.m_SizeComputerY;
					break;
				case EObjectWPType.wptypeAnalogPhone:
					CObjectWPAnalogPhone phone = new CObjectWPAnalogPhone(Id, Name, Y, X, layer);
					obj = phone;
					W = StaticWP.m_SizeAnalogPhoneX;
					H = StaticWP.m_SizeAnalogPhoneY;
					break;
                case EObjectWPType.wptypeUSBPhone:
                    CObjectWPUSBPhone usbphone = new CObjectWPUSBPhone(Id, Name, Y, X, layer);
                    obj = usbphone;
                    W = StaticWP.m_SizeUSBPhoneX;
                    H = StaticWP.m_SizeUSBPhoneY;
                    break;
				case EObjectWPType.wptypeIpPhone:
					CObjectWPIpPhone ipphone = new CObjectWPIpPhone(Id, Name, Y, X, layer);
					obj = ipphone;
					W = StaticWP.m_SizeIPPhoneX;
					H = StaticWP.m_SizeIPPhoneY;
					break;
				case EObjectWPType.wptypeVirtualPhone:
                    CObjectWPVirtualPhone virtphone = new CObjectWPVirtualPhone(Id, Name, Y, X, layer);
                    obj = virtphone;
                    W = StaticWP.m_SizeVirtualPhoneX;
                    H = StaticWP.m_SizeVirtualPhoneY;
					break;
				case EObjectWPType.wptypeSipGate:
					CObjectWPSipGate sipgate = new CObjectWPSipGate(Id, Name, Y - StaticWP.m_SizeGateY / 3, X - StaticWP.m_SizeGateX / 3, layer);
					obj = sipgate;
					W = StaticWP.m_SizeGateX;
					H = StaticWP.m_SizeGateY;
					break;
				case EObjectWPType.wptypeRoom:
					// Rooms and regions have no fixed size, so they keep the width and height the
					// caller passed in.
					CObjectWPRoom room = new CObjectWPRoom(Id, Name, Y, X, layer);
					obj = room;

					break;
				case EObjectWPType.wptypeRegion:
					CObjectWPRegion region = new CObjectWPRegion(Id, Name, Y, X, layer);
					obj = region;
					break;
			}

			// A virtual phone is still created and added; the user only gets a localized warning.
			if (obj.Type == EObjectWPType.wptypeVirtualPhone)
			{
                String mess = "Режим работы с виртуальными телефонами находится в разработке";
                mess = Lang.Get(m_LangPref + "notify.virtualunderconstruction", mess);

                ClientStatic.Notify.ShowWarning(mess);
			}
            
            obj.Width = W;
            obj.Height = H;

			// The new object is added to the current selection; anything already selected stays
			// selected.
			obj.Selected = true;
			SelectedObjects.Add (obj);

			// A new region goes right after the leading run of regions, in both lists. Example:
			// [Region, Region, Room, Server] stops at index 2, so the region is inserted at 2. A
			// list made only of regions gets it appended.
			if (obj.Type == EObjectWPType.wptypeRegion)
			{
				int startFrom = 0;
				for (startFrom = 0; startFrom < m_Script.ObjectList.Count; startFrom++)
				{
					CObjectWP ob = (CObjectWP)m_Script.ObjectList[startFrom];
					if (ob.Type != EObjectWPType.wptypeRegion) break;
				}
				m_Script.ObjectList.Insert(startFrom, obj);

				startFrom = 0;
				for (startFrom = 0; startFrom < m_LevelObjectList.Count; startFrom++)
				{
					CObjectWP ob = (CObjectWP)m_LevelObjectList[startFrom];
					if (ob.Type != EObjectWPType.wptypeRegion) break;
				}
				m_LevelObjectList.Insert(startFrom, obj);
			}
			else if (obj.Type == EObjectWPType.wptypeRoom)
			{
				// A new room goes after the leading regions and rooms. Example: [Region, Room,
				// Computer] inserts it at index 2, ahead of every device.
				int startFrom = 0;
				for (startFrom = 0; startFrom < m_Script.ObjectList.Count; startFrom++)
				{
					CObjectWP ob = (CObjectWP)m_Script.ObjectList[startFrom];
					if (ob.Type != EObjectWPType.wptypeRegion && ob.Type != EObjectWPType.wptypeRoom) break;
				}
				m_Script.ObjectList.Insert(startFrom, obj);

				startFrom = 0;
				for (startFrom = 0; startFrom < m_LevelObjectList.Count; startFrom++)
				{
					CObjectWP ob = (CObjectWP)m_LevelObjectList[startFrom];
					if (ob.Type != EObjectWPType.wptypeRegion && ob.Type != EObjectWPType.wptypeRoom) break;
				}
				m_LevelObjectList.Insert(startFrom, obj);

				// Rooms rebuild the covering right away; every type also sets `m_NeedChangeCover`
				// below.
				UpdateCovering();
			}
			else
			{
				m_Script.ObjectList.Add(obj);
				m_LevelObjectList.Add(obj);
			}
			m_NeedChangeCover = true;

			// With redraw false, nothing is repainted here and the caller must refresh the view
			// itself.
			if (redraw)
				RedrawWindowSelf();

			return obj;
		}

		/// <summary>
		/// Commits a dragged line vertex: it writes `EndSelection` into the point at
		/// `SelectedLinePoint`. That index must still be valid here, because it is reset to -1
		/// right after. The method then re-routes the line, repaints, and releases the cursor clip
		/// to the full screen bounds.
		/// </summary>
		void StopMovingPoint()
		{
			SelectedLine.Points[SelectedLinePoint] = EndSelection;
			m_IsMovingPoint = false;
			SelectedLinePoint = -1;
			MoveRelationLine(SelectedLine);
			RedrawWindow();
			Cursor.Clip = galriTra.Controls.CGraphic.ScreenBounds;
			cbLevel.Refresh();
		}
		/// <summary>
		/// Discards a vertex drag without touching the line's points. It clears the drag frame,
		/// every mode flag and the point index.
		/// </summary>
		void AbortMovingPoint()
		{
			ClearMovingPointFrame();
			ResetFlags();
			SelectedLinePoint = -1;
			Cursor.Clip = galriTra.Controls.CGraphic.ScreenBounds;
			cbLevel.Refresh();
		}
		void AbortMoving()
		{
			ResetFlags();
			Cursor.Clip = galriTra.Controls.CGraphic.ScreenBounds;
			cbLevel.Refresh();
		}
		/// <summary>
		/// Clears every operation mode at once. A new mode flag has to be added here, or cancelling
		/// would leave it set.
		/// </summary>
		void ResetFlags()
		{
			m_CanResize		  = false;
			m_IsMoving		  = false;
			m_IsSelecting	  = false;
			m_IsTransferLeft  = false;
			m_IsLongTransfer  = false;
			m_WasMoved		  = false;
			m_IsMovingPoint	  = false;
			m_IsCreatingRegion  = false;
			m_IsResizing		= false;
		}

		/// <summary>
		/// Checks the modes in a fixed order and aborts only the first active one. It returns false
		/// when nothing was in progress, and Escape relies on that value to fall back to the
		/// selection tool.
		/// </summary>
		bool CancelOperation()
		{
			if (m_IsLongTransfer)
			{
				AbortLongTransfer();
				return true;
			}
			if (m_IsResizing)
			{
				AbortResizing();
				return true;
			}
			if (m_IsMovingPoint)
			{
				AbortMovingPoint();
				return true;
			}
			if (m_IsTransferLeft)
			{
				AbortTransfer();
				return true;
			}
			if (m_IsMoving)
			{
				AbortMoving();
				return true;
			}
			if(m_IsCreatingRegion)
			{
				AbortCreatingRegion();
				return true;
			}
			return false;
		}

		void OperationUndo()
		{
			if (!m_Editor) return;

		}
		/// <summary>
		/// Removes a relation line: it detaches the line from both endpoints' entries in
		/// `ObjectLineHash`, unlinks the child from its parent by relation type, then drops the
		/// line from the level and script lists. `Object1` is the parent side (server, LAN parent
		/// or PC) and `Object2` is the child.
		/// </summary>
		void OperationDeleteLine(CRelationLine ln)
		{
			CObjectWP obj1 = ln.Object1;
			CObjectWP obj2 = ln.Object2;

			if (ObjectLineHash.Contains(obj1.Id) )
			{
				RelationLineItemCollection coll = null;
                coll = ObjectLineHash[obj1.Id] as RelationLineItemCollection;
                //Удаляем Line из полученного массива
				coll.Remove(ln);

                coll = ObjectLineHash[obj2.Id] as RelationLineItemCollection;
                coll.Remove(ln);
			}
			// Each case removes the child from the parent's collection and clears the child's
			// parent reference. For IP phones over TCP, USB phones and virtual phones, the
			// internal line is also emptied.
			switch (ln.Type)
			{
				case ERelationType.rtypeTCP:
					IWPParentLAN par = obj1 as IWPParentLAN;
					IWPLAN       son = obj2 as IWPLAN;
					par.TCPColl.Remove(obj2);
					son.ParentLAN = null;
					IWPPhone phn	  = obj2 as IWPPhone;
					if (phn is CObjectWPIpPhone) //Тут тоже, что и в операции удаления Внутренней линии
						EmptyIpIntLine(phn as CObjectWPIpPhone);
					break;
				case ERelationType.rtypeFXS:
					CObjectWPServer pars = obj1 as CObjectWPServer;
					CObjectWPAnalogPhone sons = obj2 as CObjectWPAnalogPhone;
					pars.FXSColl.Remove(obj2);
					sons.ParentFXS = null;
					break;
				case ERelationType.rtypeLogic:
					IWPPC       pc  = obj1 as IWPPC;
					IWPPhone    ph  = obj2 as IWPPhone;
					pc.LogicColl.Remove(obj2);
					ph.ParentLogic = null;
					if (ph is CObjectWPUSBPhone)   //Тут тоже, что и в операции удаления Внутренней линии
						EmptyUSBIntLine(ph as CObjectWPUSBPhone);
					break;
                case ERelationType.rtypeUSB:
                    IWPPC upc = obj1 as IWPPC;
                    CObjectWPUSBPhone usbph = obj2 as CObjectWPUSBPhone;
                    upc.LogicColl.Remove(obj2);
                    usbph.ParentLogic = null;
                    EmptyUSBIntLine(usbph);
                    break;
                case ERelationType.rtypeVirtual:
                    IWPParentLAN virtpar = obj1 as IWPParentLAN;
                    CObjectWPVirtualPhone virtsons = obj2 as CObjectWPVirtualPhone;
                    virtpar.TCPColl.Remove(obj2);
                    virtsons.ParentVirtual = null;
                    EmptyVirtIntLine(virtsons);
                    break;
			}
			// The line is removed from both lists, so it disappears from the current level and
			// from the saved map.
			m_LevelLineList.Remove(ln);
			m_Script.LineList.Remove(ln);
		}

		/// <summary>
		/// Deletes the objects in A together with every line attached to them, after cancelling any
		/// active operation and deleting the selected line. Exceptions are logged and not rethrown,
		/// so a failure part-way can leave some objects already removed.
		/// </summary>
		void OperationDeleteObject(ArrayList A)
		{
			if (!m_Editor) return;

			try
			{
				CancelOperation();
				if (SelectedLine != null)
				{
					OperationDeleteLine(SelectedLine);
					SelectedLine = null;
				}
				if (SelCount > 0)
				{
					int RoomCounter = 0;
					int RegionCounter = 0;
					// The loop runs backwards because A is `SelectedObjects` when called from the
					// Delete key, and the loop removes each object from it. A forward loop would
					// skip every other item.
					for (int i = A.Count - 1; i >= 0; i--)
					{
						CObjectWP ob = (CObjectWP)A[i];
						if (ObjectLineHash.Contains(ob.Id) )
						{
							RelationLineItemCollection coll = ObjectLineHash[ob.Id] as RelationLineItemCollection;
							// Also backwards, because `OperationDeleteLine` removes the line from
							// this same collection.
							for (int ii = coll.Count - 1 ; ii >= 0; ii--)
							{
								CRelationLine ln = coll[ii];
								OperationDeleteLine(ln);
							}
						}
						m_Script.ObjectList.Remove(ob);
						m_LevelObjectList.Remove(ob);
						SelectedObjects.Remove(ob);
						ObjectLineHash.Remove(ob.Id);
						// A room detaches from its parent region only when it has one; any other
						// object detaches from its parent room. Room and region counts decide
						// whether the covering needs rebuilding.
						switch (ob.Type)
						{
							case EObjectWPType.wptypeRoom:
								++RoomCounter;
								if (!((ob as CObjectWPRoom).ParentRegion is CObjectWPRegion))
									continue;
								(ob as CObjectWPRoom).ParentRegion.RoomColl.Remove(ob);
								continue;
							case EObjectWPType.wptypeRegion:
								++RegionCounter;
								continue;
							default:
								if (ob.ParentRoom != null) {
									ob.ParentRoom.ObjectColl.Remove(ob);
								}
								break;
						}
					}
					if (RoomCounter + RegionCounter > 0)
						UpdateCovering();
				}
				// Clears the selection after deletion; this also runs when nothing was selected.
				UnselectObjects(true);
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		/// <summary>
		/// When Ctrl is released during a transfer, a mouse move at the current cursor position is
		/// replayed. This lets `pBox_MouseMove` recompute the transfer under the new modifier state
		/// without the mouse moving.
		/// </summary>
		void WPEditorControl_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(!m_Editor) return;

			switch (e.KeyCode)
			{
				case Keys.ControlKey:
				case Keys.Control:
				case Keys.Control | Keys.Control | Keys.ShiftKey | Keys.LButton:
					if (m_IsLongTransfer || m_IsTransferLeft)
					{
						Point p = Cursor.Position;
						p = pBox.PointToClient(p);
						// The synthetic event has no buttons and zero clicks, and its position is
						// converted to `pBox` client coordinates.
						MouseEventArgs mea = new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0);
						pBox_MouseMove(null, mea);
					}
					break;
			}
		}

		/// <summary>
		/// Dispatches on `KeyData`, which includes the modifiers, so Ctrl+Z, Ctrl+F and Ctrl+A are
		/// distinct from the bare letters.
		/// </summary>
		void WPEditorControl_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(!m_Editor) return;

			switch (e.KeyData)
			{
				case Keys.Z | Keys.Control:
					OperationUndo();
					break;
				case Keys.Escape:
					// Escape first cancels an active operation. Only when none was active does it
					// switch the tool panel back to selection.
					if (!CancelOperation() && ObjectForm.CurrentType != EObjectWPPanelType.pt_Select)
					{
						ObjectForm.SetSelection();
					}
					break;
				case Keys.Delete:
					OperationDeleteObject(SelectedObjects);
					break;
				// Shows the object tool panel owned by the parent form, so it stays above the
				// editor.
				case Keys.F11:
					ObjectForm.Owner = ParentForm;
					ObjectForm.Show();
					break;

				case Keys.F | Keys.Control:
					SearchObject();
					break;
				// Advances to the next search result. `SearchObject` sets `m_SearchNext` to -1, so
				// the first F3 gives 0. Index 0 is skipped when at most one object is selected,
				// because that first result was already shown. Example: with a single result, F3
				// moves to 1, which equals the count, so the search dialog opens again.
				case Keys.F3:
					++m_SearchNext;
					if( m_SearchNext == 0 && SelectedObjects.Count <= 1)
						++m_SearchNext;
					if (m_SearchNext < m_SearchObjects.Count)
					{
						CObjectWP obk = m_SearchObjects[m_SearchNext] as CObjectWP;
						inner_Locate(obk, true);
					}
					else				
						SearchObject();
					break;
				// Selects every object on the current level that is not already selected, marking
				// `PrevSelected` as well.
				case Keys.A | Keys.Control:
					for (int i = 0; i < m_LevelObjectList.Count; i++)
					{
						CObjectWP ob = (CObjectWP)m_LevelObjectList[i];
						if (!SelectedObjects.Contains(ob))
						{
							ob.Selected = true;
							ob.PrevSelected = true;
							SelectedObjects.Add(ob);
						}
					}
					RedrawWindowSelf();
					break;
				case Keys.ControlKey:
				case Keys.Control:
				case Keys.Control | Keys.Control | Keys.ShiftKey | Keys.LButton:
					if (m_IsLongTransfer || m_IsTransferLeft)
					{
						Point p = Cursor.Position;
						p = pBox.PointToClient(p);
						MouseEventArgs mea = new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0);
						pBox_MouseMove(null, mea);
					}
					break;
				// After confirmation, copies each IP phone's `Name` into `AccountName` across the
				// whole map (not only the current level), then reports how many phones were
				// changed.
				case Keys.R | Keys.Alt | Keys.Control:
					string Mess = "Произвести синхронизацию названий телефонов и логинов?";
					if ( lanvariaMB.ShowQuestion(Mess) == DialogResult.Yes)
					{
						int cntUpd = 0;
						for (int i = 0; i < m_Script.ObjectList.Count; i++)
						{
							CObjectWP ob = m_Script.ObjectList[i] as CObjectWP;
							if (ob.Type == EObjectWPType.wptypeIpPhone)
							{
								CObjectWPIpPhone wpPhone = ob as CObjectWPIpPhone;
								wpPhone.AccountName = wpPhone.Name;
								cntUpd++;
							}
						}
						Mess = "Обновлено {0} устройств";
						Mess = String.Format(Mess, cntUpd);
						ClientStatic.Notify.ShowInfo(Mess);
					}
                    break;
			}
		}

		/// <summary>
		/// Prompts for text and stores it, then resets the result list and cursor. It matches each
		/// map object by case-insensitive substring on Name, Info, then type-specific fields. The
		/// else-if chain adds each object at most once, except that a SIP gate can match on both
		/// address and stream. Account names and SIP logins are compared case-sensitively. Zero,
		/// one and many matches are handled differently below.
		/// </summary>
		void SearchObject()
		{
            string Mess = "Введите текстовую информацию для поиска объекта:";
            Mess = Lang.Get(m_LangPref + "notify.entersearchstring", Mess);

			String str = "";
			if (lanvariaMB.ShowInput(Mess, m_SearchString, ref str) == DialogResult.OK)
			{
				try
				{
					m_SearchString = str;
					m_SearchNext = -1;
					m_SearchObjects.Clear();
					// An empty string leaves the previous results cleared and only shows a
					// warning.
					if (str.Length == 0)
					{
                        Mess = "Необходимо ввести непустое значение для поиска";
                        Mess = Lang.Get(m_LangPref + "notify.searchstringempty", Mess);

						ClientStatic.Notify.ShowWarning(Mess);
						return;
					}
					ArrayList objects = new ArrayList();
					for (int i = 0; i < m_Script.ObjectList.Count; i++)
					{
						CObjectWP ob = m_Script.ObjectList[i] as CObjectWP;
						if (ob.Name.ToLower().IndexOf(str.ToLower()) >= 0)
							objects.Add(ob);
						else if (ob.Info.ToLower().IndexOf(str.ToLower()) >= 0)
							objects.Add(ob);
						else
						{
							switch (ob.Type)
							{
								// Virtual phones can match only through Name or Info.
								case EObjectWPType.wptypeVirtualPhone:
									break;
                                case EObjectWPType.wptypeServer:
                                    CObjectWPServer svr = ob as CObjectWPServer;
                                    if (svr.Address.ToLower().IndexOf(str.ToLower()) >= 0)
                                        objects.Add(ob);
                                    break;
								case EObjectWPType.wptypeComputer:
                                    CObjectWPComputer comp = ob as CObjectWPComputer;
                                    if (comp.Address.ToLower().IndexOf(str.ToLower()) >= 0)
                                        objects.Add(ob);
                                    break;
								case EObjectWPType.wptypeAnalogPhone:
									CObjectWPAnalogPhone ap = ob as CObjectWPAnalogPhone;
									if (ap.IntLine != null && ap.IntLine.SystemNumStr.ToLower().IndexOf(str.ToLower()) >= 0)
										objects.Add(ob);
									else if (ap.Department != null && ap.Department.Name.ToLower().IndexOf(str.ToLower()) >= 0)
										objects.Add(ob);
									else if (ap.DefaultUser != null && ap.DefaultUser.Name.ToLower().IndexOf(str.ToLower()) >= 0)
										objects.Add(ob);
									else if(ap.WebsockUser !=null && ap.WebsockUser.Name.ToLower().IndexOf(str.ToLower()) >= 0)
                                        objects.Add(ob);
									break;
                                case EObjectWPType.wptypeUSBPhone:
                                    CObjectWPUSBPhone up = ob as CObjectWPUSBPhone;
                                    if (up.IntLine != null && up.IntLine.SystemNumStr.ToLower().IndexOf(str.ToLower()) >= 0)
                                        objects.Add(ob);
                                    else if (up.Department != null && up.Department.Name.ToLower().IndexOf(str.ToLower()) >= 0)
                                        objects.Add(ob);
                                    break;
								case EObjectWPType.wptypeIpPhone:
									CObjectWPIpPhone ip = ob as CObjectWPIpPhone;
									if (ip.IntLine != null && ip.IntLine.SystemNumStr.ToLower().IndexOf(str.ToLower()) >= 0)
										objects.Add(ob);
									else if (ip.Department != null && ip.Department.Name.ToLower().IndexOf(str.ToLower()) >= 0)
										objects.Add(ob);
									else if (ip.DefaultUser != null && ip.DefaultUser.Name.ToLower().IndexOf(str.ToLower()) >= 0)
										objects.Add(ob);
                                    else if (ip.WebsockUser != null && ip.WebsockUser.Name.ToLower().IndexOf(str.ToLower()) >= 0)
                                        objects.Add(ob);
									else if (ip.UseRegistration && ip.AccountName != null && 
										ip.AccountName != "" && ip.AccountName.IndexOf(str)>=0)
                                        objects.Add(ob);
									break;
								case EObjectWPType.wptypeSipGate:
									CObjectWPSipGate gate = ob as CObjectWPSipGate;
									if (gate.Address.ToLower().IndexOf(str.ToLower()) >= 0)
										objects.Add(ob);
									else
									{
										// The loop stops at the first matching stream, so a gate
										// with several matching streams is added once.
										for (int j = 0; j < gate.SipStreams.Count; j++)
										{
											CSipChannelStream ss = gate.SipStreams[j];
											if (ss.Name.ToLower().IndexOf(str.ToLower()) >= 0)
											{
												objects.Add(ob);
												break;
											}
											if (ss.Login.IndexOf(str) >= 0)
											{
												objects.Add(ob);
												break;
											}
										}
									}
									break;
							}
						}
					}
					if (objects.Count == 0)
					{
                        Mess = "Объектов не найдено";
                        Mess = Lang.Get(m_LangPref + "notify.objectsnotfound", Mess);

						ClientStatic.Notify.ShowInfo(Mess);
						return;
					}

					// A single match is located directly, without changing the selection here.
					if (objects.Count == 1)
					{
                        Mess = "Объект найден";
                        Mess = Lang.Get(m_LangPref + "notify.objectfound1", Mess);

						ClientStatic.Notify.ShowInfo(Mess);
						CObjectWP ob = objects[0] as CObjectWP;
						m_SearchObjects.Add(ob);
						Locate(ob);
						return;
					}

					// With several matches, objects on the current level and all servers (whatever
					// their level) are selected and listed first.
					UnselectObjects(false);

                    Mess = "Найдено объектов: {0}";
                    Mess = Lang.Get(m_LangPref + "notify.objectfoundn", Mess);
                    Mess = String.Format(Mess, objects.Count);

					ClientStatic.Notify.ShowInfo(Mess);
					for (int i = 0; i < objects.Count; i++)
					{
						CObjectWP ob = objects[i] as CObjectWP;
						if (ob.Level == m_CurrentLevel || ob.Type == EObjectWPType.wptypeServer)
						{
							m_SearchObjects.Add(ob);
							SelectedObjects.Add(ob);
							ob.Selected = true;
							ob.PrevSelected = true;
						}
					}
					// The remaining matches are grouped by level and appended one level at a time.
					// `Hashtable` enumeration order is not defined, so the order of the level
					// groups is arbitrary.
					System.Collections.Hashtable Levels = new Hashtable();
					for (int i = 0; i < objects.Count; i++)
					{
						CObjectWP ob = objects[i] as CObjectWP;
						if (ob.Level != m_CurrentLevel && ob.Type != EObjectWPType.wptypeServer)
						{
							ArrayList levobj = Levels[ob.Level] as ArrayList;
							if (levobj == null)
							{
								levobj = new ArrayList();
								Levels[ob.Level] = levobj;
							}
							levobj.Add(ob);
						}
					}
					IDictionaryEnumerator itr = Levels.GetEnumerator();
					while (itr.MoveNext())
					{
						ArrayList levObj = itr.Value as ArrayList;
						for (int i = 0; i < levObj.Count; i++)
						{
							m_SearchObjects.Add(levObj[i] as CObjectWP);
						}
					}
					// When the first result lies on another level (no current-level or server
					// match), the leading run of results sharing its level is selected before the
					// view moves there.
					if (m_SearchObjects.Count > 0)
					{
						CObjectWP ob = m_SearchObjects[0] as CObjectWP;
						if (ob.Level != m_CurrentLevel && ob.Type != EObjectWPType.wptypeServer)
						{
							for (int i = 0; i < m_SearchObjects.Count; i++)
							{
								CObjectWP ob2 = m_SearchObjects[i] as CObjectWP;
								if (ob2.Level != ob.Level) break;
								SelectedObjects.Add(ob2);
								ob2.Selected = true;
								ob2.PrevSelected = true;
							}
						}
						inner_Locate(ob, false);
					}
					RedrawWindowSelf();
				}
				catch (Exception ex)
				{
					ClientStatic.Log(ex);

                    Mess = "Ошибка при выполнении операции";
                    Mess = Lang.Get(m_LangPref + "notify.error", Mess);

					ClientStatic.Notify.ShowError(Mess);
				}
			}
		}
		#endregion

		/// <summary>
		/// Raises `OnPropertiesClicked` with the current selection, but only when a handler is
		/// attached.
		/// </summary>
		public void SetProperties()
		{
			if (OnPropertiesClicked != null)
				OnPropertiesClicked(SelectedObjects);
		}

		/// <summary>
		/// Asks for an image file, starting in the user's documents folder with png as the default
		/// extension, and writes the map through `SaveToBitmap`.
		/// </summary>
		private void miSaveImage_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			dlg.DefaultExt = "png";
			dlg.AddExtension = true;
			dlg.OverwritePrompt = true;
            string itemPng = Lang.Get(m_LangPref + "imagefiles", "Изображения");
            string itemAll = Lang.Get(m_LangPref + "allfiles", "Все файлы");

            dlg.Filter = itemPng + " (*.png,*.jpg,*.bmp)|*.png;*.jpg;*.bmp|" + itemAll + " (*.*)|*.*";

            string selFile = "Укажите файл для сохранения изображения карты";
            selFile = Lang.Get(m_LangPref + "selectimagefile", selFile);
            dlg.Title = selFile;
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				SaveToBitmap(dlg.FileName, true, 1.0f);
			}
		}

		/// <summary>
		/// Shared by the whole-map and level menu items; lvl is true only for the level item. An
		/// export failure is logged and shown as a localized error instead of being thrown.
		/// </summary>
		private void miExportJSON_Click(object sender, System.EventArgs e)
		{
			bool lvl = sender == miExportLevelJSON;
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			dlg.DefaultExt = "json";
			dlg.AddExtension = true;
			dlg.OverwritePrompt = true;

            string itemJSON = Lang.Get(m_LangPref + "jsonfiles", "JSON-документы");
            string itemAll = Lang.Get(m_LangPref + "allfiles", "Все файлы");
            dlg.Filter = itemJSON + " (*.json)|*.json|" + itemAll + " (*.*)|*.*";

            string selFile = "Укажите файл для экспорта настроек карты сети";
            selFile = Lang.Get(m_LangPref + "selectsettingsfileexport", selFile);
            dlg.Title = selFile;
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				try {
					ExportSettingsJSON(dlg.FileName, lvl);
				}
				catch(Exception ex2) {
					ClientStatic.Log(ex2);

                    string iserr = "Экспорт настроек завершился неудачно.\r\n\r\nДополнительная информация в логе.";
                    iserr = Lang.Get(m_LangPref + "notify.errorexport", iserr);

					ClientStatic.Notify.ShowError(iserr);
				}
			}
		}

		/// <summary>
		/// Same pattern as the JSON export, for CSV: the sender picks whole map or level, and
		/// failures are logged and reported.
		/// </summary>
		private void miExportCSV_Click(object sender, System.EventArgs e)
		{
			bool lvl = sender == miExportLevelCSV;
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			dlg.DefaultExt = "csv";
			dlg.AddExtension = true;
			dlg.OverwritePrompt = true;

            string itemCSV = Lang.Get(m_LangPref + "csvfiles", "Файлы экспорта данных");
            string itemAll = Lang.Get(m_LangPref + "allfiles", "Все файлы");
            dlg.Filter = itemCSV + " (*.csv)|*.csv|" + itemAll + " (*.*)|*.*";

            string selFile = "Укажите файл для экспорта настроек карты сети";
            selFile = Lang.Get(m_LangPref + "selectsettingsfileexport", selFile);
            dlg.Title = selFile;

			if (dlg.ShowDialog() == DialogResult.OK)
			{
				try
				{
					ExportSettingsCSV(dlg.FileName, lvl);
				}
				catch (Exception ex2)
				{
					ClientStatic.Log(ex2);

                    string iserr = "Экспорт настроек завершился неудачно.\r\n\r\nДополнительная информация в логе.";
                    iserr = Lang.Get(m_LangPref + "notify.errorexport", iserr);

                    ClientStatic.Notify.ShowError(iserr);
				}
			}
		}
	}
}
