/*
 * Rebuilds the layout of the current level's workplace objects. It also handles the scheme
 * thumbnail popup, the control's load event and a few state properties. The rebuild sorts objects
 * into typed lists and drops rooms and unhandled types from the level and script lists. It puts
 * SIP gates in a top row and servers in a second row, then lays rooms out left to right with their
 * computers and phones stacked inside. Leftover objects go into a column grid to the right of or
 * below the rooms, phones tied to a placed object are set beside it, and each relation line gets
 * new points from the final coordinates. One hashtable marks each object once it has a position,
 * and later passes use it to skip placed objects and to decide whether a phone can sit next to its
 * parent.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using galriTra;
using galriTra.SchemeLine;
using galriTra.Controls;

namespace galriTra.Admin.Workplaces.Drawing
{
	public partial class WPEditorControl_test : UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
	{
		#region Перестроение расположения файлов по комнатам

		/// <summary>
		/// Handles the rebuild command by rewriting m_LevelObjectList, m_Script.ObjectList, room
		/// contents, object coordinates and m_LevelLineList points in place. Locate is called only
		/// after all of these are set.
		/// </summary>
		private void miRebuildRooms_Click(object sender, System.EventArgs e)
		{
			ArrayList roomColl = new ArrayList();
			ArrayList serverColl = new ArrayList();
			ArrayList computerColl = new ArrayList();
			ArrayList analogphoneColl = new ArrayList();
			ArrayList usbphoneColl = new ArrayList();
			ArrayList ipphoneColl = new ArrayList();
			ArrayList virtualphoneColl = new ArrayList();
			ArrayList sipGateColl = new ArrayList();
			ArrayList sipGateUselessColl = new ArrayList();
			ArrayList sipGateHaveTrunksOnServerColl = new ArrayList();
			// includedInRoomColl gets computers and phones whose parent link (ParentLAN,
			// ParentFXS, ParentLogic or ParentVirtual) is set. notIncludedInRoomColl gets every
			// computer and phone. Servers and SIP gates go into neither list.
			ArrayList includedInRoomColl = new ArrayList();
			ArrayList notIncludedInRoomColl = new ArrayList();

			// Rooms and unhandled types are removed while iterating, so index is stepped back
			// after each RemoveAt to avoid skipping the element that slides into its slot.
			for (int index = 0; index < m_LevelObjectList.Count; index++)
			{
				// Every entry must be a CObjectWP: for anything else the cast gives null and
				// reading Type throws.
				CObjectWP wpo = m_LevelObjectList[index] as CObjectWP;
				EObjectWPType wpt = wpo.Type;
				switch (wpt)
				{
					case EObjectWPType.wptypeServer:
						serverColl.Add(wpo);
						break;
					case EObjectWPType.wptypeComputer:
						computerColl.Add(wpo);
						notIncludedInRoomColl.Add(wpo);
						if ((wpo as CObjectWPComputer).ParentLAN!=null)
							includedInRoomColl.Add(wpo);
						break;
					case EObjectWPType.wptypeAnalogPhone:
						analogphoneColl.Add(wpo);
						notIncludedInRoomColl.Add(wpo);
						if ((wpo as CObjectWPAnalogPhone).ParentFXS != null)
							includedInRoomColl.Add(wpo);
						break;
					case EObjectWPType.wptypeUSBPhone:
						usbphoneColl.Add(wpo);
						notIncludedInRoomColl.Add(wpo);
						if ((wpo as CObjectWPUSBPhone).ParentLogic != null)
							includedInRoomColl.Add(wpo);
						break;
					case EObjectWPType.wptypeIpPhone:
						ipphoneColl.Add(wpo);
						notIncludedInRoomColl.Add(wpo);
						if ((wpo as CObjectWPIpPhone).ParentLAN != null)
							includedInRoomColl.Add(wpo);
						break;
					case EObjectWPType.wptypeVirtualPhone:
						virtualphoneColl.Add(wpo);
						notIncludedInRoomColl.Add(wpo);
						if ((wpo as CObjectWPVirtualPhone).ParentVirtual != null)
							includedInRoomColl.Add(wpo);
						break;
					case EObjectWPType.wptypeSipGate:
						sipGateColl.Add(wpo);
						// A SIP gate with no TCP entries counts as unused; any gate with entries
						// makes the whole rebuild hand off to the other layout below.
						if ((wpo as CObjectWPSipGate).TCPColl.Count == 0)
							sipGateUselessColl.Add(wpo);
						else
							sipGateHaveTrunksOnServerColl.Add(wpo);
						break;
					case EObjectWPType.wptypeRoom:
						// Every room leaves both lists here. Only rooms that are not empty are
						// kept, to be inserted again once they have been laid out.
						if (!(wpo as CObjectWPRoom).IsEmpty)
							roomColl.Add(wpo);
						m_LevelObjectList.RemoveAt(index);
						m_Script.ObjectList.Remove(wpo);
						index--;
						break;
					default:
						// Types not listed above are removed from the level and the script and are
						// not re-added anywhere in this method.
						m_LevelObjectList.RemoveAt(index);
						m_Script.ObjectList.Remove(wpo);
						index--;
						break;
				}
			}

			// проверка на привязанный SIP шлюз к серверу

			if (sipGateHaveTrunksOnServerColl.Count > 0)
			{
				// Once any SIP gate has TCP entries, the place-based rebuild takes over and none
				// of the room layout below runs.
				miRebuildPlaces_Click(sender, e);
				return;
			}


			// Сортируем комнаты и компьютеры по имени

			roomColl.Sort();
			// These ArrayList.Sort calls use the elements' own IComparable ordering, which decides
			// the order of rows, rooms and grid slots below.
			serverColl.Sort();
			computerColl.Sort();
			analogphoneColl.Sort();
			usbphoneColl.Sort();
			ipphoneColl.Sort();
			virtualphoneColl.Sort();
			sipGateColl.Sort(); 
			sipGateUselessColl.Sort();
			sipGateHaveTrunksOnServerColl.Sort();
			includedInRoomColl.Sort();
			notIncludedInRoomColl.Sort();

			// ht is the set of objects that already have a position; only its keys matter.
			Hashtable ht = new Hashtable();

			// computerY is not an object position. It is the y of the horizontal bus that server
			// and computer lines run along, 160 below the first row.
			int x = 30;
			int serY = x;
			int computerY = x + 160;

			// расставляем sip в первую строчку

			if (sipGateColl.Count > 0)
			{
				// With SIP gates present, servers move from y 30 to 130 and the bus from 190 to
				// 290, leaving the top row to the gates.
				serY += 100;
				computerY += 100;
			}

			for (int index = 0; index < sipGateColl.Count; index++)
			{
				CObjectWP parSip = sipGateColl[index] as CObjectWP;
				parSip.ParentRoom = null;
				// Gates sit 120 apart from x 70, so the third gate (index 2) lands at x 310.
				parSip.Left = 70 + index * 120;
				parSip.Top = x;

				ht[parSip] = true;
			}

			// расставляем сервер во вторую строчку

			for (int index = 0; index < serverColl.Count; index++)
			{
				CObjectWP parServer = serverColl[index] as CObjectWP;
				parServer.ParentRoom = null;
				// Servers sit 360 apart from x 100, so index 1 lands at x 460.
				parServer.Left = 100 + index * 360;
				parServer.Top = serY;

				ht[parServer] = true;
			}

			// проходим по комнатам, собираем все компы и телефоны в комнаты
			// перепаренчиваем компы и телефоны, хренячим комнаты...

			Hashtable rht = new Hashtable();
			// rht maps a room name to the first room seen with that name, and rhtObj maps the name
			// to the merged list of objects for that room.
			Hashtable rhtObj = new Hashtable();

			for (int index = 0; index < roomColl.Count; index++)
			{
				CObjectWPRoom parRoom = roomColl[index] as CObjectWPRoom; // Комната
				ArrayList newObjectColl = null; // Список объектов комнаты

				// Rooms that share a name are merged: later rooms add their objects to the first
				// room's list, and only the first room object is laid out.
				if (!rht.Contains(parRoom.Name))
				{
					rht[parRoom.Name] = parRoom;

					newObjectColl = new ArrayList(); // Список объектов комнаты
					rhtObj[parRoom.Name] = newObjectColl;
				}
				else
				{
					newObjectColl = rhtObj[parRoom.Name] as ArrayList; // Список объектов комнаты
				}

				for (int objectIndex = 0; objectIndex < parRoom.ObjectColl.Count; objectIndex++)
				{
					CObjectWP wpo = parRoom.ObjectColl[objectIndex];
					
					EObjectWPType wpt = wpo.Type;
					// Only computers and phones that are not hung on a logic parent are kept.
					// Servers and any other types are dropped from the room's new contents.
					switch (wpt)
					{
						case EObjectWPType.wptypeServer:
							break;
						case EObjectWPType.wptypeComputer:
							CObjectWPComputer computer = wpo as CObjectWPComputer; // комп из комнаты
							// A computer carries its logic-list entries with it, so phones
							// attached to it join the room even if they were listed under another
							// room.
							if (!newObjectColl.Contains(wpo))
								newObjectColl.Add(wpo);
							for (int tel = 0; tel < computer.LogicColl.Count; tel++)
							{
								CObjectWP wpTel = computer.LogicColl[tel];
								if (!newObjectColl.Contains(wpTel))
									newObjectColl.Add(wpTel);
							}
							for (int tel = 0; tel < computer.LogicColl.Count; tel++)
							{
								CObjectWP wpTel = computer.LogicColl[tel];
								if (!newObjectColl.Contains(wpTel))
									newObjectColl.Add(wpTel);
							}
							break;
						case EObjectWPType.wptypeAnalogPhone:
							CObjectWPAnalogPhone analogphone = wpo as CObjectWPAnalogPhone;
							// A phone with a ParentLogic enters the room only through its parent
							// computer's LogicColl, never on its own.
							if (analogphone.ParentLogic==null && !newObjectColl.Contains(wpo))
								newObjectColl.Add(wpo);
							break;
						case EObjectWPType.wptypeUSBPhone:
							CObjectWPUSBPhone usbphone = wpo as CObjectWPUSBPhone;
							if (usbphone.ParentLogic==null && !newObjectColl.Contains(wpo))
								newObjectColl.Add(wpo);
							break;
						case EObjectWPType.wptypeIpPhone:
							CObjectWPIpPhone ipphone = wpo as CObjectWPIpPhone;
							if (ipphone.ParentLogic==null && !newObjectColl.Contains(wpo))
								newObjectColl.Add(wpo);
							break;
					}
				}

				rhtObj[parRoom.Name] = newObjectColl;
			}
			
			// Основной алгоритм расстановки комнат
			// Определяем координаты комнат по порядку

			int startX = 100;
			// Rooms start 200 below the server row: y 230 without SIP gates, 330 with them.
			int startY = serY + 200;

			int px = startX;
			int py = startY;
			int maxColl = 0;
			int maxHeight = 0;
			int roomCount = 0; 
			int computerCount = 0;

			// pwidth ends up as the right edge of the last room actually placed; it is used below
			// to judge how wide the room strip is.
			int pwidth = startX;

			for (int roomIndex = 0; roomIndex < roomColl.Count; roomIndex++)
			{
				CObjectWPRoom parRoom = roomColl[roomIndex] as CObjectWPRoom; // Комната
				// Swapping in the entry from rht makes a duplicate-named room resolve to its first
				// instance. After that name is removed, later rooms with the same name get null
				// and are skipped.
				parRoom = rht[parRoom.Name] as CObjectWPRoom;

				if (parRoom != null)
				{
					ArrayList rcoll = rhtObj[parRoom.Name] as ArrayList;
					rht.Remove(parRoom.Name);
					rhtObj.Remove(parRoom.Name);

					// Расставляем компы комнаты

					int tx = px;
					int ty = py;
					bool bLogics = false;
					int roomObjectCount = 0;

					// Objects are stacked in the sorted order of the merged list, top to bottom
					// from the room's starting point.
					rcoll.Sort();

					for (int index = 0; index < rcoll.Count; index++)
					{
						CObjectWP wp = rcoll[index] as CObjectWP;
						bool bRoomObject = false;
						bool bLogic = false;

						EObjectWPType wpt = wp.Type;
						switch (wpt)
						{
							case EObjectWPType.wptypeComputer:
								computerCount++;
								wp.ParentRoom = parRoom;
								wp.Left = px;
								wp.Top = py;

								bRoomObject = true;

								ht[wp] = true;

								CObjectWPComputer computer = wp as CObjectWPComputer; // комп из комнаты
								for (int logicIndex = 0; logicIndex < computer.LogicColl.Count; logicIndex++)
								{
									CObjectWP wpTel = computer.LogicColl[logicIndex];
									computerCount++;
									wpTel.ParentRoom = parRoom;
									// Logic objects of a computer are drawn 70 right and 20 down
									// from it, all at the same spot.
									wpTel.Left = px + 70;
									wpTel.Top = py + 20;

									ht[wpTel] = true;

									bLogics = true;
									bLogic = true;
								}
								for (int logicIndex = 0; logicIndex < computer.LogicColl.Count; logicIndex++)
								{
									CObjectWP wpTel = computer.LogicColl[logicIndex];
									computerCount++;
									wpTel.ParentRoom = parRoom;
									wpTel.Left = px + 70;
									wpTel.Top = py + 20;

									ht[wpTel] = true;

									bLogics = true;
									bLogic = true;
								}
								break;
							case EObjectWPType.wptypeAnalogPhone:
								if ((wp as CObjectWPAnalogPhone).ParentLogic==null)
								{
									computerCount++;
									wp.ParentRoom = parRoom;
									wp.Left = px;
									wp.Top = py;
									
									bRoomObject = true;

									ht[wp] = true;
								}
								break;
							case EObjectWPType.wptypeUSBPhone:
								if ((wp as CObjectWPUSBPhone).ParentLogic==null)
								{
									computerCount++;
									wp.ParentRoom = parRoom;
									wp.Left = px;
									wp.Top = py;
									
									bRoomObject = true;

									ht[wp] = true;
								}
								break;
							case EObjectWPType.wptypeIpPhone:
								if ((wp as CObjectWPIpPhone).ParentLogic==null)
								{
									computerCount++;
									wp.ParentRoom = parRoom;
									wp.Left = px;
									wp.Top = py;
									
									bRoomObject = true;

									ht[wp] = true;
								}
								break;
						}

						if (bRoomObject)
						{
							roomObjectCount++;

							// A computer with logic objects takes an 80-pixel slot and any other
							// stacked object takes 60. A computer with a phone followed by a
							// standalone phone moves py by 140.
							if (bLogic)
								py += 80;
							else
								py += 60;
						}
					}

					// A room whose merged list yielded nothing to stack is not reinserted, so it
					// disappears from the level.
					if (roomObjectCount>0)
					{
						// The room's contents are replaced by the merged list, which includes
						// phones pulled in through their computers.
						parRoom.ObjectColl.Clear();
						
						for (int index = 0; index < rcoll.Count; index++)
						{
							CObjectWP wp = rcoll[index] as CObjectWP;
							parRoom.ObjectColl.Add(wp);
						}

						// The room goes back at the front of both lists.
						m_LevelObjectList.Insert(0, parRoom);
						m_Script.ObjectList.Insert(0, parRoom);

						// The room frame wraps its stack with margins: for a stack starting at
						// (100, 230) that ended at py 370, Left is 55, Top is 210 and Height is
						// 370 - 230 + 50 = 190.
						parRoom.Left = tx - 45;
						parRoom.Top = ty - 20;
						
						if (bLogics)
							parRoom.Width = 200;
						else
							parRoom.Width = 130;

						parRoom.Height = py - ty + 50;

						if (maxColl<roomObjectCount)
							maxColl = roomObjectCount;
						if (maxHeight<parRoom.Height)
							maxHeight = parRoom.Height;

						roomCount++;

						pwidth = parRoom.Left+parRoom.Width;

						// The next room starts 100 to the right of this room's right edge and back
						// at startY, so rooms form one horizontal strip.
						px = parRoom.Left + parRoom.Width + 100;
						py = startY;
					}
				}
			}

			int begX, begY;
			int rowCount;
			int maxRowHeight = System.Math.Max(800, maxHeight);
			int maxRowTel = 1;

			// When the room strip is narrower than max(800, tallest room), leftovers go to the
			// right of the last room; otherwise they go in a block below the rooms.
			bool subnetOnTale = maxRowHeight > (pwidth - startX);
			if (subnetOnTale)
			{
				begX = px;
				begY = py;
				rowCount = notIncludedInRoomColl.Count - computerCount;
				// maxRowTel is the number of slots per grid column. With maxColl 3, maxHeight 190
				// and rowCount 20, it drops from 10 to 2 (160 fits in 190), then grows to 4
				// because 20/3 = 6 > 3.9 but 20/4 = 5 is not above 5.2.
				maxRowTel = System.Math.Max(maxColl, 10);
				while (maxRowTel * 80 > maxHeight && maxRowTel > 1) maxRowTel--;
				while (rowCount / maxRowTel > maxRowTel*1.3f) maxRowTel++;
			}
			else
			{
				begX = startX;
				// The block below starts 60 under the tallest room.
				begY = startY + maxHeight + 60;
				rowCount = notIncludedInRoomColl.Count - computerCount;
				// Starting from 1, the column height grows until columns are not much taller than
				// the column count. rowCount 20 gives 4, and a rowCount of zero or less leaves it
				// at 1.
				maxRowTel = 1;
				while (rowCount / maxRowTel > maxRowTel*1.3f) maxRowTel++;
			}

			// заполняем все остальные подключенные компы

			for (int index = 0; index < notIncludedInRoomColl.Count; index++)
			{
				// Computers and phones that were not placed inside a room lose their room link.
				CObjectWP wp = notIncludedInRoomColl[index] as CObjectWP;
				if (!ht.Contains(wp))
					wp.ParentRoom = null;
			}

			// расставляем подключенные телефоны к рабочим станциям

			int workCol = 0;
			
			int maxTelX = -1;
			int maxRowWorck = -1;
			
			for (int index = 0; index < includedInRoomColl.Count; index++)
			{
				CObjectWP wp = includedInRoomColl[index] as CObjectWP;
				// This first grid pass takes only objects with a parent link; it places computers
				// and phones without ParentLogic in slots, and phones whose parent is already
				// placed beside that parent.
				if (!ht.Contains(wp))
				{
					int myLogicIndex = workCol;
					// Slots fill columns top to bottom. With maxRowTel 4, slot 6 is column 1, row
					// 2, at (begX + 230, begY + 160).
					int myrow = myLogicIndex / maxRowTel;

					px = begX + 230 * myrow;
					py = begY + myLogicIndex % maxRowTel * 80;

					bool bPos = false;

					EObjectWPType wpt = wp.Type;
					switch (wpt)
					{
						case EObjectWPType.wptypeComputer:
							wp.Left = px;
							wp.Top = py;

							ht[wp] = true;
							bPos = true;
							break;
						case EObjectWPType.wptypeAnalogPhone:
						case EObjectWPType.wptypeUSBPhone:
						case EObjectWPType.wptypeIpPhone:
						{
							IWPPhone phone = wp as IWPPhone;
							if (phone.ParentLogic == null)
							{
								wp.Left = px;
								wp.Top = py;
								
								ht[wp] = true;
								bPos = true;
							}
							else
							{
								if (ht.Contains(phone.ParentLogic))
								{
									// A phone beside its parent sits 36 right of the parent's
									// right edge, with its top 14 above the parent's bottom.
									wp.Left = phone.ParentLogic.Left+phone.ParentLogic.Width + 36;
									wp.Top = phone.ParentLogic.Top+phone.ParentLogic.Height - 14;
									
									ht[wp] = true;
								}
							}
							break;
						}
					}

					if (bPos)
					{
						// Only slot placements advance workCol. maxTelX keeps the column of the
						// last slot used in this pass and stays -1 if none was used.
						maxTelX = myrow;
						workCol++;
					}
				}
			}

            #region Установка привязки комьютеров к виртуальным телефонам
 
            bool bMoveVirtualPhones = true;
            if (bMoveVirtualPhones)
            {
                // workCol is rounded up to the start of the next column: 5 with maxRowTel 4
                // becomes 8, 8 stays 8. With 0, C# truncation of -1/4 to 0 gives 4.
                workCol = ((workCol-1) / maxRowTel + 1) * maxRowTel;
            }

            for (int index = 0; index < notIncludedInRoomColl.Count; index++)
            {
                CObjectWP wp = notIncludedInRoomColl[index] as CObjectWP;
                if (!ht.Contains(wp))
                {
                    int myLogicIndex = workCol;
                    int myrow = myLogicIndex / maxRowTel;

                    px = begX + 230 * myrow;
                    // Columns after the one following maxTelX are packed 170 apart instead of 230.
                    // With begX 100 and maxTelX 1, column 4 lands at 100 + 460 + 340 = 900.
                    if (bMoveVirtualPhones && myrow > maxTelX + 1)
                        px = begX + 230 * (maxTelX + 1) + 170 * (myrow - maxTelX - 1);

                    py = begY + myLogicIndex % maxRowTel * 80;

                    bool bPos = false;
                    CObjectWP parTel = null;
                
                    EObjectWPType wpt = wp.Type;
                    switch (wpt)
                    {
                        case EObjectWPType.wptypeAnalogPhone:
                        case EObjectWPType.wptypeUSBPhone:
                        case EObjectWPType.wptypeIpPhone:
                            parTel = (wp as IWPPhone).ParentLogic;
                            break;
                    }

                    // This pass places no phones. It only takes an unplaced computer that is a
                    // phone's ParentLogic, so the following pass can set the phone beside it.
                    if (parTel != null && !ht.Contains(parTel))
                    {
                        if (parTel.Type == EObjectWPType.wptypeComputer)
                        {
                            parTel.Left = px;
                            parTel.Top = py;

                            ht[parTel] = true;
                            bPos = true;
                        }

                        if (bPos)
                        {
                            // maxRowWorck keeps the column of the last computer placed here and
                            // stays -1 if there was none.
                            maxRowWorck = myrow;
                            workCol++;
                        }
                    }
                }
            }

            #endregion
            #region Остальные объекты

            for (int index = 0; index < notIncludedInRoomColl.Count; index++)
			{
				CObjectWP wp = notIncludedInRoomColl[index] as CObjectWP;
				if (!ht.Contains(wp))
				{
					int myLogicIndex = workCol;
					int myrow = myLogicIndex / maxRowTel;

					px = begX + 230 * myrow;

                    // Columns after the first pass are 170 apart when the second pass placed a
                    // computer, else 100. Columns after the second pass's last column drop to 100.
                    int delta = 100;
                    if (maxRowWorck != -1)
                        delta = 170;

                    if (bMoveVirtualPhones)
                    {
                        if (myrow > maxTelX + 1)
                            px = begX + 230 * (maxTelX + 1) + delta * (myrow - maxTelX - 1);

                        if (maxRowWorck != -1)
                        {
                            if (myrow > maxRowWorck + 1)
                                px = begX + 230 * (maxTelX + 1) + delta * (maxRowWorck - maxTelX) + 100 * (myrow - maxRowWorck - 1);
                        }
                    }

                    py = begY + myLogicIndex % maxRowTel * 80;

					EObjectWPType wpt = wp.Type;
					switch (wpt)
					{
						case EObjectWPType.wptypeComputer:
							wp.Left = px;
							wp.Top = py;

							ht[wp] = true;
							workCol++;
							break;
						case EObjectWPType.wptypeAnalogPhone:
						case EObjectWPType.wptypeUSBPhone:
						case EObjectWPType.wptypeIpPhone:
						{
							// Phones with a placed parent go beside it and take no slot, so
							// workCol moves only for slot placements.
							IWPPhone phone = wp as IWPPhone;
							if (phone.ParentLogic == null)
							{
								wp.Left = px;
								wp.Top = py;
								
								ht[wp] = true;
								workCol++;
							}
							else
							{
								if (ht.Contains(phone.ParentLogic))
								{
									wp.Left = phone.ParentLogic.Left+phone.ParentLogic.Width + 36;
									wp.Top = phone.ParentLogic.Top+phone.ParentLogic.Height - 14;
									
									ht[wp] = true;
								}
							}
							break;
						}
					}
				}
			}
			
			// Phones still unplaced here have a ParentLogic, since the pass above slots every
			// phone without one. They are set beside that parent whether or not the parent itself
			// was placed.
			for (int index = 0; index < usbphoneColl.Count; index++)
			{
				CObjectWP wp = usbphoneColl[index] as CObjectWP;
				if (!ht.Contains(wp))
				{
					CObjectWPUSBPhone wPhone = wp as CObjectWPUSBPhone;
					wp.Left = wPhone.ParentLogic.Left+wPhone.ParentLogic.Width + 36;
					wp.Top = wPhone.ParentLogic.Top+wPhone.ParentLogic.Height - 14;
					
					ht[wp] = true;
				}
			}
			for (int index = 0; index < analogphoneColl.Count; index++)
			{
				CObjectWP wp = analogphoneColl[index] as CObjectWP;
				if (!ht.Contains(wp))
				{
					CObjectWPAnalogPhone wPhone = wp as CObjectWPAnalogPhone;
					wp.Left = wPhone.ParentLogic.Left+wPhone.ParentLogic.Width + 36;
					wp.Top = wPhone.ParentLogic.Top+wPhone.ParentLogic.Height - 14;
					
					ht[wp] = true;
				}
			}
			for (int index = 0; index < ipphoneColl.Count; index++)
			{
				CObjectWP wp = ipphoneColl[index] as CObjectWP;
				if (!ht.Contains(wp))
				{
					CObjectWPIpPhone wPhone = wp as CObjectWPIpPhone;
					wp.Left = wPhone.ParentLogic.Left+wPhone.ParentLogic.Width + 36;
					wp.Top = wPhone.ParentLogic.Top+wPhone.ParentLogic.Height - 14;
					
					ht[wp] = true;
				}
			}
             
			#endregion
			#region Прорисовка связей объектов

			// Each relation line is rebuilt from the final coordinates, starting from the centre
			// of its lower-typed end.
			for (int index = 0; index < m_LevelLineList.Count; index++)
			{
				CRelationLine line = m_LevelLineList[index] as CRelationLine;
				ERelationType rt = line.Type;
				CObjectWP rObj1 = line.Object1;
				CObjectWP rObj2 = line.Object2;
				
				// Swapping puts the lower EObjectWPType value first, so the routing below can test
				// rObj1 as the server or computer end.
				if (rObj1.Type > rObj2.Type)
				{
					CObjectWP temp = rObj1;
					rObj1 = rObj2;
					rObj2 = temp;
				}

				// rTypeCorrect spreads lines of different relation types a few pixels apart. A
				// relation value of 10 gives 3, folded to 2, so it shares the 10-pixel offset of
				// value 9.
				int rTypeCorrect = (int)rt - 7;
				if (rTypeCorrect == 3)
					rTypeCorrect = 2;
				
				line.Points.Clear();
				
				// Logic and USB links are a single straight segment between centres.
				if (rt == ERelationType.rtypeLogic || rt == ERelationType.rtypeUSB)
				{
					line.Points.Add(new Point(rObj1.Left + rObj1.Width / 2, rObj1.Top + rObj1.Height / 2));
					line.Points.Add(new Point(rObj2.Left + rObj2.Width / 2, rObj2.Top + rObj2.Height / 2));
				}
				else
				{
					line.Points.Add(new Point(rObj1.Left + rObj1.Width / 2, rObj1.Top + rObj1.Height / 2));

					// A server-to-gate line rises from the server, bends 40 right, runs above the
					// server's top and across to the gate's x, then drops into the gate.
					if (rObj1.Type == EObjectWPType.wptypeServer && rObj2.Type == EObjectWPType.wptypeSipGate)
					{
                        line.Points.Add(new Point(rObj1.Left + rObj1.Width/2, rObj1.Top + rObj1.Height/2 - 25+rTypeCorrect*5));
                        line.Points.Add(new Point(rObj1.Left + rObj1.Width/2+40, rObj1.Top + rObj1.Height/2-10+rTypeCorrect*5-40));
                        line.Points.Add(new Point(rObj1.Left + rObj1.Width/2+40, rObj1.Top - rObj1.Height/10-10+rTypeCorrect*5));
                        
                        line.Points.Add(new Point(rObj2.Left + rObj2.Width/2, rObj1.Top - rObj1.Height/10-10+rTypeCorrect*5));
                        line.Points.Add(new Point(rObj2.Left + rObj2.Width/2, rObj2.Top + rObj2.Height/2 - 10+rTypeCorrect*5));
                    }
					else
					{
						if (rObj1.Type == EObjectWPType.wptypeServer)
						{
							line.Points.Add(new Point(rObj1.Left + rObj1.Width / 2, rObj1.Top + rObj1.Height / 2 - 10+rTypeCorrect*5));
							// Server lines leave to the right at three widths from the server's
							// left edge, drop to the bus at computerY, then run to the target's
							// approach x.
							line.Points.Add(new Point(rObj1.Left + rObj1.Width * 3 - rTypeCorrect * 5 - 20, rObj1.Top + rObj1.Height / 2 - 10+rTypeCorrect*5));
							line.Points.Add(new Point(rObj1.Left + rObj1.Width * 3 - rTypeCorrect * 5 - 20, computerY+rTypeCorrect*5));
							
							// In the below-rooms layout an object outside any room is reached from
							// the left margin at x 40; otherwise the bus runs to 60 left of the
							// target.
							if (rObj2.ParentRoom==null && !subnetOnTale)
							{
								line.Points.Add(new Point(40+rTypeCorrect*5, computerY+rTypeCorrect*5));
							}
							else
							{
								line.Points.Add(new Point(rObj2.Left-60+rTypeCorrect*5, computerY+rTypeCorrect*5));
							}
						}
						else if (rObj1.Type == EObjectWPType.wptypeComputer)
						{
							// Computer lines leave to the left, 60 before the computer, drop to
							// the bus, and run to 60 left of the target.
							line.Points.Add(new Point(rObj1.Left + rObj1.Width / 2, rObj1.Top + rObj1.Height / 2 - 6+rTypeCorrect*3));
							line.Points.Add(new Point(rObj1.Left-60+rTypeCorrect*5, rObj1.Top + rObj2.Height / 2 - 6+rTypeCorrect*3));
							line.Points.Add(new Point(rObj1.Left-60+rTypeCorrect*5, computerY+rTypeCorrect*5));

							line.Points.Add(new Point(rObj2.Left-60+rTypeCorrect*5, computerY+rTypeCorrect*5));

						}

						bool bLogicNew = false;
						bool bBacLogic = false;
						// A phone end changes the final approach: a phone on a non-server parent
						// is routed around from above, and a phone on a server parent goes
						// straight across from the server.
						if (rObj2 is IWPPhone && (rObj2 as IWPPhone).ParentLogic != null)
						{
							if ((rObj2 as IWPPhone).ParentLogic.Type == EObjectWPType.wptypeServer)
								bBacLogic = true;
							else
								bLogicNew = true;
						}

						if (bLogicNew)
						{
							// The last bus point is replaced by a detour 70 further left, up above
							// the phone, over to its centre x and down.
							line.Points.RemoveAt(line.Points.Count-1);

							line.Points.Add(new Point(rObj2.Left-60+rTypeCorrect*5-70, computerY+rTypeCorrect*5));
							line.Points.Add(new Point(rObj2.Left-60+rTypeCorrect*5-70, rObj2.Top-rObj2.Height/2-5));
							line.Points.Add(new Point(rObj2.Left + rObj2.Width/2, rObj2.Top-rObj2.Height/2-5));
							line.Points.Add(new Point(rObj2.Left + rObj2.Width/2, rObj2.Top + rObj2.Height/2));
						}
						else if (bBacLogic)
						{
							// For a server start, dropping three points leaves the centre and the
							// raised start point. The line then runs level to above the phone and
							// down into it, skipping the bus.
							line.Points.RemoveAt(line.Points.Count-1);
							line.Points.RemoveAt(line.Points.Count-1);
							line.Points.RemoveAt(line.Points.Count-1);

							line.Points.Add(new Point(rObj2.Left + rObj2.Width/2, rObj1.Top + rObj1.Height / 2 - 10 + rTypeCorrect*5));
							line.Points.Add(new Point(rObj2.Left + rObj2.Width/2, rObj2.Top + rObj2.Height/2));
						}
						else
						{
							// In the below-rooms layout, a target outside any room gets a run down
							// the left margin to 40 above the leftover block, then across.
							if (rObj2.ParentRoom==null && !subnetOnTale)
							{
								line.Points.Add(new Point(40+rTypeCorrect*5, begY-40+rTypeCorrect*5));
								line.Points.Add(new Point(rObj2.Left-60+rTypeCorrect*5, begY-40+rTypeCorrect*5));
							}
							
							// All other targets are entered from 60 to their left, then across to
							// the centre x and down into the centre.
							line.Points.Add(new Point(rObj2.Left-60+rTypeCorrect*5, rObj2.Top + rObj2.Height / 2 - 6 + rTypeCorrect*3));
							line.Points.Add(new Point(rObj2.Left + rObj2.Width/2, rObj2.Top + rObj2.Height/2 - 6 + rTypeCorrect*3));
							line.Points.Add(new Point(rObj2.Left + rObj2.Width/2, rObj2.Top + rObj2.Height/2));
						}
					}
				}
			}

			#endregion
			
			// Locate gets the origin only after every coordinate and line point has been set.
			this.Locate(new Point(0, 0), true);
		}

		#endregion 

		#region Схема

		/// <summary>
		/// Shows a scaled-down copy of the whole scheme in a modal popup centred at the click and
		/// scrolls the view to the spot picked there. Any exception is only logged.
		/// </summary>
		private void SchemeBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				Point screenP = SchemeBox.PointToScreen(new Point(e.X, e.Y));

				// The thumbnail keeps the bitmap's aspect ratio within the maximum size. A
				// 1000x2000 bitmap with limits 300x200 first gives height 600, so it is capped to
				// 200 high and 100 wide.
				int maxLW = m_SchemaMaxWidth;
				int maxLH = maxLW*bmp.Height/bmp.Width;
				if (maxLH>m_SchemaMaxHeight)
				{
					maxLH = m_SchemaMaxHeight;
					maxLW = maxLH*bmp.Width/bmp.Height;
				}

				Bitmap b = new Bitmap(maxLW, maxLH, pf);
				Graphics graphics2 = Graphics.FromImage(b);
				SetRenderingForGraphics(graphics2);

				// The source rectangle starts at pixel (1, 1) and is one pixel smaller each way,
				// so the bitmap's first row and column are left out of the thumbnail.
				graphics2.DrawImage(this.bmp, new Rectangle(0, 0, maxLW, maxLH), 1,1,bmp.Width-1, bmp.Height-1, GraphicsUnit.Pixel);

				graphics2.Dispose();

				Rectangle bounds = pBox.ClientRectangle; 

				// One scale, maxLW / bmp.Width, is used on both axes; this is valid because the
				// aspect ratio was kept. With maxLW 300 and width 3000, an offset of 1200 becomes
				// 120.
				int visLW = maxLW*bounds.Width/bmp.Width;
				int visLH = maxLW*bounds.Height/bmp.Width;
				int offsLX = maxLW*offsX/bmp.Width;
				int offsLY = maxLW*offsY/bmp.Width;

				SchemeF.SchemeBitmap = b;
				SchemeF.VisWidth = visLW;
				SchemeF.VisHeight = visLH;
				SchemeF.OffsetX = offsLX;
				SchemeF.OffsetY = offsLY;
				SchemeF.SetSize(maxLW, maxLH);
				SchemeF.Left = screenP.X-SchemeF.Width/2;
				SchemeF.Top = screenP.Y-SchemeF.Height/2;

				// The popup is pushed back inside the screen's working area on the right and
				// bottom edges only.
				Rectangle wa = Screen.GetWorkingArea(screenP);

				if (SchemeF.Left+SchemeF.Width>wa.Right)
					SchemeF.Left = wa.Right-SchemeF.Width;
				if (SchemeF.Top+SchemeF.Height>wa.Bottom)
					SchemeF.Top = wa.Bottom-SchemeF.Height;

				// The search for the host form starts at this control's grandparent and stops at
				// the first Form; if this.Parent is null, the catch below handles the exception.
				Form parentForm = null;
				Control p = this.Parent;
				while (p.Parent!=null)
				{
					p = p.Parent;
					if (p is Form)
					{
						parentForm = p as Form;
						break;
					}
				}

				if (parentForm != null)
				{
					if (parentForm.MdiParent != null)
					{
						// While the popup is open, the host form is made topmost and its MDI
						// parent is cleared of topmost.
						parentForm.MdiParent.TopMost = false;
					}
					parentForm.TopMost = true;
				}

				// ShowDialog blocks until the popup closes; the offsets it reports are read
				// afterwards.
				SchemeF.ShowDialog(this);

				// The cursor goes back to the click point and its clip is set to
				// CGraphic.ScreenBounds.
				Cursor.Position = screenP;
				Cursor.Clip = CGraphic.ScreenBounds;

				if (offsLX != SchemeF.OffsetX)
				{
					// A changed popup offset is scaled back to bitmap pixels: 150 at scale
					// 300/3000 gives 1500. Assigning it to the scrollbar throws if it is outside
					// the bar's range, which the catch logs.
					offsX = SchemeF.OffsetX*bmp.Width/maxLW;
					ScrollH.Value = offsX;
				}
				if (offsLY != SchemeF.OffsetY)
				{
					offsY = SchemeF.OffsetY*bmp.Width/maxLW;
					ScrollV.Value = offsY;
				}

				ShowBitmapSelf();

				// The thumbnail is disposed only on the normal path; on an exception it and
				// graphics2 are left to the garbage collector.
				b.Dispose();
				b = null;

				if (parentForm != null)
				{
					// After the popup, the host form gets focus back and loses topmost again.
					parentForm.Focus();
					parentForm.TopMost = false;
					if (parentForm.MdiParent != null)
					{
						parentForm.MdiParent.TopMost = false;
					}
				}
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex.ToString());
			};

		}

		/// <summary>
		/// Mouse-up on the scheme box does nothing.
		/// </summary>
		private void SchemeBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{

		}

		#endregion

		/// <summary>
		/// GDI objects are created once, guarded by m_GDIcreated. The control fills its parent
		/// outside the designer, enters editor mode and redraws fully.
		/// </summary>
		private void WPEditorControl_Load(object sender, System.EventArgs e)
		{
			if (!m_GDIcreated)
				CreateGDIObjects();

			if (!DesignMode)
				this.Dock = DockStyle.Fill;

			m_Editor = true;

			RedrawFull();
		}

		#region Properties

		/// <summary>
		/// True for 5 seconds after m_LoadSaveTime, measured against the local clock.
		/// </summary>
		public bool IsActual
		{
			get
			{
				return (DateTime.Now-m_LoadSaveTime).TotalSeconds<5;
			}
		}

		public bool ErrorMap
		{
			get
			{
				return m_ErrorMap;
			}
		}
		#endregion

		/// <summary>
		/// Starts drawing by forwarding to a full self redraw.
		/// </summary>
		public void DrawStart()
		{
			RedrawFullSelf();
		}

	}
}
