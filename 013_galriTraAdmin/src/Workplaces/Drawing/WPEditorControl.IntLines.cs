/*
 * Turns mouse gestures in the drawing editor into model changes: multi-click connections,
 * rubber-band creation of rooms and regions, and the relation lines that link objects together
 * with the internal phone-line records those links drive. A connection builds up in
 * m_CreatingPoints through AddPointToLongTransfer. It then ends in StopLongTransfer, which creates
 * lines through BuildRelationLine, or in AbortLongTransfer, which discards it. Region creation
 * runs StartCreatingRegion first and then StopCreatingRegion or AbortCreatingRegion. Both gestures
 * confine the cursor and share the StartSelection/EndSelection fields. BuildRelationLine registers
 * each new line in m_LevelLineList and m_Script.LineList, and ClearPreviousRelation removes it
 * from those and from ObjectLineHash.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Media;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Admin.Workplaces.Drawing
{
	public partial class WPEditorControl : UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
	{
		/// <summary>
		/// Ends a multi-click connection by linking every object in TransferingObjects to the
		/// target in TransferTo, threading the clicked intermediate points into each line. Returns
		/// true if at least one line was built.
		/// </summary>
		private bool StopLongTransfer()
		{
			// Releases the cursor confinement before any early return, so the pointer is never
			// left clipped.
			Cursor.Clip = CGraphic.ScreenBounds;
			ClearNewLineIntervalFrame();
			if (m_TransferSelectedDrawn)
			{
				ClearTransferSelected();
			}
			cbLevel.Refresh();
			// A line used as the target stands for its Object1, so the new relation attaches to
			// that object.
			CObjectWP oCurrentObject = null;
			if (TransferTo is CObjectWP)
			{
				oCurrentObject = TransferTo as CObjectWP;
			}
			else if (TransferTo is CRelationLine)
			{
				CRelationLine oLine2 = TransferTo as CRelationLine;
				oCurrentObject = oLine2.Object1;
			}
            // Linking an object to itself, or a gesture whose start and end coincide, is rejected.
            // This return happens before the cleanup at the end, so m_IsLongTransfer and the
            // collected points keep their values.
            if ((TransferingObjects.Contains(oCurrentObject) || (StartSelection.X == EndSelection.X && StartSelection.Y == EndSelection.Y)))
			{
				m_IsTransferLeft = false;
				return false;
			}
			bool res = false;
			for (int i = 0; i < TransferingObjects.Count; i++)
			{
				CObjectWP oRelationObject = (CObjectWP)TransferingObjects[i];
				CRelationLine newLine = BuildRelationLine(oRelationObject, oCurrentObject, ActiveRelation, "");
				if (newLine != null)
				{
					res = true;
					if (TransferTo is CObjectWP)
					{
						// Keeps only the two endpoints so that the user's clicked path replaces
						// any routing BuildRelationLine produced.
						while (newLine.Points.Count > 2)
						{
							newLine.Points.RemoveAt(1);
						}
						// BuildRelationLine orders a line's ends by type value, so the line may
						// start at the target instead of at the dragged object. With clicks A,B,C,
						// the forward loop below inserts each point at index 1 and gives s,C,B,A,e
						// (reversed). The backward loop in the else branch gives s,A,B,C,e. Only
						// the first transferring object's type is compared.
						if (
							(int)(TransferingObjects[0] as CObjectWP).Type >
                            (int)(TransferTo as CObjectWP).Type)
						{
							for (int j = 0; j < m_CreatingPoints.Count; j++)
							{
								newLine.Points.Insert(1, m_CreatingPoints[j]);
							}
						}
						else
						{
							for (int j = m_CreatingPoints.Count - 1; j >= 0; j--)
							{
								newLine.Points.Insert(1, m_CreatingPoints[j]);
							}
						}
					}
					if (TransferTo is CRelationLine)
					{
						CRelationLine transLine = TransferTo as CRelationLine;
						// The release point becomes the junction on the target line. It is snapped
						// to an existing vertex within m_AttachDepth, or else inserted as a new
						// vertex after the segment it falls on.
						Point p1 = new Point(EndSelection.X, EndSelection.Y);
						int ss;
						if (!transLine.AttachToPoint(ref p1, m_AttachDepth))
						{
							ss = transLine.InSelectionInterval(1, 1, EndSelection.X, EndSelection.Y);
							transLine.Points.Insert(ss + 1, p1);
						}
						// ss2 is the junction's vertex index, which is used as the cut point for
						// sharing the target line's path.
						int ss2 = transLine.InSelectionPoint(1, 1, p1.X, p1.Y);
						if (newLine != transLine)
						{
							// A separate line is rebuilt to follow the target line from its start
							// up to the junction and then run to its own original last point pp.
							Point pp = (Point)newLine.Points[newLine.Points.Count - 1];
							newLine.Points.Clear();
							for (int j = 0; j <= ss2; j++)
							{
								newLine.Points.Add(transLine.Points[j]);
							}
							newLine.Points.Add(pp);
						}
						else
						{
							// When BuildRelationLine returned the target line itself, the vertices
							// between the junction and the final point are dropped instead.
							for (int j = newLine.Points.Count - 2; j > ss2; j--)
							{
								newLine.Points.RemoveAt(j);
							}
						}
						// Each insert goes just before the last point. Clicks A,B,C on [a,J,pp]
						// therefore yield [a,J,C,B,A,pp], so the clicked points run in reverse
						// click order from the junction to the end.
						for (int j = m_CreatingPoints.Count - 1; j >= 0; j--)
						{
							newLine.Points.Insert(newLine.Points.Count - 1, m_CreatingPoints[j]);
						}
					}
				}
			}
			m_IsLongTransfer = false;
			TransferingObjects.Clear();
			Cursor.Clip = CGraphic.ScreenBounds;
			RedrawWindowSelf();
			m_CreatingPoints.Clear();
			m_CreatingLineDrawn.Clear();
			ResetFlags();
			return res;
		}

		/// <summary>
		/// Records one intermediate vertex of the connection being drawn. The preview frame is
		/// drawn only once and is then just invalidated.
		/// </summary>
		private void AddPointToLongTransfer(int X, int Y)
		{
			m_CreatingPoints.Add(new Point(X, Y));
			if (!m_LineNewIntervalDrawn)
			{
				DrawNewLineIntervalFrame();
			}
			SmartInvalidate();
		}

		/// <summary>
		/// Discards the connection without creating lines. Unlike StopLongTransfer, it also clears
		/// TransferTo and the transfer-line highlight.
		/// </summary>
		private void AbortLongTransfer()
		{
			ClearTransferSelected();
			ClearTransferSelectedLine();
			ClearNewLineIntervalFrame();
			m_IsLongTransfer = false;
			m_CreatingPoints.Clear();
			TransferTo = null;
			TransferingObjects.Clear();
			ResetFlags();
			Cursor.Clip = CGraphic.ScreenBounds;
			cbLevel.Refresh();
		}

		/// <summary>
		/// All four selection corners start at the press point, so the frame begins as an empty
		/// rectangle.
		/// </summary>
		private void StartCreatingRegion(int StartX, int StartY)
		{
			StartSelection.X = StartX;
			StartSelection.Y = StartY;
			EndSelection.X = StartX;
			EndSelection.Y = StartY;
			TempStartSelection.X = StartX;
			TempStartSelection.Y = StartY;
			TempEndSelection.X = StartX;
			TempEndSelection.Y = StartY;
			m_IsCreatingRegion = true;
			if (!m_RegionFrameDrawn)
			{
				DrawRegionFrame();
			}
			SmartInvalidate();
			// Confines the pointer to the picture box's screen rectangle while dragging. The stop
			// and abort methods release it.
			Cursor.Clip = pBox.RectangleToScreen(pBox.ClientRectangle);
		}

		private void StopCreatingRegion()
		{
			Cursor.Clip = CGraphic.ScreenBounds;
			if (m_RegionFrameDrawn)
			{
				ClearRegionFrame();
			}
			// Regions narrower or shorter than 30 pixels are ignored. A leftward or upward drag
			// gives a negative size and is ignored too. For example, a drag from (100,100) to
			// (125,200) has width 25, so nothing is created.
			if ((TempEndSelection.X - TempStartSelection.X < 30) || (TempEndSelection.Y - TempStartSelection.Y < 30))
			{
				return;
			}
			EObjectWPPanelType pt = EObjectWPPanelType.pt_Select;
			// The object kind comes from the hosting parent when it implements IWPEditorParent,
			// and from ObjectForm otherwise.
			if (Parent is IWPEditorParent)
			{
				pt = ((IWPEditorParent)Parent).CurrentType;
			}
			else
			{
				pt = ObjectForm.CurrentType;
			}
			CObjectWP newObj=null;
			if (pt == EObjectWPPanelType.ptRoom)
			{
				newObj=CreateNewObject(EObjectWPType.wptypeRoom,
					TempStartSelection.X,
					TempStartSelection.Y,
					TempEndSelection.X - TempStartSelection.X,
					TempEndSelection.Y - TempStartSelection.Y,true
					);

			}
			else if (pt == EObjectWPPanelType.ptRegion)
			{
				newObj=CreateNewObject(EObjectWPType.wptypeRegion,
					TempStartSelection.X,
					TempStartSelection.Y,
					TempEndSelection.X - TempStartSelection.X,
					TempEndSelection.Y - TempStartSelection.Y,true
					);
			 }
			// Panel types other than room and region create nothing. A created object is placed on
			// the level currently shown.
			if (newObj != null)
			{
				newObj.Level = m_CurrentLevel;
			}
		}

		/// <summary>
		/// Cancels the rubber band without creating an object.
		/// </summary>
		private void AbortCreatingRegion()
		{
			Cursor.Clip = CGraphic.ScreenBounds;
			if (m_RegionFrameDrawn)
			{
				ClearRegionFrame();
			}
		}

		private void UpdateUSBSystemNumbers()
		{
		}

		/// <summary>
		/// Returns the ID of the first internal line on the server that no analog phone in FXSColl
		/// references. For example, with lines A,B,C and phones on A and C, the result is B.
		/// Returns Guid.Empty when every line is taken.
		/// </summary>
		private Guid SearchEmptyFxsId(CObjectWPServer srv)
		{
			Guid retVal = Guid.Empty;
			ArrayList ids = new ArrayList();
			for (int i = 0; i < srv.IntLines.Count; i++)
			{
				ids.Add(srv.IntLines[i].ID);
			}
			for (int i = 0; i < srv.FXSColl.Count; i++)
			{
				CObjectWPAnalogPhone fxs = (srv.FXSColl[i] as CObjectWPAnalogPhone);
				ids.Remove(fxs.LineGuid);
			}
			if (ids.Count > 0)
			{
				retVal = (Guid)ids[0];
			}
			return retVal;
		}

		/// <summary>
		/// Blanks the caption and number of the phone's internal line only after the phone has lost
		/// its parent. The CIntLine object itself stays attached.
		/// </summary>
		private void EmptyUSBIntLine(CObjectWPUSBPhone usb)
		{
			if (usb.ParentLogic == null && usb.IntLine != null)
			{
				usb.IntLine.Caption = "";
				usb.IntLine.SystemNumStr = "";
			}
		}

		//обновить запись в таблице виртуальных внутренних линий на локальном сервере
		private void UpdateUSBIntLine(CObjectWPUSBPhone usb)
		{
			// A phone without a parent loses its internal line record entirely. Otherwise the
			// method expects IntLine to be present.
			if (usb.ParentLogic == null)
			{
				usb.IntLine = null;
				usb.LineGuid = Guid.Empty;
				return;
			}
			CIntLine line = usb.IntLine;
			line.Caption = usb.Name;
			line.LineType = ELineType.usb;
			int num = -1;
			CObjectWPServer srv = null;
			if (usb.ParentLogic is CObjectWPServer)
			{
				srv = (usb.ParentLogic as CObjectWPServer);
				num = srv.ServerNum;
			}
			// A phone attached to a computer is numbered by the server that the computer's
			// ParentLAN points to.
			if (usb.ParentLogic is CObjectWPComputer)
			{
				srv = (usb.ParentLogic as CObjectWPComputer).ParentLAN as CObjectWPServer;
				if (srv != null)
				{
					num = srv.ServerNum;
				}
			}
			// Server ID and name are taken from the direct parent, which may be a computer rather
			// than the resolved server.
			line.ServerID = usb.ParentLogic.WorkPlaceId;
			line.ServerName = usb.ParentLogic.Name;
			// The line number is recalculated only when a server was resolved and its ServerNum is
			// not -1.
			if (num != -1 && srv != null)
			{
				m_Script.UpdateLineNumber(srv, usb, line);
			}
		}

		private void EmptyIpIntLine(CObjectWPIpPhone ip)
		{
			if (ip.ParentLAN == null && ip.IntLine != null)
			{
				ip.IntLine.Caption = "";
				ip.IntLine.SystemNumStr = "";
			}
		}

		//обновить запись в таблице виртуальных внутренних линий на локальном сервере
		private void UpdateIPIntLine(CObjectWPIpPhone ip)
		{
			if (ip.ParentLAN == null)
			{
				ip.IntLine = null;
				ip.LineGuid = Guid.Empty;
				return;
			}
			CIntLine line = ip.IntLine;
			line.Caption = ip.Name;
			line.LineType = ELineType.ipint;
			int num = -1;
			CObjectWPServer srv = null;
			// A phone directly on a server keeps the ipint type. A phone behind a SIP gate is
			// switched to sip and numbered by the gate's parent server.
			if (ip.ParentLAN is CObjectWPServer)
			{
				srv = (ip.ParentLAN as CObjectWPServer);
				num = srv.ServerNum;
				ip.IntLine.LineType = ELineType.ipint;
			}
			if (ip.ParentLAN is CObjectWPSipGate)
			{
				srv = (ip.ParentLAN as CObjectWPSipGate).ParentLAN as CObjectWPServer;
				if (srv != null)
				{
					num = srv.ServerNum;
				}
				ip.IntLine.LineType = ELineType.sip;
			}
			// Unlike the USB version, the server ID and name come from the resolved server and are
			// left untouched when none is found.
			if (srv != null)
			{
				line.ServerID = srv.WorkPlaceId;
				line.ServerName = srv.Name;
			}
			if (num != -1 && srv != null)
			{
				m_Script.UpdateLineNumber(srv, ip, line);
			}
		}

		private void EmptyVirtIntLine(CObjectWPVirtualPhone ph)
		{
			if (ph.ParentVirtual == null && ph.IntLine != null)
			{
				ph.IntLine.Caption = "";
				ph.IntLine.SystemNumStr = "";
			}
		}

		//обновить запись в таблице виртуальных внутренних линий на локальном сервере
		private void UpdateVirtIntLine(CObjectWPVirtualPhone ph)
		{
			// Virtual phones always get the sip line type, whether their parent is a server or a
			// SIP gate.
			if (ph.ParentVirtual == null)
			{
				ph.IntLine = null;
				ph.LineGuid = Guid.Empty;
				return;
			}
			CIntLine line = ph.IntLine;
			line.Caption = ph.Name;
			line.LineType = ELineType.sip;
			int num = -1;
			CObjectWPServer srv = null;
			if (ph.ParentVirtual is CObjectWPServer)
			{
				srv = (ph.ParentVirtual as CObjectWPServer);
				num = srv.ServerNum;
			}
			if (ph.ParentVirtual is CObjectWPSipGate)
			{
				srv = (ph.ParentVirtual as CObjectWPSipGate).ParentLAN as CObjectWPServer;
				if (srv != null)
				{
					num = srv.ServerNum;
				}
			}
			ph.IntLine.LineType = ELineType.sip;
			if (srv != null)
			{
				line.ServerID = srv.WorkPlaceId;
				line.ServerName = srv.Name;
			}
			if (num != -1 && srv != null)
			{
				m_Script.UpdateLineNumber(srv, ph, line);
			}
		}

		/// <summary>
		/// Re-routes every relation line that touches a selected object, typically after the
		/// selection has moved. A line between two selected objects is re-routed twice.
		/// </summary>
		private void UpdateRelationLinesForSelected()
		{
			for (int i = 0; i < SelectedObjects.Count; i++)
			{
				CObjectWP oCurObject = (CObjectWP)SelectedObjects[i];
				if (ObjectLineHash.Contains(oCurObject.Id))
				{
					RelationLineItemCollection relColl = ObjectLineHash[oCurObject.Id] as RelationLineItemCollection;
					for (int j = 0; j < relColl.Count; j++)
					{
						CRelationLine line = relColl[j];
						MoveRelationLine(line);
					}
				}
			}
		}

		/// <summary>
		/// Removes a line from both endpoints' lists in ObjectLineHash, undoes the parent/child
		/// link its type implies, and then drops it from the level and script line lists.
		/// </summary>
		private void ClearPreviousRelation(CRelationLine line)
		{
			RelationLineItemCollection relColl = null;
			relColl = ObjectLineHash[line.Object1.Id] as RelationLineItemCollection;
			if (relColl != null)
			{
				relColl.GetIndexByObject(line.Object2, 0, line.Type);
				relColl.Remove(line);
			}
			relColl = ObjectLineHash[line.Object2.Id] as RelationLineItemCollection;
			if (relColl != null)
			{
				relColl.GetIndexByObject(line.Object1, 0, line.Type);
                relColl.Remove(line);
			}
			switch (line.Type)
			{
				// Each case runs in an empty catch. If an endpoint has an unexpected type, the
				// rest of that case is skipped, but the line is still removed from the lists at
				// the end.
				case ERelationType.rtypeTCP:
					try
					{
						IWPParentLAN lan = line.Object1 as IWPParentLAN;
						IWPLAN lan2 = line.Object2 as IWPLAN;
						lan.TCPColl.Remove(lan2 as CObjectWP);
						if (lan2 != null)
						{
							lan2.ParentLAN = null;
						}
						IWPPhone np = lan2 as IWPPhone;
						if (np is CObjectWPIpPhone)
						{
							EmptyIpIntLine(np as CObjectWPIpPhone);
						}
					}
					catch
					{
					}
					break;
				case ERelationType.rtypeFXS:
					try
					{
						CObjectWPServer srv = line.Object1 as CObjectWPServer;
						CObjectWPAnalogPhone fxs = line.Object2 as CObjectWPAnalogPhone;
						srv.FXSColl.Remove(fxs);
						if (fxs.IntLine != null)
						{
							fxs.IntLine.Caption = "";
						}
						fxs.ParentFXS = null;
					}
					catch
					{
					}
					break;
				// Clearing ParentLogic first lets EmptyUSBIntLine pass its detached-phone check
				// and blank the line.
				case ERelationType.rtypeLogic:
					try
					{
						CObjectWP o1 = line.Object1;
						CObjectWP o2 = line.Object2;
						o1.LogicColl.Remove(o2);
						IWPPhone p = o2 as IWPPhone;
						p.ParentLogic = null;
						if (p is CObjectWPUSBPhone)
						{
							EmptyUSBIntLine(p as CObjectWPUSBPhone);
						}
					}
					catch
					{
					}
					break;
				case ERelationType.rtypeUSB:
					try
					{
						CObjectWP o1 = line.Object1;
						CObjectWP o2 = line.Object2;
						o1.LogicColl.Remove(o2);
						CObjectWPUSBPhone usb = o2 as CObjectWPUSBPhone;
						usb.ParentLogic = null;
                        if (usb.IntLine != null)
						{
							EmptyUSBIntLine(usb);
						}
					}
					catch
					{
					}
					break;
				case ERelationType.rtypeVirtual:
					try
					{
						IWPParentLAN lan = line.Object1 as IWPParentLAN;
						IWPPhone vph = line.Object2 as IWPPhone;
						lan.TCPColl.Remove(vph as CObjectWPVirtualPhone);
						vph.ParentLogic = null;
						if (vph.IntLine != null)
						{
							EmptyVirtIntLine(vph as CObjectWPVirtualPhone);
						}
					}
					catch
					{
					}
					break;
			}
			m_LevelLineList.Remove(line);
			m_Script.LineList.Remove(line);
		}

		//удалить линию, соединяющую два объекта
		//найденную в конкретной коллекции
		private void ClearPreviousRelation(CObjectWP obj1, ObjectWPItemCollection coll1, CObjectWP obj2, ERelationType type)
		{
			// Unlinks obj2 from obj1 within the given collection, such as a TCP or logic list, and
			// removes the matching typed line from both objects' relation lists. It does not reset
			// obj2's parent reference or internal line.
			if (obj1 != null)
			{
				RelationLineItemCollection relColl = null;
				CRelationLine line = null;
				relColl = ObjectLineHash[obj1.Id] as RelationLineItemCollection;
				if (relColl != null)
				{
					int index = relColl.GetIndexByObject(obj2, 0, type);
					if (index >= 0 && index < relColl.Count)
					{
						line = relColl[index];
						relColl.RemoveAt(index);
					}
				}
				coll1.Remove(obj2);
				relColl = ObjectLineHash[obj2.Id] as RelationLineItemCollection;
				if (relColl != null)
				{
					int index = relColl.GetIndexByObject(obj1, 0, type);
					if (index >= 0 && index < relColl.Count)
					{
						relColl.RemoveAt(index);
					}
				}
				m_LevelLineList.Remove(line);
				m_Script.LineList.Remove(line);
			}
		}

		//взять индекс необходимой линии связи
		private int GetRelationIndex(CObjectWP o1, CObjectWP o2)
		{
			// Maps an ordered type pair to the code passed to BuildRelationLineLocal. o1 is
			// expected to be the lower-typed end, as BuildRelationLine arranges. Pairs not listed
			// return 0, for example server and server.
			if (o1.Type == EObjectWPType.wptypeServer)
			{
				if (o2.Type == EObjectWPType.wptypeComputer)
				{
					return 11;
				}
				else if (o2.Type == EObjectWPType.wptypeIpPhone)
				{
					return 12;
				}
				else if (o2.Type == EObjectWPType.wptypeSipGate)
				{
					return 13;
				}
				else if (o2.Type == EObjectWPType.wptypeAnalogPhone)
				{
					return 14;
				}
				else if (o2.Type == EObjectWPType.wptypeUSBPhone)
				{
					return 15;
				}
				else if (o2.Type == EObjectWPType.wptypeVirtualPhone)
				{
					return 16;
				}
			}
			else if (o1.Type == EObjectWPType.wptypeComputer)
			{
				if (o2.Type == EObjectWPType.wptypeAnalogPhone)
				{
					return 22;
				}
				else if (o2.Type == EObjectWPType.wptypeIpPhone)
				{
					return 24;
				}
				else if (o2.Type == EObjectWPType.wptypeUSBPhone)
				{
					return 25;
				}
				else if (o2.Type == EObjectWPType.wptypeVirtualPhone)
				{
					return 26;
				}
			}
			else if (o1.Type == EObjectWPType.wptypeSipGate)
			{
				if (o2.Type == EObjectWPType.wptypeVirtualPhone)
				{
					return 36;
				}
				else if (o2.Type == EObjectWPType.wptypeIpPhone)
				{
					// A SIP gate and an IP phone yield 34 only if the gate has at least one
					// Incoming stream. Otherwise they fall through to 0.
					CObjectWPSipGate sip = o1 as CObjectWPSipGate;
					for (int i = 0; i < sip.SipStreams.Count; i++)
					{
						if (sip.SipStreams[i].LineType == ESipStreamLineType.Incoming)
						{
							return 34;
						}
					}
				}
			}
			return 0;
		}

		//создать и добавить в списки линию связи
		//прежде проверить необходимость ее создания и сделать проверки перед этим
		private CRelationLine BuildRelationLine(CObjectWP obj1, CObjectWP obj2, ERelationType type, string title)
		{
			if (obj1 == null || obj2 == null)
			{
				return null;
			}
			CRelationLine newLine = null;
			CObjectWP firstObj = obj1;
			CObjectWP lastObj = obj2;
			// Endpoints are swapped so that the lower type value always comes first.
			// GetRelationIndex and the collections depend on this orientation.
			if (firstObj.Type > lastObj.Type)
			{
				firstObj = obj2; 
				lastObj = obj1;
			}
			int relIndex = GetRelationIndex(firstObj, lastObj);
			CObjectWPServer srv;
			IWPPhone ph;
			switch (type)
			{
				case ERelationType.rtypeGeneral:
					// An unparented phone already in the server's TCP or FXS collection gets a
					// logic link. The break exits the switch, so the fallbacks below are skipped
					// even if this attempt returns null.
					if (firstObj.Type == EObjectWPType.wptypeServer && lastObj is IWPPhone)
					{
						srv = firstObj as CObjectWPServer;
						ph = lastObj as IWPPhone;
						if (ph.ParentLogic == null)
						{
							if (srv.TCPColl.Contains(lastObj) || srv.FXSColl.Contains(lastObj))
							{
								newLine = BuildRelationLineLocal(relIndex, firstObj, lastObj, ERelationType.rtypeLogic, title);
								break;
							}
						}
					}
					// Otherwise the relation types are tried in the order TCP, FXS, USB, Virtual,
					// Logic, and the first one that BuildRelationLineLocal accepts wins.
					if (newLine == null)
					{
						newLine = BuildRelationLineLocal(relIndex, firstObj, lastObj, ERelationType.rtypeTCP, title);
					}
					if (newLine == null)
					{
						newLine = BuildRelationLineLocal(relIndex, firstObj, lastObj, ERelationType.rtypeFXS, title);
					}
					if (newLine == null)
					{
						newLine = BuildRelationLineLocal(relIndex, firstObj, lastObj, ERelationType.rtypeUSB, title);
					}
					if (newLine == null)
					{
						newLine = BuildRelationLineLocal(relIndex, firstObj, lastObj, ERelationType.rtypeVirtual, title);
					}
					if (newLine == null)
					{
						newLine = BuildRelationLineLocal(relIndex, firstObj, lastObj, ERelationType.rtypeLogic, title);
					}
					break;
				case ERelationType.rtypeTCP:
				case ERelationType.rtypeFXS:
				case ERelationType.rtypeLogic:
				case ERelationType.rtypeVirtual:
				case ERelationType.rtypeUSB:
					newLine = BuildRelationLineLocal(relIndex, firstObj, lastObj, type, title);
					break;
			}
			if (newLine != null)
			{
				newLine.Title = title;
				newLine.GraphicType = EGraphicType.gtUserDefine;
				// Lays out the line's geometry between its endpoints before it is listed.
				MoveRelationLine(newLine);
				// BuildRelationLineLocal may return an already registered line, so the line is
				// added only once. StopLongTransfer handles that case separately.
				if (!m_LevelLineList.Contains(newLine))
				{
					m_LevelLineList.Add(newLine);
					m_Script.LineList.Add(newLine);
				}
			}
			return newLine;
		}
	}
}
