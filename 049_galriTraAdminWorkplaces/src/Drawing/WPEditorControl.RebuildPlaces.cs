/*
 * Rebuilds the layout of every object on the current editor level and then reroutes every relation
 * line between them. The menu handler sorts objects into per-type lists and counts phone groups.
 * It then runs two halving searches that set the column height limit (maxWidth). Objects are
 * placed on a grid in a fixed order: unattached SIP gates, servers, parented stand-alone items,
 * SIP gate rooms and the remaining phones. The htObjectWPDraw table records placed objects so
 * later passes skip them. Each gate room's extent is stored in htPointDraw, and the line pass
 * reads it.
 */
using System;
using System.Windows.Forms;
using Avt.Controls;
using Lanvaria.Client.Localization;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using lanvaria.HALService.Localization;

namespace galriTra.Admin.Workplaces.Drawing
{
    public partial class WPEditorControl : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
    {
        /// <summary>
        /// Performs the whole layout in one pass over m_LevelObjectList and m_LevelLineList. It
        /// writes Left/Top on each object it places and replaces each line's Points. The finished
        /// layout is passed to Locate at the end.
        /// </summary>
        private void miRebuildPlaces_Click(object sender, System.EventArgs e)
        {
            // One list per object type; an object can also appear in the cross-type lists
            // phonesColl and phonesAttachedToPhonesColl.
            ArrayList serverColl = new ArrayList();
            ArrayList computerColl = new ArrayList();
            ArrayList analogPhoneColl = new ArrayList();
            ArrayList USBPhoneColl = new ArrayList();
            ArrayList ipPhoneColl = new ArrayList();
            ArrayList virtualPhoneColl = new ArrayList();
            ArrayList sipGateColl = new ArrayList();
            // Gates are split by whether their TCPColl is empty. Only gates with phones get a
            // room; gates without phones go in the top row.
            ArrayList sipGateNotPhonesColl = new ArrayList();
            ArrayList sipGateWithPhonesColl = new ArrayList();
            ArrayList phonesColl = new ArrayList();
            // Holds the phones and computers whose own parent link (LAN, FXS, logic or virtual,
            // depending on type) is set. The first placement pass walks this list.
            ArrayList phonesAttachedToPhonesColl = new ArrayList();

            int index;
            CObjectWP ObjectWP;

            //Собираем объекты по типу
            for (index = 0; index < m_LevelObjectList.Count; index++)
            {
                // An index loop is used rather than foreach because the default branch removes
                // entries from the list while walking it.
                ObjectWP = m_LevelObjectList[index] as CObjectWP;

                switch (ObjectWP.Type)
                {
                    case EObjectWPType.wptypeServer:
                        serverColl.Add(ObjectWP);
                        break;
                    case EObjectWPType.wptypeComputer:
                        computerColl.Add(ObjectWP);
                        phonesColl.Add(ObjectWP);
                        // Each type checks its own parent property. A computer counts as attached
                        // through ParentLAN, an analog phone through ParentFXS, and a USB phone
                        // through ParentLogic.
                        if ((ObjectWP as CObjectWPComputer).ParentLAN != null)
                            phonesAttachedToPhonesColl.Add(ObjectWP);
                        break;
                    case EObjectWPType.wptypeAnalogPhone:
                        analogPhoneColl.Add(ObjectWP);
                        phonesColl.Add(ObjectWP);
                        if ((ObjectWP as CObjectWPAnalogPhone).ParentFXS != null)
                            phonesAttachedToPhonesColl.Add(ObjectWP);
                        break;
                    case EObjectWPType.wptypeUSBPhone:
                        USBPhoneColl.Add(ObjectWP);
                        phonesColl.Add(ObjectWP);
                        if ((ObjectWP as CObjectWPUSBPhone).ParentLogic != null)
                            phonesAttachedToPhonesColl.Add(ObjectWP);
                        break;
                    case EObjectWPType.wptypeIpPhone:
                        ipPhoneColl.Add(ObjectWP);
                        phonesColl.Add(ObjectWP);
                        if ((ObjectWP as CObjectWPIpPhone).ParentLAN != null)
                            phonesAttachedToPhonesColl.Add(ObjectWP);
                        break;
                    case EObjectWPType.wptypeVirtualPhone:
                        virtualPhoneColl.Add(ObjectWP);
                        phonesColl.Add(ObjectWP);
                        if ((ObjectWP as CObjectWPVirtualPhone).ParentVirtual != null)
                            phonesAttachedToPhonesColl.Add(ObjectWP);
                        break;
                    case EObjectWPType.wptypeSipGate:
                        sipGateColl.Add(ObjectWP);
                        // Example: a gate with three phones in TCPColl goes to
                        // sipGateWithPhonesColl, and one with zero goes to sipGateNotPhonesColl.
                        // It is in sipGateColl either way.
                        if ((ObjectWP as CObjectWPSipGate).TCPColl.Count == 0)
                            sipGateNotPhonesColl.Add(ObjectWP);
                        else
                            sipGateWithPhonesColl.Add(ObjectWP);
                        break;
                    default:
                        // Objects of any other type are deleted from both the level list and the
                        // script's object list, so a rebuild drops them for good.
                        m_LevelObjectList.RemoveAt(index);
                        m_Script.ObjectList.Remove(ObjectWP);
                        // Steps back one place after RemoveAt so that the element shifted into
                        // this slot is not skipped.
                        index--;
                        break;
                }
            }

            //Сортируем объекты
            serverColl.Sort();
            // ArrayList.Sort uses the elements' own IComparable ordering. Placement order within
            // each group, and so screen order, follows that ordering.
            computerColl.Sort();
            analogPhoneColl.Sort();
            USBPhoneColl.Sort();
            ipPhoneColl.Sort();
            virtualPhoneColl.Sort();
            sipGateColl.Sort();
            sipGateNotPhonesColl.Sort();
            sipGateWithPhonesColl.Sort();
            phonesColl.Sort();
            phonesAttachedToPhonesColl.Sort();

            int PhonesPerRow;
            CObjectWP wpPhone;
            //Сбрасываем привязку телефонов на комнаты
            for (PhonesPerRow = 0; PhonesPerRow < phonesColl.Count; PhonesPerRow++)
            {
                // Room links of every phone and computer are cleared before placement, so no old
                // room assignment survives the rebuild.
                wpPhone = phonesColl[PhonesPerRow] as CObjectWP;
                wpPhone.ParentRoom = null;
            }

            //Формат: ключ - wpPhone.Id, значение - sipGate, к которому принадлежит комната
            Hashtable htSipGateToPhonesColl = new Hashtable();
            // htSipGateToPhonesColl maps a phone Id, and the Id of that phone's logic parent, to
            // its gate. Later passes use it to keep gate-owned objects out of the free-standing
            // columns. htPhonesWithSipGateColl gathers every object already counted, keyed by Id,
            // so that each is counted only once.
            Hashtable htPhonesWithSipGateColl = new Hashtable();

            // The gate totals size the gate-room search. The four group counters size the second
            // search. The parent* counters hold items that have a logic parent, and the others
            // hold lone items. "ByLAN" and "Only" are the two groups the second search balances.
            int sipGatesCount = 0;
            int phonesCountInSipGates = 0;
            int maxPhonesCountInSipGate = 0;
            int phonesByLANColl = 0;
            int parentPhonesByLANColl = 0;
            int onlyPhonesColl = 0;
            int parentOnlyPhonesColl = 0;

            //перебираем шлюзы sgColl с подключенными телефонами tcpColl
            CObjectWPSipGate sipGate;
            CObjectWPVirtualPhone TP;
            sipGatesCount = sipGateWithPhonesColl.Count;  //кол-во sip-шлюзов

            // Every phone in a gate's TCPColl, and the logic parent of each such phone, is
            // recorded against that gate. None of these objects is then counted in the phone loops
            // below.
            for (int sgIndex = 0; sgIndex < sipGateWithPhonesColl.Count; sgIndex++)  //цикл по шлюзам
            {
                sipGate = sipGateWithPhonesColl[sgIndex] as CObjectWPSipGate;

                phonesCountInSipGates += sipGate.TCPColl.Count;
                if (maxPhonesCountInSipGate < sipGate.TCPColl.Count)
                {
                    maxPhonesCountInSipGate = sipGate.TCPColl.Count;
                }
                for (int tcpIndex = 0; tcpIndex < sipGate.TCPColl.Count; tcpIndex++) //цикл по телефонам, присоединенным к каждому шлюзу
                {
                    TP = sipGate.TCPColl[tcpIndex] as CObjectWPVirtualPhone;

                    htPhonesWithSipGateColl[TP.Id] = TP;    // сам телефон
                    htSipGateToPhonesColl[TP.Id] = sipGate;   //формируем отображение "телефон-sip-шлюз"
                    // Recording the logic parent too keeps that computer out of the computer loop
                    // and out of the free-standing placement.
                    if(TP.ParentLogic != null)
                    {
                        htPhonesWithSipGateColl[TP.ParentLogic.Id] = TP.ParentLogic;
                        htSipGateToPhonesColl[TP.ParentLogic.Id] = sipGate;   //формируем отображение "телефон-sip-шлюз"
                    }
                }
            }

            // Classifies each analog phone not yet recorded. Code 1 puts it in the LAN group: its
            // FXS parent is a server, or its logic parent is a computer with a LAN parent. Code 2
            // puts it in the stand-alone group: it has no logic parent, or its logic computer has
            // no LAN parent. Code 0, a logic parent that is not a computer, leaves it uncounted.
            for (int i = 0; i < analogPhoneColl.Count; i++)
            {
                CObjectWPAnalogPhone analogPhone = analogPhoneColl[i] as CObjectWPAnalogPhone;

                if (!htPhonesWithSipGateColl.Contains(analogPhone.Id))
                {
                    int isAttachedToServer = 0;
                    bool hasParentLogic = false;
                    // The server test comes first, so a phone on a server FXS port counts as LAN
                    // even when it has no logic parent.
                    if(analogPhone.ParentFXS is CObjectWPServer)
                    {
                        isAttachedToServer = 1;
                    }
                    else if (analogPhone.ParentLogic == null)
                    {
                        isAttachedToServer = 2;
                    }
                    else if(analogPhone.ParentLogic is CObjectWPComputer)
                    {
                        if((analogPhone.ParentLogic as CObjectWPComputer).ParentLAN != null)
                        {
                            isAttachedToServer = 1;
                        }
                        else
                        {
                            isAttachedToServer = 2;
                        }
                    }
                    // Both the phone and its logic parent are recorded. A computer that serves as
                    // a phone's logic parent is then skipped by the computer loop, and the pair
                    // counts once.
                    htPhonesWithSipGateColl[analogPhone.Id] = analogPhone;
                    if (analogPhone.ParentLogic != null)
                    {
                        hasParentLogic = true;
                        htPhonesWithSipGateColl[analogPhone.ParentLogic.Id] = analogPhone.ParentLogic;
                    }
                    // Example: a phone whose logic parent is a computer with a LAN parent adds 1
                    // to parentPhonesByLANColl. The same phone with no logic parent and a server
                    // FXS parent adds 1 to phonesByLANColl.
                    if (hasParentLogic)
                    {
                        if (isAttachedToServer == 1)
                            parentPhonesByLANColl++;
                        else if (isAttachedToServer == 2)
                            parentOnlyPhonesColl++;
                    }
                    else if (isAttachedToServer == 1)
                        phonesByLANColl++;
                    else if (isAttachedToServer == 2)
                        onlyPhonesColl++;
                }
            }
            // Same classification as for analog phones, except that the server test reads
            // ParentLAN.
            for (int i = 0; i < ipPhoneColl.Count; i++)
            {
                CObjectWPIpPhone ipPhone = ipPhoneColl[i] as CObjectWPIpPhone;

                if (!htPhonesWithSipGateColl.Contains(ipPhone.Id))
                {
                    int isAttachedToServer = 0;
                    bool hasParentLogic = false;
                    if (ipPhone.ParentLAN is CObjectWPServer)
                    {
                        isAttachedToServer = 1;
                    }
                    else if (ipPhone.ParentLogic == null)
                    {
                        isAttachedToServer = 2;
                    }
                    else if (ipPhone.ParentLogic is CObjectWPComputer)
                    {
                        if ((ipPhone.ParentLogic as CObjectWPComputer).ParentLAN != null)
                        {
                            isAttachedToServer = 1;
                        }
                        else
                        {
                            isAttachedToServer = 2;
                        }
                    }
                    htPhonesWithSipGateColl[ipPhone.Id] = ipPhone;
                    if (ipPhone.ParentLogic != null)
                    {
                        hasParentLogic = true;
                        htPhonesWithSipGateColl[ipPhone.ParentLogic.Id] = ipPhone.ParentLogic;
                    }
                    if (hasParentLogic)
                    {
                        if (isAttachedToServer == 1)
                            parentPhonesByLANColl++;
                        else if (isAttachedToServer == 2)
                            parentOnlyPhonesColl++;
                    }
                    else if (isAttachedToServer == 1)
                        phonesByLANColl++;
                    else if (isAttachedToServer == 2)
                        onlyPhonesColl++;
                }
            }
            // USB phones have no server test. Without a logic parent they always fall into the
            // stand-alone group.
            for (int i = 0; i < USBPhoneColl.Count; i++)
            {
                CObjectWPUSBPhone usbPhone = USBPhoneColl[i] as CObjectWPUSBPhone;

                if (!htPhonesWithSipGateColl.Contains(usbPhone.Id))
                {
                    int isAttachedToServer = 0;
                    bool hasParentLogic = false;
                    if (usbPhone.ParentLogic == null)
                    {
                        isAttachedToServer = 2;
                    }
                    else if (usbPhone.ParentLogic is CObjectWPComputer)
                    {
                        if ((usbPhone.ParentLogic as CObjectWPComputer).ParentLAN != null)
                        {
                            isAttachedToServer = 1;
                        }
                        else
                        {
                            isAttachedToServer = 2;
                        }
                    }
                    htPhonesWithSipGateColl[usbPhone.Id] = usbPhone;
                    if (usbPhone.ParentLogic != null)
                    {
                        hasParentLogic = true;
                        htPhonesWithSipGateColl[usbPhone.ParentLogic.Id] = usbPhone.ParentLogic;
                    }
                    if (hasParentLogic)
                    {
                        if (isAttachedToServer == 1)
                            parentPhonesByLANColl++;
                        else if (isAttachedToServer == 2)
                            parentOnlyPhonesColl++;
                    }
                    else if (isAttachedToServer == 1)
                        phonesByLANColl++;
                    else if (isAttachedToServer == 2)
                        onlyPhonesColl++;
                }
            }

            // Same classification, except that the server test reads ParentVirtual.
            for (int i = 0; i < virtualPhoneColl.Count; i++)
            {
                CObjectWPVirtualPhone virtualPhone = virtualPhoneColl[i] as CObjectWPVirtualPhone;

                if (!htPhonesWithSipGateColl.Contains(virtualPhone.Id))
                {
                    int isAttachedToServer = 0;
                    bool hasParentLogic = false;
                    if (virtualPhone.ParentVirtual is CObjectWPServer)
                    {
                        isAttachedToServer = 1;
                    }
                    else if (virtualPhone.ParentLogic == null)
                    {
                        isAttachedToServer = 2;
                    }
                    else if (virtualPhone.ParentLogic is CObjectWPComputer)
                    {
                        if ((virtualPhone.ParentLogic as CObjectWPComputer).ParentLAN != null)
                        {
                            isAttachedToServer = 1;
                        }
                        else
                        {
                            isAttachedToServer = 2;
                        }
                    }
                    htPhonesWithSipGateColl[virtualPhone.Id] = virtualPhone;
                    if (virtualPhone.ParentLogic != null)
                    {
                        hasParentLogic = true;
                        htPhonesWithSipGateColl[virtualPhone.ParentLogic.Id] = virtualPhone.ParentLogic;
                    }
                    if (hasParentLogic)
                    {
                        if (isAttachedToServer == 1)
                            parentPhonesByLANColl++;
                        else if (isAttachedToServer == 2)
                            parentOnlyPhonesColl++;
                    }
                    else if (isAttachedToServer == 1)
                        phonesByLANColl++;
                    else if (isAttachedToServer == 2)
                        onlyPhonesColl++;
                }
            }

            // Runs last, so it reaches only computers that no phone claimed as a logic parent.
            // Each one is counted as a lone item, in the LAN group if ParentLAN is set and in the
            // stand-alone group otherwise.
            for (int i = 0; i < computerColl.Count; i++)
            {
                CObjectWPComputer computer = computerColl[i] as CObjectWPComputer;

                if (!htPhonesWithSipGateColl.Contains(computer.Id))
                {
                    if (computer.ParentLAN == null)
                    {
                        onlyPhonesColl++;
                    }
                    else
                    {
                        phonesByLANColl++;
                    }
                    htPhonesWithSipGateColl[computer.Id] = computer;
                }
            }

            //Размещение слева направо 
            int maxRoomCountX = 60;     // отступ объектов по оси x
            // Sizes in pixels. A room with a computer and a phone is 230 wide and 80 tall, and a
            // lone item is 160 wide and 60 tall. Rooms are indented 60 from the column's left
            // edge.
            int roomWidth = 230;
            int roomHeight = 80;
            int roomItemCountX = 160;
            int roomItemHeight = 60;
            int spaceBetweenTextAndPicX = 20;
            int autoFlowRightMargin = 50;      // отступ от правой границы плана 

            const int rotatedTxtRightMargin = 60;

            // Starting column height: the tallest gate stacked in one column, with one extra slot
            // for the gate itself. SipGateRoomWidth is the width if every gate used a single
            // column.
            int flowBorder = (maxPhonesCountInSipGate + 1) * roomHeight;
            int SipGateRoomWidth = sipGatesCount * roomWidth;
            bool complete = false;

            if (flowBorder > SipGateRoomWidth)
            {
                // Halving search on flowBorder. It moves the height down while the layout is
                // taller than it is wide, and up otherwise. The loop ends only at a break: either
                // on an exact match or when the step falls below 40. Example: one gate with 9
                // phones starts at 800 against 230. The border then steps to 400, 600, 500, 450
                // and 475, and the search stops at 475.
                int scale = flowBorder;
                bool up = true;
                while (!complete)
                {
                    scale /= 2;

                    if (up)
                        flowBorder -= scale;
                    else
                        flowBorder += scale;

                    SipGateRoomWidth = sipGatesCount * roomWidth;

                    // Number of phone slots that fit in a column below the gate's own slot.
                    // Example: a border of 400 gives (400-81)/80+1 = 4.
                    int columnCount = (flowBorder - roomHeight - 1) / roomHeight + 1;
                    for (int i = 0; i < sipGateWithPhonesColl.Count; i++)
                    {
                        CObjectWPSipGate sipGateTemp = sipGateWithPhonesColl[i] as CObjectWPSipGate;
                        if (flowBorder < (sipGateTemp.TCPColl.Count + 1) * roomHeight)
                        {
                            // Example: 9 phones at 4 per column need (9-1)/4+1 = 3 columns. That
                            // adds two extra room widths of 230 to the total.
                            int rowCount = (sipGateTemp.TCPColl.Count - 1) / columnCount + 1;
                            SipGateRoomWidth += (rowCount - 1) * roomWidth;
                        }
                    }
                    // An exact match ends the search at once. Otherwise the direction of the next,
                    // halved step is chosen.
                    if (flowBorder > SipGateRoomWidth)
                        up = true;
                    else if (flowBorder < SipGateRoomWidth)
                        up = false;
                    else
                        break;

                    // Stops once the step is under half a room height, since finer steps cannot
                    // change the column count by more than a fraction of a slot.
                    if (scale < roomHeight / 2)
                        break;
                }
            }
            //Размещение справа налево, снизу вверх
            int itemWidth = Math.Max((parentPhonesByLANColl + phonesByLANColl) * roomHeight,
                                  (parentOnlyPhonesColl + onlyPhonesColl) * roomHeight);
            // Second search, run the same way, on the height used by the two free-standing groups.
            // Each non-empty group starts as one column. Example: with six items in each group,
            // itemWidth starts at 480 against 460 and steps to 240, 360, 420 and 450. It stops
            // there because the next step, 30, is below 40.
            SipGateRoomWidth = (((parentPhonesByLANColl + phonesByLANColl > 0) ? 1 : 0) +
                               ((parentOnlyPhonesColl + onlyPhonesColl > 0) ? 1 : 0)) * roomWidth;
            complete = false;
            if (itemWidth > SipGateRoomWidth)
            {
                int scale = itemWidth;
                bool up = true;
                while (!complete)
                {
                    scale /= 2;

                    if (up)
                        itemWidth -= scale;
                    else
                        itemWidth += scale;

                    SipGateRoomWidth = 0;
                    // Unlike the gate search, no slot is reserved here for a header object, so the
                    // whole height holds items.
                    int columnCount = (itemWidth - 1) / roomHeight + 1;
                    // Columns needed by the LAN group; the line after it does the same for the
                    // stand-alone group. Example: 6 items at 6 per column need one column, worth
                    // 230.
                    int rowCount = ((parentPhonesByLANColl + phonesByLANColl) - 1) / columnCount + 1;
                    SipGateRoomWidth += rowCount * roomWidth;
                    rowCount = ((parentOnlyPhonesColl + onlyPhonesColl) - 1) / columnCount + 1;
                    SipGateRoomWidth += rowCount * roomWidth;

                    if (itemWidth > SipGateRoomWidth)
                        up = true;
                    else if (itemWidth < SipGateRoomWidth)
                        up = false;
                    else
                        break;

                    if (scale < roomHeight / 2)
                        break;
                }
            }

            // The larger of the two heights becomes the shared limit. Every column below wraps to
            // a new column once its next slot would pass this value.
            int maxWidth = Math.Max(flowBorder, itemWidth);
            int rowCountTotal = (maxWidth - 1) / roomHeight + 1;

            // htObjectWPDraw marks every object already placed. htPointDraw holds, per gate Id,
            // the room extents that the line routing reads.
            Hashtable htPointDraw = new Hashtable();
            Hashtable htObjectWPDraw = new Hashtable();

            int rowY = 30;    //координата y комнаты
            int pointY = rowY;  //координата y списка drawpoint
            // Y of the shared horizontal channel that routed lines run along between the server
            // row and the columns.
            int pointYWithErrors = 190;  //для error-логина

            // When unattached gates exist they take the top row, so servers and the line channel
            // move down by 100.
            if (sipGateNotPhonesColl.Count > 0)
            {
                pointY += 100;
                pointYWithErrors += 100;
            }

            for (index = 0; index < sipGateNotPhonesColl.Count; ++index)
            {
                ObjectWP = sipGateNotPhonesColl[index] as CObjectWP;

                ObjectWP.ParentRoom = null;// уничтожаем связи

                // Unattached gates sit in one row 120 apart. Example: the third one, index 2, is
                // at x = 70 + 240 = 310.
                ObjectWP.Left = 70 + index * 120;
                ObjectWP.Top = rowY;

                htObjectWPDraw[ObjectWP] = true;
            }

            //Серверы
            for (index = 0; index <= serverColl.Count - 1; ++index)
            {
                ObjectWP = serverColl[index] as CObjectWP; 

                ObjectWP.ParentRoom = null;// уничтожаем связи

                // Servers are spaced 360 apart. Example: index 1 is at x = 460.
                int ServerLeft = 100 + index * 360;
                int ServerTop = pointY;

                ObjectWP.Left = ServerLeft;
                ObjectWP.Top = ServerTop;

                if (ObjectWP.LogicColl.Count > 0)
                {
                    // Only the first logic child is placed, to the right of the server with a 36
                    // gap, its top 14 above the server's bottom. Any further children keep their
                    // old positions.
                    CObjectWP c = ObjectWP.LogicColl[0];

                    c.Left = ServerLeft + ObjectWP.Width + 36;
                    c.Top = ServerTop + ObjectWP.Height - 14;
                    htObjectWPDraw[c] = true;
                }

                htObjectWPDraw[ObjectWP] = true;
            }

            int pointX = 40;                     // координата x строки drawpoint в плане
            // Column cursors: pointXWithSipGate is the Y where every column starts, 200 below the
            // server row. pointXWithoutError is the current column's X and pointXWithoutSipGate
            // the next free Y. pointXWidth is the current column's widest item; 0 means the column
            // is fresh.
            int pointXWithSipGate = pointY + 200;  // начальная координата y столбцов
            int pointXWithoutError = pointX;
            int pointXWithoutSipGate = pointXWithSipGate;
            int pointXWidth = 0;

            #region Компьютеры
            // First column pass: parented items not owned by a gate. The type check excludes gates
            // even if one is in the list.
            for(int i = 0; i < phonesAttachedToPhonesColl.Count; i++)
            {
                CObjectWP computer = phonesAttachedToPhonesColl[i] as CObjectWP;
                // The three checks skip objects that are already placed, objects recorded against
                // a gate, and gates.
                if (!htObjectWPDraw.Contains(computer) && !htSipGateToPhonesColl.Contains(computer.Id)
                     && !(computer is CObjectWPSipGate))
                {
                    int PointLeft = pointXWithoutError + maxRoomCountX;
                    int rowTop = pointXWithoutSipGate;

                    bool computerHasOnlyPhones = true;
                    switch (computer.Type)
                    {
                        case EObjectWPType.wptypeComputer:
                            computer.Left = PointLeft;
                            computer.Top = rowTop;
                            htObjectWPDraw[computer] = true;

                            if (computer.LogicColl.Count > 0)   //проверка подчиненности
                            {
                                CObjectWP logic = computer.LogicColl[0];
                                logic.Left = PointLeft + computer.Width + 36;
                                logic.Top = rowTop + computer.Height - 14;
                                htObjectWPDraw[logic] = true;
                                computerHasOnlyPhones = false;
                            }
                            break;
                        case EObjectWPType.wptypeAnalogPhone:
                            CObjectWPAnalogPhone analogPhone = computer as CObjectWPAnalogPhone;
                            // Within a switch, continue moves to the next list item, so a phone
                            // with a logic parent is left for its parent computer and does not
                            // move the cursor.
                            if (analogPhone.ParentLogic != null) //может и ладен, но не будем его выносить 
                                continue;
                            computer.Left = PointLeft;
                            computer.Top = rowTop;
                            htObjectWPDraw[computer] = true;
                            break;
                        case EObjectWPType.wptypeUSBPhone:
                            CObjectWPUSBPhone usbPhone = computer as CObjectWPUSBPhone;
                            if (usbPhone.ParentLogic != null) //может и ладен, но не будем его выносить 
                                continue;
                            computer.Left = PointLeft;
                            computer.Top = rowTop;
                            htObjectWPDraw[computer] = true;
                            break;
                        case EObjectWPType.wptypeIpPhone:
                            CObjectWPIpPhone ipPhone = computer as CObjectWPIpPhone;
                            if (ipPhone.ParentLogic != null) //может и ладен, но не будем его выносить 
                                continue;
                            computer.Left = PointLeft;
                            computer.Top = rowTop;
                            htObjectWPDraw[computer] = true;
                            break;
                        case EObjectWPType.wptypeVirtualPhone:
                            CObjectWPVirtualPhone virtualPhone = computer as CObjectWPVirtualPhone;
                            if (virtualPhone.ParentLogic != null) //может и ладен, но не будем его выносить 
                                continue;
                            computer.Left = PointLeft;
                            computer.Top = rowTop;
                            htObjectWPDraw[computer] = true;
                            break;
                        default:
                            continue;
                    }

                    // счетчик координаты
                    pointXWithoutSipGate += (computerHasOnlyPhones ? roomItemHeight : roomHeight);

                    // максимальный дополнительный отступ
                    int pleft = (computerHasOnlyPhones ? roomItemCountX : roomWidth);

                    // The column keeps the widest item so far: 160 for a lone item and 230 for a
                    // computer with a phone. The next column starts that far to the right.
                    if (pointXWidth < pleft)
                    {
                        pointXWidth = pleft;
                    }

                    // упаковка далеких объектов
                    if (pointXWithoutSipGate + roomHeight / 2 > maxWidth)
                    {
                        // Wraps when the next slot's midpoint would pass maxWidth. Example: with
                        // maxWidth 475, a cursor reaching 440 wraps, since 440 + 40 > 475.
                        pointXWithoutError += pointXWidth;

                        pointXWithoutSipGate = pointXWithSipGate;
                        pointXWidth = 0;
                    }
                }
            }
            #endregion

            htPointDraw.Clear();

            #region шлюзы, подключенные к телефонам


            // Each gate with phones gets its own room. The gate sits at the top of a column, and
            // its phones fill columns below it and to the right.
            for (int tcpIndex = 0; tcpIndex < sipGateWithPhonesColl.Count; tcpIndex++)
            {
                var roomSipGate = sipGateWithPhonesColl[tcpIndex] as CObjectWPSipGate;
                if (!htObjectWPDraw.Contains(roomSipGate))
                {
                    //обнуляем координату 
                    if (pointXWidth != 0)
                    {
                        // Closes any partly filled column so each gate room starts in a fresh
                        // column.
                        pointXWithoutError += pointXWidth;
                        pointXWithoutSipGate = pointXWithSipGate;
                        pointXWidth = 0;
                    }

                    // Phones with a logic parent are drawn as computer-and-phone pairs. Phones
                    // without one are drawn alone after them.
                    ArrayList memberPhonesColl = new ArrayList();
                    ArrayList phonesWithError = new ArrayList();
                    //распределяем телефоны по спискам
                    for (int roomNumber = 0; roomNumber < roomSipGate.TCPColl.Count; roomNumber++)
                    {
                        IWPPhone settab = roomSipGate.TCPColl[roomNumber] as IWPPhone;

                        if (settab.ParentLogic != null)
                            memberPhonesColl.Add(settab); //телефоны с подчиненностью
                        else
                            phonesWithError.Add(settab);     //телефоны без подчиненности
                    }
                    //разделение комнат
                    if(tcpIndex > 0)
                        pointXWithoutError += 40;

                    // The gate goes at the column top. Rooms after the first are preceded by an
                    // extra 40 gap.
                    int sipGatePosX = pointXWithoutError + maxRoomCountX;
                    int sipGatePosY = pointXWithoutSipGate;

                    roomSipGate.Left = sipGatePosX;
                    roomSipGate.Top = sipGatePosY;
                    htObjectWPDraw[roomSipGate] = true;

                    // The room's phones start 100 below the column top, which leaves space for the
                    // gate. Wrapped columns inside the room restart at this Y, not at the column
                    // top.
                    int xXoffset = pointXWithSipGate + roomHeight + 20;
                    pointXWithoutSipGate = xXoffset;

                    int roomHeightLeft = 0;
                    int roomPointer = 0;
                    int columnLimit = 0;
                    int roomWidthDown = 0;

                    for (int phonesIndex = 0; phonesIndex < memberPhonesColl.Count; phonesIndex++)
                    {  //ПОДЧИНЕННЫЕ
                        var memberPhone = memberPhonesColl[phonesIndex] as CObjectWP;

                        var phone = memberPhone as IWPPhone;
                        var memberComputer = phone.ParentLogic;

                        int PointLeft = pointXWithoutError + maxRoomCountX;
                        int rowTop = pointXWithoutSipGate;

                        // The logic computer goes at the slot's left, and the phone to its right
                        // with a 36 gap, positioned as for servers.
                        memberComputer.Left = PointLeft;
                        memberComputer.Top = rowTop;
                        memberPhone.Left = PointLeft + memberComputer.Width + 36;
                        memberPhone.Top = rowTop + memberComputer.Height - 14;

                        // Tracks the room's bottom (30 below the lowest phone) and right edge (50
                        // past the rightmost phone). The line routing uses both to run lines
                        // around the room.
                        roomHeightLeft = Math.Max(roomHeightLeft, (memberPhone.Top + memberPhone.Height + 30));
                        roomWidthDown = Math.Max(roomWidthDown, (memberPhone.Left + memberPhone.Width + autoFlowRightMargin));
                        // A column counts once, on its first pair. roomPointer counts columns
                        // opened by pairs, and columnLimit counts every column, including those
                        // opened by lone phones below.
                        if (pointXWidth == 0)
                        {
                            ++roomPointer;
                            ++columnLimit;
                        }

                        // Any pair sets the column width to a full room width of 230.
                        pointXWidth = roomWidth;
                        //counter
                        pointXWithoutSipGate += roomHeight;

                        //Упаковка
                        if (pointXWithoutSipGate + roomHeight / 2 > maxWidth)
                        {
                            // Wrapping inside a room returns to the phone start Y (xXoffset), not
                            // to the general column top.
                            pointXWithoutError += pointXWidth;
                            pointXWithoutSipGate = xXoffset;
                            pointXWidth = 0;
                        }
                    }

                    //комнаты без подчиненности
                    for (int wrongPhonesIndex = 0; wrongPhonesIndex < phonesWithError.Count; wrongPhonesIndex++)
                    {
                        CObjectWP errorPhone = phonesWithError[wrongPhonesIndex] as CObjectWP;

                        // A lone phone opening a new column counts as a column, but not as a pair
                        // column for roomPointer.
                        if (pointXWidth == 0)
                        {
                            ++columnLimit;
                        }

                        pointXWidth = Math.Max(roomItemCountX, pointXWidth);

                        int PointLeft = pointXWithoutError + maxRoomCountX;
                        int rowTop = pointXWithoutSipGate;

                        // In a column that already has pairs (width 230), a lone phone is shifted
                        // right past the computer slot by StaticWP.m_SizeComputerX + 36, so it
                        // lines up with the pair phones. In a column of lone phones (width 160) it
                        // has no offset.
                        errorPhone.Left = PointLeft + ((pointXWidth == roomItemCountX) ? 0 : StaticWP.m_SizeComputerX + 36);
                        errorPhone.Top = rowTop;

                        pointXWithoutSipGate += roomItemHeight;

                        roomHeightLeft = Math.Max(roomHeightLeft, errorPhone.Top + errorPhone.Height + 30);
                        roomWidthDown = Math.Max(roomWidthDown, errorPhone.Left + errorPhone.Width + autoFlowRightMargin);

                        //упаковка
                        if (pointXWithoutSipGate + roomHeight / 2 > maxWidth)
                        {
                            pointXWithoutError += pointXWidth;
                            pointXWithoutSipGate = xXoffset;
                            pointXWidth = 0;
                        }
                    }

                    // Layout record for this gate. Entries are: pair count, lone count, phone
                    // start Y, room bottom, pair-column count, total column count and room right
                    // edge. The line routing reads indexes 3, 4 and 6.
                    htPointDraw[roomSipGate.Id] = new object[] { memberPhonesColl.Count, phonesWithError.Count, xXoffset, roomHeightLeft, roomPointer, columnLimit, roomWidthDown };

                    // The next room starts at this room's right edge, margin included, instead of
                    // stepping by column width.
                    pointXWithoutError = roomWidthDown; //следующая комната

                    // Resets the Y cursor and column width so the next gate's room starts at a
                    // column top.
                    if (pointXWidth != 0)
                    {
                        pointXWidth = 0;
                        pointXWithoutSipGate = pointXWithSipGate;
                    }
                }
            }

            // Gap of 100 between the last gate room and the remaining phones, plus the width of
            // any unfinished column.
            pointXWithoutError += 100;
            // не целый ряд
            if (pointXWidth != 0)
            {
                pointXWithoutError += pointXWidth;
                pointXWithoutSipGate = pointXWithSipGate;
                pointXWidth = 0;
            }

            #endregion

            #region Остальные телефоны
            // Last pass: everything in phonesColl still unplaced and not owned by a gate. Phones
            // with a logic parent are again left for their computer.
            for (index = 0; index < phonesColl.Count; index++)
            {//Компьютеры
                ObjectWP = phonesColl[index] as CObjectWP;

                if (!htObjectWPDraw.Contains(ObjectWP) && !htSipGateToPhonesColl.Contains(ObjectWP.Id)
                    && !(ObjectWP is CObjectWPSipGate))
                {
                    // This pass indents by 20 instead of 60, and the column width below is reduced
                    // to match.
                    int PointLeft = pointXWithoutError + spaceBetweenTextAndPicX;
                    int rowTop = pointXWithoutSipGate;

                    bool hasOnlyPhones = true;
                    bool isUnknownType = false;

                    switch (ObjectWP.Type)
                    {
                        case EObjectWPType.wptypeComputer:
                            ObjectWP.Left = PointLeft;
                            ObjectWP.Top = rowTop;
                            htObjectWPDraw[ObjectWP] = true;

                            if (ObjectWP.LogicColl.Count > 0)
                            {
                                CObjectWP logic = ObjectWP.LogicColl[0];
                                logic.Left = PointLeft + ObjectWP.Width + 36;
                                logic.Top = rowTop + ObjectWP.Height - 14;
                                htObjectWPDraw[logic] = true;

                                hasOnlyPhones = false;
                            }
                            break;
                        case EObjectWPType.wptypeAnalogPhone:
                            CObjectWPAnalogPhone analogPhone = ObjectWP as CObjectWPAnalogPhone;
                            if (analogPhone.ParentLogic != null) //может и ладен, но не будем его выносить 
                                continue;
                            ObjectWP.Left = PointLeft;
                            ObjectWP.Top = rowTop;
                            htObjectWPDraw[ObjectWP] = true;
                            break;
                        case EObjectWPType.wptypeUSBPhone:
                            CObjectWPUSBPhone usbPhone = ObjectWP as CObjectWPUSBPhone;
                            if (usbPhone.ParentLogic != null) //может и ладен, но не будем его выносить 
                                continue;
                            ObjectWP.Left = PointLeft;
                            ObjectWP.Top = rowTop;
                            htObjectWPDraw[ObjectWP] = true;
                            break;
                        case EObjectWPType.wptypeIpPhone:
                            CObjectWPIpPhone ipPhone = ObjectWP as CObjectWPIpPhone;
                            if (ipPhone.ParentLogic != null) //может и ладен, но не будем его выносить 
                                continue;
                            ObjectWP.Left = PointLeft;
                            ObjectWP.Top = rowTop;
                            htObjectWPDraw[ObjectWP] = true;
                            break;
                        case EObjectWPType.wptypeVirtualPhone:
                            CObjectWPVirtualPhone virtualPhone = ObjectWP as CObjectWPVirtualPhone;
                            if (virtualPhone.ParentLogic != null) //может и ладен, но не будем его выносить 
                                continue;
                            ObjectWP.Left = PointLeft;
                            ObjectWP.Top = rowTop;
                            htObjectWPDraw[ObjectWP] = true;
                            break;
                        default:
                            // Other types are not placed and do not move the cursor, but unlike
                            // the first pass they do not end the iteration early.
                            isUnknownType = true;
                            break;
                    }

                    if (!isUnknownType)
                    {
                        pointXWithoutSipGate += hasOnlyPhones ? roomItemHeight : roomHeight;

                        // Example: a lone item gives 160 - 60 + 20 = 120, and a pair gives 230 -
                        // 60 + 20 = 190.
                        int pleft = (hasOnlyPhones ? roomItemCountX : roomWidth) - maxRoomCountX + spaceBetweenTextAndPicX;

                        if (pointXWidth < pleft)
                            pointXWidth = pleft;

                        // Same wrap test as the earlier passes, back to the general column top.
                        if (pointXWithoutSipGate + roomHeight / 2 > maxWidth)
                        {
                            pointXWithoutError += pointXWidth;
                            pointXWithoutSipGate = pointXWithSipGate;
                            pointXWidth = 0;
                        }
                    }
                }
            }
            #endregion

            #region // отображение линий
            //Отрисовка связей
            for (int rwIndex = 0; rwIndex < m_LevelLineList.Count; rwIndex++)
            {
                // Every relation line is rebuilt from its endpoints' new positions, and earlier
                // points are discarded.
                CRelationLine WPObjRelation = m_LevelLineList[rwIndex] as CRelationLine;

                ERelationType ert = WPObjRelation.Type;
                CObjectWP rlt = WPObjRelation.Object1;
                CObjectWP rct = WPObjRelation.Object2;

                // Puts the endpoint with the lower Type value in rlt, so each branch below can
                // assume, for instance, that a server comes before a gate or phone.
                if (rlt.Type > rct.Type)
                {
                    CObjectWP temp = rlt;
                    rlt = rct;
                    rct = temp;
                }

                int leftTopRightDown = (int)ert - 7;

                //удаление 3
                if (leftTopRightDown == 3)
                    leftTopRightDown = 2;

                WPObjRelation.Points.Clear();

                //Оптимизация линий связей
                if (ert == ERelationType.rtypeLogic || ert == ERelationType.rtypeUSB)
                {
                    // These two relation types are drawn as a straight line between the two
                    // centres.
                    WPObjRelation.Points.Add(new Point(rlt.Left + rlt.Width / 2, rlt.Top + rlt.Height / 2));
                    WPObjRelation.Points.Add(new Point(rct.Left + rct.Width / 2, rct.Top + rct.Height / 2));
                }
                else
                {
                    WPObjRelation.Points.Add(new Point(rlt.Left + rlt.Width / 2, rlt.Top + rlt.Height / 2));

                    //сам добавляю пару точек
                    if (rlt.Type == EObjectWPType.wptypeServer &&
                        rct.Type == EObjectWPType.wptypeSipGate && (rct as CObjectWPSipGate).TCPColl.Count == 0)
                    {
                        // A server-to-unattached-gate line leaves the server, bends up and right
                        // past its top, then runs across to above the gate and down into it.
                        WPObjRelation.Points.Add(new Point(rlt.Left + rlt.Width / 2, rlt.Top + rlt.Height / 2 - 25 + leftTopRightDown * 5));
                        WPObjRelation.Points.Add(new Point(rlt.Left + rlt.Width / 2 + 40, rlt.Top + rlt.Height / 2 - 10 + leftTopRightDown * 5 - 40));
                        WPObjRelation.Points.Add(new Point(rlt.Left + rlt.Width / 2 + 40, rlt.Top - rlt.Height / 10 - 10 + leftTopRightDown * 5));
                        WPObjRelation.Points.Add(new Point(rct.Left + rct.Width / 2, rlt.Top - rlt.Height / 10 - 10 + leftTopRightDown * 5));
                        WPObjRelation.Points.Add(new Point(rct.Left + rct.Width / 2, rct.Top + rct.Height / 2 - 10 + leftTopRightDown * 5));
                    }
                    else
                    {
                        if (rlt.Type == EObjectWPType.wptypeServer)//сам добавляю пару точек
                        {
                            // A server route goes right to three server widths, drops to the
                            // shared channel at pointYWithErrors, then runs along it to 60 left of
                            // the target. The branches below may replace that last point.
                            WPObjRelation.Points.Add(new Point(rlt.Left + rlt.Width / 2, rlt.Top + rlt.Height / 2 - 10 + leftTopRightDown * 5));
                            WPObjRelation.Points.Add(new Point(rlt.Left + rlt.Width * 3 - leftTopRightDown * 5 - 20, rlt.Top + rlt.Height / 2 - 10 + leftTopRightDown * 5));

                            WPObjRelation.Points.Add(new Point(rlt.Left + rlt.Width * 3 - leftTopRightDown * 5 - 20, pointYWithErrors + leftTopRightDown * 5));
                            WPObjRelation.Points.Add(new Point(rct.Left - rotatedTxtRightMargin + leftTopRightDown* 5, pointYWithErrors + leftTopRightDown * 5));
                        }
                        else if (rlt.Type == EObjectWPType.wptypeComputer)
                        {
                            // A computer route goes left of the computer by 60, drops to the
                            // shared channel and runs to 60 left of the target.
                            WPObjRelation.Points.Add(new Point(rlt.Left + rlt.Width / 2, rlt.Top + rlt.Height / 2 - 6 + leftTopRightDown * 3));
                            WPObjRelation.Points.Add(new Point(rlt.Left - rotatedTxtRightMargin + leftTopRightDown * 5, rlt.Top + rct.Height / 2 - 6 + leftTopRightDown * 3));
                            WPObjRelation.Points.Add(new Point(rlt.Left - rotatedTxtRightMargin + leftTopRightDown*5, pointYWithErrors + leftTopRightDown * 5));
                            WPObjRelation.Points.Add(new Point(rct.Left - rotatedTxtRightMargin + leftTopRightDown * 5, pointYWithErrors + leftTopRightDown * 5));
                        }

                        // The target's logic parent decides the final leg. A server parent takes
                        // the vertical drop from the server row. Any other parent takes the detour
                        // that enters from above.
                        bool hasLoginRTC = false;
                        bool hasLANParent = false;

                        if (rct is IWPPhone && (rct as IWPPhone).ParentLogic != null)
                        {
                            if ((rct as IWPPhone).ParentLogic.Type == EObjectWPType.wptypeServer)
                            {
                                hasLANParent = true;
                            }
                            else
                            {
                                hasLoginRTC = true;
                            }
                        }

                        // A virtual phone owned by a gate is routed inside that gate's room. This
                        // branch assumes rlt is the gate, since its Id looks up the gate's
                        // htPointDraw record.
                        if (rct is CObjectWPVirtualPhone && ((rct as CObjectWPVirtualPhone).ParentVirtual is CObjectWPSipGate))
                        {
                            WPObjRelation.Points.Clear();

                            WPObjRelation.Points.Add(new Point(rlt.Left + rlt.Width / 2, rlt.Top + rlt.Height / 2));

                            // Reads the room bottom (index 3), pair-column count (index 4) and
                            // right edge (index 6) from the gate's layout record.
                            object[] tabitems = htPointDraw[rlt.Id] as object[];
                            int maxRoomHeight = (int)tabitems[3];
                            int maxRoomCount = (int)tabitems[4];
                            int maxRoomWidth = (int)tabitems[6];

                            // A room with at most one pair column is entered beside the phone.
                            // Otherwise the line runs along the room's right edge to its bottom
                            // and then back across under the room.
                            if (maxRoomCount <= 1)
                            {
                                WPObjRelation.Points.Add(new Point(rct.Left + rct.Width + autoFlowRightMargin, rlt.Top + rlt.Height / 2));
                            }
                            else
                            {
                                // Example: a room with right edge 900 and bottom 700 routes via
                                // (900, gateY), then (900, 700), then across to 50 right of the
                                // phone.
                                WPObjRelation.Points.Add(new Point(maxRoomWidth, rlt.Top + rlt.Height / 2));
                                WPObjRelation.Points.Add(new Point(maxRoomWidth, maxRoomHeight));
                                WPObjRelation.Points.Add(new Point(rct.Left + rct.Width + autoFlowRightMargin, maxRoomHeight));
                            }

                            WPObjRelation.Points.Add(new Point(rct.Left + rct.Width + autoFlowRightMargin, rct.Top + rct.Height / 2));
                            WPObjRelation.Points.Add(new Point(rct.Left + rct.Width / 2, rct.Top + rct.Height / 2));
                            WPObjRelation.Points.Add(new Point(rct.Left + rct.Width / 2, rct.Top + rct.Height / 2));
                        }
                        else
                        {
                            if (rct.Type == EObjectWPType.wptypeComputer)
                            {
                                var rctComputer = rct as CObjectWPComputer;
                                // A computer whose first logic child is a gate-owned virtual phone
                                // is reached past that gate. The last channel point is replaced by
                                // a drop left of the gate, to 30 below it, then across to the
                                // computer.
                                if ((rctComputer.LogicColl.Count > 0) && (rctComputer.LogicColl[0] is CObjectWPVirtualPhone) &&
                                    ((rctComputer.LogicColl[0] as CObjectWPVirtualPhone).ParentVirtual is CObjectWPSipGate))
                                {
                                    var virtPhone = ((rctComputer.LogicColl[0] as CObjectWPVirtualPhone).ParentVirtual as CObjectWPSipGate);

                                    // Only the last point is swapped, so the route's earlier
                                    // points up to the channel are kept.
                                    WPObjRelation.Points.RemoveAt(WPObjRelation.Points.Count - 1);
                                    WPObjRelation.Points.Add(new Point(virtPhone.Left - rotatedTxtRightMargin + leftTopRightDown * 5, pointYWithErrors + leftTopRightDown * 5));
                                    WPObjRelation.Points.Add(new Point(virtPhone.Left - rotatedTxtRightMargin + leftTopRightDown * 5, virtPhone.Top + virtPhone.Height + 30));
                                    WPObjRelation.Points.Add(new Point(rct.Left - rotatedTxtRightMargin + leftTopRightDown * 5, virtPhone.Top + virtPhone.Height + 30));
                                }
                            }

                            if (hasLoginRTC)
                            {
                                // A target with a non-server logic parent is reached by a detour
                                // 70 px further left: up to just above the target, then down into
                                // its centre.
                                WPObjRelation.Points.RemoveAt(WPObjRelation.Points.Count - 1);
                                WPObjRelation.Points.Add(new Point(rct.Left - rotatedTxtRightMargin + leftTopRightDown * 5 - 70, pointYWithErrors + leftTopRightDown * 5));
                                WPObjRelation.Points.Add(new Point(rct.Left - rotatedTxtRightMargin + leftTopRightDown * 5 - 70, rct.Top - rct.Height / 2 - 5));
                                WPObjRelation.Points.Add(new Point(rct.Left + rct.Width / 2, rct.Top - rct.Height / 2 - 5));
                                WPObjRelation.Points.Add(new Point(rct.Left + rct.Width / 2, rct.Top + rct.Height / 2));

                            }
                            else if (hasLANParent)
                            {
                                // Removing three points leaves the route's first two points, the
                                // start and the first point beside it, which line up with the
                                // server row on the server route. The line then drops straight
                                // down to the target.
                                WPObjRelation.Points.RemoveAt(WPObjRelation.Points.Count - 1);
                                WPObjRelation.Points.RemoveAt(WPObjRelation.Points.Count - 1);
                                WPObjRelation.Points.RemoveAt(WPObjRelation.Points.Count - 1);
                                WPObjRelation.Points.Add(new Point(rct.Left + rct.Width / 2, rlt.Top + rlt.Height / 2 - 10 + leftTopRightDown * 5));
                                WPObjRelation.Points.Add(new Point(rct.Left + rct.Width / 2, rct.Top + rct.Height / 2));
                            }
                            else
                            {
                                // Default ending: from the channel to the left of the target at
                                // its mid-height, then into its centre.
                                WPObjRelation.Points.Add(new Point(rct.Left - rotatedTxtRightMargin + leftTopRightDown * 5, rct.Top + rct.Height / 2 - 6 + leftTopRightDown * 3));
                                WPObjRelation.Points.Add(new Point(rct.Left + rct.Width / 2, rct.Top + rct.Height / 2 - 6 + leftTopRightDown * 3));
                                WPObjRelation.Points.Add(new Point(rct.Left + rct.Width / 2, rct.Top + rct.Height / 2));
                            }
                        }
                    }
                }
            }

            #endregion

            // Called only after every object has moved and every route has been rebuilt, with the
            // origin point and true.
            Locate(new Point(0, 0), true);
        }
    }
}
