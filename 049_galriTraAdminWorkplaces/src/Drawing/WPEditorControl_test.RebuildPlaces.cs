/*
 * Rebuilds the layout of every workplace object on the current level and reroutes all relation
 * lines when the menu item is clicked. It first sorts the level's objects into per-type lists and
 * drops objects of unhandled types from both the level list and the script. It then counts phones
 * and computers by how they are attached, so that two width searches can pick a near-square block
 * size. Objects are placed in a fixed order: empty SIP gates, servers, linked phones and
 * computers, gates that hold phones together with those phones, then whatever is left. All stages
 * share the running cursor CoordX_L/CoordY_L and the PositionDone set, so nothing is placed twice.
 * Line routing runs last because it reads the final positions and the per-gate data stored in
 * PositionComputer.
 */
using lanvaria;
using lanvaria.Components;
using lanvaria.Components.Classes;
using lanvaria.Components.Classes.ClientUI;
using lanvaria.CustomControl;
using lanvaria.GUIClasses;
using lanvaria.SES.Classes;
using galriTra.Admin.Workplaces.Drawing;
using System;
using System.Collections;
using System.Drawing;
using System.IO.Compression;
using System.Windows.Forms;

namespace galriTra.Admin.Workplaces.Drawing
{
    /// <summary>
    /// Сводка для WPEditorControl_test
    /// </summary>
    public partial class WPEditorControl_test : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
    {
        /// <summary>
        /// Uses neither sender nor e. Works on m_LevelObjectList, m_LevelLineList and m_Script, and
        /// changes positions, ParentRoom and line points in place.
        /// </summary>
        private void miRebuildPlaces_Click(object sender, EventArgs e)
        {
            // The switch below fills these bucket lists, and one object can land in several of
            // them. A computer, for example, goes to ComputerColl and PhoneExternalColl, and also
            // to PhoneExternalLinkColl when it has a ParentLAN.
            ArrayList ServerColl = new ArrayList();
            ArrayList ComputerColl = new ArrayList();
            ArrayList FXSColl = new ArrayList();
            ArrayList USBColl = new ArrayList();
            ArrayList LANColl = new ArrayList();
            ArrayList VirtualColl = new ArrayList();
            ArrayList SipGateColl = new ArrayList();
            // SipGateBzColl receives gates whose TCPColl is not empty, and SipGateAcColl those
            // whose TCPColl is empty. SipGateColl holds every gate of either kind.
            ArrayList SipGateBzColl = new ArrayList();
            ArrayList SipGateAcColl = new ArrayList();
            // PhoneExternalColl gets every computer and phone. PhoneExternalLinkColl gets only
            // those whose type-specific parent (ParentLAN, ParentFXS, ParentLogic or
            // ParentVirtual) is set.
            ArrayList PhoneExternalColl = new ArrayList();
            ArrayList PhoneExternalLinkColl = new ArrayList();

            //////////////////////////////////////////////////////////////////////////
            //Собираем все объекты и убираем объекты неизвестных типов
            //

            for (int i = 0; i < this.m_LevelObjectList.Count; i++)
            {
                // Every entry is treated as a CObjectWP. The switch reads its Type, and each case
                // casts to the concrete class to read that type's parent link.
                CObjectWP Object = this.m_LevelObjectList[i] as CObjectWP;

                // Servers go only to ServerColl and never into the phone lists, so the later phone
                // stages do not touch them.
                switch (Object.Type)
                {
                    case EObjectWPType.wptypeServer:
                        ServerColl.Add(Object);
                        break;

                    case EObjectWPType.wptypeComputer:
                        ComputerColl.Add(Object);
                        PhoneExternalColl.Add(Object);
                        if ((Object as CObjectWPComputer).ParentLAN != null)
                        {
                            PhoneExternalLinkColl.Add(Object);
                        }
                        break;

                    case EObjectWPType.wptypeAnalogPhone:
                        FXSColl.Add(Object);
                        PhoneExternalColl.Add(Object);
                        if ((Object as CObjectWPAnalogPhone).ParentFXS != null)
                        {
                            PhoneExternalLinkColl.Add(Object);
                        }
                        break;

                    case EObjectWPType.wptypeUSBPhone:
                        USBColl.Add(Object);
                        PhoneExternalColl.Add(Object);
                        // USB phones are tested through ParentLogic, while the other phone types
                        // use a LAN, FXS or virtual parent here.
                        if ((Object as CObjectWPUSBPhone).ParentLogic != null)
                        {
                            PhoneExternalLinkColl.Add(Object);
                        }
                        break;

                    case EObjectWPType.wptypeIpPhone:
                        LANColl.Add(Object);
                        PhoneExternalColl.Add(Object);
                        if ((Object as CObjectWPIpPhone).ParentLAN != null)
                        {
                            PhoneExternalLinkColl.Add(Object);
                        }
                        break;

                    case EObjectWPType.wptypeVirtualPhone:
                        VirtualColl.Add(Object);
                        PhoneExternalColl.Add(Object);
                        if ((Object as CObjectWPVirtualPhone).ParentVirtual != null)
                        {
                            PhoneExternalLinkColl.Add(Object);
                        }
                        break;

                    case EObjectWPType.wptypeSipGate:
                        SipGateColl.Add(Object);
                        // A gate with an empty TCPColl is laid out in the top row by stage 1; a
                        // gate with phones gets its own block in stage 4.
                        if ((Object as CObjectWPSipGate).TCPColl.Count == 0)
                        {
                            SipGateAcColl.Add(Object);
                        }
                        else
                        {
                            SipGateBzColl.Add(Object);
                        }
                        break;

                    default:
                        // Removing at i shifts the next item into index i, so i-- makes the loop
                        // revisit that index. The object is also removed from m_Script.ObjectList
                        // so the script drops it too.
                        this.m_LevelObjectList.RemoveAt(i);
                        this.m_Script.ObjectList.Remove(Object);
                        i--;
                        break;
                }
            }

            //////////////////////////////////////////////////////////////////////////
            //Находим объекты, которые никуда не включаются и упорядочиваем все объекты
            //

            ServerColl.Sort();
            // ArrayList.Sort uses the default comparer, so the order comes from the objects' own
            // comparison. That order decides the placement order in every stage below.
            ComputerColl.Sort();
            FXSColl.Sort();
            USBColl.Sort();
            LANColl.Sort();
            VirtualColl.Sort();
            SipGateColl.Sort();
            SipGateAcColl.Sort();
            SipGateBzColl.Sort();
            PhoneExternalColl.Sort();
            PhoneExternalLinkColl.Sort();

            // Every computer and phone loses its ParentRoom here; servers and empty gates have it
            // cleared when stages 1 and 2 place them.
            for (int iObj = 0; iObj < PhoneExternalColl.Count; iObj++)
            {
                CObjectWP obj = PhoneExternalColl[iObj] as CObjectWP;
                obj.ParentRoom = null;
            }

            //////////////////////////////////////////////////////////////////////////
            //Считаем телефоны, входящие в SIP шлюзы + для них подбираем 
            //наилучший внешний вид SIP шлюза - в один ряд (<9 телефонов) или в несколько

            Hashtable SipGateObjects = new Hashtable();
            // SipGateObjects, keyed by Id, marks each phone or computer already counted, so the
            // loops below count it once. SipGateToPhoneLink maps the Id of each gate phone, and of
            // that phone's ParentLogic, to the owning gate; stages 3 and 5 skip those Ids because
            // stage 4 places them.
            Hashtable SipGateToPhoneLink = new Hashtable();

            int CountSipGates = 0;
            int CountTelephones = 0;
            int MaxTelephonesInSipGate = 0;

            // These counters split the objects outside gates. The ...FXO pair counts phones that
            // have a ParentLogic, the ...LAN pair counts phones without one, and In versus Out
            // follows the per-phone AddToInCollection value (1 or 2). Computers not yet counted
            // add to the ...LAN pair.
            int TelephonesInFXO = 0;
            int TelephonesOutFXO = 0;
            int TelephonesInLAN = 0;
            int TelephonesOutLAN = 0;

            // Only gates with phones count here, because only those take rows in the first width
            // search. MaxTelephonesInSipGate is taken over every gate, but an empty gate
            // contributes 0.
            CountSipGates = SipGateBzColl.Count;

            for (int i = 0; i < SipGateColl.Count; i++)
            {
                CObjectWPSipGate objSip = SipGateColl[i] as CObjectWPSipGate;

                CountTelephones += objSip.TCPColl.Count;

                if (MaxTelephonesInSipGate < objSip.TCPColl.Count)
                {
                    MaxTelephonesInSipGate = objSip.TCPColl.Count;
                }

                for (int iSipPhone = 0; iSipPhone < objSip.TCPColl.Count; iSipPhone++)
                {
                    // Each TCPColl entry is treated as a virtual phone. Its Id is registered, and
                    // so is its ParentLogic's Id when set, so neither is counted again below nor
                    // placed in stages 3 and 5.
                    CObjectWPVirtualPhone PhoneVirtual = objSip.TCPColl[iSipPhone] as CObjectWPVirtualPhone;


                    SipGateObjects[PhoneVirtual.Id] = PhoneVirtual;
                    SipGateToPhoneLink[PhoneVirtual.Id] = objSip;

                    if (PhoneVirtual.ParentLogic != null)
                    {
                        SipGateObjects[PhoneVirtual.ParentLogic.Id] = PhoneVirtual.ParentLogic;
                        SipGateToPhoneLink[PhoneVirtual.ParentLogic.Id] = objSip;
                    }
                }
            }

            //остались телефоны, что не включались в SIP шлюз

            for (int i = 0; i < FXSColl.Count; i++)
            {
                CObjectWPAnalogPhone obj = FXSColl[i] as CObjectWPAnalogPhone;

                // Phones already registered are skipped, whether they sit in a gate or were seen
                // as an earlier ParentLogic. This also keeps a phone reached by two paths from
                // being counted twice.
                if (!SipGateObjects.Contains(obj.Id))
                {
                    // AddToInCollection is 1 when ParentFXS is a server, or when ParentLogic is a
                    // computer with a ParentLAN. It is 2 when there is no ParentLogic, or the
                    // computer has no ParentLAN. It stays 0, and nothing is counted, when
                    // ParentLogic is set but is not a computer. Example: ParentFXS not a server
                    // and ParentLogic a computer with ParentLAN gives 1, and bLink true gives
                    // TelephonesInFXO++.
                    int AddToInCollection = 0;
                    bool bLink = false;

                    if (obj.ParentFXS is CObjectWPServer)
                    {
                        AddToInCollection = 1;
                    }
                    else if (obj.ParentLogic == null)
                    {
                        AddToInCollection = 2;
                    }
                    else if (obj.ParentLogic is CObjectWPComputer)
                    {
                        if ((obj.ParentLogic as CObjectWPComputer).ParentLAN != null)
                        {
                            AddToInCollection = 1; //из-за компьютера попадает в LAN

                        }
                        else
                        {
                            AddToInCollection = 2;
                        }
                    }

                    // The ParentLogic is registered along with the phone so the computer loop at
                    // the end does not count that computer a second time.
                    SipGateObjects[obj.Id] = obj;

                    if (obj.ParentLogic != null)
                    {
                        bLink = true;
                        SipGateObjects[obj.ParentLogic.Id] = obj.ParentLogic;
                    }

                    // bLink alone picks the counter pair: phones with a ParentLogic feed the
                    // ...FXO counters and the rest feed the ...LAN counters, whatever their own
                    // parent type.
                    if (bLink)
                    {
                        if (AddToInCollection == 1)
                        {
                            TelephonesInFXO++;
                        }
                        else if (AddToInCollection == 2)
                        {
                            TelephonesOutFXO++;
                        }
                    }
                    else
                    {
                        if (AddToInCollection == 1)
                        {
                            TelephonesInLAN++;
                        }
                        else if (AddToInCollection == 2)
                        {
                            TelephonesOutLAN++;
                        }
                    }
                }
            }

            for (int i = 0; i < LANColl.Count; i++)
            {
                CObjectWPIpPhone obj = LANColl[i] as CObjectWPIpPhone;

                if (!SipGateObjects.Contains(obj.Id))
                {
                    int AddToInCollection = 0;
                    bool bLink = false;

                    // Same classification as the analog loop, with ParentLAN taking the place of
                    // ParentFXS in the server test.
                    if (obj.ParentLAN is CObjectWPServer)
                    {
                        AddToInCollection = 1;
                    }
                    else if (obj.ParentLogic == null)
                    {
                        AddToInCollection = 2;
                    }
                    else if (obj.ParentLogic is CObjectWPComputer)
                    {
                        if ((obj.ParentLogic as CObjectWPComputer).ParentLAN != null)
                        {
                            AddToInCollection = 1; //из-за компьютера попадает в LAN

                        }
                        else
                        {
                            AddToInCollection = 2;
                        }
                    }

                    SipGateObjects[obj.Id] = obj;

                    if (obj.ParentLogic != null)
                    {
                        bLink = true;
                        SipGateObjects[obj.ParentLogic.Id] = obj.ParentLogic;
                    }

                    if (bLink)
                    {
                        if (AddToInCollection == 1)
                        {
                            TelephonesInFXO++;
                        }
                        else if (AddToInCollection == 2)
                        {
                            TelephonesOutFXO++;
                        }
                    }
                    else
                    {
                        if (AddToInCollection == 1)
                        {
                            TelephonesInLAN++;
                        }
                        else if (AddToInCollection == 2)
                        {
                            TelephonesOutLAN++;
                        }
                    }
                }
            }

            for (int i = 0; i < USBColl.Count; i++)
            {
                CObjectWPUSBPhone obj = USBColl[i] as CObjectWPUSBPhone;

                if (!SipGateObjects.Contains(obj.Id))
                {
                    int AddToInCollection = 0;
                    bool bLink = false;

                    // USB phones have no server test. With no ParentLogic they always get 2 and
                    // bLink false, so an unlinked USB phone always lands in TelephonesOutLAN.
                    if (obj.ParentLogic == null)
                    {
                        AddToInCollection = 2;
                    }
                    else if (obj.ParentLogic is CObjectWPComputer)
                    {
                        if ((obj.ParentLogic as CObjectWPComputer).ParentLAN != null)
                        {
                            AddToInCollection = 1; //из-за компьютера попадает в LAN

                        }
                        else
                        {
                            AddToInCollection = 2;
                        }
                    }

                    SipGateObjects[obj.Id] = obj;

                    if (obj.ParentLogic != null)
                    {
                        bLink = true;
                        SipGateObjects[obj.ParentLogic.Id] = obj.ParentLogic;
                    }

                    if (bLink)
                    {
                        if (AddToInCollection == 1)
                        {
                            TelephonesInFXO++;
                        }
                        else if (AddToInCollection == 2)
                        {
                            TelephonesOutFXO++;
                        }
                    }
                    else
                    {
                        if (AddToInCollection == 1)
                        {
                            TelephonesInLAN++;
                        }
                        else if (AddToInCollection == 2)
                        {
                            TelephonesOutLAN++;
                        }
                    }
                }
            }

            for (int i = 0; i < VirtualColl.Count; i++)
            {
                CObjectWPVirtualPhone obj = VirtualColl[i] as CObjectWPVirtualPhone;

                if (!SipGateObjects.Contains(obj.Id))
                {
                    int AddToInCollection = 0;
                    bool bLink = false;

                    // Virtual phones use ParentVirtual for the server test. Those inside a gate
                    // were registered in the gate loop and are skipped by the Contains check.
                    if (obj.ParentVirtual is CObjectWPServer)
                    {
                        AddToInCollection = 1;
                    }
                    else if (obj.ParentLogic == null)
                    {
                        AddToInCollection = 2;
                    }
                    else if (obj.ParentLogic is CObjectWPComputer)
                    {
                        if ((obj.ParentLogic as CObjectWPComputer).ParentLAN != null)
                        {
                            AddToInCollection = 1; //из-за компьютера попадает в LAN

                        }
                        else
                        {
                            AddToInCollection = 2;
                        }
                    }

                    SipGateObjects[obj.Id] = obj;

                    if (obj.ParentLogic != null)
                    {
                        bLink = true;
                        SipGateObjects[obj.ParentLogic.Id] = obj.ParentLogic;
                    }

                    if (bLink)
                    {
                        if (AddToInCollection == 1)
                        {
                            TelephonesInFXO++;
                        }
                        else if (AddToInCollection == 2)
                        {
                            TelephonesOutFXO++;
                        }
                    }
                    else
                    {
                        if (AddToInCollection == 1)
                        {
                            TelephonesInLAN++;
                        }
                        else if (AddToInCollection == 2)
                        {
                            TelephonesOutLAN++;
                        }
                    }
                }
            }

            //Остались компьютеры, которые не включали в SIP шлюз и не имеют подключенного ip-телефона
            for (int i = 0; i < ComputerColl.Count; i++)
            {
                CObjectWPComputer obj = ComputerColl[i] as CObjectWPComputer;

                // Only computers not registered as some phone's ParentLogic get here. Each counts
                // as one slot, In when it has a ParentLAN and Out otherwise.
                if (!SipGateObjects.Contains(obj.Id))
                {
                    if (obj.ParentLAN == null)
                    {
                        TelephonesOutLAN++;
                    }
                    else
                    {
                        TelephonesInLAN++;
                    }
                    SipGateObjects[obj.Id] = obj;
                }
            }

            //////////////////////////////////////////////////////////////////////////
            //Определяем сколько объектов нужно под новые ряды
            //Определяем сколько объектов будут находиться под серверами
            //и сколько будут находиться в почти абсолютом

            const int SipGap = 230;
            // These constants are in the same units as Left and Top. SipGapBig is the slot width
            // in both searches and AsGap the row height. The Ar*, As*, SipGap and ZeroPhone values
            // set the cursor steps and column widths in the placement stages.
            const int SipGapBig = 80;

            const int AsGap = 230;
            const int AsGapBig = 160;

            const int ArGap = 80;
            const int ArGapBig = 60;
            const int ZeroPhone = 20;

            // offset is the margin right of a gate's phones. Both xMaxTel and the gate-to-phone
            // line route add it, so the two stay in line.
            const int offset = 50;


            //////////////////////////////////////////////////////////////////////////
            //Размещение телефонов - определяем сколько должно быть в ряд

            int _Width = (MaxTelephonesInSipGate + 1) * SipGapBig;
            // Starting box for gate phones. The width fits the fullest gate in one row: (max + 1)
            // slots of SipGapBig, one slot being the gate's own. The height is one AsGap row per
            // gate that has phones.
            int _Heigth = CountSipGates * AsGap;
            bool bFind = false;
            int step;

            // Only a box wider than tall is searched; otherwise the starting width is kept.
            if (_Width > _Heigth)
            {
                bool bLess = true;
                int CountRows;
                int addHeigth;

                step = _Width;

                while (!bFind)
                {
                    // step halves each round. The width moves down while it exceeds the needed
                    // height and up otherwise. The search stops on an exact match, or once step
                    // falls below SipGapBig / 2 (40).
                    step = step / 2;

                    if (bLess)
                    {
                        _Width = _Width - step;
                    }
                    else
                    {
                        _Width = _Width + step;
                    }

                    _Heigth = CountSipGates * AsGap;

                    // CountRows is how many phone slots fit beside the gate's slot at this width,
                    // rounded up: for W above 80, (W - 81) / 80 + 1 equals ceil((W - 80) / 80).
                    CountRows = (_Width - SipGapBig - 1) / SipGapBig + 1;
                    for (int i = 0; i < SipGateBzColl.Count; i++)
                    {
                        CObjectWPSipGate sipG = SipGateBzColl[i] as CObjectWPSipGate;
                        // Only gates too wide for the current width wrap, each adding one AsGap
                        // per extra row, where rows = ceil(phones / CountRows). Example with one
                        // gate of 10 phones: start at W 880, H 230. Round 1 gives W 440, CountRows
                        // 5, 2 rows, H 460, so the next round grows. Round 2 gives W 660,
                        // CountRows 8, H 460. Rounds 3 to 5 shrink W to 550, 495 and 468 while H
                        // stays 460, and step 27 ends the search at 468.
                        if (_Width < (sipG.TCPColl.Count + 1) * SipGapBig)
                        {
                            addHeigth = (sipG.TCPColl.Count - 1) / CountRows + 1;
                            _Heigth += (addHeigth - 1) * AsGap;
                        }
                    }

                    if (_Width > _Heigth)
                    {
                        bLess = true;
                    }
                    else
                    {
                        if (_Width < _Heigth)
                        {
                            bLess = false;
                        }
                        else
                        {
                            break;
                        }
                    }

                    if (step < SipGapBig / 2) break;

                }
            }

            // Keeps the gate result, or the starting width when no search ran, because _Width is
            // reused for the second search.
            int _WidthSip = _Width;

            //////////////////////////////////////////////////////////////////////////
            //Размещение компьютеров,
            //а так же информации об использовании телефонов вне SIP-шлюза
            //Определяем сколько должно быть в ряд компьютеров, телефонов и суммарно

            _Width = System.Math.Max((TelephonesInLAN + TelephonesInFXO) * SipGapBig,
                                        (TelephonesOutLAN + TelephonesOutFXO) * SipGapBig);
            // Second box, for objects outside gates. The width puts the larger of the In and Out
            // groups in one row of SipGapBig slots, and the height is one AsGap row per group that
            // is not empty.
            _Heigth = (((TelephonesInLAN + TelephonesInFXO) > 0 ? 1 : 0) +
                        ((TelephonesOutLAN + TelephonesOutFXO) > 0 ? 1 : 0))
                        * AsGap;

            bFind = false;

            if (_Width > _Heigth)
            {
                bool bLess = true;
                int CountRows;
                int addHeigth;

                step = _Width;

                while (!bFind)
                {
                    step = step / 2;

                    if (bLess)
                    {
                        _Width = _Width - step;
                    }
                    else
                    {
                        _Width = _Width + step;
                    }

                    _Heigth = 0;

                    // Here CountRows is ceil(W / 80), with no gate slot, and each group needs
                    // ceil(count / CountRows) rows.
                    CountRows = (_Width - 1) / SipGapBig + 1;

                    // An empty group computes (-1) / CountRows + 1. That is 1 whenever CountRows
                    // is above 1, because the division truncates to 0, so the group still adds one
                    // AsGap during the search. Example: In 6, Out 0 starts at W 480, H 230. Round
                    // 1 gives W 240, CountRows 3, In rows 2, Out rows 1, H 690, so the next round
                    // grows.
                    addHeigth = (TelephonesInLAN + TelephonesInFXO - 1) / CountRows + 1;
                    _Heigth += addHeigth * AsGap;

                    addHeigth = (TelephonesOutLAN + TelephonesOutFXO - 1) / CountRows + 1;
                    _Heigth += addHeigth * AsGap;

                    if (_Width > _Heigth)
                    {
                        bLess = true;
                    }
                    else
                    {
                        if (_Width < _Heigth)
                        {
                            bLess = false;
                        }
                        else
                        {
                            break;
                        }
                    }

                    if (step < SipGapBig / 2) break;
                }
            }


            //////////////////////////////////////////////////////////////////////////
            //Определяем при каком значении ряд будет максимально приближен к прямоугольнику
            //Основной ряд (серверы и компьютеры) и ряд телефонов

            int _WidthRow = Math.Max(_WidthSip, _Width);
            int PhonesInRow = (_WidthRow - 1) / SipGapBig + 1;

            //////////////////////////////////////////////////////////////////////////
            //Расставляем объекты в порядке: абоненты вне SIP, сервера и компьютеры, SIP-шлюза

            Hashtable PositionComputer = new Hashtable();
            // PositionDone marks each object already placed, keyed by the object itself.
            // PositionComputer holds per-gate layout data, keyed by gate Id, for the line routing
            // at the end.
            Hashtable PositionDone = new Hashtable();

            int CoordY = 30;
            // CoordSipG is the Y of the server row, and offsetSipG the Y of the horizontal bus
            // that server and computer lines run along.
            int CoordSipG = CoordY;
            int offsetSipG = 190;

            // Empty gates need the top row at CoordY, so when any exist the server row and the bus
            // both move down by 100.
            if (SipGateAcColl.Count > 0)
            {
                CoordSipG += 100;
                offsetSipG += 100;
            }

            //Этап 1: абоненты вне SIP
            for (int i = 0; i < SipGateAcColl.Count; i++)
            {
                CObjectWP SipEx = SipGateAcColl[i] as CObjectWP;

                SipEx.ParentRoom = null;
                // Empty gates run left to right from x 70, 120 apart; the third one (i = 2) lands
                // at x 310.
                SipEx.Left = 70 + i * 120;
                SipEx.Top = CoordY;

                PositionDone[SipEx] = true;
            }

            //Этап 2: серверы и компьютеры
            for (int i = 0; i < ServerColl.Count; i++)
            {
                CObjectWP Server = ServerColl[i] as CObjectWP;
                Server.ParentRoom = null;

                // Servers sit 360 apart from x 100 on the server row. Only the first LogicColl
                // entry is placed, to the right of the server (Width + 36) and 14 above its bottom
                // edge; other entries are left to later stages.
                int ServerX = 100 + i * 360;
                int ServerY = CoordSipG;

                Server.Left = ServerX;
                Server.Top = ServerY;
                if (Server.LogicColl.Count > 0)
                {
                    CObjectWP Logic = Server.LogicColl[0];

                    Logic.Left = ServerX + Server.Width + 36;
                    Logic.Top = ServerY + Server.Height - 14;

                    PositionDone[Logic] = true;
                }
                PositionDone[Server] = true;
            }

            //Этап 3: телефоны (преимущественно для компьютеров)
            int Zero = 40;

            // Objects below start 200 under the server row, in columns beginning at x Zero (40).
            // Each column grows down from CoordYPhone, and CoordX_L moves right by the widest slot
            // used (MaxPhone) when a column fills.
            int CoordYPhone = CoordSipG + 200;
            int CoordY_L = CoordYPhone;
            int CoordX_L = Zero;

            int MaxPhone = 0;
            for (int i = 0; i < PhoneExternalLinkColl.Count; i++)
            {
                CObjectWP objPh = PhoneExternalLinkColl[i] as CObjectWP;

                // Stage 3 takes the linked objects in sorted order. It skips anything already
                // placed, any gate, and any Id that belongs to a gate, since stage 4 places those.
                if (!PositionDone.Contains(objPh) && !SipGateToPhoneLink.Contains(objPh.Id) && !(objPh is CObjectWPSipGate))
                {
                    int CXL = CoordX_L + ArGapBig;
                    int CYL = CoordY_L;

                    bool bOwn = true;
                    switch (objPh.Type)
                    {
                        case EObjectWPType.wptypeComputer:
                            objPh.Left = CXL;
                            objPh.Top = CYL;
                            PositionDone[objPh] = true;

                            // A computer carries its first LogicColl entry beside it. bOwn false
                            // marks the slot as a computer-plus-phone pair, which takes more
                            // height and more width than a lone object.
                            if (objPh.LogicColl.Count > 0)
                            {
                                CObjectWP ophLogic = objPh.LogicColl[0];
                                ophLogic.Left = CXL + objPh.Width + 36;
                                ophLogic.Top = CYL + objPh.Height - 14;
                                PositionDone[ophLogic] = true;

                                bOwn = false;
                            }

                            break;
                        case EObjectWPType.wptypeAnalogPhone:
                            CObjectWPAnalogPhone anPhone = objPh as CObjectWPAnalogPhone;

                            if (anPhone.ParentLogic != null && anPhone.ParentLogic.LogicColl.Count > 0 && anPhone.ParentLogic.LogicColl[0] == objPh)
                            {
                                // The first logic object of a ParentLogic is placed together with
                                // its computer, so it is skipped here. "continue" inside the switch moves on to
                                // the next loop item and skips the column advance below.
                                continue;
                            }
                            objPh.Left = CXL;
                            objPh.Top = CYL;
                            PositionDone[objPh] = true;

                            break;
                        case EObjectWPType.wptypeUSBPhone:
                            CObjectWPUSBPhone usbPhone = objPh as CObjectWPUSBPhone;

                            if (usbPhone.ParentLogic != null && usbPhone.ParentLogic.LogicColl.Count > 0 && usbPhone.ParentLogic.LogicColl[0] == objPh)
                            {
                                continue;
                            }
                            objPh.Left = CXL;
                            objPh.Top = CYL;
                            PositionDone[objPh] = true;

                            break;
                        case EObjectWPType.wptypeIpPhone:
                            CObjectWPIpPhone ipPhone = objPh as CObjectWPIpPhone;

                            if (ipPhone.ParentLogic != null && ipPhone.ParentLogic.LogicColl.Count > 0 && ipPhone.ParentLogic.LogicColl[0] == objPh)
                            {
                                continue;
                            }

                            objPh.Left = CXL;
                            objPh.Top = CYL;
                            PositionDone[objPh] = true;

                            break;
                        case EObjectWPType.wptypeVirtualPhone:
                            CObjectWPVirtualPhone vPhone = objPh as CObjectWPVirtualPhone;

                            if (vPhone.ParentLogic != null && vPhone.ParentLogic.LogicColl.Count > 0 && vPhone.ParentLogic.LogicColl[0] == objPh)
                            {
                                continue;
                            }

                            objPh.Left = CXL;
                            objPh.Top = CYL;
                            PositionDone[objPh] = true;

                            break;
                        default:
                            // Other types are neither placed nor allowed to move the cursor.
                            continue;
                    }

                    // A lone object moves Y by ArGapBig (60) and needs a column AsGapBig (160)
                    // wide. A pair moves Y by ArGap (80) and needs SipGap (230). The column is as
                    // wide as its widest slot.
                    CoordY_L += (bOwn) ? ArGapBig : ArGap;
                    int addrow = (bOwn) ? AsGapBig : SipGap;
                    if (MaxPhone < addrow)
                    {
                        MaxPhone = addrow;
                    }


                    // When the next slot's midpoint would pass _WidthRow, the cursor moves right
                    // by the column width and back to the column top. Example: with no empty gates
                    // CoordYPhone is 230 and _WidthRow is 468. Lone objects go at 230, 290, 350
                    // and 410; then 470 + 40 > 468 wraps, so the fifth starts 160 to the right.
                    if (CoordY_L + ArGap / 2 > _WidthRow)
                    {
                        CoordX_L += MaxPhone;
                        CoordY_L = CoordYPhone;
                        MaxPhone = 0;
                    }
                }
            }

            //Этап 4: SIP-шлюзы (куст)
            PositionComputer.Clear();

            // Stage 4 gives each gate that has phones its own block, to the right of what stage 3
            // placed.
            for (int iSip = 0; iSip < SipGateBzColl.Count; iSip++)
            {
                CObjectWPSipGate objSip = SipGateBzColl[iSip] as CObjectWPSipGate;

                if (!PositionDone.Contains(objSip))
                {
                    // Any column left open by stage 3 is closed first, so the gate starts a fresh
                    // column.
                    if (MaxPhone != 0)
                    {
                        CoordX_L += MaxPhone;
                        CoordY_L = CoordYPhone;
                        MaxPhone = 0;
                    }

                    ArrayList TelephonesWithComputer = new ArrayList();
                    ArrayList TelephonesWithoutComputer = new ArrayList();

                    //Разделяем все телефоны, внутри SIP-шлюза по основанию о наличии компьютера
                    for (int iPhone = 0; iPhone < objSip.TCPColl.Count; iPhone++)
                    {
                        IWPPhone objPhone = objSip.TCPColl[iPhone] as IWPPhone;

                        // Phones with a ParentLogic are laid out beside their computer; phones
                        // without one are stacked after them.
                        if (objPhone.ParentLogic != null)
                        {
                            TelephonesWithComputer.Add(objPhone);
                        }
                        else
                        {
                            TelephonesWithoutComputer.Add(objPhone);
                        }
                    }

                    // Every gate after index 0 adds an extra Zero gap before its block.
                    if (iSip > 0)
                    {
                        CoordX_L += Zero;
                    }

                    int sipX = CoordX_L + ArGapBig;
                    int sipY = CoordY_L;

                    // The gate itself takes the top slot at the current cursor.
                    objSip.Left = sipX;
                    objSip.Top = sipY;
                    PositionDone[objSip] = true;

                    // CoordXSip_L holds a Y value: the top of this gate's phone columns, ArGap +
                    // 20 below CoordYPhone. Columns inside the gate wrap back to it rather than to
                    // CoordYPhone.
                    int CoordXSip_L = CoordYPhone + ArGap + 20;
                    CoordY_L = CoordXSip_L;

                    int WithComputerL = 0;

                    int CountL = 0;
                    int CountW = 0;

                    int xMaxTel = 0;

                    //Вывод тех телефонов - у которых есть компьютер (или физически подключенный)
                    for (int j = 0; j < TelephonesWithComputer.Count; j++)
                    {
                        CObjectWP ophhh = TelephonesWithComputer[j] as CObjectWP;
                        IWPPhone phone = ophhh as IWPPhone;

                        // The phone's ParentLogic is placed in the column, and the phone beside it
                        // with the same +36 and -14 offsets that stage 2 uses.
                        CObjectWP Computer = phone.ParentLogic;

                        sipX = CoordX_L + ArGapBig;
                        sipY = CoordY_L;

                        Computer.Left = sipX;
                        Computer.Top = sipY;

                        ophhh.Left = sipX + Computer.Width + 36;
                        ophhh.Top = sipY + Computer.Height - 14;

                        // WithComputerL tracks the lowest bottom edge plus 30, and xMaxTel the
                        // rightmost right edge plus offset, over all of this gate's phones. Both
                        // are saved below for routing.
                        if (WithComputerL < (ophhh.Top + ophhh.Height + 30))
                            WithComputerL = ophhh.Top + ophhh.Height + 30;

                        if (xMaxTel < (ophhh.Left + ophhh.Width + offset))
                            xMaxTel = ophhh.Left + ophhh.Width + offset;

                        // MaxPhone is 0 only right after a column begins, so CountL and CountW
                        // count the columns started by computer pairs. CountW also counts columns
                        // started by lone phones below.
                        if (MaxPhone == 0)
                        {
                            CountL++;
                            CountW++;
                        }

                        // A column holding a computer pair is SipGap wide; the lone-phone loop
                        // uses Math.Max so it never narrows it.
                        MaxPhone = SipGap;

                        CoordY_L += ArGap;
                        if (CoordY_L + ArGap / 2 > _WidthRow)
                        {
                            CoordX_L += MaxPhone;
                            CoordY_L = CoordXSip_L;
                            MaxPhone = 0;
                        }
                    }

                    for (int j = 0; j < TelephonesWithoutComputer.Count; j++)
                    {
                        CObjectWP noCPhone = TelephonesWithoutComputer[j] as CObjectWP;

                        if (MaxPhone == 0)
                        {
                            CountW++;
                        }

                        MaxPhone = Math.Max(AsGapBig, MaxPhone);

                        sipX = CoordX_L + ArGapBig;
                        sipY = CoordY_L;

                        // In a column that also holds computer pairs, a lone phone is shifted by
                        // the computer width plus 36 to line up with the paired phones. In a
                        // column of lone phones only, where MaxPhone equals AsGapBig, it sits at
                        // the column's left.
                        noCPhone.Left = sipX + ((MaxPhone == AsGapBig) ? 0 : StaticWP.m_SizeComputerX + 36);
                        noCPhone.Top = sipY;

                        CoordY_L += ArGapBig;

                        if (WithComputerL < (noCPhone.Top + noCPhone.Height + 30))
                            WithComputerL = noCPhone.Top + noCPhone.Height + 30;

                        if (xMaxTel < (noCPhone.Left + noCPhone.Width + offset))
                            xMaxTel = noCPhone.Left + noCPhone.Width + offset;

                        if (CoordY_L + ArGap / 2 > _WidthRow)
                        {
                            CoordX_L += MaxPhone;
                            CoordY_L = CoordXSip_L;
                            MaxPhone = 0;
                        }
                    }

                    // Per-gate data, read by index in the line routing: 0 and 1 are the phone
                    // counts with and without computers, 2 the column top, 3 the lowest bottom +
                    // 30, 4 CountL, 5 CountW, 6 xMaxTel. The routing reads indices 3, 4 and 6, so
                    // this order must be kept.
                    object[] dataSipGate = { TelephonesWithComputer.Count, TelephonesWithoutComputer.Count,
                    CoordXSip_L, WithComputerL,
                    CountL, CountW,
                    xMaxTel};

                    PositionComputer[objSip.Id] = dataSipGate;

                    // The next gate or stage starts right of this gate's rightmost phone plus
                    // offset, not one column width further on.
                    CoordX_L = xMaxTel;

                    // If the last column is still open, Y returns to CoordYPhone. MaxPhone is
                    // dropped because xMaxTel already covers the width.
                    if (MaxPhone != 0)
                    {
                        MaxPhone = 0;
                        CoordY_L = CoordYPhone;
                    }
                }
            }

            //Этап 5: телефоны - оставшиеся
            CoordX_L += 100;

            // Stage 5 starts 100 right of the cursor and closes any open column first.
            if (MaxPhone != 0)
            {
                CoordX_L += MaxPhone;
                CoordY_L = CoordYPhone;
                MaxPhone = 0;
            }
            for (int i = 0; i < PhoneExternalColl.Count; i++)
            {
                CObjectWP objPh = PhoneExternalColl[i] as CObjectWP;

                // Stage 5 places every computer or phone still unplaced that is not tied to a
                // gate, mostly objects with no parent link. It uses stage 3's skip rules but an x
                // offset of ZeroPhone.
                if (!PositionDone.Contains(objPh) && !SipGateToPhoneLink.Contains(objPh.Id) && !(objPh is CObjectWPSipGate))
                {
                    int CXL = CoordX_L + ZeroPhone;
                    int CYL = CoordY_L;

                    bool bOwn = true;
                    bool bAdd = false;
                    switch (objPh.Type)
                    {
                        case EObjectWPType.wptypeComputer:
                            objPh.Left = CXL;
                            objPh.Top = CYL;
                            PositionDone[objPh] = true;

                            if (objPh.LogicColl.Count > 0)
                            {
                                CObjectWP ophLogic = objPh.LogicColl[0];
                                ophLogic.Left = CXL + objPh.Width + 36;
                                ophLogic.Top = CYL + objPh.Height - 14;
                                PositionDone[ophLogic] = true;

                                bOwn = false;
                            }

                            break;
                        case EObjectWPType.wptypeAnalogPhone:
                            CObjectWPAnalogPhone anPhone = objPh as CObjectWPAnalogPhone;

                            if (anPhone.ParentLogic != null && anPhone.ParentLogic.LogicColl.Count > 0 && anPhone.ParentLogic.LogicColl[0] == objPh)
                            {
                                continue;
                            }
                            objPh.Left = CXL;
                            objPh.Top = CYL;
                            PositionDone[objPh] = true;

                            break;
                        case EObjectWPType.wptypeUSBPhone:
                            CObjectWPUSBPhone usbPhone = objPh as CObjectWPUSBPhone;

                            if (usbPhone.ParentLogic != null && usbPhone.ParentLogic.LogicColl.Count > 0 && usbPhone.ParentLogic.LogicColl[0] == objPh)
                            {
                                continue;
                            }
                            objPh.Left = CXL;
                            objPh.Top = CYL;
                            PositionDone[objPh] = true;

                            break;
                        case EObjectWPType.wptypeIpPhone:
                            CObjectWPIpPhone ipPhone = objPh as CObjectWPIpPhone;

                            if (ipPhone.ParentLogic != null && ipPhone.ParentLogic.LogicColl.Count > 0 && ipPhone.ParentLogic.LogicColl[0] == objPh)
                            {
                                continue;
                            }

                            objPh.Left = CXL;
                            objPh.Top = CYL;
                            PositionDone[objPh] = true;

                            break;
                        case EObjectWPType.wptypeVirtualPhone:
                            CObjectWPVirtualPhone vPhone = objPh as CObjectWPVirtualPhone;

                            if (vPhone.ParentLogic != null && vPhone.ParentLogic.LogicColl.Count > 0 && vPhone.ParentLogic.LogicColl[0] == objPh)
                            {
                                continue;
                            }

                            objPh.Left = CXL;
                            objPh.Top = CYL;
                            PositionDone[objPh] = true;

                            break;
                        default:
                            {
                                // bAdd marks an object that was not placed, so the cursor does not
                                // move for it.
                                bAdd = true;
                                break;
                            }
                    }

                    if (!bAdd)
                    {
                        CoordY_L += (bOwn) ? ArGapBig : ArGap;
                        // Columns here are narrower than in stage 3: AsGapBig or SipGap, minus
                        // ArGapBig, plus ZeroPhone. That gives 120 for a lone object and 190 for a
                        // computer pair.
                        int addrow = ((bOwn) ? AsGapBig : SipGap) - ArGapBig + ZeroPhone;
                        if (MaxPhone < addrow)
                        {
                            MaxPhone = addrow;
                        }


                        if (CoordY_L + ArGap / 2 > _WidthRow)
                        {
                            CoordX_L += MaxPhone;
                            CoordY_L = CoordYPhone;
                            MaxPhone = 0;
                        }
                    }
                }
            }

            //////////////////////////////////////////////////////////////////////////
            //расставляем линии

            for (int i = 0; i < this.m_LevelLineList.Count; i++)
            {
                // Each line is rebuilt from the final positions; its Points are cleared before any
                // point is added.
                CRelationLine Line = this.m_LevelLineList[i] as CRelationLine;

                ERelationType Type = Line.Type;
                CObjectWP Object1 = Line.Object1;
                CObjectWP Object2 = Line.Object2;
                // Ordering by Type makes Object1 the end with the lower enum value, so the
                // branches below test Object1 for server or computer and Object2 for the far end.
                if (Object1.Type > Object2.Type)
                {
                    Object1 = Line.Object2;
                    Object2 = Line.Object1;
                }

                // index is the relation type's offset from rtypeLogic, with 3 folded onto 2. It
                // shifts each type's route by 5 (or 3 vertically for computers), so lines of
                // different types between the same objects run side by side. Example: index 2 puts
                // the bus at offsetSipG + 10.
                int index = (int)Type;
                index -= (int)ERelationType.rtypeLogic;

                if (index == 3) index = 2;

                Line.Points.Clear();

                // Logic and USB relations join the two centers with a straight segment.
                if (Type == ERelationType.rtypeLogic || Type == ERelationType.rtypeUSB)
                {
                    Line.Points.Add(new Point(Object1.Left + Object1.Width / 2, Object1.Top + Object1.Height / 2));
                    Line.Points.Add(new Point(Object2.Left + Object2.Width / 2, Object2.Top + Object2.Height / 2));
                }
                else
                {
                    Line.Points.Add(new Point(Object1.Left + Object1.Width / 2, Object1.Top + Object1.Height / 2));

                    // Server to empty gate, the gate being in the row above after stage 1. The
                    // route rises from the server's center, steps 40 right, climbs to just above
                    // the server's top, runs across to the gate's center X and ends at the gate's
                    // center.
                    if (Object1.Type == EObjectWPType.wptypeServer && Object2.Type == EObjectWPType.wptypeSipGate &&
                        (Object2 as CObjectWPSipGate).TCPColl.Count == 0)
                    {
                        Line.Points.Add(new Point(Object1.Left + Object1.Width / 2, Object1.Top + Object1.Height / 2 - 25 + index * 5));
                        Line.Points.Add(new Point(Object1.Left + Object1.Width / 2 + 40, Object1.Top + Object1.Height / 2 - 10 + index * 5 - 40));
                        Line.Points.Add(new Point(Object1.Left + Object1.Width / 2 + 40, Object1.Top - Object1.Height / 10 - 10 + index * 5));
                        Line.Points.Add(new Point(Object2.Left + Object2.Width / 2, Object1.Top - Object1.Height / 10 - 10 + index * 5));
                        Line.Points.Add(new Point(Object2.Left + Object2.Width / 2, Object2.Top + Object2.Height / 2 - 10 + index * 5));
                    }
                    else
                    {
                        if (Object1.Type == EObjectWPType.wptypeServer)
                        {
                            // Server lines leave to the right, out to Left + 3 × Width - 20 - 5 ×
                            // index. They turn to the bus at offsetSipG + 5 × index and run along
                            // it to a lane 60 left of Object2.
                            Line.Points.Add(new Point(Object1.Left + Object1.Width / 2,
                                                    Object1.Top + Object1.Height / 2 - 10 + index * 5));
                            Line.Points.Add(new Point(Object1.Left + Object1.Width * 3 - index * 5 - 20,
                                                      Object1.Top + Object1.Height / 2 - 10 + index * 5));
                            Line.Points.Add(new Point(Object1.Left + Object1.Width * 3 - index * 5 - 20,
                                                      offsetSipG + index * 5));
                            Line.Points.Add(new Point(Object2.Left - 60 + index * 5, offsetSipG + index * 5));
                        }
                        else if (Object1.Type == EObjectWPType.wptypeComputer)
                        {
                            // Computer lines leave to a lane 60 left of the computer and reach the
                            // bus the same way. Both branches end on Object2's lane at bus height,
                            // a point the endings below remove or extend.
                            Line.Points.Add(new Point(Object1.Left + Object1.Width / 2,
                                                    Object1.Top + Object1.Height / 2 - 6 + index * 3));
                            Line.Points.Add(new Point(Object1.Left - 60 + index * 5,
                                                      Object1.Top + Object2.Height / 2 - 6 + index * 3));
                            Line.Points.Add(new Point(Object1.Left - 60 + index * 5, offsetSipG + index * 5));
                            Line.Points.Add(new Point(Object2.Left - 60 + index * 5, offsetSipG + index * 5));
                        }

                        bool bLogic = false;
                        bool bServer = false;

                        // bServer and bLogic record whether Object2 is a phone whose ParentLogic
                        // is a server or some other object. They choose the ending below.
                        if (Object2 is IWPPhone && (Object2 as IWPPhone).ParentLogic != null)
                        {
                            if ((Object2 as IWPPhone).ParentLogic.Type == EObjectWPType.wptypeServer)
                            {
                                bServer = true;
                            }
                            else
                            {
                                bLogic = true;
                            }
                        }
                        // Lines to a phone inside a gate are redrawn from scratch.
                        if (Object2 is CObjectWPVirtualPhone && (Object2 as CObjectWPVirtualPhone).ParentVirtual is CObjectWPSipGate)
                        {
                            Line.Points.Clear();

                            Line.Points.Add(new Point(Object1.Left + Object1.Width / 2, Object1.Top + Object1.Height / 2));

                            // The lookup uses Object1's Id, so it expects Object1 to be the gate,
                            // meaning the gate's Type sorts below the phone's.
                            object[] dataSip = (object[])PositionComputer[Object1.Id] as object[];
                            int CY = (int)dataSip[3];
                            int cCP = (int)dataSip[4];
                            int maxx = (int)dataSip[6];

                            // With at most one computer column (CountL ≤ 1), the line runs
                            // straight right at the gate's center height to the phone's right edge
                            // plus offset. Otherwise it goes right to xMaxTel, down to
                            // WithComputerL, and back left, passing around the computer columns.
                            if (cCP <= 1)
                            {
                                Line.Points.Add(new Point(Object2.Left + Object2.Width + offset, Object1.Top + Object1.Height / 2));
                            }
                            else
                            {
                                Line.Points.Add(new Point((int)maxx, Object1.Top + Object1.Height / 2));
                                Line.Points.Add(new Point((int)maxx, CY));
                                Line.Points.Add(new Point(Object2.Left + Object2.Width + offset, CY));
                            }

                            // The route reaches the phone from its right side at the phone's
                            // center height.
                            Line.Points.Add(new Point(Object2.Left + Object2.Width + offset, Object2.Top + Object2.Height / 2));
                            Line.Points.Add(new Point(Object2.Left + Object2.Width / 2, Object2.Top + Object2.Height / 2));
                            Line.Points.Add(new Point(Object2.Left + Object2.Width / 2, Object2.Top + Object2.Height / 2));
                        }
                        else
                        {
                            if (Object2.Type == EObjectWPType.wptypeComputer)
                            {
                                CObjectWPComputer objT = Object2 as CObjectWPComputer;

                                // A computer whose first LogicColl entry is a phone inside a gate
                                // was placed below that gate. Its bus-height point is replaced by
                                // a path down the gate's left lane to 30 below the gate, then
                                // across to the computer's lane.
                                if (objT.LogicColl.Count > 0 && objT.LogicColl[0] is CObjectWPVirtualPhone
                                    && (objT.LogicColl[0] as CObjectWPVirtualPhone).ParentVirtual is CObjectWPSipGate)
                                {
                                    CObjectWPSipGate sipG = ((objT.LogicColl[0] as CObjectWPVirtualPhone).ParentVirtual as CObjectWPSipGate);
                                    Line.Points.RemoveAt(Line.Points.Count - 1);

                                    Line.Points.Add(new Point(sipG.Left - 60 + index * 5, offsetSipG + index * 5));
                                    Line.Points.Add(new Point(sipG.Left - 60 + index * 5, sipG.Top + sipG.Height + 30));
                                    Line.Points.Add(new Point(Object2.Left - 60 + index * 5, sipG.Top + sipG.Height + 30));
                                }
                            }

                            // For a phone with a non-server ParentLogic, the bus point gives way
                            // to a lane 70 further left. The route drops to just above the phone,
                            // runs across to its center X and goes down into it.
                            if (bLogic)
                            {
                                Line.Points.RemoveAt(Line.Points.Count - 1);

                                Line.Points.Add(new Point(Object2.Left - 60 + index * 5 - 70, offsetSipG + index * 5));
                                Line.Points.Add(new Point(Object2.Left - 60 + index * 5 - 70, Object2.Top - Object2.Height / 2 - 5));
                                Line.Points.Add(new Point(Object2.Left + Object2.Width / 2, Object2.Top - Object2.Height / 2 - 5));
                                Line.Points.Add(new Point(Object2.Left + Object2.Width / 2, Object2.Top + Object2.Height / 2));
                            }
                            else if (bServer)
                            {
                                // Removing three points leaves the start and the first horizontal
                                // point of the server or computer branch, which added four points
                                // after the start. The route then drops straight from that height
                                // to Object2's center.
                                Line.Points.RemoveAt(Line.Points.Count - 1);
                                Line.Points.RemoveAt(Line.Points.Count - 1);
                                Line.Points.RemoveAt(Line.Points.Count - 1);

                                Line.Points.Add(new Point(Object2.Left + Object2.Width / 2, Object1.Top + Object1.Height / 2 - 10 + index * 5));
                                Line.Points.Add(new Point(Object2.Left + Object2.Width / 2, Object2.Top + Object2.Height / 2));
                            }
                            else
                            {
                                // Default ending: down Object2's lane to near its center height,
                                // across to its center X and into its center.
                                Line.Points.Add(new Point(Object2.Left - 60 + index * 5, Object2.Top + Object2.Height / 2 - 6 + index * 3));
                                Line.Points.Add(new Point(Object2.Left + Object2.Width / 2, Object2.Top + Object2.Height / 2 - 6 + index * 3));
                                Line.Points.Add(new Point(Object2.Left + Object2.Width / 2, Object2.Top + Object2.Height / 2));
                            }
                        }
                    }
                }


            }

            // Locate is called once every position and line point is set, with the origin point
            // and true.
            this.Locate(new Point(0, 0), true);
        }
    }
}
