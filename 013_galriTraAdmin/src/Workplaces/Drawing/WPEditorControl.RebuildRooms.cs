/*
 * Rebuilds the layout of the current diagram level and provides a scaled overview for panning.
 * miRebuildRooms_Click sorts the level's objects into per-type lists and drops rooms and unknown
 * types from both the level list and the script list. It then places SIP gates, servers, merged
 * rooms with their contents, and loose devices in a grid, and finally recomputes every relation
 * line from the new coordinates. One hashtable marks objects already positioned, so each later
 * placement pass skips them, and the passes must run in this order. SchemeBox_MouseDown renders
 * the whole field into a bitmap and shows it in a dialog at the cursor. It converts the offset
 * chosen there back into scroll positions.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections;
using System.Runtime;

using lanvaria;
using galriTra.Controls;

namespace galriTra.Admin.Workplaces.Drawing
{
	public partial class WPEditorControl : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
	{
		/// <summary>
		/// Placement runs as a fixed sequence of passes over shared lists and coordinates: gates,
		/// servers, rooms, devices with a parent link, parent computers of waiting phones, all
		/// remaining devices, phones beside their parents, then line routes.
		/// </summary>
		private void miRebuildRooms_Click(object sender, System.EventArgs e)
		{
			this.UpdateCovering();

			ArrayList l_RoomList = new ArrayList();
			ArrayList l_ServerList = new ArrayList();
			ArrayList l_ComputerList = new ArrayList();
			ArrayList l_AnalogPhoneList = new ArrayList();
			ArrayList l_USBPhoneList = new ArrayList();
			ArrayList l_IpPhoneList = new ArrayList();
			ArrayList l_VirtualPhoneList = new ArrayList();
			ArrayList l_SgList = new ArrayList();
			ArrayList l_SgEmptyList = new ArrayList();
			ArrayList l_SgBusyList = new ArrayList();
			ArrayList l_ExtraObjectList = new ArrayList();
			// l_AllButRoom1 gets every computer, analog, USB, IP and virtual phone, which are the
			// devices that may end up inside or outside rooms; l_ExtraObjectList gets those among
			// them whose parent link (LAN, FXS, logic or virtual) is set.
			ArrayList l_AllButRoom1 = new ArrayList();

			// SgCount is taken over the whole script, not just this level, and only decides
			// whether the server row moves down to leave room for gate rows.
			int SgCount = 0;
			for (int i = 0; i < this.m_Script.ObjectList.Count; i++)
			{
				CObjectWP LObj = this.m_Script.ObjectList[i] as CObjectWP;
				if (LObj.Type == EObjectWPType.wptypeSipGate) SgCount++;
			}

			// Entries are removed while iterating, so each RemoveAt is followed by i-- to revisit
			// the element that slid into slot i.
			for (int i = 0; i < m_LevelObjectList.Count; i++)
			{
				CObjectWP LObj = this.m_LevelObjectList[i] as CObjectWP;

				switch (LObj.Type)
				{
					case EObjectWPType.wptypeServer:
						l_ServerList.Add(LObj);
						break;
					case EObjectWPType.wptypeComputer:
						l_ComputerList.Add(LObj);
						l_AllButRoom1.Add(LObj);
						if (((LObj as CObjectWPComputer).ParentLAN != null))
							l_ExtraObjectList.Add(LObj);
						break;
					case EObjectWPType.wptypeAnalogPhone:
						l_AnalogPhoneList.Add(LObj);
						l_AllButRoom1.Add(LObj);
						if (((LObj as CObjectWPAnalogPhone).ParentFXS != null))
							l_ExtraObjectList.Add(LObj);
						break;
					case EObjectWPType.wptypeUSBPhone:
						l_USBPhoneList.Add(LObj);
						l_AllButRoom1.Add(LObj);
						if (((LObj as CObjectWPUSBPhone).ParentLogic != null))
							l_ExtraObjectList.Add(LObj);
						break;
					case EObjectWPType.wptypeIpPhone:
						l_IpPhoneList.Add(LObj);
						l_AllButRoom1.Add(LObj);
						if (((LObj as CObjectWPIpPhone).ParentLAN != null))
							l_ExtraObjectList.Add(LObj);
						break;
					case EObjectWPType.wptypeVirtualPhone:
						l_VirtualPhoneList.Add(LObj);
						l_AllButRoom1.Add(LObj);
						if (((LObj as CObjectWPVirtualPhone).ParentVirtual != null))
							l_ExtraObjectList.Add(LObj);
						break;
					case EObjectWPType.wptypeSipGate:
						l_SgList.Add(LObj);
						// A gate with no TCP connections counts as empty; any connection puts it
						// in the busy list.
						if (((LObj as CObjectWPSipGate).TCPColl.Count == 0))
						{
							l_SgEmptyList.Add(LObj);
							break;
						}
						else
						{
							l_SgBusyList.Add(LObj);
							break;
						}
					case EObjectWPType.wptypeRoom:
						bool b_IsEmptyRoom2 = (LObj as CObjectWPRoom).IsEmpty;
						if (!b_IsEmptyRoom2)
						{
							l_RoomList.Add(LObj);							
						}
						// Every room leaves both the level and the script here; only non-empty
						// ones are kept in l_RoomList and may be re-inserted later, so empty rooms
						// are discarded for good.
						m_LevelObjectList.RemoveAt(i);
						m_Script.ObjectList.Remove(LObj);
						i--;
						break;
					// Object types with no case of their own are deleted from the level and the
					// script.
					default:
						m_LevelObjectList.RemoveAt(i);
						m_Script.ObjectList.Remove(LObj);
						i--;
						break;
				}
			}

			// Any connected gate hands the whole layout to miRebuildPlaces_Click; the rooms and
			// other-type objects removed above stay removed.
			if (l_SgBusyList.Count > 0)
			{
				this.miRebuildPlaces_Click(sender, e);
				return;
			}

			// ArrayList.Sort uses the elements' own comparison, and that order decides which
			// object gets which slot below.
			l_RoomList.Sort();
			l_ServerList.Sort();
			l_ComputerList.Sort();
			l_AnalogPhoneList.Sort();
			l_USBPhoneList.Sort();
			l_IpPhoneList.Sort();
			l_VirtualPhoneList.Sort();
			l_SgList.Sort();
			l_SgEmptyList.Sort();
			l_SgBusyList.Sort();
			l_ExtraObjectList.Sort();
			l_AllButRoom1.Sort();

			// Used as a set of objects that already have a final position; the stored value is
			// always true and only key presence is tested.
			Hashtable l_AllCancelledList = new Hashtable();

			// Gates occupy two rows from y 30; servers sit on level2_UpY1 and level2_DnY1 is the
			// horizontal lane that server lines run along. With any gate both move down 200, e.g.
			// servers at 230 and lane at 390.
			int level1_UpY1 = 30;
			int level2_UpY1 = level1_UpY1;
			int level2_DnY1 = 190;
			if (SgCount > 0)
			{
				level2_UpY1 += 200;
				level2_DnY1 += 200;
			}

			l_SgList.Sort();
			for (int i = 0; i < l_SgList.Count; i++)
			{
				CObjectWP LObj = l_SgList[i] as CObjectWP;
				LObj.ParentRoom = null;
				// Gates fill columns of two, 120 apart: i=0 at (100,30), i=1 at (100,130), i=2 at
				// (220,30).
				LObj.Left = 100 + (i / 2) * 120;
				LObj.Top = level1_UpY1 + (i % 2) * 100;
				l_AllCancelledList[LObj] = true;
			}

			for (int i = 0; i < l_ServerList.Count; i++)
			{
				CObjectWP LObj = l_ServerList[i] as CObjectWP;
				LObj.ParentRoom = null;
				LObj.Left = 100 + i * 360;
				LObj.Top = level2_UpY1;
				l_AllCancelledList[LObj] = true;
			}

			// Rooms are merged by name: the first room with a name is the one kept, and the
			// contents of every room sharing that name are gathered into one list without
			// duplicates.
			Hashtable RoomHash = new Hashtable();
			Hashtable RoomObjectsHash = new Hashtable();

			for (int i = 0; i < l_RoomList.Count; i++)
			{
				CObjectWPRoom LRoom = l_RoomList[i] as CObjectWPRoom;
				ArrayList tmpObjectColl = null;
				if (!RoomHash.Contains(LRoom.Name))
				{
					RoomHash[LRoom.Name] = LRoom;

					tmpObjectColl = new ArrayList();
					RoomObjectsHash[LRoom.Name] = tmpObjectColl;
				}
				else
				{
					tmpObjectColl = RoomObjectsHash[LRoom.Name] as ArrayList;
				}

				for (int j = 0; j < LRoom.ObjectColl.Count; j++)
				{
					CObjectWP LObj = LRoom.ObjectColl[j];
					switch (LObj.Type)
					{
						// Servers inside a room are not carried into the merged contents.
						case EObjectWPType.wptypeServer:
							break;
						case EObjectWPType.wptypeComputer:
							CObjectWPComputer LComp = LObj as CObjectWPComputer;
							if (!tmpObjectColl.Contains(LObj))
								tmpObjectColl.Add(LObj);
							// A computer's logic children are added right after the computer, so
							// they stay next to it in the sorted list.
							for (int k = 0; k < LComp.LogicColl.Count; k++)
							{
								CObjectWP LObj2 = LComp.LogicColl[k];
								if (!tmpObjectColl.Contains(LObj2))
									tmpObjectColl.Add(LObj2);
							}
							for (int k = 0; k < LComp.LogicColl.Count; k++)
							{
								CObjectWP LObj2 = LComp.LogicColl[k];
								if (!tmpObjectColl.Contains(LObj2))
									tmpObjectColl.Add(LObj2);
							}
							break;
						case EObjectWPType.wptypeAnalogPhone:
							CObjectWPAnalogPhone LAnalog = LObj as CObjectWPAnalogPhone;
							// continue skips to the next room member; phones with a logic parent
							// are left out here and can only come in through a computer's
							// LogicColl. Member types without a case are dropped from the merged
							// list.
							if (LAnalog.ParentLogic != null) continue;
							if (!tmpObjectColl.Contains(LObj))
								tmpObjectColl.Add(LObj);
							break;
						case EObjectWPType.wptypeUSBPhone:
							CObjectWPUSBPhone LUsb = LObj as CObjectWPUSBPhone;
							if (LUsb.ParentLogic != null) continue;
							if (!tmpObjectColl.Contains(LObj))
								tmpObjectColl.Add(LObj);
							break;
						case EObjectWPType.wptypeIpPhone:
							CObjectWPIpPhone LIp = LObj as CObjectWPIpPhone;
							if (LIp.ParentLogic != null) continue;
							if (!tmpObjectColl.Contains(LObj))
								tmpObjectColl.Add(LObj);
							break;
					}
				}
				RoomObjectsHash[LRoom.Name] = tmpObjectColl;
			}

			// Rooms are laid left to right from x 100, 200 below the server row, with their items
			// stacked downward inside each room.
			int computer_X = 100;
			int computer_Y = level2_UpY1 + 200;
			int computer_DefX = computer_X;
			int computer_DefY = computer_Y;
			int computerRoom_Max_Height = 0;
			int computerRoom_Max_RoomHeight = 0;
			int computerRoom_Max_ComputerCount = 0;
			int computerRoom_Max_ComputerCount_Max_Width = computer_X;
			for (int i = 0; i < l_RoomList.Count; i++)
			{
				CObjectWPRoom L_SrcRoom = l_RoomList[i] as CObjectWPRoom;
				CObjectWPRoom LRoom = RoomHash[L_SrcRoom.Name] as CObjectWPRoom;

				// After a name's first room is laid out its entry is removed from RoomHash, so
				// later rooms with the same name find null here and are skipped.
				if (LRoom == null) continue;

				ArrayList LCollection = RoomObjectsHash[LRoom.Name] as ArrayList;

				RoomHash.Remove(LRoom.Name);
				RoomObjectsHash.Remove(LRoom.Name);

				int nextRoom_Left = computer_X;
				int nextRoom_Top = computer_Y;
				bool needMoreSpace = false;

				int count = 0;

				LCollection.Sort();
				for (int j = 0; j < LCollection.Count; j++)
				{
					CObjectWP LObj = LCollection[j] as CObjectWP;
					bool cancelled = false;
					bool needMore = false;
					// A computer sits in the room's column and its logic children are placed 70
					// right and 20 down; such a row advances 80 instead of 60. Phones with a logic
					// parent are not placed here, and the type counter keeps growing across rooms.
					switch (LObj.Type)
					{
						case EObjectWPType.wptypeComputer:
							computerRoom_Max_ComputerCount++;
							LObj.ParentRoom = LRoom;
							LObj.Left = computer_X;
							LObj.Top = computer_Y;
							cancelled = true;
							l_AllCancelledList[LObj] = true;
							CObjectWPComputer LComp = LObj as CObjectWPComputer;
							for (int k = 0; k < LComp.LogicColl.Count; k++)
							{
								CObjectWP LObj2 = LComp.LogicColl[k];
								computerRoom_Max_ComputerCount++;
								LObj2.ParentRoom = LRoom;
								LObj2.Left = computer_X + 70;
								LObj2.Top = computer_Y + 20;
								l_AllCancelledList[LObj2] = true;
								needMoreSpace = true;
								needMore = true;
							}
							for (int k = 0; k < LComp.LogicColl.Count; k++)
							{
								CObjectWP LObj2 = LComp.LogicColl[k];
								computerRoom_Max_ComputerCount++;
								LObj2.ParentRoom = LRoom;
								LObj2.Left = computer_X + 70;
								LObj2.Top = computer_Y + 20;
								l_AllCancelledList[LObj2] = true;
								needMoreSpace = true;
								needMore = true;
							}
							break;
						case EObjectWPType.wptypeAnalogPhone:
							CObjectWPAnalogPhone LAnalog = LObj as CObjectWPAnalogPhone;
							if (LAnalog.ParentLogic != null) break;
							computerRoom_Max_ComputerCount++;
							LObj.ParentRoom = LRoom;
							LObj.Left = computer_X;
							LObj.Top = computer_Y;
							cancelled = true;
							l_AllCancelledList[LObj] = true;
							break;
						case EObjectWPType.wptypeUSBPhone:
							CObjectWPUSBPhone LUsb = LObj as CObjectWPUSBPhone;
							if (LUsb.ParentLogic != null) break;
							computerRoom_Max_ComputerCount++;
							LObj.ParentRoom = LRoom;
							LObj.Left = computer_X;
							LObj.Top = computer_Y;
							cancelled = true;
							l_AllCancelledList[LObj] = true;
							break;
						case EObjectWPType.wptypeIpPhone:
							CObjectWPIpPhone LIp = LObj as CObjectWPIpPhone;
							if (LIp.ParentLogic != null) break;
							computerRoom_Max_ComputerCount++;
							LObj.ParentRoom = LRoom;
							LObj.Left = computer_X;
							LObj.Top = computer_Y;
							cancelled = true;
							l_AllCancelledList[LObj] = true;
							break;
					}
					if (cancelled)
					{
						count++;
						if (needMore)
							computer_Y += 80;
						else
							computer_Y += 60;
					}
				}
				// Only rooms that placed at least one item return to the level and script, at the
				// front of both lists, with their contents replaced by the merged list.
				if (count > 0)
				{
					LRoom.ObjectColl.Clear();
					for (int k = 0; k < LCollection.Count; k++)
					{
						CObjectWP LObj = LCollection[k] as CObjectWP;
						LRoom.ObjectColl.Add(LObj);
					}
					m_LevelObjectList.Insert(0, LRoom);
					this.m_Script.ObjectList.Insert(0, LRoom);

					// Box geometry is derived from the stack: e.g. a computer with one logic child
					// plus a phone advances Y by 80+60, so Height = 140+50 = 190 and Width = 200.
					LRoom.Left = nextRoom_Left - 50;
					LRoom.Top = nextRoom_Top - 20;

					if (needMoreSpace)
					{
						LRoom.Width = 200;
					}
					else
					{
						LRoom.Width = 130;
					}
					LRoom.Height = computer_Y - nextRoom_Top + 50;

					if (computerRoom_Max_Height < count)
						computerRoom_Max_Height = count;
					if (computerRoom_Max_RoomHeight < LRoom.Height)
						computerRoom_Max_RoomHeight = LRoom.Height;

					computerRoom_Max_ComputerCount_Max_Width = LRoom.Left + LRoom.Width;

					// The next room starts 100 to the right of this room's right edge, back at the
					// top row.
					computer_X = LRoom.Left + LRoom.Width + 100;
					computer_Y = computer_DefY;
				}
			}
			// compsInRooms holds when the rooms' total width from x 100 is under max_Y (at least
			// 800). Then loose devices start to the right of the last room; otherwise they go 60
			// below the tallest room.
			int max_Y = Math.Max(800, computerRoom_Max_RoomHeight);
			int roomColCount = 1;
			bool compsInRooms = max_Y > computerRoom_Max_ComputerCount_Max_Width - computer_DefX;
			if (compsInRooms)
			{
				computer_DefX = computer_X;
				computer_DefY = computer_Y;

				int compsOutRooms = l_AllButRoom1.Count - computerRoom_Max_ComputerCount;
				// roomColCount is the number of slots stacked in each grid column. It starts at
				// max(largest room count, 10) and shrinks while it would outgrow the tallest room.
				// It then grows until leftovers/columns fits, e.g. 30 left over and room height
				// 190: shrink to 2, then grow 3, 4, 5 and stop since 30/5=6 ≤ 6.5.
				roomColCount = Math.Max(computerRoom_Max_Height, 10);
				while (roomColCount * 80 > computerRoom_Max_RoomHeight)
				{
					if (roomColCount <= 1)
						break;
					roomColCount--;
				}
				while (compsOutRooms / roomColCount > roomColCount * 1.3f)
					roomColCount++;
			}
			else
			{
				computer_DefY = computer_DefY + computerRoom_Max_RoomHeight + 60;
				int compsOutRooms = l_AllButRoom1.Count - computerRoom_Max_ComputerCount;
				// With the grid below the rooms, only the growth rule applies, starting from one
				// slot per column.
				roomColCount = 1;
				while (compsOutRooms / roomColCount > roomColCount * 1.3f)
					roomColCount++;
			}

			// Devices not yet placed are detached from any room before the grid passes.
			for (int i = 0; i < l_AllButRoom1.Count; i++)
			{
				CObjectWP LCompu = l_AllButRoom1[i] as CObjectWP;
				if (!l_AllCancelledList.Contains(LCompu))
				{
					LCompu.ParentRoom = null;
				}
			}

			// Grid slot n lies in column n / roomColCount at DefX + 230 per column, row n %
			// roomColCount at DefY + 80 per row; e.g. 5 slots per column, n=7 gives (DefX+230,
			// DefY+160). roomMaxHeight and firstMaxCompoonentIfPhone remember the last column each
			// pass used.
			int next = 0;
			int roomMaxHeight = -1;
			int firstMaxCompoonentIfPhone = -1;
			// Devices with a parent link go first. Computers and phones without a logic parent
			// take a slot; a phone whose logic parent is already placed sits 36 right of its right
			// edge and 14 above its bottom, using no slot.
			for (int i = 0; i < l_ExtraObjectList.Count; i++)
			{
				CObjectWP LObj = l_ExtraObjectList[i] as CObjectWP;
				if (l_AllCancelledList.Contains(LObj)) continue;

				int componentIndex = next;
				int computerRow = componentIndex / roomColCount;
				computer_X = computer_DefX + 230 * computerRow;
				computer_Y = computer_DefY + (componentIndex % roomColCount) * 80;

				bool cancelled = false;
				switch (LObj.Type)
				{
					case EObjectWPType.wptypeComputer:
						LObj.Left = computer_X;
						LObj.Top = computer_Y;
						l_AllCancelledList[LObj] = true;
						cancelled = true;
						break;
					case EObjectWPType.wptypeAnalogPhone:
					case EObjectWPType.wptypeUSBPhone:
					case EObjectWPType.wptypeIpPhone:
						IWPPhone LPhone = LObj as IWPPhone;
						if ((LPhone.ParentLogic == null))
						{
							LObj.Left = computer_X;
							LObj.Top = computer_Y;
							l_AllCancelledList[LObj] = true;
							cancelled = true;
						}
						else if (l_AllCancelledList.Contains(LPhone.ParentLogic))
						{
							LObj.Left = LPhone.ParentLogic.Left + LPhone.ParentLogic.Width + 36;
							LObj.Top = LPhone.ParentLogic.Top + LPhone.ParentLogic.Height - 14;
							l_AllCancelledList[LObj] = true;
						}
						break;
				}
				if (cancelled)
				{
					roomMaxHeight = computerRow;
					next++;
				}
			}

			bool calendCode = true;
			if (calendCode)
			{
				// Rounds next up to the start of a fresh column: 7 with 5 per column becomes 10.
				// Integer division truncates toward zero, so next = 0 becomes 5 and the first
				// column stays empty.
				next = (((next - 1) / roomColCount) + 1) * roomColCount;
			}
			// For each waiting phone whose parent computer is still unplaced, the computer takes
			// the next slot; columns past roomMaxHeight+1 are 170 wide instead of 230 so phones
			// can sit beside them.
			for (int i = 0; i < l_AllButRoom1.Count; i++)
			{
				CObjectWP LObj = l_AllButRoom1[i] as CObjectWP;
				if (l_AllCancelledList.Contains(LObj)) continue;

				int componentIndex = next;

				int computerRow = componentIndex / roomColCount;
				computer_X = computer_DefX + 230 * computerRow;
				if (calendCode && computerRow > roomMaxHeight + 1)
				{
					computer_X = computer_DefX + 230 * (roomMaxHeight + 1) + 170 *
						((computerRow - roomMaxHeight - 1));
				}
				computer_Y = computer_DefY + (componentIndex % roomColCount) * 80;

				bool cancelled = false;
				CObjectWP LTestParent = null;
				switch (LObj.Type)
				{
					case EObjectWPType.wptypeAnalogPhone:
					case EObjectWPType.wptypeUSBPhone:
					case EObjectWPType.wptypeIpPhone:
						LTestParent = (LObj as IWPPhone).ParentLogic;
						break;
				}
				if (LTestParent != null && !l_AllCancelledList.Contains(LTestParent))
				{
					if (LTestParent.Type == EObjectWPType.wptypeComputer)
					{
						LTestParent.Left = computer_X;
						LTestParent.Top = computer_Y;
						l_AllCancelledList[LTestParent] = true;
						cancelled = true;
					}
					if (cancelled)
					{
						firstMaxCompoonentIfPhone = computerRow;
						next++;
					}
				}
			}

			// Every remaining device takes a slot, except phones beside an already placed parent.
			// Column width is 230 up to roomMaxHeight+1, then 170 (or 100 if no parent computers
			// were placed in the pass before), then 100 after the last parent-computer column.
			for (int i = 0; i < l_AllButRoom1.Count; i++)
			{
				CObjectWP LObj = l_AllButRoom1[i] as CObjectWP;
				if (l_AllCancelledList.Contains(LObj)) continue;

				int componentIndex = next;
				int computerRow = componentIndex / roomColCount;
				computer_X = computer_DefX + 230 * computerRow;
				int computerOffsX = 100;
				if (firstMaxCompoonentIfPhone != -1) computerOffsX = 170;
				if (calendCode)
				{
					if (computerRow > roomMaxHeight + 1)
					{
						computer_X = computer_DefX + 230 * (roomMaxHeight + 1) + computerOffsX * (computerRow - roomMaxHeight - 1);
					}
					if (firstMaxCompoonentIfPhone != -1 && computerRow > firstMaxCompoonentIfPhone + 1)
					{
						computer_X = computer_DefX + 230 * (roomMaxHeight + 1) +
							computerOffsX * (firstMaxCompoonentIfPhone - roomMaxHeight) + 100 * ((computerRow - firstMaxCompoonentIfPhone - 1));
					}
				}
				computer_Y = computer_DefY + (componentIndex % roomColCount) * 80;

				switch (LObj.Type)
				{
					case EObjectWPType.wptypeComputer:
						LObj.Left = computer_X;
						LObj.Top = computer_Y;
						l_AllCancelledList[LObj] = true;
						next++;
						break;
					case EObjectWPType.wptypeAnalogPhone:
					case EObjectWPType.wptypeUSBPhone:
					case EObjectWPType.wptypeIpPhone:
						IWPPhone LPhone = LObj as IWPPhone;
						if ((LPhone.ParentLogic == null))
						{
							LObj.Left = computer_X;
							LObj.Top = computer_Y;
							l_AllCancelledList[LObj] = true;
							next++;
						}
						else if (l_AllCancelledList.Contains(LPhone.ParentLogic))
						{
							LObj.Left = LPhone.ParentLogic.Left + LPhone.ParentLogic.Width + 36;
							LObj.Top = LPhone.ParentLogic.Top + LPhone.ParentLogic.Height - 14;
							l_AllCancelledList[LObj] = true;
						}
						break;
				}

			}

			// Any USB, analog or IP phone still unplaced is set beside its ParentLogic with the
			// same 36 and 14 offsets used above.
			for (int i = 0; i < l_USBPhoneList.Count; i++)
			{
				CObjectWP LObj = l_USBPhoneList[i] as CObjectWP;
				if (l_AllCancelledList.Contains(LObj)) continue;

				CObjectWPUSBPhone LPhone = LObj as CObjectWPUSBPhone;
				LObj.Left = LPhone.ParentLogic.Left + LPhone.ParentLogic.Width + 36;
				LObj.Top = LPhone.ParentLogic.Top + LPhone.ParentLogic.Height - 14;
				l_AllCancelledList[LObj] = true;
			}
			for (int i = 0; i < l_AnalogPhoneList.Count; i++)
			{
				CObjectWP LObj = l_AnalogPhoneList[i] as CObjectWP;
				if (l_AllCancelledList.Contains(LObj)) continue;

				CObjectWPAnalogPhone LPhone = LObj as CObjectWPAnalogPhone;
				LObj.Left = LPhone.ParentLogic.Left + LPhone.ParentLogic.Width + 36;
				LObj.Top = LPhone.ParentLogic.Top + LPhone.ParentLogic.Height - 14;
				l_AllCancelledList[LObj] = true;
			}

			for (int i = 0; i < l_IpPhoneList.Count; i++)
			{
				CObjectWP LObj = l_IpPhoneList[i] as CObjectWP;
				if (l_AllCancelledList.Contains(LObj)) continue;

				CObjectWPIpPhone LPhone = LObj as CObjectWPIpPhone;
				LObj.Left = LPhone.ParentLogic.Left + LPhone.ParentLogic.Width + 36;
				LObj.Top = LPhone.ParentLogic.Top + LPhone.ParentLogic.Height - 14;
				l_AllCancelledList[LObj] = true;
			}

			//
			// redraw connection lines
			//
			for (int i = 0; i < m_LevelLineList.Count; i++)
			{
				CRelationLine LObj = m_LevelLineList[i] as CRelationLine;
				ERelationType LType = LObj.Type;
				CObjectWP obj1 = LObj.Object1;
				CObjectWP obj2 = LObj.Object2;
				// Endpoints are ordered by enum value of their type, so the routing below can test
				// obj1 as the lower-ranked end.
				if (obj1.Type > obj2.Type)
				{
					CObjectWP tmpObj = obj1;
					obj1 = obj2;
					obj2 = tmpObj;
				}
				// i_count shifts each relation type's route by a few pixels so parallel lines
				// don't overlap; a value of 3 is folded onto 2 so those types share a lane.
				int i_count = ((int)LType - 7);
				if (i_count == 3) i_count = 2;
				LObj.Points.Clear();
				// Logic and USB links are straight segments between the two centres.
				if (LType == ERelationType.rtypeLogic
					|| LType == ERelationType.rtypeUSB)
				{
					LObj.Points.Add(new Point(obj1.Left + obj1.Width / 2, obj1.Top + obj1.Height / 2));
					LObj.Points.Add(new Point(obj2.Left + obj2.Width / 2, obj2.Top + obj2.Height / 2));
				}
				else
				{
					LObj.Points.Add(new Point(obj1.Left + obj1.Width / 2,
						obj1.Top + obj1.Height / 2));

					// Server-to-gate lines leave the server upward and step 40 right. A gate in
					// the top row (Top < 100) is reached around the left side via x 40 and 100
					// above; otherwise the line goes across and drops into the gate.
					if (obj1.Type == EObjectWPType.wptypeServer
						&& obj2.Type == EObjectWPType.wptypeSipGate)
					{
						LObj.Points.Add(new Point(obj1.Left + obj1.Width / 2,
							obj1.Top + obj1.Height / 2 - 25 + i_count * 5));
						LObj.Points.Add(new Point(obj1.Left + obj1.Width / 2 + 40,
							obj1.Top + obj1.Height / 2 - 10 + i_count * 5 - 40));
						LObj.Points.Add(new Point(obj1.Left + obj1.Width / 2 + 40,
							obj1.Top - obj1.Height / 10 - 10 + i_count * 5));
						if (obj2.Top < 100)
						{
							LObj.Points.Add(new Point(40,
								obj1.Top - obj1.Height / 10 - 10 + i_count * 5));
							LObj.Points.Add(new Point(40,
								obj1.Top - obj1.Height / 10 - 10 + i_count * 5 - 100));
							LObj.Points.Add(new Point(obj2.Left + obj2.Width / 2,
								obj1.Top - obj1.Height / 10 - 10 + i_count * 5 - 100));
							LObj.Points.Add(new Point(obj2.Left + obj2.Width / 2,
								obj2.Top + obj2.Height / 2 - 10 + i_count * 5));
						}
						else
						{
							LObj.Points.Add(new Point(obj2.Left + obj2.Width / 2,
								obj1.Top - obj1.Height / 10 - 10 + i_count * 5));
							LObj.Points.Add(new Point(obj2.Left + obj2.Width / 2,
								obj2.Top + obj2.Height / 2 - 10 + i_count * 5));
						}
					}
					else
					{
						// Other server lines run right to about three widths past the server, down
						// to the shared lane, and across to x 40 when the target is a loose device
						// in the grid below the rooms, else to 60 left of the target.
						if (obj1.Type == EObjectWPType.wptypeServer)
						{
							LObj.Points.Add(new Point(obj1.Left + obj1.Width / 2,
								obj1.Top + obj1.Height / 2 - 10 + i_count * 5));
							LObj.Points.Add(new Point(obj1.Left + obj1.Width * 3 - i_count * 5 - 20,
								obj1.Top + obj1.Height / 2 - 10 + i_count * 5));
							LObj.Points.Add(new Point(obj1.Left + obj1.Width * 3 - i_count * 5 - 20,
								level2_DnY1 + i_count * 5));
							if (obj2.ParentRoom == null && (!compsInRooms))
							{
								LObj.Points.Add(new Point(40 + i_count * 5,
									level2_DnY1 + i_count * 5));
							}
							else
							{
								LObj.Points.Add(new Point(
									obj2.Left - 60 + i_count * 5,
									level2_DnY1 + i_count * 5));
							}
						}
						else if (obj1.Type == EObjectWPType.wptypeComputer)
						{
							LObj.Points.Add(new Point(obj1.Left + obj1.Width / 2,
								obj1.Top + obj1.Height / 2 - 6 + i_count * 3));
							LObj.Points.Add(new Point(obj1.Left - 60 + i_count * 5,
								obj1.Top + obj2.Height / 2 - 6 + i_count * 3));
							LObj.Points.Add(new Point(obj1.Left - 60 + i_count * 5,
								level2_DnY1 + i_count * 5));
							LObj.Points.Add(new Point(obj2.Left - 60 + i_count * 5,
								level2_DnY1 + i_count * 5));
						}

						// The tail depends on obj2. A phone under a computer gets its last point
						// replaced by one 70 further left, then climbs above the phone and drops
						// in. A phone under a server loses the last three points and is reached
						// straight from the server row. Anything else is entered from its left at
						// centre height, detouring via x 40 above the grid top when it is a loose
						// device below the rooms.
						bool b_isCompo = false;
						bool b_isServ = false;
						if (obj2 is IWPPhone && (obj2 as IWPPhone).ParentLogic != null)
						{
							if ((obj2 as IWPPhone).ParentLogic.Type == EObjectWPType.wptypeServer)
								b_isServ = true;
							else
								b_isCompo = true;
						}

						if (b_isCompo)
						{
							LObj.Points.RemoveAt(LObj.Points.Count - 1);
							LObj.Points.Add(new Point(obj2.Left - 60 + i_count * 5 - 70, level2_DnY1 + i_count * 5));

							LObj.Points.Add(new Point(obj2.Left - 60 + i_count * 5 - 70,
								obj2.Top - obj2.Height / 2 - 5));
							LObj.Points.Add(new Point(obj2.Left + obj2.Width / 2,
								obj2.Top - obj2.Height / 2 - 5));
							LObj.Points.Add(new Point(obj2.Left + obj2.Width / 2,
								obj2.Top + obj2.Height / 2));
						}
						else if (b_isServ)
						{
							LObj.Points.RemoveAt(LObj.Points.Count - 1);
							LObj.Points.RemoveAt(LObj.Points.Count - 1);
							LObj.Points.RemoveAt(LObj.Points.Count - 1);

							LObj.Points.Add(
								new Point(obj2.Left + obj2.Width / 2,
								obj1.Top + obj1.Height / 2 - 10 + i_count * 5));
							LObj.Points.Add(
								new Point(obj2.Left + obj2.Width / 2,
								obj2.Top + obj2.Height / 2));
						}
						else
						{
							if (obj2.ParentRoom == null && (!compsInRooms))
							{
								LObj.Points.Add(new Point(40 + i_count * 5,
									computer_DefY - 40 + i_count * 5));
								LObj.Points.Add(new Point(
									obj2.Left - 60 + i_count * 5,
									computer_DefY - 40 + i_count * 5));
							}
							LObj.Points.Add(new Point(obj2.Left - 60 + i_count * 5,
								obj2.Top + obj2.Height / 2 - 6 + i_count * 3));
							LObj.Points.Add(new Point(
								obj2.Left + obj2.Width / 2,
								obj2.Top + obj2.Height / 2 - 6 + i_count * 3));
							LObj.Points.Add(new Point(obj2.Left + obj2.Width / 2,
								obj2.Top + obj2.Height / 2));
						}
					}


				}
			}

			this.Locate(new Point(0, 0), true);
		}

		/// <summary>
		/// Opens the overview on a mouse press and applies any pan chosen in it when the dialog
		/// closes.
		/// </summary>
		void SchemeBox_MouseDown(object sender, MouseEventArgs e)
		{
			try
			{
				Point mousePos = SchemeBox.PointToScreen(new Point(e.X, e.Y));

				// Fits the field into m_SchemaMaxWidth × m_SchemaMaxHeight keeping its aspect
				// ratio, e.g. max 400×300 with a 2000×1000 field gives 400×200 and scale 0.2.
				int realSchemeWidth = m_SchemaMaxWidth;
				int realSchemeHeight = realSchemeWidth * m_FieldRect.Height / m_FieldRect.Width;
				if (realSchemeHeight > m_SchemaMaxHeight)
				{
					realSchemeHeight = m_SchemaMaxHeight;
					realSchemeWidth = realSchemeHeight * m_FieldRect.Width / m_FieldRect.Height;
				}

				float realSchemeScale = (float)realSchemeWidth / m_FieldRect.Width;
				Bitmap SchemeBmp = new Bitmap(realSchemeWidth, realSchemeHeight, pf);
				Graphics gSchemeBmp = Graphics.FromImage(SchemeBmp);
				this.SetRenderingForGraphics(gSchemeBmp);
				gSchemeBmp.ScaleTransform(realSchemeScale, realSchemeScale);
				this.RedrawFull(gSchemeBmp);
				gSchemeBmp.Dispose();

				Rectangle directRect = this.pBox.ClientRectangle;
				// The visible area and scroll offsets are scaled into bitmap pixels with the width
				// ratio on both axes, since the scale is uniform: pBox 1000×500 and offsX 500 give
				// 200×100 at x 100.
				int vWidth = realSchemeWidth * directRect.Width / m_FieldRect.Width;
				int vHeight = realSchemeWidth * directRect.Height / m_FieldRect.Width;
				int vPosX = realSchemeWidth * offsX / m_FieldRect.Width;
				int vPosY = realSchemeWidth * offsY / m_FieldRect.Width;

				SchemeF.SchemeBitmap = SchemeBmp;
				SchemeF.VisWidth = vWidth;
				SchemeF.VisHeight = vHeight;
				SchemeF.OffsetX = vPosX;
				SchemeF.OffsetY = vPosY;
				SchemeF.SetSize(realSchemeWidth, realSchemeHeight);
				// The dialog is centred on the cursor, then pushed back only past the right and
				// bottom edges of the working area.
				SchemeF.Left = mousePos.X - SchemeF.Width / 2;
				SchemeF.Top = mousePos.Y - SchemeF.Height / 2;
				Rectangle screenRect = Screen.GetWorkingArea(mousePos);
				if ((SchemeF.Left + SchemeF.Width) > screenRect.Right)
				{
					SchemeF.Left = screenRect.Right - SchemeF.Width;
				}
				if ((SchemeF.Top + SchemeF.Height) > screenRect.Bottom)
				{
					SchemeF.Top = screenRect.Bottom - SchemeF.Height;
				}

				// The search starts at this.Parent and checks its ancestors, stopping at the first
				// Form found; that form is kept on top while the dialog is open.
				Form parentForm = null;
				Control parentControl = this.Parent;
				while (parentControl.Parent != null)
				{
					parentControl = parentControl.Parent;
					if (parentControl is Form)
					{
						parentForm = parentControl as Form;
						break;
					}
				}
				if (parentForm != null)
				{
					if (parentForm.MdiParent != null)
					{
						parentForm.MdiParent.TopMost = false;
					}
					parentForm.TopMost = true;
				}

				SchemeF.ShowDialog(this);
				Cursor.Position = mousePos;
				// After the modal dialog closes, the cursor returns to where it was pressed and is
				// clipped to CGraphic.ScreenBounds.
				Cursor.Clip = CGraphic.ScreenBounds;

				if (vPosX != SchemeF.OffsetX)
				{
					// The inverse mapping applies only when the offset changed: 120 bitmap pixels
					// with field width 2000 and bitmap width 400 become 600 past the field's left
					// edge. The vertical offset also uses the width ratio.
					offsX = m_FieldRect.Left + SchemeF.OffsetX * m_FieldRect.Width / realSchemeWidth;
					ScrollH.Value = offsX;
				}
				if (vPosY != SchemeF.OffsetY)
				{
					offsY = m_FieldRect.Top + SchemeF.OffsetY * m_FieldRect.Width / realSchemeWidth;
					ScrollV.Value = offsY;
				}
				this.RedrawWindowSelf();

				SchemeBmp.Dispose();
				SchemeBmp = null;
				// The form found above drops its top-most state again once the overview is done.
				if (parentForm != null)
				{
					parentForm.Focus();
					parentForm.TopMost = false;
					if (parentForm.MdiParent != null)
					{
						parentForm.MdiParent.TopMost = false;
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure while building or showing the overview is logged and not rethrown.
				ClientStatic.Log(ex.ToString());
			}
		}

		void SchemeBox_MouseUp(object sender, MouseEventArgs e)
		{

		}
	}
}
