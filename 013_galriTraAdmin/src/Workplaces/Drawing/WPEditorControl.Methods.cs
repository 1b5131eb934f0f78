/*
 * Rebuilds the whole layout of the current level's workplace diagram when the menu item is
 * clicked. Objects are first sorted into per-type lists; unknown types are dropped from both the
 * level list and the script, and the room parents of computers and phones are cleared. Phones are
 * then registered against multi-phone sip gates and counted into groups. Two halving searches pick
 * a column height that roughly balances the width and height of the sip-gate area and of the left
 * area. Positions are assigned in a fixed order: single sip gates, servers, leaf objects,
 * multi-phone sip gates with their phones, then everything left over. The oldParentPositions table
 * marks each placed object so later passes skip it. Finally each relation line is rebuilt as a
 * polyline from the new coordinates, partly from per-gate data kept in oldStyle, and Locate
 * refreshes the view.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

namespace galriTra.Admin.Workplaces.Drawing
{
	partial class WPEditorControl
	{
		/// <summary>
		/// Left and Top of objects are overwritten in place by the passes below, and objects that
		/// no pass reaches keep their previous coordinates.
		/// </summary>
		void miRebuildPlaces_Click(object sender, EventArgs e)
		{
			//привести в соответствии с шириной объекта
			ArrayList objectServerColl = new ArrayList();
			ArrayList objectComputerColl = new ArrayList();
			ArrayList objectAnalogColl = new ArrayList();
			ArrayList objectUSBColl = new ArrayList();
			ArrayList objectIPColl = new ArrayList();
			ArrayList objectVirtualColl = new ArrayList();
			ArrayList objectSipGateColl = new ArrayList();
			ArrayList objectSingleSipGateColl = new ArrayList();
			ArrayList objectDoubleSipGateColl = new ArrayList();
			ArrayList objectOthers = new ArrayList();
			ArrayList objectLeafs = new ArrayList();

			// Counts sip gates over the whole script, not just this level. Any sip gate anywhere
			// shifts fY and fAX down by 200 below.
			int sipGateCount = 0;
			for (int i = 0; i < m_Script.ObjectList.Count; i++)
			{
				CObjectWP _obj = (CObjectWP)m_Script.ObjectList[i];
				if (_obj.Type == EObjectWPType.wptypeSipGate)
					sipGateCount++;
			}

			// Each object lands in exactly one per-type list. Computers and phones also go into
			// objectOthers, and into objectLeafs when their type-specific parent (LAN, FXS, logic
			// or virtual) is set. Servers and sip gates never enter objectOthers.
			for (int i = 0; i < m_LevelObjectList.Count; i++)
			{
				CObjectWP _obj = (CObjectWP) m_LevelObjectList[i];

				switch (_obj.Type)
				{
					case EObjectWPType.wptypeServer:
						objectServerColl.Add(_obj);
						break;

					case EObjectWPType.wptypeComputer:
						objectComputerColl.Add(_obj);
						objectOthers.Add(_obj);
						if (((CObjectWPComputer)_obj).ParentLAN != null)
							objectLeafs.Add(_obj);
						break;

					case EObjectWPType.wptypeAnalogPhone:
						objectAnalogColl.Add(_obj);
						objectOthers.Add(_obj);
						if (((CObjectWPAnalogPhone)_obj).ParentFXS != null)
							objectLeafs.Add(_obj);
						break;

					case EObjectWPType.wptypeUSBPhone:
						objectUSBColl.Add(_obj);
						objectOthers.Add(_obj);
						if (((CObjectWPUSBPhone)_obj).ParentLogic != null)
							objectLeafs.Add(_obj);
						break;

					case EObjectWPType.wptypeIpPhone:
						objectIPColl.Add(_obj);
						objectOthers.Add(_obj);
						if (((CObjectWPIpPhone)_obj).ParentLAN != null)
							objectLeafs.Add(_obj);
						break;

					case EObjectWPType.wptypeVirtualPhone:
						objectVirtualColl.Add(_obj);
						objectOthers.Add(_obj);
						if (((CObjectWPVirtualPhone)_obj).ParentVirtual != null)
							objectLeafs.Add(_obj);
						break;

					case EObjectWPType.wptypeSipGate:
						objectSipGateColl.Add(_obj);
						// A gate with an empty TCPColl counts as single and is drawn in the top
						// row. A gate with phones is laid out as its own block together with those
						// phones.
						if (((CObjectWPSipGate)_obj).TCPColl.Count == 0)
						{
							objectSingleSipGateColl.Add(_obj);
						}
						else
						{
							objectDoubleSipGateColl.Add(_obj);
						}
						break;

					default:
						{
							// The object is deleted from the script's object list as well, so it
							// is gone from the saved script and not only from this drawing.
							m_LevelObjectList.RemoveAt(i);
							m_Script.ObjectList.Remove(_obj);
							//будет присвоение -1 затем инкремент - сравнивать с >- 1 не имеет смысла
							i--;
						}
						break;
				}
			}
			// ArrayList.Sort uses the objects' own IComparable ordering, and this order decides
			// the placement order in every pass below.
			objectServerColl.Sort();
			objectComputerColl.Sort();
			objectAnalogColl.Sort();
			objectUSBColl.Sort();
			objectIPColl.Sort();
			objectVirtualColl.Sort();
			objectSipGateColl.Sort();
			objectSingleSipGateColl.Sort();
			objectDoubleSipGateColl.Sort();
			objectOthers.Sort();
			objectLeafs.Sort();

			//Сбрасываем родителя - будем заново строить отношения
			for (int i = 0; i < objectOthers.Count; i++)
			{
				// Only computers and phones lose their room here; single sip gates and servers are
				// cleared where they are placed.
				CObjectWP _obj = (CObjectWP)objectOthers[i];
				_obj.ParentRoom = null;
			}


			//рассчитать sipgate
			Hashtable regPhones = new Hashtable();

			//связь номеров для отдельного sipgate
			Hashtable regPhonesGates = new Hashtable();
			int sipCount = 0;

			// maxSipGate ends as the largest phone count of any gate, and wideSipGate is the
			// number of gates that have phones.
			int maxSipGate = 0;
			int halfSipGate = 0;
			int wideSipGate = objectDoubleSipGateColl.Count; 
			
			

			//рассчитываем
			for (int i = 0; i < objectDoubleSipGateColl.Count; i++)
			{
				CObjectWPSipGate _sipGate = (CObjectWPSipGate)objectDoubleSipGateColl[i];

				//cумма по размерам
				sipCount += _sipGate.TCPColl.Count;

				if (maxSipGate < _sipGate.TCPColl.Count)
					maxSipGate = _sipGate.TCPColl.Count;

				// regPhonesGates marks each phone and its logic parent as already handled, keyed
				// by Id. regPhones maps the same Ids to the owning gate, which keeps them out of
				// the leaf pass and the final pass.
				for (int j = 0; j < _sipGate.TCPColl.Count; j++)
				{
					CObjectWPVirtualPhone _vp;
					_vp = _sipGate.TCPColl[j] as CObjectWPVirtualPhone;
					regPhonesGates[_vp.Id] = _vp;
					regPhones[_vp.Id] = _sipGate;
					if (_vp.ParentLogic != null)
					{
						regPhonesGates[_vp.ParentLogic.Id] = _vp.ParentLogic;
						regPhones[_vp.ParentLogic.Id] = _sipGate;
					}
				}
			}

			//рассчет номеров не привязанные к sipgate шлюзам
			//номера в левой колонке
			int analogPVP_C = 0;
			int usbPVP_C = 0;
			int ipPVP_C = 0;
			int compPVP_C = 0;
			int halfPVP = 0;


			//рассчитываем
			for (int i = 0; i < objectAnalogColl.Count; i++)
			{
				CObjectWPAnalogPhone _analogPhone = (CObjectWPAnalogPhone)objectAnalogColl[i];
				int isLeft = 0;
				bool isParent = false;
				// Objects already registered, by a gate or as the logic parent of an earlier
				// phone, are skipped so each is counted once. Registering the parent here also
				// stops its computer from being counted again in the computer loop.
				if (regPhonesGates.Contains(_analogPhone.Id) == false)
				{
					//опряделяем параметры отображения
					if ((_analogPhone.ParentFXS is CObjectWPServer) == true)
						isLeft = 1;
					else if (_analogPhone.ParentLogic == null)
						isLeft = 2;
					else if (_analogPhone.ParentLogic is CObjectWPComputer)
					{
						if (((CObjectWPComputer)_analogPhone.ParentLogic).ParentLAN != null)
							isLeft = 1;
						else
							isLeft = 2;
					}
				
					//В реестр
					regPhonesGates[_analogPhone.Id] = _analogPhone;
					if (_analogPhone.ParentLogic != null)
					{
						isParent = true;
						regPhonesGates[_analogPhone.ParentLogic.Id] = _analogPhone.ParentLogic;
					}
				
					//инкремент счетчика
					if (isParent == true)
					{
						if (isLeft == 1)
							usbPVP_C++;
						else if (isLeft == 2)
							compPVP_C++;
					}
					else
					{
						if (isLeft == 1)
							analogPVP_C++;
						else if (isLeft == 2)
							ipPVP_C++;
					}
				}
			}

			// Same classification as the analog loop, with ParentLAN taking the place of ParentFXS
			// in the server test.
			for (int i = 0; i < objectIPColl.Count; i++)
			{
				CObjectWPIpPhone _ipPhone = (CObjectWPIpPhone)objectIPColl[i];
				int isLeft = 0;
				bool isParent = false;
				if (regPhonesGates.Contains(_ipPhone.Id) == false)
				{
					//опряделяем параметры отображения
					if ((_ipPhone.ParentLAN is CObjectWPServer) == true)
						isLeft = 1;
					else if (_ipPhone.ParentLogic == null)
						isLeft = 2;
					else if (_ipPhone.ParentLogic is CObjectWPComputer)
					{
						if (((CObjectWPComputer)_ipPhone.ParentLogic).ParentLAN != null)
							isLeft = 1;
						else
							isLeft = 2;
					}

					//В реестр
					regPhonesGates[_ipPhone.Id] = _ipPhone;
					if (_ipPhone.ParentLogic != null)
					{
						isParent = true;
						regPhonesGates[_ipPhone.ParentLogic.Id] = _ipPhone.ParentLogic;
					}

					//инкремент счетчика
					if (isParent == true)
					{
						if (isLeft == 1)
							usbPVP_C++;
						else if (isLeft == 2)
							compPVP_C++;
					}
					else
					{
						if (isLeft == 1)
							analogPVP_C++;
						else if (isLeft == 2)
							ipPVP_C++;
					}
				}
			}

			// USB phones have no server test, so isLeft is 1 only through a computer parent that
			// has a LAN.
			for (int i = 0; i < objectUSBColl.Count; i++)
			{
				CObjectWPUSBPhone _usbPhone = (CObjectWPUSBPhone)objectUSBColl[i];
				int isLeft = 0;
				bool isParent = false;
				if (regPhonesGates.Contains(_usbPhone.Id) == false)
				{
					//опряделяем параметры отображения
					if (_usbPhone.ParentLogic == null)
						isLeft = 2;
					else if (_usbPhone.ParentLogic is CObjectWPComputer)
					{
						if (((CObjectWPComputer)_usbPhone.ParentLogic).ParentLAN != null)
							isLeft = 1;
						else
							isLeft = 2;
					}

					//В реестр
					regPhonesGates[_usbPhone.Id] = _usbPhone;
					if (_usbPhone.ParentLogic != null)
					{
						isParent = true;
						regPhonesGates[_usbPhone.ParentLogic.Id] = _usbPhone.ParentLogic;
					}

					//инкремент счетчика
					if (isParent == true)
					{
						if (isLeft == 1)
							usbPVP_C++;
						else if (isLeft == 2)
							compPVP_C++;
					}
					else
					{
						if (isLeft == 1)
							analogPVP_C++;
						else if (isLeft == 2)
							ipPVP_C++;
					}
				}
			}

			// Same as the analog loop, with ParentVirtual in the server test.
			for (int i = 0; i < objectVirtualColl.Count; i++)
			{
				CObjectWPVirtualPhone _virtualPhone = (CObjectWPVirtualPhone)objectVirtualColl[i];
				int isLeft = 0;
				bool isParent = false;
				if (regPhonesGates.Contains(_virtualPhone.Id) == false)
				{
					//опряделяем параметры отображения
					if ((_virtualPhone.ParentVirtual is CObjectWPServer) == true)
						isLeft = 1;
					else if (_virtualPhone.ParentLogic == null)
						isLeft = 2;
					else if (_virtualPhone.ParentLogic is CObjectWPComputer)
					{
						if (((CObjectWPComputer)_virtualPhone.ParentLogic).ParentLAN != null)
							isLeft = 1;
						else
							isLeft = 2;
					}

					//В реестр
					regPhonesGates[_virtualPhone.Id] = _virtualPhone;
					if (_virtualPhone.ParentLogic != null)
					{
						isParent = true;
						regPhonesGates[_virtualPhone.ParentLogic.Id] = _virtualPhone.ParentLogic;
					}

					//инкремент счетчика
					if (isParent == true)
					{
						if (isLeft == 1)
							usbPVP_C++;
						else if (isLeft == 2)
							compPVP_C++;
					}
					else
					{
						if (isLeft == 1)
							analogPVP_C++;
						else if (isLeft == 2)
							ipPVP_C++;
					}
				}
			}

			// Computers with no registered phone count on their own: without a LAN into ipPVP_C,
			// with a LAN into analogPVP_C.
			for (int i = 0; i < objectComputerColl.Count; i++)
			{
				CObjectWPComputer _computer = (CObjectWPComputer)objectComputerColl[i];

				if (regPhonesGates.Contains(_computer.Id) == false)
				{
					if (_computer.ParentLAN == null)
						ipPVP_C++;
					else
						analogPVP_C++;
					regPhonesGates[_computer.Id] = _computer;
				}
			}

			// Pixel constants for the layout. phoneHeight (80) is the step unit of both searches
			// and the vertical step of a computer-with-phone pair. phoneHeight_not_p (60) is the
			// vertical step of a lone item. phoneWidth_2 (230) and phoneHeight_p (160) serve as
			// column widths, and mwe is the margin right of a gate's phones.
			int phoneWidth = 60;
			int phoneWidth_2 = 230;
			int phoneHeight = 80;
			int phoneHeight_p = 160;
			int phoneHeight_not_p = 60;
			int phoneLeft = 20;
			int mwe = 50;

			//ширина правой части
			//начальный рассчет колонок

			int sipGateTolalWith = (maxSipGate + 1) * phoneHeight;
			int sipGateTotalHeight = wideSipGate * phoneWidth_2;

			//эмпирический расчет
			bool minNotFound = false;

			// Halving search: the step halves each round, the height shrinks while it exceeds the
			// width and grows while it is smaller. It stops on equality or once the step drops
			// below 40. With the numbers above the height goes 480, 240, 360, 420, 390, and the
			// search stops after 390 because the step falls to 30.
			if (sipGateTolalWith > sipGateTotalHeight)
			{
				halfSipGate = sipGateTolalWith;
				bool dec = true;
				while (!minNotFound)
				{
					halfSipGate = halfSipGate / 2;
					if (dec == true)
						sipGateTolalWith -= halfSipGate;
					else
						sipGateTolalWith += halfSipGate;

					sipGateTotalHeight = wideSipGate * phoneWidth_2;

					//вычисляем максимальную ширину
					int columnNum = (sipGateTolalWith - phoneHeight - 1) / phoneHeight + 1;
					for (int i = 0; i < objectDoubleSipGateColl.Count; i++)
					{
						CObjectWPSipGate _sipGate = (CObjectWPSipGate)objectDoubleSipGateColl[i];

						// Only gates whose phones do not fit in one column add rows. Example: 5
						// phones in 2 columns take 3 rows, adding 2 * 230 to the width.
						if (sipGateTolalWith < (_sipGate.TCPColl.Count + 1) * phoneHeight)
						{
							int rowNum = (_sipGate.TCPColl.Count - 1) / columnNum + 1;
							sipGateTotalHeight += (rowNum - 1) * phoneWidth_2;
						}
					}

					
					//изменение переменной
					if (sipGateTolalWith > sipGateTotalHeight)
					{
						dec = true;
					}
					else if (sipGateTolalWith < sipGateTotalHeight)
					{
						dec = false;
					}
					else
					{
						//выход
						break;
					}

					if (halfSipGate < phoneHeight / 2)
						break;
				}
			}

			//Левая колонка
			int analogTolalWith = Math.Max((usbPVP_C + analogPVP_C) * phoneHeight, (compPVP_C + ipPVP_C) * phoneHeight);

			//высчитать ширину колонки
			int analogTotalHeight = ((usbPVP_C + analogPVP_C > 0) ? 1 : 0) + ((compPVP_C + ipPVP_C > 0) ? 1 : 0);
			analogTotalHeight *= phoneWidth_2;

			//эмпирический рассчет
			minNotFound = false;
			if (analogTolalWith > analogTotalHeight)
			{
				halfPVP = analogTolalWith;
				bool dec = true;
				while (!minNotFound)
				{
					halfPVP = halfPVP / 2;

					if (dec == true)
						analogTolalWith -= halfPVP;
					else
						analogTolalWith += halfPVP;

					//вычисляем 
					analogTotalHeight = 0;
					// Here no slot is reserved, so columnNum is height / 80 rounded up. An empty
					// group gives (0 - 1) / columnNum + 1, which is 1 when columnNum is at least
					// 2, so it still adds a row.
					int columnNum = (analogTolalWith - 1) / phoneHeight + 1;

					int rowNum = (usbPVP_C + analogPVP_C - 1) / columnNum + 1;
					analogTotalHeight += rowNum * phoneWidth_2;

					rowNum = (compPVP_C + ipPVP_C - 1) / columnNum + 1;
					analogTotalHeight += rowNum * phoneWidth_2;

					
					//изменение переменной
					if (analogTolalWith > analogTotalHeight)
					{
						dec = true;
					}
					else if (analogTolalWith < analogTotalHeight)
					{
						dec = false;
					}
					else
					{
						//выход
						break;
					}

					if (halfPVP < phoneHeight / 2)
						break;
				}
			}

			// totalWidth is the column height limit for every placement pass below. An item that
			// leaves top_f + 40 beyond it starts a new column.
			int totalWidth = Math.Max(sipGateTolalWith, analogTolalWith);
			int totalHeight = (((totalWidth - 1) / phoneHeight) + 1);

			//присваивание позиций - запоминание первоначальных позиций
			//OldStyle
			Hashtable oldStyle = new Hashtable();
			Hashtable oldParentPositions = new Hashtable();

			int sipLeft = 30;
			


			// fY is the y of the horizontal bus used by the line routing, and fAX is the y of the
			// server row. Both move down by 200 when the script has any sip gate.
			int fY = 190 + ((sipGateCount > 0) ? 200 : 0);
			int fAX = sipLeft;
			if (sipGateCount > 0)
				fAX = fAX + 200;

			//На самом верху - одиночные Sip подвиски
			objectSingleSipGateColl.Sort();
			for (int i = 0; i < objectSingleSipGateColl.Count; i++)
			{
				CObjectWP _obj = (CObjectWP) objectSingleSipGateColl[i];
				_obj.ParentRoom = null;

				// Single gates zigzag over two rows: i = 0 goes to (100, 30), i = 1 to (100, 130),
				// i = 2 to (220, 30).
				_obj.Left = 100 + i / 2 * 120;
				_obj.Top = sipLeft + i % 2 * 100;

				oldParentPositions[_obj] = true;

			}
			//начинаем рассчет конечной позиции 

			//сервера
			for (int i = 0; i < objectServerColl.Count; i++)
			{
				CObjectWP _obj = (CObjectWP) objectServerColl[i];
				_obj.ParentRoom = null;

				// Servers sit 360 apart on one row. Their first logic child is set 36 right of the
				// server and 14 above its bottom edge, the same offset used for computer-phone
				// pairs below.
				int left = 100 + i * 360;
				int top  = fAX;
				_obj.Left = left;
				_obj.Top = top;

				if (_obj.LogicColl.Count > 0)
				{
					CObjectWP logicChild = _obj.LogicColl[0];
					logicChild.Left = left + _obj.Width + 36;
					logicChild.Top = top + _obj.Height - 14;
					oldParentPositions[logicChild] = true;
				}

				oldParentPositions[_obj] = true;
			}



			//лээеая левая колонка - (без sip учитываем) - позицию рассчитаем
			int border = 40;
			// The leaf pass starts 200 below the server row at x = 40. left_f and top_f act as a
			// cursor, and nextmax holds the widest item of the current column.
			int beginLeft = border;
			int beginTop = fAX + 200;

			int left_f = beginLeft;
			int top_f = beginTop;
			int nextmax = 0;

			for  (int i = 0; i < objectLeafs.Count; i++)
			{
				CObjectWP _obj = (CObjectWP)objectLeafs[i];

				if (oldParentPositions.Contains(_obj) == false)
				{
					// Objects owned by a multi-phone gate are placed with that gate later.
					if (regPhones.Contains(_obj.Id) == false)
					{
						int left = left_f + phoneWidth;
						int top = top_f;
						bool iswide = true;
						switch (_obj.Type)
						{
							case EObjectWPType.wptypeComputer:
								{
									_obj.Left = left;
									_obj.Top = top;

									oldParentPositions[_obj] = true;

									if (_obj.LogicColl.Count > 0)
									{
										CObjectWP aPhone = _obj.LogicColl[0];
										aPhone.Left = left + _obj.Width + 36;
										aPhone.Top = top + _obj.Height - 14;
										oldParentPositions[aPhone] = true;
										iswide = false;
									}
								}
								break;

							case EObjectWPType.wptypeAnalogPhone:
								{
									
									CObjectWPAnalogPhone phone = (CObjectWPAnalogPhone)_obj;
									// A phone with a logic parent is positioned next to its
									// computer when the computer is placed. The continue jumps to
									// the next loop item, so the cursor does not advance.
									if (phone.ParentLogic != null)
										continue;
									_obj.Left = left;
									_obj.Top = top;
									oldParentPositions[_obj] = true;
								}
								break;

							case EObjectWPType.wptypeUSBPhone:
								{
									CObjectWPUSBPhone phone = (CObjectWPUSBPhone)_obj;
									if (phone.ParentLogic != null)
										continue;
									_obj.Left = left;
									_obj.Top = top;
									oldParentPositions[_obj] = true;
								}
								break;

							case EObjectWPType.wptypeIpPhone:
								{
									CObjectWPIpPhone phone = (CObjectWPIpPhone)_obj;
									if (phone.ParentLogic != null)
										continue;
									_obj.Left = left;
									_obj.Top = top;
									oldParentPositions[_obj] = true;
								}
								break;

							case EObjectWPType.wptypeVirtualPhone:
								{
									CObjectWPVirtualPhone phone = (CObjectWPVirtualPhone)_obj;
									if (phone.ParentLogic != null)
										continue;
									_obj.Left = left;
									_obj.Top = top;
									oldParentPositions[_obj] = true;
								}
								break;

							default:
								continue;
						}

						// A computer with a phone takes 80 down and 230 across, and a lone item
						// takes 60 and 160. When the column overflows totalWidth, the cursor moves
						// right by nextmax and back to beginTop.
						top_f += (iswide == false) ? phoneHeight : phoneHeight_not_p;
						int maxX = (iswide == false) ? phoneWidth_2 : phoneHeight_p;

						if (nextmax < maxX)
							nextmax = maxX;

						if (top_f + phoneHeight / 2 > totalWidth)
						{
							left_f += nextmax;
							top_f = beginTop;
							nextmax = 0;
						}
					}
				}
			}

			oldStyle.Clear();

			//sip gate
			objectDoubleSipGateColl.Sort();
			// Each multi-phone gate gets its own block. Any open column is closed, gates after the
			// first are spaced by border, and the gate sits at the cursor. Its phones start 100
			// below beginTop, first the computer-phone pairs and then lone phones.
			for (int i = 0; i < objectDoubleSipGateColl.Count; i++)
			{
				CObjectWPSipGate _sipGate = (CObjectWPSipGate)objectDoubleSipGateColl[i];

				//попутно устанавливаем позиции app если таковые еще не указаны
				if (oldParentPositions.Contains(_sipGate) == false)
				{
					if (nextmax != 0)
					{
						left_f += nextmax;
						top_f = beginTop;
						nextmax = 0;
					}
					ArrayList childList = new ArrayList();
					ArrayList noChildList = new ArrayList();//no child

					for (int j = 0; j < _sipGate.TCPColl.Count; j++)
					{
						CObjectWP _wp = _sipGate.TCPColl[j];

						// Every TCPColl entry must implement IWPPhone; otherwise this cast throws
						// InvalidCastException.
						IWPPhone phone = (IWPPhone)_wp;
						if (phone.ParentLogic != null)
							childList.Add(phone);
						else
							noChildList.Add(phone);
					}

					if (i > 0)
						left_f += border;

					int newLeft = left_f + phoneWidth;
					int newTop = top_f;

					_sipGate.Left = newLeft;
					_sipGate.Top = newTop;

					oldParentPositions[_sipGate] = true;

					int newTop_2 = beginTop + phoneHeight + 20;
					int mylmostY = newTop_2;
					top_f = mylmostY;
					int maxY = 0;
					int maxLeftUnfixed = 0;
					int childNum = 0;
					int maxPC = 0;

					for (int j = 0; j < childList.Count; j++)
					{
						CObjectWP _wp = (CObjectWP)childList[j];
						CObjectWP parentWP = ((IWPPhone)_wp).ParentLogic;
						//позиция parent
						newLeft = left_f + phoneWidth;
						newTop = top_f;

						parentWP.Left = newLeft;
						parentWP.Top = newTop;

						//позиция child
						_wp.Left = newLeft + parentWP.Width + 36;
						_wp.Top = newTop + parentWP.Height - 14;

						// maxY tracks the lowest phone bottom plus 30, and maxLeftUnfixed the
						// rightmost phone edge plus mwe. Both are stored for routing the gate's
						// lines.
						maxY = Math.Max(maxY, _wp.Top + _wp.Height + 30);
						maxLeftUnfixed = Math.Max(maxLeftUnfixed, _wp.Left + _wp.Width + mwe);

						// childNum and maxPC grow only when nextmax is 0, that is, on the first
						// item of a fresh column, so they count columns rather than phones.
						// Example: 3 pairs with room for 2 per column give childNum 2.
						if (nextmax == 0)
						{
							childNum++;
							maxPC++;
						}

						nextmax = phoneWidth_2;
						top_f += phoneHeight;

						if (top_f + phoneHeight / 2 > totalWidth)
						{
							left_f += nextmax;
							top_f = mylmostY;
							nextmax = 0;
						}
					}

					for (int j = 0; j < noChildList.Count; j++)
					{
						CObjectWP _wp = (CObjectWP)noChildList[j];
						if (nextmax == 0)
						{
							maxPC++;
						}

						// A lone phone after pairs in the same column keeps nextmax at 230. It is
						// then moved right by StaticWP.m_SizeComputerX + 36 to line up with the
						// phones beside computers.
						nextmax = Math.Max(phoneHeight_p, nextmax);

						newLeft = left_f + phoneWidth;
						newTop = top_f;
						_wp.Left = newLeft + ((nextmax == phoneHeight_p) ? 0 : StaticWP.m_SizeComputerX + 36);
						_wp.Top = newTop;

						top_f += phoneHeight_not_p;
						

						maxY = Math.Max(maxY, _wp.Top + _wp.Height + 30);
						maxLeftUnfixed = Math.Max(maxLeftUnfixed, _wp.Left + _wp.Width + mwe);

						if (top_f + phoneHeight / 2 > totalWidth)
						{
							left_f += nextmax;
							top_f = mylmostY;
							nextmax = 0;
						}
					}

					// Entries are pair count, lone count, first phone row y, maxY, childNum, maxPC
					// and maxLeftUnfixed. The line routing reads indexes 3, 4 and 6.
					oldStyle[_sipGate.Id] = new object[] { childList.Count, noChildList.Count, mylmostY, maxY, childNum, maxPC, maxLeftUnfixed };
					// The next block starts right of this gate's rightmost phone, including the
					// mwe margin.
					left_f = maxLeftUnfixed;
					top_f = beginTop;
					if (nextmax != 0)
					{
						nextmax = 0;
						top_f = beginTop;
					}
				}//sip gate
			}

			// Leaves a 100 gap between the gate blocks and the remaining objects.
			left_f += 100;

			if (nextmax != 0)
			{
				left_f += nextmax;
				top_f = beginTop;
				nextmax = 0;
			}
			
			
			//реализация отображения
			for (int i = 0; i < objectOthers.Count; i++)
			{
				CObjectWP _obj = (CObjectWP)objectOthers[i];

				if (oldParentPositions.Contains(_obj) == false)
				{
					if (regPhones.Contains(_obj.Id) == false && (_obj is CObjectWPSipGate) == false)
					{
						int left = left_f + phoneLeft;
						int top = top_f;

						bool iswide = true;
						bool error = false;
						switch (_obj.Type)
						{
							case EObjectWPType.wptypeComputer:
								{
									_obj.Left = left;
									_obj.Top = top;
									oldParentPositions[_obj] = true;

									if (_obj.LogicColl.Count > 0)
									{
										CObjectWP childWP = _obj.LogicColl[0];
										childWP.Left = left + _obj.Width + 36;
										childWP.Top = top + _obj.Height - 14;
										oldParentPositions[childWP] = true;
										iswide = false;
									}
								}
								break;

							case EObjectWPType.wptypeAnalogPhone:
								{
									CObjectWPAnalogPhone phone = (CObjectWPAnalogPhone)_obj;
									if (phone.ParentLogic != null)
										continue;

									_obj.Left = left;
									_obj.Top = top;
									oldParentPositions[_obj] = true;
								}
								break;

							case EObjectWPType.wptypeUSBPhone:
								{
									CObjectWPUSBPhone phone = (CObjectWPUSBPhone)_obj;
									if (phone.ParentLogic != null)
										continue;

									_obj.Left = left;
									_obj.Top = top;
									oldParentPositions[_obj] = true;
								}
								break;

							case EObjectWPType.wptypeIpPhone:
								{
									CObjectWPIpPhone phone = (CObjectWPIpPhone)_obj;
									if (phone.ParentLogic != null)
										continue;

									_obj.Left = left;
									_obj.Top = top;
									oldParentPositions[_obj] = true;
								}
								break;

							case EObjectWPType.wptypeVirtualPhone:
								{
									CObjectWPVirtualPhone phone = (CObjectWPVirtualPhone)_obj;
									if (phone.ParentLogic != null)
										continue;

									_obj.Left = left;
									_obj.Top = top;
									oldParentPositions[_obj] = true;
								}
								break;

							default:
								error = true;
								break;
						}

						if (!error)
						{
							top_f += iswide ? phoneHeight_not_p : phoneHeight;
							int maxX = ((iswide == false) ? phoneWidth_2 : phoneHeight_p) - phoneWidth + phoneLeft;
							if (nextmax < maxX)
								nextmax = maxX;

							if (top_f + phoneHeight / 2 > totalWidth)
							{
								left_f += nextmax;
								top_f = beginTop;
								nextmax = 0;
							}
						}
					}
				}
			}

			//line
			for (int i = 0; i < m_LevelLineList.Count; i++)
			{
				CRelationLine _line = (CRelationLine)m_LevelLineList[i];
				
				ERelationType rType = _line.Type;

				CObjectWP _obj1 = _line.Object1;
				CObjectWP _obj2 = _line.Object2;
				// Orders the ends by type value so the branch tests below on _obj1 and _obj2 do
				// not depend on which end the line stored.
				if (_obj1.Type > _obj2.Type)
				{
					CObjectWP _obj3 = _obj1;
					_obj1 = _obj2;
					_obj2 = _obj3;
				}

				// typeIdx shifts segments by typeIdx * 5 pixels (typeIdx * 3 on some offsets), so
				// lines of different relation types run side by side. A value of 3 is folded onto
				// 2, so those two types share an offset.
				int typeIdx = (int)rType - 7;
				if (typeIdx == 3)
					typeIdx = 2;

					

				_line.Points.Clear();
				//line points


				if (rType == ERelationType.rtypeLogic || rType == ERelationType.rtypeUSB)
				{
					// Logic and USB relations are a straight segment from centre to centre.
					_line.Points.Add(new Point(_obj1.Left + _obj1.Width / 2, _obj1.Top + _obj1.Height / 2));
					_line.Points.Add(new Point(_obj2.Left + _obj2.Width / 2, _obj2.Top + _obj2.Height / 2));
				}
				else
				{
					_line.Points.Add(new Point(_obj1.Left + _obj1.Width / 2, _obj1.Top + _obj1.Height / 2));

					//sipgate
					if (_obj1.Type == EObjectWPType.wptypeServer && _obj2.Type == EObjectWPType.wptypeSipGate && ((CObjectWPSipGate)_obj2).TCPColl.Count == 0)
					{
						_line.Points.Add(new Point(_obj1.Left + _obj1.Width / 2, _obj1.Top + _obj1.Height / 2 - 25 + typeIdx * 5));
						_line.Points.Add(new Point(_obj1.Left + _obj1.Width / 2 + 40, _obj1.Top + _obj1.Height / 2 - 10 + typeIdx * 5 - 40));
						_line.Points.Add(new Point(_obj1.Left + _obj1.Width / 2 + 40, _obj1.Top - _obj1.Height / 10 - 10 + typeIdx * 5));
						if (_obj2.Top < 100)
						{
							_line.Points.Add(new Point(40, _obj1.Top - _obj1.Height / 10 - 10 + typeIdx * 5));
							_line.Points.Add(new Point(40, _obj1.Top - _obj1.Height / 10 - 10 + typeIdx * 5 - 100));
							_line.Points.Add(new Point(_obj2.Left + _obj2.Width / 2, _obj1.Top - _obj1.Height / 10 - 10 + typeIdx * 5 - 100));
							_line.Points.Add(new Point(_obj2.Left + _obj2.Width / 2, _obj2.Top + _obj2.Height / 2 - 10 + typeIdx * 5));
						}
						else
						{
							_line.Points.Add(new Point(_obj2.Left + _obj2.Width / 2, _obj1.Top - _obj1.Height / 10 - 10 + typeIdx * 5));
							_line.Points.Add(new Point(_obj2.Left + _obj2.Width / 2, _obj2.Top + _obj2.Height / 2 - 10 + typeIdx * 5));
						}

					}
					else
					{
						//Server
						if (_obj1.Type == EObjectWPType.wptypeServer)
						{
							// Server lines run right to Left + 3 * Width, then to the bus at fY,
							// and along it to 60 left of _obj2. Computer lines do the same but
							// leave 60 to the left of the computer.
							_line.Points.Add(new Point(_obj1.Left + _obj1.Width / 2, _obj1.Top + _obj1.Height / 2 - 10 + typeIdx * 5));
							_line.Points.Add(new Point(_obj1.Left + _obj1.Width * 3 - typeIdx * 5 - 20, _obj1.Top + _obj1.Height / 2 - 10 + typeIdx * 5));
							_line.Points.Add(new Point(_obj1.Left + _obj1.Width * 3 - typeIdx * 5 - 20, fY + typeIdx * 5));
							_line.Points.Add(new Point(_obj2.Left - 60 + typeIdx * 5, fY + typeIdx * 5));
						}//client
						else if (_obj1.Type == EObjectWPType.wptypeComputer)
						{
							_line.Points.Add(new Point(_obj1.Left + _obj1.Width / 2, _obj1.Top + _obj1.Height / 2 - 6 + typeIdx * 3));
							_line.Points.Add(new Point(_obj1.Left - 60 + typeIdx * 5, _obj1.Top + _obj2.Height / 2 - 6 + typeIdx * 3));
							_line.Points.Add(new Point(_obj1.Left - 60 + typeIdx * 5, fY + typeIdx * 5));
							_line.Points.Add(new Point(_obj2.Left - 60 + typeIdx * 5, fY + typeIdx * 5));
						}

						bool hasLeft = false;
						bool hasUp = false;
						//default
						if (_obj2 is IWPPhone && ((IWPPhone)_obj2).ParentLogic != null)
						{
							if (((IWPPhone)_obj2).ParentLogic.Type == EObjectWPType.wptypeServer)
							{
								hasUp = true;
							}
							else
							{
								hasLeft = true;
							}
						}

						//virtual-sip
						if (_obj2 is CObjectWPVirtualPhone && ((CObjectWPVirtualPhone)_obj2).ParentVirtual is CObjectWPSipGate)
						{
							_line.Points.Clear();
							_line.Points.Add(new Point(_obj1.Left + _obj1.Width / 2, _obj1.Top + _obj1.Height / 2));

							object[] data = oldStyle[_obj1.Id] as object[];
							int skeyTop = (int)data[3];
							int noPhoneLen = (int)data[4];
							int maxPX = (int)data[6];
							if (noPhoneLen <= 1)
							{
								_line.Points.Add(new Point(_obj2.Left + _obj2.Width + mwe, _obj1.Top + _obj1.Height / 2));
							}
							else
							{
								_line.Points.Add(new Point(maxPX, _obj1.Top + _obj1.Height / 2));
								_line.Points.Add(new Point(maxPX, skeyTop));
								_line.Points.Add(new Point(_obj2.Left + _obj2.Width + mwe, skeyTop));
							}
							_line.Points.Add(new Point(_obj2.Left + _obj2.Width + mwe, _obj2.Top + _obj2.Height / 2));
							_line.Points.Add(new Point(_obj2.Left + _obj2.Width / 2, _obj2.Top + _obj2.Height / 2));
							_line.Points.Add(new Point(_obj2.Left + _obj2.Width / 2, _obj2.Top + _obj2.Height / 2));
						}
						//computer-sip
						else
						{
							if (_obj2.Type == EObjectWPType.wptypeComputer)
							{
								
								CObjectWPComputer comp = _obj2 as CObjectWPComputer;

								// A computer whose first logic child is a virtual phone on a sip
								// gate drops the last bus point. The line then runs around under
								// the gate, 30 below its bottom, before reaching the computer.
								if (comp.LogicColl.Count > 0 &&
									comp.LogicColl[0] is CObjectWPVirtualPhone &&
									((CObjectWPVirtualPhone)comp.LogicColl[0]).ParentVirtual is CObjectWPSipGate)
								{
									CObjectWPSipGate skg = ((CObjectWPVirtualPhone)comp.LogicColl[0]).ParentVirtual as CObjectWPSipGate;
									_line.Points.RemoveAt(_line.Points.Count - 1);

									_line.Points.Add(new Point(skg.Left - 60 + typeIdx * 5, fY + typeIdx * 5));
									_line.Points.Add(new Point(skg.Left - 60 + typeIdx * 5, skg.Top + skg.Height + 30));
									_line.Points.Add(new Point(_obj2.Left - 60 + typeIdx * 5, skg.Top + skg.Height + 30));
								}
															
							}


							//default p
							if (hasLeft)
							{
								// Replaces the last bus point with a path 70 further left that
								// climbs above the phone and comes down into its centre.
								_line.Points.RemoveAt(_line.Points.Count - 1);

								_line.Points.Add(new Point(_obj2.Left - 60 + typeIdx * 5 - 70, fY + typeIdx * 5));

								_line.Points.Add(new Point(_obj2.Left - 60 + typeIdx * 5 - 70, _obj2.Top - _obj2.Height / 2 - 5));

								_line.Points.Add(new Point(_obj2.Left + _obj2.Width / 2, _obj2.Top - _obj2.Height / 2 - 5));
								_line.Points.Add(new Point(_obj2.Left + _obj2.Width / 2, _obj2.Top + _obj2.Height / 2));
							}//default pp
							else if (hasUp)
							{
								// Removes the three bus points, keeping the start and the first
								// offset point. The line then drops vertically from the server's
								// level into the phone.
								_line.Points.RemoveAt(_line.Points.Count - 1);
								_line.Points.RemoveAt(_line.Points.Count - 1);
								_line.Points.RemoveAt(_line.Points.Count - 1);

								_line.Points.Add(new Point(_obj2.Left + _obj2.Width / 2, _obj1.Top + _obj1.Height / 2 - 10 + typeIdx * 5));
								_line.Points.Add(new Point(_obj2.Left + _obj2.Width / 2, _obj2.Top + _obj2.Height / 2));
							}else
							{
								// Default tail: from the bus point the line turns along the
								// target's row and ends in its centre.
								_line.Points.Add(new Point(_obj2.Left - 60 + typeIdx * 5, _obj2.Top + _obj2.Height / 2 - 6 + typeIdx * 3));

								_line.Points.Add(new Point(_obj2.Left + _obj2.Width / 2, _obj2.Top + _obj2.Height / 2 - 6 + typeIdx * 3));
								_line.Points.Add(new Point(_obj2.Left + _obj2.Width / 2, _obj2.Top + _obj2.Height / 2));
							}
						}
						//computer-sip end
					}

				}
			}



			//Устанавливаем отображение из положения
			Locate(new Point(0, 0), true);
		}
	}
}
