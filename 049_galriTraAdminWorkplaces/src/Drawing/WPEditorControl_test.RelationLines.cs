/*
 * Creates, reuses and positions the relation lines that link workplace objects (server, computer,
 * SIP gate and phones) on the editor's current level. It also recomputes which rooms lie in which
 * regions and which devices lie in which rooms, handles corner-drag resizing of regions, and hands
 * out free names, ids, server numbers and layer numbers. BuildRelationLine puts each pair in order
 * by Type, codes the pair with GetRelationIndex, and lets GetRelationType and
 * BuildRelationLineLocal choose and build the line. BuildRelationLineLocal updates ObjectLineHash
 * and the parent/child links on both objects, then MoveRelationLine places the points and the line
 * joins m_LevelLineList and m_Script.LineList. The covering methods work on m_LevelObjectList and
 * expect regions first, then rooms, then other objects, because their loops stop at the first
 * object of another kind.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using galriTra.Controls;
using galriTra.Admin.Workplaces.Drawing;

namespace galriTra.Admin.Workplaces.Drawing
{
	public partial class WPEditorControl_test : UserControl , IClientControl, IClientKeyDown, IgalriTraKeyUp
	{
		#region private BuildRelationLineMethods

		/// <summary>
		/// Codes the pair as a two-digit number, or 0 when the pair cannot be linked. The tens
		/// digit follows o1's kind (1 server, 2 computer, 3 SIP gate) and the units digit follows
		/// o2's kind. For example, a server and an analog phone give 14. Callers order the pair by
		/// Type first, so o1 is always the object with the lower Type.
		/// </summary>
		private int GetRelationIndex(CObjectWP o1, CObjectWP o2)
		{
			int res = 0;
			if (o1.Type == EObjectWPType.wptypeServer)
			{
				if (o2.Type == EObjectWPType.wptypeComputer)
				{
					res = 11;
				}
				else if (o2.Type == EObjectWPType.wptypeIpPhone)
				{
					res = 12;
				}
				else if (o2.Type == EObjectWPType.wptypeSipGate)
				{// ***** 02.03.2006 - создание связи сервер-сипгейт
					res = 13;
				}
				else if (o2.Type == EObjectWPType.wptypeAnalogPhone)
				{
					res = 14;
				}
				else if (o2.Type == EObjectWPType.wptypeUSBPhone)
				{
					res = 15;
				}
				else if (o2.Type == EObjectWPType.wptypeVirtualPhone)
				{
					res = 16;
				}
			}
			else 
				if (o1.Type == EObjectWPType.wptypeComputer)
			{
				if (o2.Type == EObjectWPType.wptypeAnalogPhone)
				{
					res = 22;
				}
				else if (o2.Type == EObjectWPType.wptypeIpPhone)
				{
					res = 24;
				}
				else if (o2.Type == EObjectWPType.wptypeUSBPhone)
				{
					res = 25;
				}
				else if (o2.Type == EObjectWPType.wptypeVirtualPhone)
				{
					res = 26;
				}
			}
			else if (o1.Type == EObjectWPType.wptypeSipGate)
			{// ***** 02.03.2006 - создание связей сипгейта с VoIP и виртуальными телефонами
				if (o2.Type == EObjectWPType.wptypeVirtualPhone)
				{
					res = 36;
				}
				else if (o2.Type == EObjectWPType.wptypeIpPhone)
				{
					// A SIP gate relates to an IP phone (34) only if at least one of its SIP
					// streams has the IP-phone line type. With no such stream, res stays 0 and the
					// pair cannot be linked.
					CObjectWPSipGate tempObj = o1 as CObjectWPSipGate;

					for (int i = 0; i < tempObj.SipStreams.Count; i++)
					{
						if (tempObj.SipStreams[i].LineType == lanvaria.Objects.ESipStreamLineType.lntIpPhone)
						{
							res = 34;

							break;
						}
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Returns null when either object is null or when no kind of line fits the pair. Putting
		/// the lower Type first, the same way CanBuildLine does, gives the same index code
		/// whichever object the user dragged from.
		/// </summary>
		private CRelationLine BuildRelationLine(CObjectWP obj1, CObjectWP obj2, ERelationType type, String title)
		{
			if (obj1 == null || obj2 == null) return null;
			CRelationLine res = null;
			CObjectWP o1 = obj1;
			CObjectWP o2 = obj2;
			if (o1.Type > o2.Type)
			{
				o1 = obj2;
				o2 = obj1;
			}
			int idx = GetRelationIndex(o1, o2);
			{
				CObjectWPServer obj_server; IWPPhone obj_phone;
                switch (type)
                {
                    case ERelationType.rtypeGeneral :
                        // A phone that already sits in the server's TCP or FXS collection and has
                        // no logic parent gets a logic line. The break leaves the whole switch, so
                        // the fallback chain below is skipped for that pair even when the result
                        // is null.
                        if (o1.Type == EObjectWPType.wptypeServer && o2 is IWPPhone)
                        {
                            obj_server = o1 as CObjectWPServer; obj_phone = o2 as IWPPhone;
                            if (obj_phone.ParentLogic == null && (obj_server.TCPColl.Contains(o2) || obj_server.FXSColl.Contains(o2)))
                            {
                                res = BuildRelationLineLocal(idx, o1, o2, ERelationType.rtypeLogic, title); // ***** Проверка при создании связи сервер-телефон
                                break;
                            }
                        }
                        // Tries the kinds in this order, and the first non-null result wins. Each
                        // call returns null unless the type fits the pair's index. Trace for a
                        // server and an analog phone (14): TCP gives null, FXS builds the line,
                        // and if the server has no free port FXS gives null, USB and Virtual give
                        // null, and Logic builds a logic line.
                        if (res == null) res = BuildRelationLineLocal(idx, o1, o2, ERelationType.rtypeTCP, title);
                        if (res == null) res = BuildRelationLineLocal(idx, o1, o2, ERelationType.rtypeFXS, title);
                        if (res == null) res = BuildRelationLineLocal(idx, o1, o2, ERelationType.rtypeUSB, title);
                        if (res == null) res = BuildRelationLineLocal(idx, o1, o2, ERelationType.rtypeVirtual, title); // ***** Добавлено 05.03.2006
                        if (res == null) res = BuildRelationLineLocal(idx, o1, o2, ERelationType.rtypeLogic, title);
                        break;
                    case ERelationType.rtypeTCP:
                    case ERelationType.rtypeFXS:
                    case ERelationType.rtypeLogic:
                    case ERelationType.rtypeUSB:
                    case ERelationType.rtypeVirtual:
                        res = BuildRelationLineLocal(idx, o1, o2, type, title);
                        break;
                }

				// A reused line is already in m_LevelLineList, so the Contains check keeps it from
				// being added twice to the level list and the script.
				if (res != null)
				{
					res.Title = title;
					res.GraphicType = EGraphicType.gtUserDefine;
					MoveRelationLine(res);
					if (!m_LevelLineList.Contains(res))
					{
						m_LevelLineList.Add(res);
						m_Script.LineList.Add(res);
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Each case follows one pattern. If the child is already in the parent's collection
		/// (checked by Id), the existing line is taken from the parent's ObjectLineHash entry and
		/// given the requested type. Otherwise a new line is created, registered in both objects'
		/// hash collections, the child is removed from its previous parent, and then it is attached
		/// to o1.
		/// </summary>
		private CRelationLine BuildRelationLineLocal(int idx, CObjectWP o1, CObjectWP o2, ERelationType type, String title)
		{
			CRelationLine l = null;
			// The requested type must equal the forward or the reverse mapping of idx. For
			// example, idx 34 accepts only TCP, and idx 12 accepts TCP or Logic.
			if (GetRelationType(idx, true) != type && GetRelationType(idx, false) != type) return l;

            
			switch (type)
			{
				// add line with tcp connection
				case ERelationType.rtypeTCP:
					if (idx == 11 || idx == 12 || idx == 13 || idx == 34)
					{
						IWPParentLAN o1tcp = o1 as IWPParentLAN;
						IWPLAN o2tcp = o2 as IWPLAN;
						if (o1tcp.TCPColl.Contains(o2.Id))
						{
							RelationLineItemCollection coll = ObjectLineHash[o1.Id] as RelationLineItemCollection;
							int ind = coll.GetIndexByObject(o2, 0, type);
							l = coll[ind];
							l.Type = type;
						}
						else
						{
							l = new CRelationLine(type, o1, o2);
							RelationLineItemCollection o1_hash_tcp;
							RelationLineItemCollection o2_hash_tcp;
							o1_hash_tcp = ObjectLineHash[o1.Id] as RelationLineItemCollection;
							o2_hash_tcp = ObjectLineHash[o2.Id] as RelationLineItemCollection;
							// Creates the collection the first time an object gets a line, so both
							// ends can always find the line through ObjectLineHash.
							if (o1_hash_tcp == null)
							{
								o1_hash_tcp = new RelationLineItemCollection();
								ObjectLineHash[o1.Id] = o1_hash_tcp;
							}
							if (o2_hash_tcp == null)
							{
								o2_hash_tcp = new RelationLineItemCollection();
								ObjectLineHash[o2.Id] = o2_hash_tcp;
							}
							o1_hash_tcp.Add(l);
							o2_hash_tcp.Add(l);
							// ParentLAN holds only one parent, so the old parent's TCP link to
							// this child is cleared before o1 becomes its parent.
							if (o2tcp.ParentLAN != null)
							{
								ClearPreviousRelation(o2tcp.ParentLAN as CObjectWP, o2tcp.ParentLAN.TCPColl, o2tcp as CObjectWP, type);
							}
							o1tcp.TCPColl.Add(o2);
							o2tcp.ParentLAN = o1tcp;
						}

						{
							// Runs for both new and reused lines. It refreshes internal lines: for
							// a computer, each USB phone in its LogicColl; for an IP phone, its
							// own line; for a SIP gate, each virtual phone in its TCPColl.
							if (o2 is CObjectWPComputer)
							{
								CObjectWPComputer objComp = o2 as CObjectWPComputer;
								for (int i = 0; i < objComp.LogicColl.Count; i++)
								{
									CObjectWPUSBPhone objUSB = objComp.LogicColl[i] as CObjectWPUSBPhone;
									if (objUSB != null)
									{
										UpdateUSBIntLine(objUSB);
									}
								}
							}
							else if (o2 is CObjectWPIpPhone)
							{
								CObjectWPIpPhone objIp = (CObjectWPIpPhone)o2;
								if (objIp.IntLine != null)
								{
									// The caption is refreshed only when an internal line already
									// exists. A line created just below does not get a caption
									// here.
									objIp.IntLine.Caption = objIp.Name;
								}
								// On its first link the IP phone gets a new Guid and an ltIp
								// internal line with that Guid as its ID. Later links keep the
								// same LineGuid.
								if (objIp.LineGuid == Guid.Empty)
								{
									objIp.LineGuid = Guid.NewGuid();
									objIp.IntLine = new lanvaria.Objects.CIntLine();
									objIp.IntLine.LineType = lanvaria.Objects.ELineType.ltIp;
									objIp.IntLine.ID = objIp.LineGuid;
								}
								UpdateIPIntLine(objIp);
							}
							else if (o2 is CObjectWPSipGate)
							{
								CObjectWPSipGate objSip = o2 as CObjectWPSipGate;
								for (int i = 0; i < objSip.TCPColl.Count; i++)
								{
									CObjectWPVirtualPhone objVirt = objSip.TCPColl[i] as CObjectWPVirtualPhone;
									if (objVirt != null)
									{
										UpdateVirtIntLine(objVirt);
									}
								}
							}
						}
					}
					break;
					// add line with fxs connection
				case ERelationType.rtypeFXS:
					// FXS lines exist only between a server and an analog phone (14).
					if (idx == 14)
					{
						CObjectWPServer o1_server = o1 as CObjectWPServer;
						CObjectWPAnalogPhone o2_analog = o2 as CObjectWPAnalogPhone;
                        if (o1_server.FXSColl.Contains(o2.Id))
                        {
                            RelationLineItemCollection coll = ObjectLineHash[o1.Id] as RelationLineItemCollection;
                            int ind = coll.GetIndexByObject(o2, 0, type);
                            l = coll[ind];
                            l.Type = type;
                        }
                        else
                        {
                            // SearchEmptyFxsId returns Guid.Empty when the server has no free
                            // port. In that case l stays null, the user sees a notice, and
                            // BuildRelationLine's fallback chain moves on to the next kind.
                            Guid fxsId = this.SearchEmptyFxsId(o1_server);
                            if (fxsId.CompareTo(Guid.Empty) != 0)
                            {
                                l = new CRelationLine(type, o1, o2);
                                RelationLineItemCollection o1_hash_analog;
                                RelationLineItemCollection o2_hash_analog;
                                o1_hash_analog = ObjectLineHash[o1.Id] as RelationLineItemCollection;
                                o2_hash_analog = ObjectLineHash[o2.Id] as RelationLineItemCollection;
                                if (o1_hash_analog == null)
                                {
                                    o1_hash_analog = new RelationLineItemCollection();
                                    ObjectLineHash[o1.Id] = o1_hash_analog;
                                }
                                if (o2_hash_analog == null)
                                {
                                    o2_hash_analog = new RelationLineItemCollection();
                                    ObjectLineHash[o2.Id] = o2_hash_analog;
                                }
                                o1_hash_analog.Add(l);
                                o2_hash_analog.Add(l);
                                if (o2_analog.ParentFXS != null)
                                {
                                    ClearPreviousRelation(o2_analog.ParentFXS, (o2_analog.ParentFXS as CObjectWPServer).FXSColl, o2_analog as CObjectWP, type);
                                }
                                o1_server.FXSColl.Add(o2);
                                o2_analog.ParentFXS = o1;
                                // The analog phone takes the server's internal line for that port:
                                // it stores the port's Guid and the line found by that id, and
                                // sets the line's caption to the phone's name.
                                o2_analog.LineGuid = fxsId;
                                o2_analog.IntLine = o1_server.IntLines.GetById(fxsId);
                                o2_analog.IntLine.Caption = o2_analog.Name;
                            }
                            else
                            {
                                // The literal is passed to Lang.Get together with the key built
                                // from m_LangPref, and the returned text is shown.
                                String mess = "У сервера нет свободных портов";
                                mess = lanvaria.Objects.Lang.Get(m_LangPref + "notify.nofreeports", mess);
                                lanvariaMB.ShowInfo(mess);
                            }
                        }
					}
					break;
					// add line with logical connection
				case ERelationType.rtypeLogic:
					// These are the pairs with a PC-like first object (server or computer) and a
					// phone as the second.
					if ((idx == 12) || (idx == 14) || (idx == 15) || (idx == 16) || (idx == 22) || (idx == 24) || (idx == 25) || (idx == 26))
					{
						IWPPC o1pc = o1 as IWPPC;
						IWPPhone o2phone = o2 as IWPPhone;
						if (o1pc.LogicColl.Contains(o2.Id))
						{
							RelationLineItemCollection coll = ObjectLineHash[o1.Id] as RelationLineItemCollection;
							int ind = coll.GetIndexByObject(o2, 0, type);
							l = coll[ind];
							l.Type = type;
						}
						else
						{
							l = new CRelationLine(type, o1, o2);
							RelationLineItemCollection o1_hash_pc;
							RelationLineItemCollection o2_hash_pc;
							o1_hash_pc = ObjectLineHash[o1.Id] as RelationLineItemCollection;
							o2_hash_pc = ObjectLineHash[o2.Id] as RelationLineItemCollection;
							if (o1_hash_pc == null)
							{
								o1_hash_pc = new RelationLineItemCollection();
								ObjectLineHash[o1.Id] = o1_hash_pc;
							}
							if (o2_hash_pc == null)
							{
								o2_hash_pc = new RelationLineItemCollection();
								ObjectLineHash[o2.Id] = o2_hash_pc;
							}
							o1_hash_pc.Add(l);
							o2_hash_pc.Add(l);
							// The new line is already in o1_hash_pc, so li != l keeps it. Every
							// other logic or USB line of o1 is passed to ClearPreviousRelation.
							for (int i = 0; i < o1_hash_pc.Count; i++)
							{
								CRelationLine li = o1_hash_pc[i];
								if (li.Type == ERelationType.rtypeLogic || li.Type == ERelationType.rtypeUSB)
								{
									if (li != l)
									{
										ClearPreviousRelation(li);
									}
								}
							}
							// The old parent's logic link and its USB link are both cleared,
							// because either kind of link sets ParentLogic.
							if (o2phone.ParentLogic != null)
							{
								{
									ClearPreviousRelation(o2phone.ParentLogic, (o2phone.ParentLogic as IWPPC).LogicColl, o2phone as CObjectWP, ERelationType.rtypeLogic);
									ClearPreviousRelation(o2phone.ParentLogic, (o2phone.ParentLogic as IWPPC).LogicColl, o2phone as CObjectWP, ERelationType.rtypeUSB);
								}
							}
							o1pc.LogicColl.Add(o2);
							o2phone.ParentLogic = o1;
							if (o2phone is CObjectWPUSBPhone && o2phone.IntLine != null)
							{
								o2phone.IntLine.Caption = o2.Name;
							}
						}
						// add code for int line
						if (o2phone is CObjectWPUSBPhone)
						{
							CObjectWPUSBPhone o2phoneUSB = o2phone as CObjectWPUSBPhone;
							if (o2phoneUSB.LineGuid.CompareTo(Guid.Empty) == 0)
							{
								o2phoneUSB.LineGuid = Guid.NewGuid();
								o2phoneUSB.IntLine = new lanvaria.Objects.CIntLine();
								o2phoneUSB.IntLine.LineType = lanvaria.Objects.ELineType.ltWin;
								o2phoneUSB.IntLine.ID = o2phoneUSB.LineGuid;
							}
							UpdateUSBIntLine(o2phoneUSB);
						}
					}
					break;
					// add line with usb connection
				case ERelationType.rtypeUSB:
					// USB lines join a USB phone to a server (15) or to a computer (25), and they
					// share LogicColl and ParentLogic with logic lines.
					if ((idx == 15) || (idx == 25))
					{
						IWPPC o1pc = o1 as IWPPC;
						CObjectWPUSBPhone o2usb = o2 as CObjectWPUSBPhone;
						if (o1pc.LogicColl.Contains(o2.Id))
						{
							RelationLineItemCollection coll = ObjectLineHash[o1.Id] as RelationLineItemCollection;
							int ind = coll.GetIndexByObject(o2,  0, type);
							l = coll[ind];
							l.Type = type;
						}
						else
						{
							l = new CRelationLine(type, o1, o2);
							RelationLineItemCollection o1_hash_usb;
							RelationLineItemCollection o2_hash_usb;
							o1_hash_usb = ObjectLineHash[o1.Id] as RelationLineItemCollection;
							o2_hash_usb = ObjectLineHash[o2.Id] as RelationLineItemCollection;
							if (o1_hash_usb == null)
							{
								o1_hash_usb = new RelationLineItemCollection();
								ObjectLineHash[o1.Id] = o1_hash_usb;
							}
							if (o2_hash_usb == null)
							{
								o2_hash_usb = new RelationLineItemCollection();
								ObjectLineHash[o2.Id] = o2_hash_usb;
							}
							o1_hash_usb.Add(l);
							o2_hash_usb.Add(l);
							for (int i = 0; i < o1_hash_usb.Count; i++)
							{
								CRelationLine li = o1_hash_usb[i];
								if (li.Type == ERelationType.rtypeLogic || li.Type == ERelationType.rtypeUSB)
								{
									if (li != l)
									{
										ClearPreviousRelation(li);
									}
								}
							}
							// Here a previous parent is cleared only when ParentLogic is an IWPPC;
							// a null or different parent is left as it is.
							if (o2usb.ParentLogic is IWPPC)
							{
								{
									ClearPreviousRelation(o2usb.ParentLogic, o2usb.ParentLogic.LogicColl, o2usb as CObjectWP, ERelationType.rtypeLogic);
									ClearPreviousRelation(o2usb.ParentLogic, o2usb.ParentLogic.LogicColl, o2usb as CObjectWP, ERelationType.rtypeUSB);
								}
							}
							o1pc.LogicColl.Add(o2);
							o2usb.ParentLogic = o1;
							if (o2usb.IntLine != null)
							{
								o2usb.IntLine.Caption = o2usb.Name;
							}
						}
						// add code for int line
						if (o2usb.LineGuid.CompareTo(Guid.Empty) == 0)
						{
							o2usb.LineGuid = Guid.NewGuid();
							o2usb.IntLine = new lanvaria.Objects.CIntLine();
							o2usb.IntLine.LineType = lanvaria.Objects.ELineType.ltWin;
							o2usb.IntLine.ID = o2usb.LineGuid;
						}
						UpdateUSBIntLine(o2usb);
					}
					break;
                    // add line with virtual connection
				case ERelationType.rtypeVirtual:
                    // Virtual lines join a virtual phone to a server (16) or to a SIP gate (36).
                    // The parent is reached through IWPParentLAN and its TCPColl, and it is stored
                    // in ParentVirtual.
                    if (idx == 16 || idx == 36)
                    {
                        IWPParentLAN o1tcp = o1 as IWPParentLAN;
                        CObjectWPVirtualPhone o2virt = o2 as CObjectWPVirtualPhone;
                        if (o1tcp.TCPColl.Contains(o2.Id))
                        {
                            RelationLineItemCollection coll = ObjectLineHash[o1.Id] as RelationLineItemCollection;
                            int ind = coll.GetIndexByObject(o2, 0, type);
                            l = coll[ind];
                            l.Type = type;
                        }
                        else
                        {
                            l = new CRelationLine(type, o1, o2);
                            RelationLineItemCollection o1_hash_tcp;
                            RelationLineItemCollection o2_hash_tcp;
                            o1_hash_tcp = ObjectLineHash[o1.Id] as RelationLineItemCollection;
                            o2_hash_tcp = ObjectLineHash[o2.Id] as RelationLineItemCollection;
                            if (o1_hash_tcp == null)
                            {
                                o1_hash_tcp = new RelationLineItemCollection();
                                ObjectLineHash[o1.Id] = o1_hash_tcp;
                            }
                            if (o2_hash_tcp == null)
                            {
                                o2_hash_tcp = new RelationLineItemCollection();
                                ObjectLineHash[o2.Id] = o2_hash_tcp;
                            }
                            o1_hash_tcp.Add(l);
                            o2_hash_tcp.Add(l);
                            if (o2virt.ParentVirtual != null)
                            {
                                ClearPreviousRelation(o2virt.ParentVirtual, (o2virt.ParentVirtual as IWPParentLAN).TCPColl, o2virt as CObjectWP, type);
                            }
                            o1tcp.TCPColl.Add(o2);
                            o2virt.ParentVirtual = o1tcp as CObjectWP;
                        }
                        if (o2virt.IntLine != null)
                        {
                            o2virt.IntLine.Caption = o2virt.Name;
                        }
                        // As with IP phones, the ltVirt internal line is created only while
                        // LineGuid is empty. UpdateVirtIntLine then runs for both new and reused
                        // links.
                        if (o2virt.LineGuid == Guid.Empty)
                        {
                            o2virt.LineGuid = Guid.NewGuid();
                            o2virt.IntLine = new lanvaria.Objects.CIntLine();
                            o2virt.IntLine.LineType = lanvaria.Objects.ELineType.ltVirt;
                            o2virt.IntLine.ID = o2virt.LineGuid;
                            
                        }
                        UpdateVirtIntLine(o2virt);
                    }
					break;
			}
			return l;
		}

		/// <summary>
		/// When forward is true, the physical kind comes first; when it is false, Logic comes
		/// first. For 11 and 13, both give TCP. For 12, forward gives TCP and reverse gives Logic.
		/// For 22, both give Logic. For 34, forward gives TCP and reverse gives General. For 0,
		/// both give General. In the forward chain the Logic branch is reached only for 22, 24 and
		/// 26, because earlier branches catch the other codes.
		/// </summary>
		private ERelationType GetRelationType(int idx, bool forward)
		{
			if (forward)
			{
				if (idx == 11 || idx == 12 || idx == 13 || idx == 34)
				{
					return ERelationType.rtypeTCP;
				}
				else if (idx == 14)
				{
					return ERelationType.rtypeFXS;
				}
				else if (idx == 15 || idx == 25)
				{
					return ERelationType.rtypeUSB;
				}
                else if (idx == 16 || idx == 36)
				{
					return ERelationType.rtypeVirtual;
				}
				else if (idx == 12 || idx == 14 || idx == 15 || idx == 16 || idx == 22 || idx == 24 || idx == 25 || idx == 26)
				{
					return ERelationType.rtypeLogic;
				}
			}
			else
			{
				if (idx == 12 || idx == 14 || idx == 15 || idx == 16 || idx == 22 || idx == 24 || idx == 25 || idx == 26)
				{
					return ERelationType.rtypeLogic;
				}
				else if (idx == 11 || idx == 12 || idx == 13)
				{
					return ERelationType.rtypeTCP;
				}
				else if (idx == 14)
				{
					return ERelationType.rtypeFXS;
				}
				else if (idx == 15 || idx == 25)
				{
					return ERelationType.rtypeUSB;
				}
                else if (idx == 16 || idx == 36)
				{
					return ERelationType.rtypeVirtual;
				}
			}
			return ERelationType.rtypeGeneral;
		}

		/// <summary>
		/// Checks whether the first dragged object may be linked to the drop target. ifnothing is
		/// true, so a target that is not a workplace object does not block the drag.
		/// </summary>
		private bool CanBuildLine()
		{
			return CanBuildLine(TransferingObjects[0], TransferTo, true);
		}

		/// <summary>
		/// Uses the same Type ordering as BuildRelationLine and then tests the index against
		/// ActiveRelation. With rtypeGeneral, any non-zero index passes. rtypeVirtual has no case,
		/// so it returns false.
		/// </summary>
		private bool CanBuildLine(object obj1, object obj2, bool ifnothing)
		{
			CObjectWP o1 = obj1 as CObjectWP;
			CObjectWP o2 = obj2 as CObjectWP;
			if (o1 == null || o2 == null) return ifnothing;
			CObjectWP t;
			if (o1.Type > o2.Type)
			{t = o1; o1 = o2; o2 = t;}
			int idx = GetRelationIndex(o1, o2);
			switch (ActiveRelation)
			{
				case ERelationType.rtypeGeneral:
					if (idx > 0) return true;
					break;
				case ERelationType.rtypeTCP:
					if (idx == 11 || idx == 12 || idx == 13 || idx == 34) return true;
					break;
				case ERelationType.rtypeFXS:
					if (idx == 14) return true;
					break;
				case ERelationType.rtypeLogic:
					if ((idx == 12) || (idx == 14) || (idx == 15) || (idx == 22) || (idx == 24) || (idx == 25)) return true;
					break;
				case ERelationType.rtypeUSB:
					if ((idx == 15) || (idx == 25)) return true;
					break;
			}

			return false;
		}


		/// <summary>
		/// Both endpoints are the centres of the two objects, for example Left 100 and Width 40
		/// give X 120. Only user-defined lines are moved.
		/// </summary>
		private void MoveRelationLine(CRelationLine L)
		{
			CObjectWP o1 = L.Object1;
			CObjectWP o2 = L.Object2;
			Point p1 = new Point(o1.Left + o1.Width / 2, o1.Top + o1.Height / 2);
			Point p2 = new Point(o2.Left + o2.Width / 2, o2.Top + o2.Height / 2);
			EGraphicType type = L.GraphicType;
			switch (type)
			{
				case EGraphicType.gtUserDefine:
					// A new line with no points is given a straight segment between the two
					// centres.
					if (L.Points.Count == 0)
					{
						L.Points.Add(p1);
						L.Points.Add(p2);
					}
					else
					{
						Point pmin = (Point)L.Points[0];
						Point pmax = (Point)L.Points[L.Points.Count-1];
						// If both centres moved by the same amount, the whole polyline moves with
						// them and keeps its bends. For example, points (10,10),(50,10),(50,40)
						// with new centres (15,12) and (55,42) are all shifted by (5,2). Otherwise
						// only the first and last points move, and the inner bends stay where they
						// were.
						if (pmin.X - p1.X == pmax.X - p2.X && pmin.Y - p1.Y == pmax.Y - p2.Y)
						{
							for (int i = 0; i < L.Points.Count; i++)
							{
								// Point is a struct, so the shifted copy must be written back into
								// the list.
								Point pz = (Point)L.Points[i];
								pz.Offset(p1.X - pmin.X, p1.Y - pmin.Y);
								L.Points[i] = pz;
							}
						}
						else
						{
							L.Points[0] = p1;
							L.Points[L.Points.Count-1] = p2;
						}
					}
					break;
			}
		}
		#endregion

		#region private UpdateMethods

		/// <summary>
		/// Removes every containment link on the level, then rebuilds it. Regions are handled
		/// before rooms, so each room's ParentRegion is set again before devices are placed in
		/// rooms.
		/// </summary>
		private void UpdateCovering()
		{
			for (int i = 0; i < m_LevelObjectList.Count; i++)
			{
				CObjectWP o = (CObjectWP)m_LevelObjectList[i];
				switch (o.Type)
				{
					case EObjectWPType.wptypeRegion:
						(o as CObjectWPRegion).RoomColl.Clear();
						break;
					case EObjectWPType.wptypeRoom:
						(o as CObjectWPRoom).ObjectColl.Clear();
						(o as CObjectWPRoom).ParentRegion = null;
						break;
					case EObjectWPType.wptypeServer:
					case EObjectWPType.wptypeSipGate:
					case EObjectWPType.wptypeComputer:
					case EObjectWPType.wptypeAnalogPhone:
					case EObjectWPType.wptypeUSBPhone:
					case EObjectWPType.wptypeIpPhone:
					case EObjectWPType.wptypeVirtualPhone:
						(o as IWP).ParentRoom = null;
						break;
				}
			}
			UpdateRegionCovering();
			UpdateRoomCovering();
		}

		/// <summary>
		/// Looks only at the leading run of regions. For each region it scans the objects after it
		/// until the first object that is neither a region nor a room. Each room lying in the
		/// region's bounds on m_CurrentLevel is moved into that region. A later region that also
		/// covers the room takes it over from the earlier one.
		/// </summary>
		private void UpdateRegionCovering()
		{
			for (int i = 0; i < m_LevelObjectList.Count; i++)
			{
				CObjectWP o1 = (CObjectWP)m_LevelObjectList[i];
				if (o1.Type != EObjectWPType.wptypeRegion) break;
				CObjectWPRegion reg = o1 as CObjectWPRegion;
				for (int j = i+1; j < m_LevelObjectList.Count; j++)
				{
					CObjectWP o2 = (CObjectWP)m_LevelObjectList[j];
					if (o2.Type != EObjectWPType.wptypeRegion && o2.Type != EObjectWPType.wptypeRoom) break;
					if (o2.Type == EObjectWPType.wptypeRoom)
					{
						CObjectWPRoom rm = o2 as CObjectWPRoom;
						if (o2.InSelectionFull(0, 0, reg.Left, reg.Top, reg.Left + reg.Width, reg.Top + reg.Height, m_CurrentLevel))
						{
							if (rm.ParentRegion != null)rm.ParentRegion.RoomColl.Remove(rm);
							rm.ParentRegion = reg;
							reg.RoomColl.Add(rm);
						}
					}
				}
			}
		}

		/// <summary>
		/// Skips the leading regions and then handles the rooms until the first object of another
		/// kind. For each room it scans every object after it. Only servers, computers and analog,
		/// USB and IP phones are placed into rooms. SIP gates and virtual phones stay without a
		/// room after UpdateCovering clears them. When rooms overlap, a later room takes the device
		/// from an earlier one.
		/// </summary>
		private void UpdateRoomCovering()
		{
			for (int i = 0; i < m_LevelObjectList.Count; i++)
			{
				CObjectWP o1 = (CObjectWP)m_LevelObjectList[i];
				if (o1.Type != EObjectWPType.wptypeRegion)
				{
					if (o1.Type != EObjectWPType.wptypeRoom) break;
					CObjectWPRoom rm = o1 as CObjectWPRoom;
					for (int j = i+1; j < m_LevelObjectList.Count; j++)
					{
						CObjectWP o2 = (CObjectWP)m_LevelObjectList[j];
						if (o2.Type != EObjectWPType.wptypeRegion && o2.Type != EObjectWPType.wptypeRoom)
							if (o2.InSelectionFull(0, 0, rm.Left, rm.Top, rm.Left + rm.Width, rm.Top + rm.Height, m_CurrentLevel))
							{
								switch (o2.Type)
								{
									case EObjectWPType.wptypeServer:
									case EObjectWPType.wptypeComputer:
									case EObjectWPType.wptypeAnalogPhone:
									case EObjectWPType.wptypeUSBPhone:
									case EObjectWPType.wptypeIpPhone:
										IWP obj = o2 as IWP;
										if (obj.ParentRoom != null) obj.ParentRoom.ObjectColl.Remove(obj as CObjectWP);
										rm.ObjectColl.Add(obj as CObjectWP);
										obj.ParentRoom = rm;
										break;
								}
							}
					}
				}
			}
		}

		#endregion

		#region private ResizingMethods
		
		/// <summary>
		/// Keeps the cursor inside the picture box on screen while resizing. StopResizing and
		/// AbortResizing set the clip back to CGraphic.ScreenBounds.
		/// </summary>
		private void StartResizingRegion()
		{
			m_IsResizing = true;
			Cursor.Clip = pBox.RectangleToScreen(pBox.ClientRectangle);
		}

		/// <summary>
		/// Hit-tests each corner within del (2) pixels, in the order top-left, bottom-left,
		/// top-right, bottom-right, and the first corner that matches wins. StartSelection becomes
		/// the opposite, fixed corner and EndSelection the grabbed corner. For example, with Left
		/// 100, Top 50, Width 200, Height 80, a click at (299,131) grabs the bottom-right corner:
		/// Start is (100,50) and End is (300,130).
		/// </summary>
		private bool CanResizingRegion(CObjectWP obj, int x, int y)
		{
			bool res = false;
			int del = 2;
			if (x >= obj.Left - del && x <= obj.Left + del && y >= obj.Top - del && y <= obj.Top + del)
			{
				ClientStatic.CursorSetToControl(Cursors.SizeNWSE, this);
				StartSelection.X = obj.Left + obj.Width;
				StartSelection.Y = obj.Top + obj.Height;
				EndSelection.X = obj.Left;
				EndSelection.Y = obj.Top;
				res = true;
			}
			else if (x >= obj.Left - del && x <= obj.Left + del && y >= obj.Top + obj.Height - del && y <= obj.Top + obj.Height + del)
			{
				ClientStatic.CursorSetToControl(Cursors.SizeNESW, this);
				StartSelection.X = obj.Left + obj.Width;
				StartSelection.Y = obj.Top;
				EndSelection.X = obj.Left;
				EndSelection.Y = obj.Top + obj.Height;
				res = true;
			}
			else if (x >= obj.Left + obj.Width - del && x <= obj.Left + obj.Width + del && y >= obj.Top - del && y <= obj.Top + del)
			{
				ClientStatic.CursorSetToControl(Cursors.SizeNESW, this);
				StartSelection.X = obj.Left;
				StartSelection.Y = obj.Top + obj.Height;
				EndSelection.X = obj.Left + obj.Width;
				EndSelection.Y = obj.Top;
				res = true;
			}
			else if (x >= obj.Left + obj.Width - del && x <= obj.Left + obj.Width + del && y >= obj.Top + obj.Height - del && y <= obj.Top + obj.Height + del)
			{
				ClientStatic.CursorSetToControl(Cursors.SizeNWSE, this);
				StartSelection.X = obj.Left;
				StartSelection.Y = obj.Top;
				EndSelection.X = obj.Left + obj.Width;
				EndSelection.Y = obj.Top + obj.Height;
				res = true;
			}
			else
			{
				res = false;
			}
			return res;
		}

		/// <summary>
		/// Applies the dragged frame to the first selected object, with width as TempEnd.X -
		/// TempStart.X (for example 300 - 100 = 200). It then rebuilds the covering, because the
		/// region's bounds changed which rooms and devices it contains.
		/// </summary>
		private void StopResizing()
		{
			if (RegionResizingFrameDrawn == true) ClearRegionResizingFrame();
			cbLevel.Refresh();
			CObjectWP obj = SelectedObjects[0] as CObjectWP;
			obj.Left = TempStartSelection.X;
			obj.Top = TempStartSelection.Y;
			obj.Width = TempEndSelection.X - TempStartSelection.X;
			obj.Height = TempEndSelection.Y - TempStartSelection.Y;
			m_IsResizing = false;
			m_CanResize = false;
			UpdateCovering();
			RedrawFullSelf();
			Cursor.Clip = CGraphic.ScreenBounds;
			ClientStatic.CursorClearToControl(this);
		}

		/// <summary>
		/// Erases the frame and resets flags but does not change the object's bounds.
		/// </summary>
		private void AbortResizing()
		{
			if (RegionResizingFrameDrawn == true) ClearRegionResizingFrame();
			ResetFlags();
			Cursor.Clip = CGraphic.ScreenBounds;
			ClientStatic.CursorClearToControl(this);
		}

		#endregion

		/// <summary>
		/// Keeps CheckName when it is not empty and no object has that name. Otherwise it returns
		/// FirstName followed by one more than the largest number that follows FirstName in any
		/// name. For example, with names Server1, Server3 and ServerX and the prefix Server, 1 and
		/// 3 are parsed, X is ignored, and the result is Server4.
		/// </summary>
		private string GetEmptyName(EObjectWPType type, String FirstName, string CheckName)
		{
			int Num = 0;
			bool NameOk = false;
			// NameOk set to true means CheckName cannot be used; an empty CheckName therefore
			// always gives a generated name.
			if (CheckName == "") NameOk = true;
			for (int i = 0; i < m_Script.ObjectList.Count; i++)
			{
				string s = (m_Script.ObjectList[i] as CObjectWP).Name;
				if (!NameOk && s == CheckName) NameOk = true;
				// A name equal to FirstName alone is skipped, because it must be longer than the
				// prefix. Suffixes that are not numbers throw, and the empty catch ignores them.
				if (s.Length > FirstName.Length && s.Substring(0, FirstName.Length) == FirstName)
				{
					try
					{
						int n = int.Parse(s.Substring(FirstName.Length, s.Length-FirstName.Length));
						if (n > Num)
							Num = n;
					}
					catch
					{}
				}
			}
			Num ++;
			string str = FirstName + Num.ToString();
			if (!NameOk) str = CheckName; 
			return str;
		}

		/// <summary>
		/// Keeps CheckId when it is not zero and no object has it, and raises MaxId to at least
		/// that value. Otherwise it returns MaxId + 1. For example, with MaxId 10: CheckId 15
		/// returns 15 and sets MaxId to 15; CheckId 0, or an id that is taken, returns 11.
		/// </summary>
		private int GetEmptyId(int CheckId)
		{
			bool NameOk = false;
			if (CheckId == 0) NameOk = true;
			if (!NameOk)
			{
				for (int i = 0; i < m_Script.ObjectList.Count; i++)
				{
					if ((m_Script.ObjectList[i] as CObjectWP).Id == CheckId)
					{
						NameOk = true;
						break;
					}
				}
			}

			if(!NameOk)
			{
				m_Script.MaxId = Math.Max(CheckId, m_Script.MaxId);
				return CheckId;
			}

			m_Script.MaxId ++;
			return m_Script.MaxId;
		}

		/// <summary>
		/// Returns the smallest positive ServerNum that no server uses. For example, with 1, 2 and
		/// 4 in use it returns 3, and with no servers it returns 1.
		/// </summary>
		private int GetEmptyServerNum()
		{
			ObjectWPItemCollection _list = new ObjectWPItemCollection();
			for (int i = 0; i < m_Script.ObjectList.Count; i++)
			{
				CObjectWP o = m_Script.ObjectList[i] as CObjectWP;
				if (o.Type == EObjectWPType.wptypeServer)
				{
					_list.Add(o);
				}
			}

			int num = 0;
			bool b = false;
			do
			{
				num++;
				b = false;
				for (int i = 0; i < _list.Count; i++)
				{
					CObjectWPServer o = _list[i] as CObjectWPServer;
					if (o.ServerNum == num)
					{
						b = true;
						break;
					}
				}
			} while (b == true);

			return num;
		}

		/// <summary>
		/// Возвращает следующий доступный номер слоя (1,2,3,...)
		/// </summary>
		private int GetNextLayer()
		{
			// MaxLayer is advanced on m_Script itself, so each call uses up a number and two calls
			// never return the same layer.
			m_Script.MaxLayer = m_Script.MaxLayer + 1;
			return m_Script.MaxLayer;
		}

		/// <summary>
		/// The default name for the type is the prefix, and RealName is kept when it is free.
		/// </summary>
		private string GetName(EObjectWPType type, string RealName)
		{
			return GetEmptyName(type, CObjectWP.GetDefaultName(type), RealName); 
		}
	}
}
