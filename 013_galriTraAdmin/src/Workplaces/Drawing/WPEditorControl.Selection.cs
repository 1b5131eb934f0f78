/*
 * Handles hit-testing, selection, dragging and link creation ("transfer") for the workplace
 * diagram editor, all in scrolled drawing coordinates, meaning the mouse position plus
 * offsX/offsY. Hit tests search m_LevelObjectList and m_LevelLineList from the end, and
 * SelectedObjects and SelectedLine hold the shared selection. Moving shifts the selected objects,
 * the rooms and objects they contain, and the points of attached lines by the mouse delta.
 * CheckTransfer narrows the selection to objects that can start the ActiveRelation and fills
 * RelationTypesAllowed with the target types. StartTransfer or StartLongTransfer copies the
 * selection into TransferingObjects and confines the cursor to the picture box, and StopTransfer
 * or AbortTransfer ends the transfer and releases the clip.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using galriTra.Controls;
using System.Xml.Serialization;

namespace galriTra.Admin.Workplaces.Drawing
{
	public partial class WPEditorControl : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
	{
		#region selection
		/// <summary>
		/// Resets the Selected and PrevSelected flags of each selected object, but PrevSelected is
		/// cleared only on objects whose Selected flag is still set. It then drops the selected
		/// line, empties the list and repaints if asked.
		/// </summary>
		private void UnselectObjects( bool redraw)
		{
			for (int i = 0; i < SelectedObjects.Count; i++)
			{
				CObjectWP obj = (CObjectWP)SelectedObjects[i];
				if (obj.Selected)
				{
					obj.Selected = false;
					obj.PrevSelected = false;
				}
			}
			SelectedLine = null;
			SelectedObjects.Clear();
			if (redraw) RedrawWindowSelf();
		}


    /// <summary>
    /// Moves (x, y) in place to the pos-th pixel of a square spiral around the start point.
    /// Positions 1..8 form the ring at distance 1, 9..24 the ring at distance 2, and 25 starts the
    /// ring at distance 3. Traced: pos 1 gives (x, y-1), pos 3 gives (x+1, y), pos 9 gives (x-1,
    /// y-2).
    /// </summary>
    private void GetNextCoords(int pos, ref int x, ref int y)
    {
      // rad becomes the largest odd number not above sqrt(pos): pos 4 gives floor 2, then 2+0-1 =
      // 1; pos 9 gives 3+1-1 = 3.
      int rad = (int) Math.Floor(Math.Sqrt(pos));
      rad = rad + (rad%2) - 1;
      // Each ring side has rad+1 cells. fask picks the side (0 top, 1 right, 2 bottom, 3 left) and
      // delta the step along it; for pos 10 with rad 3 this gives side 0, step 1.
      int fask = (pos - rad*rad)/(rad + 1);
      int delta = (pos - rad*rad)%(rad + 1);

      // -rad/2 divides the negated value and truncates toward zero, so rad 1 gives 0 and rad 3
      // gives -1. This sets where each side begins.
      switch (fask)
      {
        case 0:
          y = y - (rad/2 + 1);
          x = x + (-rad/2 + delta);
          break;
        case 1:
          x = x + (rad/2 + 1);
          y = y + (-rad/2 + delta);
          break;
        case 2:
          y = y + (rad/2 + 1);
          x = x - (-rad/2 + delta);
          break;
        case 3:
          x = x - (rad/2 + 1);
          y = y - (-rad/2 + delta);
          break;
      }

    }

		/// <summary>
		/// Finds what lies under the click at TempStartSelection. The search goes in this order:
		/// the selected line's end objects, the selected line itself, objects above the last room
		/// or region in the list, other lines, and finally rooms, regions and everything below
		/// them. OnObject is set on any hit, and InSelection only when the hit object is already
		/// selected.
		/// </summary>
		private object ClickedOnObject(ref bool InSelection, ref bool OnObject)
		{
			

			object res = null;
      if (SelectedLine != null)
      {
        bool badClick = false;
        // Checks 25 pixels spiralling around the click in the back buffer. If any of them has the
        // selected-object border colour, the click counts as touching a border, and the selected
        // line's end objects are then not returned.
        for (int pos = 1; pos <= 25; ++pos)
        {
          // Subtracting offsX/offsY turns drawing coordinates back into bitmap coordinates. x and
          // y are reset on each pass because GetNextCoords returns absolute positions, not
          // increments.
          int x = TempStartSelection.X + 1 - offsX;
          int y = TempStartSelection.Y + 1 - offsY;

          GetNextCoords(pos, ref x, ref y);

          // Spiral points outside the bitmap are skipped, since GetPixel would throw for them.
          if (x < 0 || y < 0 || x >= m_BackBmp.Width || y >= m_BackBmp.Height)
            continue;
          Color c = m_BackBmp.GetPixel(x, y);
          // Compares by ARGB value, because Color equality also compares names and would fail for
          // equal colours built in different ways.
          if (c.ToArgb() == c_SelectedObjectBorder.ToArgb())
            badClick = true;
        }
        // With no border under the click, a click inside either end object of the selected line
        // picks that object rather than the line.
        if (!badClick)
        {
          if( SelectedLine.Object1.InSelection(1, 1, TempStartSelection.X, TempStartSelection.Y) )
          {
            OnObject = true;
            res = SelectedLine.Object1;
            return res;
          }
          else if( SelectedLine.Object2.InSelection(1, 1, TempStartSelection.X, TempStartSelection.Y) )
          {
            OnObject = true;
            res = SelectedLine.Object2;
            return res;
          }
        }

        //членок SelectedLine.InSelection не пользуем, поскольку он отклоняет точки внутри линии

        if (SelectedLine.InSelectionPoint(1, 1, TempStartSelection.X, TempStartSelection.Y) >= 0)
        {
          OnObject = true;
          res = SelectedLine;
          return res;
        }
        else if (SelectedLine.InSelectionInterval(1, 1, TempStartSelection.X, TempStartSelection.Y) >= 0)
        {
          OnObject = true;
          res = SelectedLine;
          return res;
        }
      }

			// Stays -1 when no room or region on the searched levels is met. In that case the
			// final loop does not run.
			int region_pos = -1;
			// Walks backwards so that items later in the list are tested first.
			for (int i = m_LevelObjectList.Count - 1; i >= 0; i--)
			{
				CObjectWP obj = (CObjectWP)m_LevelObjectList[i];
				// Servers are hit-tested on every level, and all other objects only on
				// m_CurrentLevel.
				if( obj.Level != m_CurrentLevel && obj.Type != EObjectWPType.wptypeServer ) continue;

				// Stops at the first room or region, so rooms, regions and every object before
				// them in the list are tested only after the lines.
				if(obj.Type == EObjectWPType.wptypeRoom || obj.Type == EObjectWPType.wptypeRegion ) 
				{
          region_pos = i;
          break;
        }
				// The six-argument test uses the rectangle from TempStartSelection to
				// TempEndSelection.
				if(obj.InSelection(1, 1, TempStartSelection.X, TempStartSelection.Y, TempEndSelection.X, TempEndSelection.Y))
				{
					if (obj.Selected)
					{
						InSelection = true;
						OnObject = true;
					}
					
					OnObject = true;
					res = obj;
					break;
				}
			}

			if( res != null) return res;

			// Lines are not hit-tested while either kind of transfer is running.
			if (!m_IsTransferLeft && !m_IsLongTransfer)
			{
			
				for (int i = m_LevelLineList.Count - 1; i >= 0; i--)
				{
					CRelationLine line = (CRelationLine)m_LevelLineList[i];

					if (line.InSelectionPoint(1, 1, TempStartSelection.X, TempStartSelection.Y) >= 0)
					{
						OnObject = true;
						res = line;
						break;
					}
					else if (line.InSelectionInterval(1, 1, TempStartSelection.X, TempStartSelection.Y) >= 0)
					{
						OnObject = true;
						res = line;
						break;
					}

				}
			}

			if( res != null) return res;

			// With region_pos still -1 this loop does not run. The level filter matches the first loop.
			for (int i = region_pos; i >= 0; i--)
			{
				CObjectWP obj = (CObjectWP)m_LevelObjectList[i];
				if( obj.Level != m_CurrentLevel && obj.Type != EObjectWPType.wptypeServer ) continue;

				if(obj.InSelection(1, 1, TempStartSelection.X, TempStartSelection.Y, TempEndSelection.X, TempEndSelection.Y))
				{
					if(obj.Selected)
					{
						InSelection = true;
						OnObject = true;
					}
					
					OnObject = true;
					res = obj;
					break;
				}
			}

			return res;
		}
		

		/// <summary>
		/// Returns the last object in m_LevelObjectList that contains EndSelection, on any level,
		/// with the same OnObject/InSelection flag rules as ClickedOnObject.
		/// </summary>
		private CObjectWP OverObject(ref bool InSelection, ref bool OnObject)
		{
			CObjectWP res = null;
			for (int i = m_LevelObjectList.Count - 1; i >= 0; i--)
			{
				CObjectWP obj = (CObjectWP)m_LevelObjectList[i];
				if(obj.InSelection(1, 1, EndSelection.X, EndSelection.Y))
				{
					if(obj.Selected)
					{
						InSelection = true;
						OnObject = true;

					}
					OnObject = true;
					res = obj;
					break;
				}
			}
			return res;
		}

		/// <summary>
		/// Finds the line under EndSelection that a new link of the given type may attach to. Logic
		/// and USB lines are never targets. General searches all other lines, and any other type
		/// only lines of that type.
		/// </summary>
		private CRelationLine OverLine( ERelationType type )
		{
			CRelationLine res = null;

			if( type == ERelationType.rtypeLogic || type == ERelationType.rtypeUSB )
				return null;

			for (int i = m_LevelLineList.Count - 1; i >= 0; i--)
			{


				CRelationLine line = (CRelationLine)m_LevelLineList[i];
				// With a specific type, only lines of the same type are considered.
				if( type != ERelationType.rtypeGeneral && line.Type != type )
					continue;
				if (line.Type == ERelationType.rtypeLogic || line.Type == ERelationType.rtypeUSB)
					continue;
				
				if( type == ERelationType.rtypeGeneral )
				{
					// General mode needs at least one object in TransferingObjects. The first one
					// is checked against the line end whose Type enum value is lower, for example
					// a server if its value is below the computer's.
					CObjectWP obj1 = TransferingObjects[0] as CObjectWP;
					CObjectWP obj2 = line.Object1.Type <= line.Object2.Type ? line.Object1 : line.Object2;
					CObjectWP obj3 = line.Object1.Type <= line.Object2.Type ? line.Object2 : line.Object1;

					int transfer_index = GetRelationIndex( obj2, obj1 );
					int old_index = GetRelationIndex( obj2, obj3 );

					// An index of 0 or below means the dragged object has no relation with that
					// end, so the line is skipped.
					if( transfer_index <= 0 ) continue;

					// If the dragged object would link with a different relation index than the
					// existing line, the line qualifies only when both indices map to TCP.
					if( old_index != transfer_index )
					{
						ERelationType old_type = GetRelationType( old_index, true );
						ERelationType transfer_type = GetRelationType( transfer_index, true );
						if( ( old_type != transfer_type ) || ( old_type != ERelationType.rtypeTCP ) )
							continue;
					}
				}

        // A hit on a vertex is tried before a hit on a segment, and the first line that matches,
        // from the end of the list, is returned.
        if (line.InSelectionPoint(1, 1, EndSelection.X, EndSelection.Y) >= 0)
          return line;
        if (line.InSelectionInterval(1, 1, EndSelection.X, EndSelection.Y) >= 0)
          return line;
			}
			return res;	
		}

		/// <summary>
		/// True when EndSelection lies on the selected line (vertex or segment) or inside any
		/// selected object.
		/// </summary>
		private bool ClickedOnSelection()
		{
			bool res = false;
      if (SelectedLine != null && 
         (SelectedLine.InSelectionPoint(1, 1, EndSelection.X, EndSelection.Y) >= 0 ||
          SelectedLine.InSelectionInterval(1, 1, EndSelection.X, EndSelection.Y) >= 0))
          res = true;

			for (int i = SelectedObjects.Count - 1; i >= 0; i--)
			{
				CObjectWP obj = (CObjectWP)SelectedObjects[i];
				if(obj.InSelection(1, 1, EndSelection.X, EndSelection.Y))
				{
					res = true;
					break;
				}
			}
			return res;
		}

		/// <summary>
		/// Sets all four selection points to the mouse position shifted by the scroll offset, then
		/// lets SelectObjects do a point selection. The result is null when nothing is hit or the
		/// hit is not an object.
		/// </summary>
		private CObjectWP MouseSingleSelection(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			CObjectWP res = null;
			StartSelection.X = EndSelection.X = TempStartSelection.X = TempEndSelection.X = e.X + offsX; 
			StartSelection.Y = EndSelection.Y = TempStartSelection.Y = TempEndSelection.Y = e.Y + offsY;
			res = SelectObjects() as CObjectWP;
			return res;
		}

		/// <summary>
		/// Same as the mouse overload, but X and Y must already be in drawing coordinates, since no
		/// offset is added.
		/// </summary>
		private void MouseSingleSelection(object sender, int X, int Y)
		{
			StartSelection.X = EndSelection.X = TempStartSelection.X = TempEndSelection.X = X; 
			StartSelection.Y = EndSelection.Y = TempStartSelection.Y = TempEndSelection.Y = Y;
			SelectObjects();
		}
		#endregion

    #region new line mode stuff

    /// <summary>
    /// Euclidean distance cut to an int: (0,0) to (3,4) gives 5, and to (1,1) gives 1 (1.414
    /// truncated).
    /// </summary>
    private int GetPointDistance(Point pt1, Point pt2)
    {
      return (int)Math.Sqrt((pt1.X - pt2.X) * (pt1.X - pt2.X) + (pt1.Y - pt2.Y) * (pt1.Y - pt2.Y));
    }

    /// <summary>
    /// Tries to snap pt onto a line vertex within m_AttachDepth, testing lines in list order and
    /// returning at the first accepted match. If no line accepts, pt is returned with whatever
    /// value the AttachToPoint calls left in it.
    /// </summary>
    private Point SearchForNearestLinePoint(Point pt, ERelationType type)
    {
      for (int i = 0; i < m_LevelLineList.Count; i++)
      {
        CRelationLine line = m_LevelLineList[i] as CRelationLine;
        // A specific type accepts any line of that type that pt attaches to.
        if (type != ERelationType.rtypeGeneral)
        {
          if (line.Type == type)
          {
            if( line.AttachToPoint( ref pt, m_AttachDepth ) )
              return pt;
          }
        }
        else
        {
          // In General mode a snap is kept only when the first dragged object has a relation with
          // the line's lower-typed end and that relation maps to the line's own type. Otherwise
          // the search goes on.
          if (line.AttachToPoint(ref pt, m_AttachDepth))
          {
            CObjectWP obj1 = TransferingObjects[0] as CObjectWP;
            CObjectWP obj2 = line.Object1.Type <= line.Object2.Type ? line.Object1 : line.Object2;
            int transfer_index = GetRelationIndex(obj2, obj1);
            if (transfer_index > 0)
              if ((GetRelationType(transfer_index, true) == line.Type) ||
                 (GetRelationType(transfer_index, true) == line.Type ))
                return pt;
          }
        }
      }
      return pt;
    }
    #endregion

    #region moving selected objects

		/// <summary>
		/// Called during a drag and at its end. The first call confines the cursor to the picture
		/// box. Intermediate calls only draw the moving frame. The final call applies the offset
		/// TempStartSelection minus m_MovingMouseStartPoint to the objects and their lines.
		/// </summary>
		private void MoveSelectedObjects(bool final)
		{
			if(!m_WasMoved)
			{
				Cursor.Clip = this.pBox.RectangleToScreen(this.pBox.ClientRectangle);
				m_WasMoved = true;
				SmartInvalidate();
			}
			// The copy lets contained objects be added for moving without changing
			// SelectedObjects.
			if (final)
			{
				ArrayList SelObjsTmp = new ArrayList();

				// сначала создаем список тех объектов, которые будут перемещаться

				for (int i = 0; i < SelectedObjects.Count; i++)
					SelObjsTmp.Add(SelectedObjects[i]);

				// Regions are expanded first, so the rooms they add are themselves expanded by the
				// next loop, which reads the grown list. The Contains checks stop an object from
				// being shifted twice.
				for (int i = 0; i < SelObjsTmp.Count; i++)
				{
					CObjectWP so = (CObjectWP)SelObjsTmp[i];
					if (so.Type == EObjectWPType.wptypeRegion)
					{
						// passing child objects
						CObjectWPRegion reg = (CObjectWPRegion)so;
						for (int ii = 0; ii < reg.RoomColl.Count; ++ii)
							if (!SelObjsTmp.Contains(reg.RoomColl[ii]))
								SelObjsTmp.Add(reg.RoomColl[ii]);
					}
				}

				for (int i = 0; i < SelObjsTmp.Count; i++)
				{
					CObjectWP so = (CObjectWP)SelObjsTmp[i];
					if (so.Type == EObjectWPType.wptypeRoom)
					{
						// passing child objects
						CObjectWPRoom rom = (CObjectWPRoom)so;
						for (int ii = 0; ii < rom.ObjectColl.Count; ++ii)
							if (!SelObjsTmp.Contains(rom.ObjectColl[ii]))
								SelObjsTmp.Add(rom.ObjectColl[ii]);
					}
				}


				// потом перемещаем их и корректируем линии
				int pix1 = TempStartSelection.X - m_MovingMouseStartPoint.X;
				int pix2 = TempStartSelection.Y - m_MovingMouseStartPoint.Y;
				

				// Every collected object, whether selected or contained, moves by the same pixel
				// delta.
				for (int i = 0; i < SelObjsTmp.Count; i++)
				{

					CObjectWP obj = (CObjectWP)SelObjsTmp[i];

					obj.Left += pix1;
          obj.Top  += pix2;

          // Snaps to a 10-pixel grid using Math.Round's default round-half-to-even: 47 becomes 50,
          // 45 becomes 40, and 55 becomes 60.
          if (ArrangeIcons)
          {
            obj.Left = (int)(Math.Round(obj.Left / 10.0f, 0)) * 10;
            obj.Top = (int)(Math.Round(obj.Top / 10.0f, 0)) * 10;
          }



					// корректирование линий объекта				

					if ( ObjectLineHash.Contains( obj.Id ) )
					{
						// ObjectLineHash maps an object Id to the lines attached to it, so only
						// the lines of moved objects are visited.
						RelationLineItemCollection lines = ObjectLineHash[ obj.Id ] as RelationLineItemCollection;
						for( int j = 0; j < lines.Count; j++ )
						{
							CRelationLine line = lines[j];
							// When both ends move, the whole polyline is shifted, but only while
							// processing Object1, so the line is not moved twice.
							if( SelObjsTmp.Contains( line.Object1 ) && SelObjsTmp.Contains( line.Object2 ) )
							{
								if( line.Object1 == obj )
								{
									for (int iii = 0; iii < line.Points.Count; iii++)
									{
										// Point is a struct, so the changed copy has to be stored
										// back into the list.
										System.Drawing.Point p = (System.Drawing.Point)line.Points[iii];
										p.X += pix1;
										p.Y += pix2;
										line.Points[iii] = p;
									}
								}
							}
							else if( line.GraphicType == EGraphicType.gtUserDefine )
							{
								// A user-drawn line with one moving end has only that end's vertex
								// shifted: the first point for Object1 and the last point
								// otherwise. Its inner bends stay in place.
								if( line.Object1 == obj )
								{
									System.Drawing.Point start = ( System.Drawing.Point ) line.Points[0];
									start.X += pix1;
									start.Y += pix2;
									line.Points[0] = start;
								}
								else
								{
									System.Drawing.Point finish = ( System.Drawing.Point ) line.Points[line.Points.Count - 1];
									finish.X += pix1;
									finish.Y += pix2;
									line.Points[line.Points.Count - 1] = finish;
								}
							}
						}
					}
				}
				return;
			}
			else
			{
				// The frame is drawn once per drag, and later calls only invalidate.
				if(!m_MovingFrameDrawn)
				{
					DrawMovingFrame();
				}
				SmartInvalidate();
			}
		}

		/// <summary>
		/// Scrolls one SmallChange step in the direction of each non-zero sign; the size of x or y
		/// does not matter. The Scroll handlers are called by hand because setting Value does not
		/// raise the Scroll event.
		/// </summary>
		private void MoveImage(int x, int y)
		{
			System.Windows.Forms.ScrollEventArgs ee;
			if(x != 0)
			{
				if(x>0)
					ScrollH.Value += ScrollH.SmallChange;
				else
					ScrollH.Value -= ScrollH.SmallChange;

				ee = new ScrollEventArgs(ScrollEventType.SmallIncrement, ScrollH.Value);
				ScrollH_Scroll(this, ee);
			}
			if(y != 0)
			{
				if(y>0)
					ScrollV.Value += ScrollV.SmallChange;
				else
					ScrollV.Value -= ScrollV.SmallChange;
				ee = new ScrollEventArgs(ScrollEventType.SmallIncrement, ScrollV.Value);
				ScrollV_Scroll(this, ee);
			}
		}
		#endregion

		#region transfer mode

		/// <summary>
		/// Wraps a single type for the array form; the enum value is boxed into object[].
		/// </summary>
		private void ClearSelectionLeaveOnly(EObjectWPType type, int count)
		{
			object[] types = { type };
			ClearSelectionLeaveOnly(types, count);
		}

		private void ClearSelectionLeaveOnly(EObjectWPType type1, EObjectWPType type2, int count)
		{
			object[] types = { type1, type2 };
			ClearSelectionLeaveOnly(types, count);
		}

		private void ClearSelectionLeaveOnly(EObjectWPType type1, EObjectWPType type2, EObjectWPType type3, int count)
		{
			object[] types = { type1, type2, type3 };
			ClearSelectionLeaveOnly(types, count);
		}

		/// <summary>
		/// Keeps at most count selected objects whose type is in types, namely the last matching
		/// ones in SelectedObjects. It deselects and removes all others and repaints only if
		/// something was removed.
		/// </summary>
		private void ClearSelectionLeaveOnly(object[] types, int count)
		{
			int comp_count = 0;
			bool Modified = false;

			// Walking backwards keeps RemoveAt from shifting indices that have not been visited
			// yet. For [Server A, Computer B, Server C] with Server and count 1, C is kept and B
			// and A are removed.
			for (int i = SelectedObjects.Count - 1; i >= 0; i--)
			{
				CObjectWP obj = SelectedObjects[i] as CObjectWP;
				// Once the quota is full, every earlier entry is removed whatever its type.
				if (comp_count >= count)
				{
					obj.Selected = false;
					obj.PrevSelected = false;
					SelectedObjects.RemoveAt(i);
					Modified = true;
					continue;
				}

				bool cond = false;
				for (int j = 0; j < types.Length; j++)
				{
					EObjectWPType type = (EObjectWPType)types[j];
					if (obj.Type == type)
					{
						cond = true;
						break;
					}
				}

				if (!cond)
				{
					obj.Selected = false;
					obj.PrevSelected = false;
					SelectedObjects.RemoveAt(i);
					Modified = true;
					continue;
				}
				comp_count++;
			}

			if (Modified) RedrawWindowSelf();
		}

		/// <summary>
		/// Counts the selected objects by type, then, for ActiveRelation, keeps the group that may
		/// start such a link and lists the types it may connect to. Earlier branches win. It
		/// returns false, leaving the selection unchanged, when nothing fits or the relation type
		/// is not handled.
		/// </summary>
		private bool CheckTransfer()
		{
			int server_count = 0;
			int comp_count = 0;
			int analog_count = 0;
			int usb_count = 0;
			int ip_count = 0;
			int sip_count = 0;
			int vir_count = 0;
			// Counts are taken before any trimming, so later branch tests use the original
			// selection.
			for (int i = 0; i < SelectedObjects.Count; i++)
			{
				CObjectWP obj = SelectedObjects[i] as CObjectWP;
				switch (obj.Type)
				{
					case EObjectWPType.wptypeServer:
						server_count++;
						break;
					case EObjectWPType.wptypeComputer:
						comp_count++;
						break;
					case EObjectWPType.wptypeAnalogPhone:
						analog_count++;
						break;
					case EObjectWPType.wptypeUSBPhone:
						usb_count++;
						break;
					case EObjectWPType.wptypeIpPhone:
						ip_count++;
						break;
					case EObjectWPType.wptypeVirtualPhone:
						vir_count++;
						break;
					case EObjectWPType.wptypeSipGate:
						sip_count++;
						break;
				}
			}
			// A limit of 1000 in the branches below keeps up to 1000 matching objects, while a
			// limit of 1 keeps a single starting object.
			switch (ActiveRelation)
			{
				case ERelationType.rtypeGeneral:
					// In General mode a selected server beats everything: only one server stays,
					// and it may link to any client or phone type.
					if (server_count > 0)
					{
						ClearSelectionLeaveOnly(EObjectWPType.wptypeServer, 1);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeComputer);
						RelationTypesAllowed.Add(EObjectWPType.wptypeSipGate);
						RelationTypesAllowed.Add(EObjectWPType.wptypeIpPhone);
						RelationTypesAllowed.Add(EObjectWPType.wptypeAnalogPhone);
						RelationTypesAllowed.Add(EObjectWPType.wptypeUSBPhone);
						RelationTypesAllowed.Add(EObjectWPType.wptypeVirtualPhone);
						return true;
					}
					else if (comp_count > 0 && (analog_count + ip_count + vir_count > 0))
					{
						// Example: two computers and one analog phone reach this branch, computers
						// and analog, IP and virtual phones are kept, and only Server is allowed
						// as target. USB phones are not in this keep list.
						object[] types = { EObjectWPType.wptypeComputer, EObjectWPType.wptypeAnalogPhone, EObjectWPType.wptypeIpPhone, EObjectWPType.wptypeVirtualPhone };
						ClearSelectionLeaveOnly(types, 1000);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeServer);
						return true;
					}
					else if (comp_count > 0)
					{
						object[] types = { EObjectWPType.wptypeComputer };
						ClearSelectionLeaveOnly(types, 1000);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeServer);
						RelationTypesAllowed.Add(EObjectWPType.wptypeIpPhone);
						RelationTypesAllowed.Add(EObjectWPType.wptypeAnalogPhone);
						RelationTypesAllowed.Add(EObjectWPType.wptypeUSBPhone);
						RelationTypesAllowed.Add(EObjectWPType.wptypeVirtualPhone);
						return true;
					}
					else if (sip_count > 0)
					{
						object[] types = { EObjectWPType.wptypeSipGate };
						ClearSelectionLeaveOnly(types, 1000);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeServer);
						RelationTypesAllowed.Add(EObjectWPType.wptypeVirtualPhone);
						return true;
					}
					else if (analog_count + ip_count + usb_count > 0 && vir_count == 0)
					{
						// Only reached when virtual phones are absent. Once any virtual phone is
						// selected, the next branch applies and also allows SipGate targets.
						object[] types = { EObjectWPType.wptypeAnalogPhone, EObjectWPType.wptypeUSBPhone, EObjectWPType.wptypeIpPhone };
						ClearSelectionLeaveOnly(types, 1000);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeServer);
						RelationTypesAllowed.Add(EObjectWPType.wptypeComputer);
						return true;
					}
					else if (vir_count + analog_count + ip_count + usb_count > 0)
					{
						object[] types = { EObjectWPType.wptypeAnalogPhone, EObjectWPType.wptypeUSBPhone, EObjectWPType.wptypeIpPhone, EObjectWPType.wptypeVirtualPhone };
						ClearSelectionLeaveOnly(types, 1000);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeSipGate);
						RelationTypesAllowed.Add(EObjectWPType.wptypeServer);
						RelationTypesAllowed.Add(EObjectWPType.wptypeComputer);
						return true;
					}
					else
						return false;
				
				// For TCP, IP phones alone or SIP gates alone each get their own target lists. Any
				// mix involving computers can target only Server, and a lone server group can
				// target computers, IP phones and SIP gates.
				case ERelationType.rtypeTCP:
					if (ip_count > 0 && comp_count == 0 && sip_count == 0)
					{
						object[] types = { EObjectWPType.wptypeIpPhone };
						ClearSelectionLeaveOnly(types, 1000);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeServer);
						RelationTypesAllowed.Add(EObjectWPType.wptypeSipGate);
						return true;
					}
					else if (sip_count > 0 && comp_count == 0 && ip_count == 0)
					{
						object[] types = { EObjectWPType.wptypeSipGate };
						ClearSelectionLeaveOnly(types, 1000);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeServer);
						RelationTypesAllowed.Add(EObjectWPType.wptypeIpPhone);
						return true;
					}
					else if (ip_count > 0 || comp_count > 0 || sip_count > 0)
					{
						object[] types = { EObjectWPType.wptypeComputer, EObjectWPType.wptypeIpPhone, EObjectWPType.wptypeSipGate };
						ClearSelectionLeaveOnly(types, 1000);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeServer);
						return true;
					}
					else if (server_count > 0)
					{
						ClearSelectionLeaveOnly(EObjectWPType.wptypeServer, 1);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeComputer);
						RelationTypesAllowed.Add(EObjectWPType.wptypeIpPhone);
						RelationTypesAllowed.Add(EObjectWPType.wptypeSipGate);
						return true;
					}
					else
						return false;

				// FXS links analog phones to a server. Many phones may start, but only one server.
				case ERelationType.rtypeFXS:
					if (analog_count > 0)
					{
						ClearSelectionLeaveOnly(EObjectWPType.wptypeAnalogPhone, 1000);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeServer);
						return true;
					}
					else if (server_count > 0)
					{
						ClearSelectionLeaveOnly(EObjectWPType.wptypeServer, 1);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeAnalogPhone);
						return true;
					}
					else
						return false;

				// Logic keeps all selected phones, but only one computer or one server as the
				// starting end.
				case ERelationType.rtypeLogic:
					if (analog_count > 0 || ip_count > 0 || usb_count > 0)
					{
						object[] types = { EObjectWPType.wptypeAnalogPhone, EObjectWPType.wptypeIpPhone, EObjectWPType.wptypeUSBPhone };
						ClearSelectionLeaveOnly(types, 1000);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeServer);
						RelationTypesAllowed.Add(EObjectWPType.wptypeComputer);
						return true;
					}
					else if (comp_count > 0)
					{
						object[] types = { EObjectWPType.wptypeComputer };
						ClearSelectionLeaveOnly(types, 1);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeAnalogPhone);
						RelationTypesAllowed.Add(EObjectWPType.wptypeIpPhone);
						RelationTypesAllowed.Add(EObjectWPType.wptypeUSBPhone);
						return true;
					}
					else if (server_count > 0)
					{
						object[] types = { EObjectWPType.wptypeServer };
						ClearSelectionLeaveOnly(types, 1);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeAnalogPhone);
						RelationTypesAllowed.Add(EObjectWPType.wptypeIpPhone);
						RelationTypesAllowed.Add(EObjectWPType.wptypeUSBPhone);
						return true;
					}
					else
						return false;

				// USB and Virtual keep a single starting object in every branch.
				case ERelationType.rtypeUSB:
					if (usb_count > 0)
					{
						object[] types = { EObjectWPType.wptypeUSBPhone };
						ClearSelectionLeaveOnly(types, 1);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeServer);
						RelationTypesAllowed.Add(EObjectWPType.wptypeComputer);
						return true;
					}
					else if (comp_count > 0)
					{
						object[] types = { EObjectWPType.wptypeComputer };
						ClearSelectionLeaveOnly(types, 1);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeUSBPhone);
						return true;
					}
					else if (server_count > 0)
					{
						object[] types = { EObjectWPType.wptypeServer };
						ClearSelectionLeaveOnly(types, 1);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeUSBPhone);
						return true;
					}
					else
						return false;

				case ERelationType.rtypeVirtual:
					if (vir_count > 0)
					{
						object[] types = { EObjectWPType.wptypeVirtualPhone };
						ClearSelectionLeaveOnly(types, 1);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeServer);
						RelationTypesAllowed.Add(EObjectWPType.wptypeSipGate);
						return true;
					}
					else if (server_count > 0)
					{
						object[] types = { EObjectWPType.wptypeServer };
						ClearSelectionLeaveOnly(types, 1);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeVirtualPhone);
						return true;
					}
					else if (sip_count > 0)
					{
						object[] types = { EObjectWPType.wptypeSipGate };
						ClearSelectionLeaveOnly(types, 1);
						RelationTypesAllowed.Clear();
						RelationTypesAllowed.Add(EObjectWPType.wptypeVirtualPhone);
						return true;
					}
					else
						return false;

				// Any other relation type starts no transfer.
				default:
					return false;
			}
		}

		/// <summary>
		/// A left-button transfer sets m_IsTransferLeft and resets the result colour. In both cases
		/// the selection is copied into TransferingObjects, so later selection changes do not
		/// affect the objects being linked.
		/// </summary>
		private void StartTransfer(bool leftbtn, int StartX, int StartY)
		{
			if (leftbtn)
			{
				m_IsTransferLeft = true;
				c_TransferObjectResult = c_MTY;

			}

			EndSelection.X = StartX;
			EndSelection.Y = StartY;
			TransferingObjects.Clear();
			TransferTo = null;
			for (int i = 0; i < SelectedObjects.Count; i++)
				TransferingObjects.Add(SelectedObjects[i]);

			m_IsMoving = false;
			m_IsSelecting = false;
			// Keeps the cursor inside the picture box until StopTransfer or AbortTransfer sets the
			// clip back to CGraphic.ScreenBounds.
			Cursor.Clip = this.pBox.RectangleToScreen(this.pBox.ClientRectangle);
		}

		/// <summary>
		/// Ends a transfer by linking each dragged object to TransferTo, and returns true if at
		/// least one relation line was built. Dropping on a line links to that line's Object1 and
		/// routes the new line along the old one.
		/// </summary>
		private bool StopTransfer()
		{

			ClearTransfer();
			if (m_TransferSelectedDrawn)
				ClearTransferSelected();


			this.cbLevel.Refresh();

			CObjectWP obj = null;
			// For a line target, its Object1 is taken as the object to link to.
			if (TransferTo is CObjectWP)
				obj = TransferTo as CObjectWP;
			else if (TransferTo is CRelationLine)
			{
				CRelationLine line = TransferTo as CRelationLine;
				obj = line.Object1;
			}

			// Dropping onto one of the dragged objects, or releasing where the drag started,
			// creates nothing.
			if (TransferingObjects.Contains(obj) ||
				(StartSelection.X == EndSelection.X && StartSelection.Y == EndSelection.Y))
			{
				m_IsTransferLeft = false;
				return false;
			}

			bool RelationCreated = false;
			for (int i = 0; i < TransferingObjects.Count; i++)
			{
				CObjectWP n_Object = (CObjectWP)TransferingObjects[i];
				CRelationLine n_Relation = BuildRelationLine(n_Object, obj, ActiveRelation, "");
				if (n_Relation != null)
				{
					// Removes inner points until only the first and last remain, so the route is
					// rebuilt from the target line below.
					while (n_Relation.Points.Count > 2)
					  n_Relation.Points.RemoveAt(1);

					RelationCreated = true;
					if (TransferTo is CRelationLine)
					{
            //cозданная линия прилипает к выбранной линии
            CRelationLine line_old = TransferTo as CRelationLine;
            Point pt = new Point(EndSelection.X, EndSelection.Y);
            int posInterval;
            // If the drop point cannot snap to an existing vertex, it is inserted as a new vertex
            // after the segment it lies on, splitting that segment.
            if (!line_old.AttachToPoint(ref pt, m_AttachDepth))
            {
              //если не удалось точку линии к точке перехода присоединить, линия в провале и она разрывается
              posInterval = line_old.InSelectionInterval(1, 1, EndSelection.X, EndSelection.Y);
              line_old.Points.Insert(posInterval + 1, pt);
            }
            // posOld is the index of the junction vertex in the old line.
            int posOld = line_old.InSelectionPoint(1, 1, pt.X, pt.Y);

            // The new line copies the old line's vertices 0..posOld and then ends at what was its
            // own second point. For example, with the junction at index 2, the new line gets old
            // points 0, 1, 2 and then pt1.
            if (n_Relation != line_old)
            { 
              // Read before Clear, because clearing the list loses it.
              Point pt1 = (Point) n_Relation.Points[1];
              n_Relation.Points.Clear();
              // Removes the points strictly between the junction and the last point, working
              // backwards. With five points and posOld 1, indices 3 and 2 go, leaving points 0, 1
              // and 4.
              for (int i_k = 0; i_k <= posOld; ++i_k)
                n_Relation.Points.Add(line_old.Points[i_k]);
              n_Relation.Points.Add(pt1);
            }
            else
            {
              //при создании линии за линии
              // новая линия не удаляется, но все, что лишнее, обрезается
              for (int i_k = n_Relation.Points.Count - 2; i_k > posOld; --i_k )
                n_Relation.Points.RemoveAt(i_k);
            }
			  	}
				}
			}
			// Reached whether or not a line was created. It clears the transfer state, releases
			// the cursor, resets flags and repaints.
			m_IsTransferLeft = false;
			TransferingObjects.Clear();
			Cursor.Clip = CGraphic.ScreenBounds;
			ResetFlags();
			RedrawWindowSelf();
			return RelationCreated;
		}

		/// <summary>
		/// Discards a transfer without creating lines. It removes every transfer overlay, the
		/// target and the dragged list, then resets flags, releases the cursor and refreshes the
		/// level box.
		/// </summary>
		private void AbortTransfer()
		{
			ClearTransfer();
			ClearTransferSelected();
			ClearTransferSelectedLine();
			ClearNewLineIntervalFrame();
			TransferTo = null;
			TransferingObjects.Clear();
			ResetFlags();
			Cursor.Clip = CGraphic.ScreenBounds;
			this.cbLevel.Refresh();
		}

		/// <summary>
		/// Starts a transfer drawn as a polyline. It clears the points collected so far and picks
		/// the preview colours for ActiveRelation, then copies the selection like StartTransfer.
		/// m_IsTransferLeft is not set here.
		/// </summary>
		private void StartLongTransfer(int StartX, int StartY)
		{
			m_CreatingPoints.Clear();

			// General uses the USB inverse colour with DodgerBlue. An unlisted relation type keeps
			// the colours from the previous transfer.
			switch (ActiveRelation)
			{
				case ERelationType.rtypeGeneral:
					c_Transfer_rev = c_LineUSB_rev;
					c_Transfer = Color.DodgerBlue;
					break;
				case ERelationType.rtypeTCP:
					c_Transfer_rev = c_LineTCP_rev;
					c_Transfer = c_LineTCP;
					break;
				case ERelationType.rtypeFXS:
					c_Transfer_rev = c_LineFXS_rev;
					c_Transfer = c_LineFXS;
					break;
				case ERelationType.rtypeLogic:
					c_Transfer_rev = c_LineLogic_rev;
					c_Transfer = c_LineLogic;
					break;
				case ERelationType.rtypeUSB:
					c_Transfer_rev = c_LineUSB_rev;
					c_Transfer = c_LineUSB;
					break;
				case ERelationType.rtypeVirtual:
					c_Transfer_rev = c_LineVirtual_rev;
					c_Transfer = c_LineVirtual;
					break;
			}

			// While this flag is set, ClickedOnObject does not hit-test lines.
			m_IsLongTransfer = true;
			c_TransferObjectResult = c_Transfer;

			EndSelection.X = StartX;
			EndSelection.Y = StartY;
			TransferingObjects.Clear();
			TransferTo = null;
			for (int i = 0; i < SelectedObjects.Count; i++)
				TransferingObjects.Add(SelectedObjects[i]);

			m_IsMoving = false;
			m_IsSelecting = false;
			Cursor.Clip = this.pBox.RectangleToScreen(this.pBox.ClientRectangle);
		}
		#endregion
	}
}
