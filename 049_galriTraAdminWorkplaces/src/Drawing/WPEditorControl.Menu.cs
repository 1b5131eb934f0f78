/*
 * Context-menu handlers for the workplace editor canvas. They add objects at the popup point,
 * align selected objects, ring-test an analog phone and rebuild the whole level layout. The
 * alignment handlers move objects and then reroute their relation lines through
 * UpdateLinesForSelectedObjects before redrawing. The rebuild handler sorts the level's objects
 * into per-type lists, drops objects of any other type, and places each group on a fixed grid. It
 * then rebuilds the point list of every line on the level from the new positions.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Xml.Serialization;
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces.Drawing
{
    public partial class WPEditorControl : UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
    {
        /// <summary>
        /// Creates an object of the given type at the point where the context menu was opened. The
        /// new object goes on the current level unless it is a server, and the host is then told
        /// that an object was created.
        /// </summary>
        private void miObjectAddFunc(EObjectWPType wptype)
        {
            // Clears the current selection first, so only the new object is affected by what
            // follows.
            this.UnselectObjects(false);

            // Tests bit 0x40000 of the modifier state, which is the Windows Forms Keys.Alt flag
            // despite the variable name; while that key is held the raw popup point is used
            // without adjustment.
            bool bShiftKey = ((int)Control.ModifierKeys & 0x40000) == 0x40000;

            // The popup coordinates are relative to the visible area, so the scroll offsets are
            // added to get document coordinates.
            Point pntMouseCoord = new Point(PopupMouseX + this.offsX, PopupMouseY + this.offsY);
            if(!bShiftKey)
            {
                // Without the modifier, the point is passed through GetPointArrangedCreating
                // before the object is created there.
                pntMouseCoord = GetPointArrangedCreating(pntMouseCoord);
            }

            CObjectWP NewObject = this.CreateNewObject(wptype, pntMouseCoord.X, pntMouseCoord.Y, 0, 0, true);
            if(NewObject.Type != EObjectWPType.wptypeServer)
            {
                // Servers are left without a level assignment; every other new object is put on
                // the level being edited.
                NewObject.Level = m_CurrentLevel;
            }

            // Notifies the containing control when it implements IWPEditorParent; otherwise the
            // notification goes to ObjectForm.
            if(Parent is IWPEditorParent)
            {
                ((IWPEditorParent)Parent).SetObjectCreated();
            }
            else
            {
                ObjectForm.SetObjectCreated();
            }
        }

        private void miProperties_Click(object sender, EventArgs e)
        {
            this.SetProperties();
        }

        /// <summary>
        /// Lines up the selected objects so that their vertical centres share one row. For example,
        /// tops 10 and 50 with heights 20 and 40 give centres 20 and 70; the mean is 45, so the new
        /// tops become 35 and 25.
        /// </summary>
        private void miArrangeHor_Click(object sender, EventArgs e)
        {
            // Despite its name, this first collects the sum of centre Y values and then holds
            // their integer mean.
            int MinY = 0;
            for(int i = 0; i < SelCount; i++)
            {
                CObjectWP wp = (CObjectWP)SelectedObjects[i];
                MinY += wp.Top + wp.Height / 2;
            }
            MinY /= SelCount;
            for(int i = 0; i < SelCount; i++)
            {
                CObjectWP wp = (CObjectWP)SelectedObjects[i];
                // Sets the top so that the object's centre lies on the mean; odd heights lose half
                // a pixel to integer division.
                wp.Top = MinY - wp.Height / 2;
            }
            // Connected lines are rerouted only after every object has moved, so each line is
            // built from final positions.
            UpdateLinesForSelectedObjects();
            RedrawWindowSelf();
        }

        /// <summary>
        /// Same as the horizontal alignment but on the X axis: selected objects are centred on the
        /// mean of their horizontal centres, and only Left changes.
        /// </summary>
        private void miArrangeVer_Click(object sender, EventArgs e)
        {
            int MinX = 0;
            for(int i = 0; i < SelCount; i++)
            {
                CObjectWP wp = (CObjectWP)SelectedObjects[i];
                MinX += wp.Left + wp.Width / 2;
            }
            MinX /= SelCount;
            for(int i = 0; i < SelCount; i++)
            {
                CObjectWP wp = (CObjectWP)SelectedObjects[i];
                wp.Left = MinX - wp.Width / 2;
            }
            UpdateLinesForSelectedObjects();
            RedrawWindowSelf();
        }

        /// <summary>
        /// Reroutes every relation line attached to any selected object. Lines are looked up per
        /// object in ObjectLineHash by Id and collected without duplicates, so a line joining two
        /// selected objects is moved once, not twice.
        /// </summary>
        private void UpdateLinesForSelectedObjects()
        {
            ArrayList LinesList = new ArrayList();

            for(int i = 0; i < SelCount; i++)
            {
                CObjectWP wp = (CObjectWP)SelectedObjects[i];
                // Objects with no entry in the hash have no lines and are skipped.
                if(ObjectLineHash.Contains(wp.Id))
                {
                    RelationLineItemCollection coll = (RelationLineItemCollection)ObjectLineHash[wp.Id];
                    for(int j = 0; j < coll.Count; j++)
                    {
                        CRelationLine line = coll[j];
                        if(!LinesList.Contains(line))
                        {
                            LinesList.Add(line);
                        }
                    }
                }
            }

            for(int i = 0; i < LinesList.Count; i++)
            {
                CRelationLine line = (CRelationLine)LinesList[i];
                MoveRelationLine(line);
            }
        }

        /// <summary>
        /// Runs a ring test on the first selected object. Only analog phones attached to an FXS
        /// take part; any other type returns silently.
        /// </summary>
        private void miTestRing_Click(object sender, EventArgs e)
        {
            // Reads SelectedObjects[0] without checking the selection size, so this handler
            // depends on at least one object being selected.
            CObjectWP wp = SelectedObjects[0] as CObjectWP;

            Guid lineID = Guid.Empty;
            lanvaria.HAL.ChannelFullAddress FA = new lanvaria.HAL.ChannelFullAddress();

            switch(wp.Type)
            {
                case EObjectWPType.wptypeAnalogPhone:
                    CObjectWPAnalogPhone AP = wp as CObjectWPAnalogPhone;
                    if(AP != null)
                    {
                        // A phone with no ParentFXS has no line to test, so the user gets a
                        // localized notice and the method stops before contacting the server.
                        if(AP.ParentFXS != null)
                        {
                            lineID = AP.IntLine.ID;
                            FA = AP.IntLine.AdminTest_ChFA;
                        }
                        else
                        {
                            string warntext = "Невозможно запустить тест для неподсоединенного к серверу аппарата";
                            // The literal is the fallback text when Lang.Get finds nothing under
                            // the prefixed key.
                            warntext = Lang.Get(m_LangPref + "notify.testnotlinked", warntext);
                            lanvariaMB.ShowInfo(warntext);
                            return;
                        }
                    }
                    break;

                default:
                    return;
            }

            // Asks the server to enter test mode for this line and channel address, passing 5; the
            // phone is rung only if that call reports OK.
            lanvaria.Objects.ETestModeResult EndRes = ClientStatic.CP.Admin_OfficeMap_TestMode_Start(lineID, FA, 5);
            if(EndRes == ETestModeResult.OK)
            {
                ClientStatic.CP.Admin_OfficeMap_TestMode_Ring(lineID, FA);
            }
            else
            {
                string warntext = "Невозможно запустить тестирование";
                warntext = Lang.Get(m_LangPref + "notify.testcannot", warntext);
                lanvariaMB.ShowInfo(warntext);
            }
        }

        /// <summary>
        /// Rebuilds the level layout from scratch. It groups objects by type, places gates and
        /// servers in top rows, and places the phone-like objects in a grid of columns below them.
        /// Finally it regenerates the route points of every relation line on the level.
        /// </summary>
        private void miRebuildUnits_Click(object sender, EventArgs e)
        {
            ArrayList alServers   = new ArrayList();
            ArrayList alComputers = new ArrayList();
            ArrayList alFXSs      = new ArrayList();
            ArrayList alUSBs      = new ArrayList();
            ArrayList alIPs       = new ArrayList();
            ArrayList alVirtual   = new ArrayList();
            ArrayList alGates     = new ArrayList();
            ArrayList alGatesOk   = new ArrayList();
            ArrayList alGatesNot  = new ArrayList();
            ArrayList alLineObj   = new ArrayList();

            int i;
            CObjectWP CurObj;

            #region  Sort and remove invalid
            // Objects are read from m_LevelObjectList; the same loop also deletes unsupported
            // types, so the index is stepped back after each removal.
            for(i = 0; i < m_LevelObjectList.Count; i++)
            {
                CurObj = m_LevelObjectList[i] as CObjectWP;

                switch(CurObj.Type)
                {
                    case EObjectWPType.wptypeServer:
                        alServers.Add(CurObj);
                        break;

                    case EObjectWPType.wptypeComputer:
                        alComputers.Add(CurObj);
                        alLineObj.Add(CurObj);
                        break;

                    case EObjectWPType.wptypeAnalogPhone:
                        alFXSs.Add(CurObj);
                        alLineObj.Add(CurObj);
                        break;

                    case EObjectWPType.wptypeUSBPhone:
                        alUSBs.Add(CurObj);
                        alLineObj.Add(CurObj);
                        break;

                    case EObjectWPType.wptypeIpPhone:
                        alIPs.Add(CurObj);
                        alLineObj.Add(CurObj);
                        break;

                    case EObjectWPType.wptypeVirtualPhone:
                        alVirtual.Add(CurObj);
                        alLineObj.Add(CurObj);
                        break;

                    case EObjectWPType.wptypeSipGate:
                        alGates.Add(CurObj);
                        // Gates are further split by whether their TCPColl is empty; all gates are
                        // still placed through alGates.
                        CObjectWPSipGate gateObj = CurObj as CObjectWPSipGate;
                        if(gateObj.TCPColl.Count == 0)
                            alGatesOk.Add(CurObj);
                        else
                            alGatesNot.Add(CurObj);
                        break;

                    default:
                        // An object of any type not listed above is removed from both the level
                        // list and the script's object list. The i-- makes the next object, which
                        // has shifted into slot i, get examined.
                        m_LevelObjectList.RemoveAt(i);
                        m_Script.ObjectList.Remove(CurObj);
                        i--;
                        break;
                }
            }
            #endregion
            #region  Sort
            // ArrayList.Sort uses the objects' own comparison, which decides their order within
            // each column group.
            alServers.Sort();
            alComputers.Sort();
            alFXSs.Sort();
            alUSBs.Sort();
            alIPs.Sort();
            alVirtual.Sort();
            alGates.Sort();
            alGatesOk.Sort();
            alGatesNot.Sort();
            #endregion
            #region  Arrange
            CObjectWP wp;
            for(i = 0; i < alLineObj.Count; i++)
            {
                wp = alLineObj[i] as CObjectWP;
                // Detaches every line-capable object from its room, since the new grid ignores
                // rooms.
                wp.ParentRoom = null;
            }
            int sizeC = alComputers.Count,
                sizeF = alFXSs.Count,
                sizeU = alUSBs.Count,
                sizeI = alIPs.Count;

            // Starts from the square root of the total count of computers, analog, USB and IP
            // phones; iCent is at least 1 so the division below cannot be by zero.
            int iCent = (int)Math.Sqrt(sizeC + sizeF + sizeU + sizeI);
            if(iCent == 0)
                iCent = 1;

            // iMaxC and iMaxY bound the search for the number of rows per column. With 10
            // computers and no other phones: iCent = 3, iMaxC = 10 / 3 + 1 = 4, iMaxY = 9, and
            // then iMaxC = (int)(4 * 1.4) + 1 = 6.
            int iMaxC = (sizeC + sizeF + sizeU + sizeI) / iCent + 1;
            int iMaxY = iMaxC * 2 + 1;
            iMaxC = (int)(iMaxC * 1.4f) + 1;
            int iMaxX = iMaxC;
            int sX = 0, sF = 0, sU = 0, sI = 0, sV = 0;
            int minRoom = Int32.MaxValue;
            int j;
            // Tries each row count j and keeps the one that gives the smallest columns × rows
            // area. Since 1.4x + 1 never exceeds 2x + 1, the range is never empty.
            for(j = iMaxC; j <= iMaxY; j++)
            {
                // Ceiling division that gives the columns needed per group. An empty group gives
                // (−1) / j = 0 in C#, so it still reserves one column. In the example, j = 6 gives
                // 2 + 1 + 1 + 1 + 1 = 6 columns and area 36, while j = 7 gives 42, so 6 rows win.
                sX = (sizeC - 1) / j + 1;
                sF = (sizeF - 1) / j + 1;
                sU = (sizeU - 1) / j + 1;
                sI = (sizeI - 1) / j + 1;
                sV = (alVirtual.Count - 1) / j + 1;
                int leftX = sX + sF + sU + sI + sV;
                int roomArea = leftX * j;
                if(roomArea < minRoom)
                {
                    minRoom = roomArea;
                    iMaxX = j;
                }
            }

            if(iMaxX == 0)
                iMaxX = 1;
            sX = (sizeC - 1) / iMaxX + 1;
            sF = (sizeF - 1) / iMaxX + 1;
            sU = (sizeU - 1) / iMaxX + 1;
            sI = (sizeI - 1) / iMaxX + 1;
            sV = (alVirtual.Count - 1) / iMaxX + 1;

            int startX = 0;
            // Column ranges follow in this order: computers, USB phones, analog (FXS) phones, IP
            // phones, then virtual phones. Each group starts where the previous one ends.
            int endX_Com = startX + sX;
            int endX_USB = endX_Com + sU;
            int endX_FXS = endX_USB + sF;
            int endX_IP = endX_FXS + sI;
            int endX_Virt = endX_IP + sV;

            int offY = 30;
            int offY_Comps = offY;
            int offY_PBX = 170;

            // When gates exist they take the top row, so the servers, the grid and the horizontal
            // line bus all shift 100 pixels down.
            if(alGates.Count > 0)
            {
                offY_Comps += 100;
                offY_PBX += 100;
            }

            #region  Arrange gates
            for(j = 0; j < alGates.Count; j++)
            {
                wp = alGates[j] as CObjectWP;
                wp.ParentRoom = null;
                // Gates are spaced 120 pixels apart starting at x = 70.
                int gateX = 70 + j * 120;

                wp.Left = gateX;
                wp.Top = offY;
            }
            #endregion
            #region  Arrange servers
            for(j = 0; j < alServers.Count; j++)
            {
                wp = alServers[j] as CObjectWP;
                wp.ParentRoom = null;

                // Servers sit 300 pixels apart on their own row, starting at x = 100.
                wp.Left = 100 + j * 300;
                wp.Top = offY_Comps;
            }
            #endregion
            #region  Arrange computers
            for(j = 0; j < alComputers.Count; j++)
            {
                wp = alComputers[j] as CObjectWP;
                // Objects fill each column top to bottom before moving right. Columns are 150
                // pixels wide from x = 100 and rows are 60 pixels tall from 180 below the server
                // row. With 6 rows, the computer at index 7 lands in column 1, row 1, at x = 250.
                int iPosRoom = startX + j / iMaxX;
                int iPosDeskX = 100 + iPosRoom * 150;
                int iPosDeskY = offY_Comps + 180 + (j % iMaxX) * 60;

                wp.Left = iPosDeskX;
                wp.Top = iPosDeskY;
            }
            #endregion
            #region  Arrange USBs
            for(j = 0; j < alUSBs.Count; j++)
            {
                wp = alUSBs[j] as CObjectWP;
                int iPosRoom = endX_Com + j / iMaxX;
                int iPosDeskX = 100 + iPosRoom * 150;
                int iPosDeskY = offY_Comps + 180 + (j % iMaxX) * 60;

                wp.Left = iPosDeskX;
                wp.Top = iPosDeskY;
            }
            #endregion
            #region  Arrange PBX-FXSs
            for(j = 0; j < alFXSs.Count; j++)
            {
                wp = alFXSs[j] as CObjectWP;
                int iPosRoom = endX_USB + j / iMaxX;
                int iPosDeskX = 100 + iPosRoom * 150;
                int iPosDeskY = offY_Comps + 180 + (j % iMaxX) * 60;

                wp.Left = iPosDeskX;
                wp.Top = iPosDeskY;
            }
            #endregion
            #region  Arrange PBX-IPs
            for(j = 0; j < alIPs.Count; j++)
            {
                wp = alIPs[j] as CObjectWP;
                int iPosRoom = endX_FXS + j / iMaxX;
                int iPosDeskX = 100 + iPosRoom * 150;
                int iPosDeskY = offY_Comps + 180 + (j % iMaxX) * 60;

                wp.Left = iPosDeskX;
                wp.Top = iPosDeskY;
            }
            #endregion
            #region  Arrange virtual
            for(j = 0; j < alVirtual.Count; j++)
            {
                wp = alVirtual[j] as CObjectWP;
                int iPosRoom = endX_IP + j / iMaxX;
                int iPosDeskX = 100 + iPosRoom * 150;
                int iPosDeskY = offY_Comps + 180 + (j % iMaxX) * 60;

                wp.Left = iPosDeskX;
                wp.Top = iPosDeskY;
            }
            #endregion
            #endregion
            #region  Arrange lines
            // Rebuilds each line's route using the new positions; the line's end objects and
            // relation type decide the shape.
            for(i = 0; i < m_LevelLineList.Count; i++)
            {
                CRelationLine line = m_LevelLineList[i] as CRelationLine;
                ERelationType reltype = line.Type;
                CObjectWP obj1 = line.Object1;
                CObjectWP obj2 = line.Object2;

                // Orders the two ends by type value so that obj1 is the end with the lower type,
                // which is the end the route starts from.
                if(obj1.Type > obj2.Type)
                {
                    CObjectWP temp = obj1;
                    obj1 = obj2;
                    obj2 = temp;
                }

                // typeMult is the relation type's distance from rt_SipLink_TCP, with 3 folded into
                // 2. Each step shifts the route by 3–5 pixels, so lines of different types between
                // the same objects run side by side instead of on top of each other.
                int typeMult = (int)reltype - (int)ERelationType.rt_SipLink_TCP;
                if(typeMult == 3)
                    typeMult = 2;

                line.Points.Clear();

                line.Points.Add(new Point(obj1.Left + obj1.Width / 2, obj1.Top + obj1.Height / 2));
                // A server–gate link leaves the server to its right, rises to just below the gate
                // and enters the gate from beneath.
                if(obj1.Type == EObjectWPType.wptypeServer
                && obj2.Type == EObjectWPType.wptypeSipGate)
                {
                    line.Points.Add(new Point(obj1.Left + obj1.Width / 2, obj1.Top + obj1.Height / 2 - 25 + typeMult * 5));
                    line.Points.Add(new Point(obj1.Left + obj1.Width / 2 + 40, obj1.Top + obj1.Height / 2 - 10 + typeMult * 5 - 40));
                    line.Points.Add(new Point(obj1.Left + obj1.Width / 2 + 40, obj2.Top + obj2.Height + 30 + typeMult * 5));
                    line.Points.Add(new Point(obj2.Left + obj2.Width / 2, obj2.Top + obj2.Height + 30 + typeMult * 5));
                    line.Points.Add(new Point(obj2.Left + obj2.Width / 2, obj2.Top + obj2.Height / 2 - 10 + typeMult * 5));
                }
                else
                {
                    // Server links run right from the server, down to the shared horizontal bus at
                    // offY_PBX, and along it to 60 pixels left of the target.
                    if(obj1.Type == EObjectWPType.wptypeServer)
                    {
                        line.Points.Add(new Point(obj1.Left + obj1.Width / 2, obj1.Top + obj1.Height / 2 - 10 + typeMult * 5));
                        line.Points.Add(new Point(obj1.Left + obj1.Width * 2 - typeMult * 5, obj1.Top + obj1.Height / 2 - 10 + typeMult * 5));
                        line.Points.Add(new Point(obj1.Left + obj1.Width * 2 - typeMult * 5, offY_PBX + typeMult * 5));
                        line.Points.Add(new Point(obj2.Left - 60 + typeMult * 5, offY_PBX + typeMult * 5));
                    }
                    else if(obj1.Type == EObjectWPType.wptypeComputer)
                    {
                        // Computer links step left of the computer, drop to the bus and run along
                        // it to the target's column.
                        line.Points.Add(new Point(obj1.Left + obj1.Width / 2, obj1.Top + obj1.Height / 2 - 6 + typeMult * 3));
                        line.Points.Add(new Point(obj1.Left - 60 + typeMult * 5, obj1.Top + obj2.Height / 2 - 6 + typeMult * 3));
                        line.Points.Add(new Point(obj1.Left - 60 + typeMult * 5, offY_PBX + typeMult * 5));
                        line.Points.Add(new Point(obj2.Left - 60 + typeMult * 5, offY_PBX + typeMult * 5));
                    }
                    else if(obj1.Type == EObjectWPType.wptypeSipGate)
                    {
                        // A gate link starting at a gate is routed around the first server
                        // position, computed from the fixed x = 100 and StaticWP.m_SizeServerX
                        // rather than from an actual server object. It then reaches the target
                        // itself, so continue skips the common ending below.
                        line.Points.Clear();
                        line.Points.Add(new Point(obj1.Left + obj1.Width / 2, obj1.Top + obj2.Height / 2));
                        line.Points.Add(new Point(obj1.Left + obj1.Width / 2 - typeMult * 5, obj1.Top + obj1.Height / 2 + typeMult * 5));
                        line.Points.Add(new Point(obj1.Left + obj1.Width / 2 - typeMult * 5, obj1.Top + obj1.Height + 30 + typeMult * 5));

                        line.Points.Add(new Point(100 + StaticWP.m_SizeServerX / 2 + 40 - typeMult * 5, obj1.Top + obj1.Height + 30 + typeMult * 5));
                        line.Points.Add(new Point(100 + StaticWP.m_SizeServerX / 2 + 40 - typeMult * 5, offY_Comps + StaticWP.m_SizeServerX / 2 - 10 + typeMult * 5));
                        line.Points.Add(new Point(100 + StaticWP.m_SizeServerX * 2 - typeMult * 5, offY_Comps + StaticWP.m_SizeServerX / 2 - 10 + typeMult * 5));
                        line.Points.Add(new Point(100 + StaticWP.m_SizeServerX * 2 - typeMult * 5, offY_PBX + typeMult * 5));

                        line.Points.Add(new Point(obj2.Left - 60 + typeMult * 5, offY_PBX + typeMult * 5));
                        line.Points.Add(new Point(obj2.Left - 60 + typeMult * 5, obj2.Top + obj2.Height / 2 - 6 + typeMult * 3));
                        line.Points.Add(new Point(obj2.Left + obj2.Width / 2, obj2.Top + obj2.Height / 2 - 6 + typeMult * 3));
                        line.Points.Add(new Point(obj2.Left + obj2.Width / 2, obj2.Top + obj2.Height / 2));
                        continue;
                    }
                    // The common ending for server and computer routes: descend 60 pixels left of
                    // obj2, then turn right into its centre.
                    line.Points.Add(new Point(obj2.Left - 60 + typeMult * 5, obj2.Top + obj2.Height / 2 - 6 + typeMult * 3));
                    line.Points.Add(new Point(obj2.Left + obj2.Width / 2, obj2.Top + obj2.Height / 2 - 6 + typeMult * 3));
                    line.Points.Add(new Point(obj2.Left + obj2.Width / 2, obj2.Top + obj2.Height / 2));
                }
            }
            #endregion

            // Called once, after all objects and lines have their new coordinates.
            this.Locate(new Point(0, 0), true);
        }
	}
}
