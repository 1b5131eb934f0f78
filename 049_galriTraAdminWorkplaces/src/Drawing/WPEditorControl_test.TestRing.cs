/*
 * Adds two context-menu handlers to the workplace editor. One starts a test on the line of a
 * selected analog phone and, if the test mode starts, asks it to ring. The other lays out the
 * objects on the current level. It sorts them into per-type lists and drops unsupported types from
 * both the level list and the script's object list. It then picks a column width that minimises
 * occupied cells, assigns Left and Top to each object, and rebuilds every relation line's bend
 * points from those new positions before calling Locate.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using lanvaria;
using lanvaria.Objects;
using lanvaria.HAL;
using galriTra;
using galriTra.Admin.Workplaces.Drawing.Dialogs;

namespace galriTra.Admin.Workplaces.Drawing
{
	public partial class WPEditorControl_test : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
	{
		#region Context Menu

		
		/// <summary>
		/// Expects at least one selected object and looks only at the first; for any type other
		/// than an analog phone the handler returns without doing anything.
		/// </summary>
		private void miTestRing_Click(object sender, System.EventArgs e)
		{
			CObjectWP SelObj = SelectedObjects[0] as CObjectWP;

			// The line ID and channel address keep their default values unless the analog-phone
			// branch fills them.
			Guid Line_ID = Guid.Empty;
			ChannelFullAddress ChFa = new ChannelFullAddress();
			switch (SelObj.Type)
			{
				case EObjectWPType.wptypeAnalogPhone:
					CObjectWPAnalogPhone OP = SelObj as CObjectWPAnalogPhone;
					if (OP != null)
					{
						// The line and channel are read only when ParentFXS is set; otherwise a
						// localized notice is shown and the handler stops before any test call.
						if (OP.ParentFXS != null)
						{
							Line_ID = OP.IntLine.ID;
							ChFa = OP.IntLine.AdminTest_ChFA;
						}
						else
						{
							//Аппарат не подсоединен к серверу, тест невозможен
							string sMsg = "Невозможно запустить тест для неподсоединенного к серверу аппарата";
							sMsg = Lang.Get(m_LangPref + "notify.testnotlinked", sMsg);
							lanvariaMB.ShowInfo(sMsg);
							return;
						}
					}
					break;
				default:
					return;
			}

			// Ringing is requested only after the test mode call returns Ok; any other result
			// shows a localized notice and stops.
			ETestModeResult TRes = ClientStatic.CP.Admin_OfficeMap_TestMode_Start(
				Line_ID,
				ChFa,
				5
				);

			if (TRes != ETestModeResult.Ok)
			{
				//Невозможно запустить тестирование
				string sMsg = "Невозможно запустить тестирование";
				sMsg = Lang.Get(m_LangPref + "notify.testcannot", sMsg);
				lanvariaMB.ShowInfo(sMsg);
				return;
			}
			ClientStatic.CP.Admin_OfficeMap_TestMode_Ring(
				Line_ID,
				ChFa
				);

		}


		#endregion


		#region Evt Drawing

		//Перестроить верстку юнитов
		private void miRebuildUnits_Click(object sender, System.EventArgs e)
		{
			// OthrObjects collects every end-device type (computer, analog, USB, IP, virtual) so
			// their room links can be cleared in one pass; servers and SIP gates are not added to
			// it.
			ArrayList ServerObjects = new ArrayList();
			ArrayList CompObjects = new ArrayList();
			ArrayList AnalogObjects = new ArrayList();
			ArrayList USBObjects = new ArrayList();
			ArrayList IPObjects = new ArrayList();
			ArrayList VirtObjects = new ArrayList();
			ArrayList SipObjects = new ArrayList();
			ArrayList SipTrueObjects = new ArrayList();
			ArrayList SipFalseObjects = new ArrayList();

			ArrayList OthrObjects = new ArrayList();
			for (int i = 0; i < m_LevelObjectList.Count; i++)
			{
				CObjectWP LevelObj = m_LevelObjectList[i] as CObjectWP;
				switch (LevelObj.Type)
				{
					case EObjectWPType.wptypeServer:
						ServerObjects.Add(LevelObj);
						break;
					case EObjectWPType.wptypeComputer:
						CompObjects.Add(LevelObj);
						OthrObjects.Add(LevelObj);
						break;
					case EObjectWPType.wptypeAnalogPhone:
						AnalogObjects.Add(LevelObj);
						OthrObjects.Add(LevelObj);
						break;
					case EObjectWPType.wptypeUSBPhone:
						USBObjects.Add(LevelObj);
						OthrObjects.Add(LevelObj);
						break;
					case EObjectWPType.wptypeIpPhone:
						IPObjects.Add(LevelObj);
						OthrObjects.Add(LevelObj);
						break;
					case EObjectWPType.wptypeVirtualPhone:
						VirtObjects.Add(LevelObj);
						OthrObjects.Add(LevelObj);
						break;
					case EObjectWPType.wptypeSipGate:
						SipObjects.Add(LevelObj);
						if ((LevelObj as CObjectWPSipGate).TCPColl.Count == 0)
							SipTrueObjects.Add(LevelObj);
						else
							SipFalseObjects.Add(LevelObj);
						break;
					default:
						// Objects of any other type are removed from both m_LevelObjectList and
						// m_Script.ObjectList; i is decremented because RemoveAt shifts the next
						// element into slot i, which would otherwise be skipped.
						m_LevelObjectList.RemoveAt(i); //Этого объект не будет отображаться в юнитах
						m_Script.ObjectList.Remove(LevelObj);
						i--;
						break;
				}
			}
			// ArrayList.Sort orders each list through the elements' IComparable implementation,
			// and throws if the elements cannot be compared.
			ServerObjects.Sort();
			CompObjects.Sort();
			AnalogObjects.Sort();
			USBObjects.Sort();
			IPObjects.Sort();
			VirtObjects.Sort();
			SipObjects.Sort();
			SipTrueObjects.Sort();
			SipFalseObjects.Sort();

			for (int i = 0; i < OthrObjects.Count; i++)
				(OthrObjects[i] as CObjectWP).ParentRoom = null;

			//Нужно расположить все кроме сервера
			int CompCnt = CompObjects.Count;
			int AnalogCnt = AnalogObjects.Count;
			int USBCnt = USBObjects.Count;
			int IPCnt = IPObjects.Count;
			int VirtualCnt = VirtObjects.Count;

			// Virtual phones are not counted in AllObj, though they still get their own band
			// below.
			int AllObj = CompCnt + AnalogCnt + USBCnt + IPCnt;

			//Оптимальное расположение по сторонам квадрата в юнитах
			int OtpCol = (int)Math.Sqrt(AllObj);
			if (OtpCol == 0)
				OtpCol = 1;
			int OtpRow = (AllObj / OtpCol) + 1;

			//Макс если никли бы не существовало, в пределах которых будем искать
			int MaxVal = OtpRow * 2 + 1;
			OtpRow = (int)(OtpRow * 1.4f) + 1;


			int SvrCol = OtpRow;

			int CmpRow = 0;
			int AnlRow = 0;
			int USBRow = 0;
			int IPRow = 0;
			int VirtRow = 0;

			int MinPerson = int.MaxValue;

			//Определяем оптимальную с точки зрения кол-ва занимаемых юнитов верстку
			for (int i = OtpRow; i <= MaxVal; i++)
			{
				CmpRow = (CompCnt - 1) / i + 1;
				AnlRow = (AnalogCnt - 1) / i + 1;
				USBRow = (USBCnt - 1) / i + 1;
				IPRow = (IPCnt - 1) / i + 1;
				VirtRow = (VirtualCnt - 1) / i + 1;

				int TotalRows = CmpRow + AnlRow + USBRow + IPRow + VirtRow;
				int Person = TotalRows * i;

				if (Person < MinPerson)
				{
					MinPerson = Person;
					SvrCol = i;
				}
			}

			if (SvrCol == 0)
				SvrCol = 1;

			// Row counts are recomputed for the chosen width. The bands are stacked in the order
			// computers, USB, analog, IP, virtual, each starting where the previous one ends.
			CmpRow = (CompCnt - 1) / SvrCol + 1;
			AnlRow = (AnalogCnt - 1) / SvrCol + 1;
			USBRow = (USBCnt - 1) / SvrCol + 1;
			IPRow = (IPCnt - 1) / SvrCol + 1;
			VirtRow = (VirtualCnt - 1) / SvrCol + 1;

			int CmpRow_Min = 0;
			int USBRow_Min = CmpRow_Min + CmpRow;
			int AnlRow_Min = USBRow_Min + USBRow;
			int IPRow_Min = AnlRow_Min + AnlRow;
			int VirtualRow_Min = IPRow_Min + IPRow;

			//Смещения
			int _StartLeft = 30;
			// When any SIP gate exists, servers, devices and the relation bus at _Y0 all shift 100
			// down, leaving the top strip for the gates.
			int Off_X_StartLeft = _StartLeft;

			int _Y0 = 170;
			if (SipObjects.Count > 0)
			{
				Off_X_StartLeft += 100;
				_Y0 += 100;
			}



			//Визуальная верстка
			//Шлюзы
			for (int i = 0; i < SipObjects.Count; i++)
			{
				CObjectWP O = SipObjects[i] as CObjectWP;
				O.ParentRoom = null;

				// Gates line up along the top at Top 30, spaced 120 apart from Left 70.
				O.Left = 70 + i * 120;
				O.Top = _StartLeft;
			}

			//сервера
			for (int i = 0; i < ServerObjects.Count; i++)
			{
				CObjectWP O = ServerObjects[i] as CObjectWP;
				O.ParentRoom = null;

				// Servers sit 300 apart starting at Left 100.
				O.Left = 100 + 300 * i;
				O.Top = Off_X_StartLeft;
			}

			//Компьютеры
			for (int i = 0; i < CompObjects.Count; i++)
			{
				CObjectWP O = CompObjects[i] as CObjectWP;
				// ShR is the band row. Despite the names, _Y becomes Left and _X becomes Top, so
				// each band row is drawn as a vertical column 150 wide. Its items are stacked 60
				// apart, starting 180 below the server row. Example: width 6, no gates, computer
				// index 7 gives ShR 1, Left 250, Top 270.
				int ShR = CmpRow_Min + i / SvrCol;
				int _Y = 100 + 150 * ShR;

				int _X = Off_X_StartLeft + 180 + (i % SvrCol) * 60;
				O.Left = _Y;
				O.Top = _X;
			}

			//USB
			for (int i = 0; i < USBObjects.Count; i++)
			{
				CObjectWP O = USBObjects[i] as CObjectWP;
				int ShR = USBRow_Min + i / SvrCol;
				int _Y = 100 + 150 * ShR;

				int _X = Off_X_StartLeft + 180 + (i % SvrCol) * 60;
				O.Left = _Y;
				O.Top = _X;
			}

			//Аналоговые
			for (int i = 0; i < AnalogObjects.Count; i++)
			{
				CObjectWP O = AnalogObjects[i] as CObjectWP;
				int ShR = AnlRow_Min + i / SvrCol;
				int _Y = 100 + 150 * ShR;

				int _X = Off_X_StartLeft + 180 + (i % SvrCol) * 60;
				O.Left = _Y;
				O.Top = _X;
			}

			//IP
			for (int i = 0; i < IPObjects.Count; i++)
			{
				CObjectWP O = IPObjects[i] as CObjectWP;
				int ShR = IPRow_Min + i / SvrCol;
				int _Y = 100 + 150 * ShR;

				int _X = Off_X_StartLeft + 180 + (i % SvrCol) * 60;
				O.Left = _Y;
				O.Top = _X;
			}

			//Виртуальные
			for (int i = 0; i < VirtObjects.Count; i++)
			{
				CObjectWP O = VirtObjects[i] as CObjectWP;
				int ShR = VirtualRow_Min + i / SvrCol;
				int _Y = 100 + 150 * ShR;

				int _X = Off_X_StartLeft + 180 + (i % SvrCol) * 60;
				O.Left = _Y;
				O.Top = _X;
			}


			//Перемещаем связи (верстка)
			for (int i = 0; i < m_LevelLineList.Count; i++)
			{
				// Endpoints are swapped so O1 has the lower EObjectWPType value, which lets the
				// branches below test mainly O1's type.
				CRelationLine R = m_LevelLineList[i] as CRelationLine;

				ERelationType RLType = R.Type;
				CObjectWP O1 = R.Object1;
				CObjectWP O2 = R.Object2;
				if (O1.Type > O2.Type)
				{
					CObjectWP TmpO = O1;
					O1 = O2;
					O2 = TmpO;
				}

				// R_Shift is the relation type's distance from rtLogicOne, with 3 folded into 2.
				// Each step moves the bends by 5 pixels, or 3 for the small vertical offsets near
				// devices, so that lines of different types run side by side.
				int R_Shift = (int)RLType - (int)ERelationType.rtLogicOne;
				if (R_Shift == 3) R_Shift = 2;


				//Перемещение
				R.Points.Clear();
				R.Points.Add(new Point(O1.Left + O1.Width / 2, O1.Top + O1.Height / 2));
				// The server-to-gate route leaves the server upward, jogs 40 right, runs to 30
				// below the gate, then goes across and up into it; continue skips the common
				// device tail.
				if (O1.Type == EObjectWPType.wptypeServer && O2.Type == EObjectWPType.wptypeSipGate)
				{
					R.Points.Add(new Point(O1.Left + O1.Width / 2, O1.Top + O1.Height / 2 - 25 + R_Shift * 5));
					R.Points.Add(new Point(O1.Left + O1.Width / 2 + 40, O1.Top + O1.Height / 2 - 10 + R_Shift * 5 - 40));

					R.Points.Add(new Point(O1.Left + O1.Width / 2 + 40, O2.Top + O2.Height + 30 + R_Shift * 5));
					R.Points.Add(new Point(O2.Left + O2.Width / 2, O2.Top + O2.Height + 30 + R_Shift * 5));
					R.Points.Add(new Point(O2.Left + O2.Width / 2, O2.Top + O2.Height / 2 - 10 + R_Shift * 5));
					continue;
				}
				else if (O1.Type == EObjectWPType.wptypeServer)
				{
					// The server-to-device route runs right to twice the server width, then to the
					// bus at _Y0, then across to 60 left of the device column.
					R.Points.Add(new Point(O1.Left + O1.Width / 2, O1.Top + O1.Height / 2 - 10 + R_Shift * 5));
					R.Points.Add(new Point(O1.Left + O1.Width * 2 - R_Shift * 5, O1.Top + O1.Height / 2 - 10 + R_Shift * 5));
					R.Points.Add(new Point(O1.Left + O1.Width * 2 - R_Shift * 5, _Y0 + R_Shift * 5));
					R.Points.Add(new Point(O2.Left - 60 + R_Shift * 5, _Y0 + R_Shift * 5));
				}
				else if (O1.Type == EObjectWPType.wptypeComputer)
				{
					// The computer-to-device route goes 60 left of the computer, along to the bus,
					// then across to the target column.
					R.Points.Add(new Point(O1.Left + O1.Width / 2, O1.Top + O1.Height / 2 - 6 + R_Shift * 3));
					R.Points.Add(new Point(O1.Left - 60 + R_Shift * 5, O1.Top + O2.Height / 2 - 6 + R_Shift * 3));
					R.Points.Add(new Point(O1.Left - 60 + R_Shift * 5, _Y0 + R_Shift * 5));
					R.Points.Add(new Point(O2.Left - 60 + R_Shift * 5, _Y0 + R_Shift * 5));
				}
				else if (O1.Type == EObjectWPType.wptypeSipGate) //Так не должно быть, т.к. шлюзы всегда первые в массиве объектов
				{
					// With a gate as O1, the route passes where the first server sits (Left 100),
					// sized from StaticWP.m_SizeServerX, then runs along the bus down to the
					// device; continue skips the tail.
					R.Points.Clear();
					R.Points.Add(new Point(O1.Left + O1.Width / 2, O1.Top + O2.Height / 2));
					R.Points.Add(new Point(O1.Left + O1.Width / 2 - R_Shift * 5, O1.Top + O1.Height / 2 + R_Shift * 5));

					R.Points.Add(new Point(O1.Left + O1.Width / 2 - R_Shift * 5, O1.Top + O1.Height + 30 + R_Shift * 5));

					R.Points.Add(new Point(100 + StaticWP.m_SizeServerX / 2 + 40 - R_Shift * 5, O1.Top + O1.Height + 30 + R_Shift * 5));
					R.Points.Add(new Point(100 + StaticWP.m_SizeServerX / 2 + 40 - R_Shift * 5, Off_X_StartLeft + StaticWP.m_SizeServerX / 2 - 10 + R_Shift * 5));
					R.Points.Add(new Point(100 + StaticWP.m_SizeServerX * 2 - R_Shift * 5, Off_X_StartLeft + StaticWP.m_SizeServerX / 2 - 10 + R_Shift * 5));
					R.Points.Add(new Point(100 + StaticWP.m_SizeServerX * 2 - R_Shift * 5, _Y0 + R_Shift * 5));

					R.Points.Add(new Point(O2.Left - 60 + R_Shift * 5, _Y0 + R_Shift * 5));
					R.Points.Add(new Point(O2.Left - 60 + R_Shift * 5, O2.Top + O2.Height / 2 - 6 + R_Shift * 3));
					R.Points.Add(new Point(O2.Left + O2.Width / 2, O2.Top + O2.Height / 2 - 6 + R_Shift * 3));
					R.Points.Add(new Point(O2.Left + O2.Width / 2, O2.Top + O2.Height / 2));
					continue;
				}


				// The common tail drops to just above the device's middle, steps to its center x
				// and ends at its center. For O1 types other than server or computer, the route is
				// only O1's center plus these points.
				R.Points.Add(new Point(O2.Left - 60 + R_Shift * 5, O2.Top + O2.Height / 2 - 6 + R_Shift * 3));
				R.Points.Add(new Point(O2.Left + O2.Width / 2, O2.Top + O2.Height / 2 - 6 + R_Shift * 3));
				R.Points.Add(new Point(O2.Left + O2.Width / 2, O2.Top + O2.Height / 2));
			}
			
			// Locate is called only after every object and relation point has new coordinates.
			Locate(new Point(0, 0), true);
		}

		#endregion Evt Drawing
	}
}
