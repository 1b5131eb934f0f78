using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces.Drawing
{
	public partial class WPEditorControl : UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
	{
		//Построить линию связи между двумя объектами полиморфно.
		CRelationLine BuildRelationLineLocal(int idx, CObjectWP o1, CObjectWP o2, ERelationType type, string title)
		{
			CRelationLine l = null;

			//1. Проверяем соответствует ли хранимое отношение объектов с запрошенным типом связи линии.
			if (this.GetRelationType(idx, true) != type && this.GetRelationType(idx, false) != type)
			{
				//Если не соответствует - выходим.
				return l;
			}

			//2. Забираем ассоциативные массивы у объектов.
			switch (type)
			{
				case ERelationType.rtypeTCP:
					//TCP-отношение
					if (idx == 11 || idx == 12 || idx == 13 || idx == 34) //о-ШСЛС или Сервер-ШСЛС или ШСЛС-ШСЛС
					{
						IWPParentLAN o1_tcp = o1 as IWPParentLAN;
						IWPLAN o2_tcp = o2 as IWPLAN;

						//2. Проверяем существует-ли в системе уровней линия tcp  типа, соединяющая эти два объекта
						//2.1. Существует
						if (o1_tcp.TCPColl.Contains(o2.Id))
						{
							RelationLineItemCollection hash_tcp = (RelationLineItemCollection)ObjectLineHash[o1.Id];
							int tcp_line_idx = hash_tcp.GetIndexByObject(o2, 0, type);
							l = hash_tcp[tcp_line_idx];
							l.Type = type;
						}
						else
						{
							//2.2. Не существует
							//2.2.1. Создаем линию
							l = new CRelationLine(type, o1, o2);

							//2.2.2. Занести линию в соотв. коллекции
							RelationLineItemCollection c1 = (RelationLineItemCollection)ObjectLineHash[o1.Id];
							RelationLineItemCollection c2 = (RelationLineItemCollection)ObjectLineHash[o2.Id];
							// The per-object line lists in ObjectLineHash are created lazily. The
							// same line object goes into both ends' lists.
							if (c1 == null)
							{
								c1 = new RelationLineItemCollection();
								ObjectLineHash[o1.Id] = c1;
							}
							if (c2 == null)
							{
								c2 = new RelationLineItemCollection();
								ObjectLineHash[o2.Id] = c2;
							}
							c1.Add(l);
							c2.Add(l);

							//2.2.3. Если предок уже существует - ищем и удаляем линию от старого предка к дочернему объекту (если она есть)
							if (o2_tcp.ParentLAN != null)
							{
								ClearPreviousRelation(o2_tcp.ParentLAN as CObjectWP, o2_tcp.ParentLAN.TCPColl, o2_tcp as CObjectWP, type);
							}

							//2.2.4. Проставить отношения между объектами
							//Проставить связь между объектом и компьютером
							o1_tcp.TCPColl.Add(o2);
							o2_tcp.ParentLAN = o1_tcp;


						}

						//3. Производим обновление интерфейса связанного с данной линией объекта
						//Линия отношения соединена с компьютером - обновляем интерфейсвсей цепочки объектов USB-связи
						if (o2 is CObjectWPComputer)
						{
							CObjectWPComputer compTemp = o2 as CObjectWPComputer;
							for (int j = 0; j < compTemp.LogicColl.Count; j++)
							{
								CObjectWPUSBPhone usb = compTemp.LogicColl[j] as CObjectWPUSBPhone;
								if (usb != null)
								{
									this.UpdateUSBIntLine(usb);
								}
							}
						}
						else if (o2 is CObjectWPIpPhone) //Линия отношения соединена с АТС - дополняем интерфейс объекта ipphone
						{
							CObjectWPIpPhone ip2 = o2 as CObjectWPIpPhone;
							if (ip2.IntLine != null)
								ip2.IntLine.Caption = ip2.Name;
							
							// An IP phone gets a fresh line Guid and an IntLine of type ltNone
							// only once. Later rebuilds keep its existing identity.
							if (ip2.LineGuid == Guid.Empty)
							{
								ip2.LineGuid = Guid.NewGuid();
								ip2.IntLine = new lanvaria.Objects.CIntLine();
								ip2.IntLine.LineType = lanvaria.Objects.ELineType.ltNone;
								ip2.IntLine.ID = ip2.LineGuid;
							}
							
							this.UpdateIPIntLine(ip2);
						}
						else if (o2 is CObjectWPSipGate)
						{
							//Дополняем интерфейс вируальных телефонов, которые принадлежат тлф-шлюзу
							CObjectWPSipGate gate = o2 as CObjectWPSipGate;
							// A SIP gate's virtual phones hang off it through TCPColl, and their
							// interface lines depend on the gate's parent.
							for (int j = 0; j < gate.TCPColl.Count; j++)
							{
								CObjectWPVirtualPhone vp = gate.TCPColl[j] as CObjectWPVirtualPhone;
								if (vp != null)
								{
									this.UpdateVirtIntLine(vp);
								}
							}
						}
					}
					break;
				case ERelationType.rtypeFXS:
					//FXS-отношение
					if (idx == 14) //Сервер-FXS
					{
						CObjectWPServer o1_fxs = o1 as CObjectWPServer;
						CObjectWPAnalogPhone o2_fxs = o2 as CObjectWPAnalogPhone;

						//2. Проверяем существует-ли в системе уровней линия TCP типа, соединяющая эти два объекта
						//2.1. Существует
						if (o1_fxs.FXSColl.Contains(o2.Id))
						{
							RelationLineItemCollection hash_fxs = (RelationLineItemCollection)ObjectLineHash[o1.Id];
							int tcp_line_idx = hash_fxs.GetIndexByObject(o2, 0, type);
							l = hash_fxs[tcp_line_idx];
							l.Type = type;
						}
						else
						{
							//2.2. Не существует
							//2.2.0. Проверяем существует-ли свободный порт на данном ApiServer.
							Guid fxs_id = this.SearchEmptyFxsId(o1_fxs);

							// An FXS line needs a free port Guid on the server. With no free port,
							// no line is created, a notice is shown and l stays null.
							if (fxs_id.CompareTo(Guid.Empty) != 0)
							{
								//2.2.1. Создаем линию
								l = new CRelationLine(type, o1, o2);

								//2.2.2. Занести линию в соотв. коллекции
								RelationLineItemCollection c1 = (RelationLineItemCollection)ObjectLineHash[o1.Id];
								RelationLineItemCollection c2 = (RelationLineItemCollection)ObjectLineHash[o2.Id];
								if (c1 == null)
								{
									c1 = new RelationLineItemCollection();
									ObjectLineHash[o1.Id] = c1;
								}
								if (c2 == null)
								{
									c2 = new RelationLineItemCollection();
									ObjectLineHash[o2.Id] = c2;
								}
								c1.Add(l);
								c2.Add(l);

								//2.2.3. Если предок уже существует - ищем и удаляем линию от старого предка к дочернему объекту (если она есть)
								if (o2_fxs.ParentFXS != null)
								{
									ClearPreviousRelation(o2_fxs.ParentFXS, (o2_fxs.ParentFXS as CObjectWPServer).FXSColl, o2_fxs, type);
								}

								//2.2.4. Проставить отношения между объектами
								o1_fxs.FXSColl.Add(o2);
								o2_fxs.ParentFXS = o1;
								// The analog phone takes the server's own IntLine for that port
								// rather than a new one, so its caption is written onto the
								// server's port entry.
								o2_fxs.LineGuid = fxs_id;
								o2_fxs.IntLine = o1_fxs.IntLines.GetById(fxs_id);
								o2_fxs.IntLine.Caption = o2_fxs.Name;
							}
							else
							{
								string msg = "У сервера нет свободных портов";
								msg = Lang.Get(m_LangPref + "notify.nofreeports", msg);
								lanvariaMB.ShowInfo(msg);
							}
						}
					}
					break;
				case ERelationType.rtypeLogic:
					//LOGIC-отношение
					if (idx == 12 || idx == 14 || idx == 15 || idx == 16 || idx == 22 || idx == 24 || idx == 25 || idx == 26)
					{
						IWPPC o1_logic = o1 as IWPPC;
						IWPPhone o2_logic = o2 as IWPPhone;

						//2. Проверяем существует-ли в системе уровней линия USB типа, соединяющая эти два объекта
						//2.1. Существует
						if (o1_logic.LogicColl.Contains(o2.Id))
						{
							RelationLineItemCollection hash_logic = (RelationLineItemCollection)ObjectLineHash[o1.Id];
							int log_line_idx = hash_logic.GetIndexByObject(o2, 0, type);
							l = hash_logic[log_line_idx];
							l.Type = type;
						}
						else
						{
							//2.2. Не существует
							//2.2.1. Создаем линию
							l = new CRelationLine(type, o1, o2);

							//2.2.2. Занести линию в соотв. коллекции
							RelationLineItemCollection c1 = (RelationLineItemCollection)ObjectLineHash[o1.Id];
							RelationLineItemCollection c2 = (RelationLineItemCollection)ObjectLineHash[o2.Id];
							if (c1 == null)
							{
								c1 = new RelationLineItemCollection();
								ObjectLineHash[o1.Id] = c1;
							}
							if (c2 == null)
							{
								c2 = new RelationLineItemCollection();
								ObjectLineHash[o2.Id] = c2;
							}
							c1.Add(l);
							c2.Add(l);

							//2.3.1. Предварительно проверяем - есть любое отношение logic или usb к одному из каких-либо двух объектов.Если есть - удаляем
							for (int j = 0; j < c1.Count; j++)
							{
								CRelationLine lineTemp = c1[j];
								//Если линия logic или usb - удаляем ее
								if (lineTemp.Type == ERelationType.rtypeLogic || lineTemp.Type == ERelationType.rtypeUSB)
								{
									if (lineTemp != l)
									{
										ClearPreviousRelation(lineTemp);
									}
								}
							}

							//2.2.3. Если предок уже существует - ищем и удаляем линию от старого предка к дочернему объекту (если она есть)
							if (o2_logic.ParentLogic != null)
							{
								this.ClearPreviousRelation(o2_logic.ParentLogic, (o2_logic.ParentLogic as IWPPC).LogicColl, o2_logic as CObjectWP, ERelationType.rtypeLogic);
								this.ClearPreviousRelation(o2_logic.ParentLogic, (o2_logic.ParentLogic as IWPPC).LogicColl, o2_logic as CObjectWP, ERelationType.rtypeUSB);
							}

							//2.2.4. Проставить отношения между объектами
							o1_logic.LogicColl.Add(o2);
							o2_logic.ParentLogic = o1;
							if ((o2_logic is CObjectWPUSBPhone) && (o2_logic.IntLine != null))
							{
								o2_logic.IntLine.Caption = o2.Name;
							}
						}

						//11.09.2008 - Исправлена ошибка при симуляции установки - нужно, чтобы у IntLine была подпись при добавлении или изменении связи phone-phone
						if (o2_logic is CObjectWPUSBPhone)
						{
							CObjectWPUSBPhone usbLink = o2_logic as CObjectWPUSBPhone;
							Guid guidUsbLink = usbLink.LineGuid;
							// The USB phone's IntLine is created once, with type ltVirtual, keyed
							// by the new LineGuid. It is refreshed every time, whether the line is
							// new or existing.
							if (guidUsbLink.CompareTo(Guid.Empty) == 0)
							{
								usbLink.LineGuid = Guid.NewGuid();
								usbLink.IntLine = new lanvaria.Objects.CIntLine();
								usbLink.IntLine.LineType = lanvaria.Objects.ELineType.ltVirtual;
								usbLink.IntLine.ID = usbLink.LineGuid;
							}

							this.UpdateUSBIntLine(usbLink);
						}
					}
					break;
				case ERelationType.rtypeUSB:
					//USN-отношение
					if (idx == 15 || idx == 25) //Компьютер - КПТ или КПТ - КПТ
					{
						IWPPC o1_usb = o1 as IWPPC;
						CObjectWPUSBPhone o2_usb = o2 as CObjectWPUSBPhone;

						//2. Проверяем существует-ли в системе уровней линия USB типа, соединяющая эти два объекта
						//2.1. Существует
						if (o1_usb.LogicColl.Contains(o2.Id))
						{
							RelationLineItemCollection hash_usb = (RelationLineItemCollection)ObjectLineHash[o1.Id];
							int usb_line_idx = hash_usb.GetIndexByObject(o2, 0, type);
							l = hash_usb[usb_line_idx];
							l.Type = type;
						}
						else
						{
							//2.2. Не существует
							//2.2.1. Создаем линию
							l = new CRelationLine(type, o1, o2);

							//2.2.2. Занести линию в соотв. коллекции
							RelationLineItemCollection c1 = (RelationLineItemCollection)ObjectLineHash[o1.Id];
							RelationLineItemCollection c2 = (RelationLineItemCollection)ObjectLineHash[o2.Id];
							if (c1 == null)
							{
								c1 = new RelationLineItemCollection();
								ObjectLineHash[o1.Id] = c1;
							}
							if (c2 == null)
							{
								c2 = new RelationLineItemCollection();
								ObjectLineHash[o2.Id] = c2;
							}
							c1.Add(l);
							c2.Add(l);

							//2.3.1. Предварительно проверяем - есть любое отношение logic или usb к одному из каких-либо двух объектов.Если есть - удаляем
							for (int j = 0; j < c1.Count; j++)
							{
								CRelationLine lineTemp = c1[j];
								//Если линия logic или usb - удаляем ее
								if (lineTemp.Type == ERelationType.rtypeLogic || lineTemp.Type == ERelationType.rtypeUSB)
								{
									if (lineTemp != l)
									{
										ClearPreviousRelation(lineTemp);
									}
								}
							}

							//2.2.3. Если предок уже существует - ищем и удаляем линию от старого предка к дочернему объекту (если она есть)
							if (o2_usb.ParentLogic is IWPPC)
							{
								this.ClearPreviousRelation(o2_usb.ParentLogic, o2_usb.ParentLogic.LogicColl, o2_usb, ERelationType.rtypeLogic);
								this.ClearPreviousRelation(o2_usb.ParentLogic, o2_usb.ParentLogic.LogicColl, o2_usb, ERelationType.rtypeUSB);
							}

							//2.2.4. Проставить отношения между объектами
							o1_usb.LogicColl.Add(o2);
							o2_usb.ParentLogic = o1;
							if (o2_usb.IntLine != null)
							{
								o2_usb.IntLine.Caption = o2_usb.Name;
							}
						}

						if (o2_usb.LineGuid.CompareTo(Guid.Empty) == 0)
						{
							o2_usb.LineGuid = Guid.NewGuid();
							o2_usb.IntLine = new lanvaria.Objects.CIntLine();
							o2_usb.IntLine.LineType = lanvaria.Objects.ELineType.ltVirtual;
							o2_usb.IntLine.ID = o2_usb.LineGuid;
						}

						this.UpdateUSBIntLine(o2_usb);
					}
					break;
				case ERelationType.rtypeVirtual:
					if ((idx == 16) || (idx == 36)) //Компьютер - вирт
					{
						IWPParentLAN o1_tcp = o1 as IWPParentLAN;
						CObjectWPVirtualPhone o2_tcp = o2 as CObjectWPVirtualPhone;

						//2. Проверяем существует-ли в системе уровней линия TCP типа, соединяющая эти два объекта
						//2.1. Существует
						if (o1_tcp.TCPColl.Contains(o2.Id))
						{
							RelationLineItemCollection hash_tcp = (RelationLineItemCollection)ObjectLineHash[o1.Id];
							int tcp_line_idx = hash_tcp.GetIndexByObject(o2, 0, type);
							l = hash_tcp[tcp_line_idx];
							l.Type = type;
						}
						else
						{
							//2.2. Не существует
							//2.2.1. Создаем линию
							l = new CRelationLine(type, o1, o2);

							//2.2.2. Занести линию в соотв. коллекции
							RelationLineItemCollection c1 = (RelationLineItemCollection)ObjectLineHash[o1.Id];
							RelationLineItemCollection c2 = (RelationLineItemCollection)ObjectLineHash[o2.Id];
							if (c1 == null)
							{
								c1 = new RelationLineItemCollection();
								ObjectLineHash[o1.Id] = c1;
							}
							if (c2 == null)
							{
								c2 = new RelationLineItemCollection();
								ObjectLineHash[o2.Id] = c2;
							}
							c1.Add(l);
							c2.Add(l);

							//2.2.3. Если предок уже существует - ищем и удаляем линию от старого предка к дочернему объекту (если она есть)
							if (o2_tcp.ParentVirtual != null)
							{
								this.ClearPreviousRelation(o2_tcp.ParentVirtual, (o2_tcp.ParentVirtual as IWPParentLAN).TCPColl, o2_tcp, type);
							}

							//2.2.4. Проставить отношения между объектами
							//Проставить связь между объектом и компьютером
							o1_tcp.TCPColl.Add(o2);
							o2_tcp.ParentVirtual = o1_tcp as CObjectWP;
						}

						//11.09.2008 - Исправлена ошибка при симуляции установки - нужно, чтобы у IntLine была подпись при добавлении или изменении связи phone-phone
						if (o2_tcp.IntLine != null)
						{
							o2_tcp.IntLine.Caption = o2_tcp.Name;
						}

						// The virtual phone's IntLine is created only when it has no Guid yet. The
						// caption above is set only if an IntLine existed before this step.
						if (o2_tcp.LineGuid == Guid.Empty)
						{
							o2_tcp.LineGuid = Guid.NewGuid();
							o2_tcp.IntLine = new lanvaria.Objects.CIntLine();
							o2_tcp.IntLine.LineType = lanvaria.Objects.ELineType.ltVirtIpPhone;
							o2_tcp.IntLine.ID = o2_tcp.LineGuid;
						}

						this.UpdateVirtIntLine(o2_tcp);
					}
					break;
			}
			
			return l;
		}

		/// <summary>
		/// Определяет тип организуемой отношениями связи между элементами,
		/// определенными переменной idx на прямом или обратном ходе, в зависимости
		/// от флага forward.
		/// </summary>
		/// <param name="idx">Индекс типа связи для пары объектов.</param>
		/// <param name="forward">Идентфикатор запрошенного направления. True - прямое, false - обратное.</param>
		/// <returns></returns>
		private ERelationType GetRelationType(int idx, bool forward)
		{
			// Checks run in order and the first match wins. In the forward pass the TCP, FXS, USB
			// and Virtual branches catch 12, 14, 15, 16 and 25, so the Logic branch there only
			// ever returns for 22, 24 and 26. Anything unlisted falls through to rtypeGeneral.
			if (forward)
			{
				if (idx == 11 || idx == 12 || idx == 13 || idx == 34) //о-ШСЛС или Сервер-ШСЛС или ШСЛС-ШСЛС
				{
					return ERelationType.rtypeTCP;
				}
				else if (idx == 14) //Сервер-FXS
				{
					return ERelationType.rtypeFXS;
				}
				else if (idx == 15 || idx == 25) //Компьютер-КПТ или КПТ-КПТ
				{
					return ERelationType.rtypeUSB;
				}
                else if ((idx == 16) || (idx == 36)) //Компьютер-вирт
				{
					return ERelationType.rtypeVirtual;
				}
                else if ((idx == 12) || (idx == 14) || (idx == 15) || (idx == 16) || (idx == 22) || (idx == 24) || (idx == 25) || (idx == 26))
				{
					return ERelationType.rtypeLogic;
				}
			}
			else
			{
				if ((idx == 12) || (idx == 14) || (idx == 15) || (idx == 16) || (idx == 22) || (idx == 24) || (idx == 25) || (idx == 26))
				{
					return ERelationType.rtypeLogic;
				}
				else if (idx == 11 || idx == 12 || idx == 13) //о-ШСЛС или Сервер-ШСЛС или ШСЛС-ШСЛС
				{
					return ERelationType.rtypeTCP;
				}
				else if (idx == 14) //Сервер-FXS
				{
					return ERelationType.rtypeFXS;
				}
				else if (idx == 15 || idx == 25) //Компьютер-КПТ или КПТ-КПТ
				{
					return ERelationType.rtypeUSB;
				}
                else if ((idx == 16) || (idx == 36)) //Компьютер-вирт
				{
					return ERelationType.rtypeVirtual;
				}
			}

			return ERelationType.rtypeGeneral;
		}

		//Определяет, возможно ли соединить выбранную пару элементов, на основе текущего типа линии связи.
		private bool CanBuildLine()
		{
			// If either side is not a CObjectWP, this overload allows the line, because ifnothing
			// is true.
			return CanBuildLine(TransferingObjects[0], TransferTo, true);
		}

		private bool CanBuildLine(object obj1, object obj2, bool ifnothing)
		{
			CObjectWP o1 = obj1 as CObjectWP;
			CObjectWP o2 = obj2 as CObjectWP;

			if (o1 == null || o2 == null)
				return ifnothing;

			//Определяем порядок объектов так, чтобы взаимодействия между ними определялось в 1 проход.
			if (o1.Type > o2.Type)
			{
				CObjectWP temp = o1;
				o1 = o2;
				o2 = temp;
			}

			int reltype = this.GetRelationIndex(o1, o2);

			switch (this.ActiveRelation)
			{
				case ERelationType.rtypeGeneral:
					if (reltype > 0)
						return true;
					break;
				case ERelationType.rtypeTCP:
					if (reltype == 11 || reltype == 12 || reltype == 13 || reltype == 34)
					{
						return true;
					}
					break;
				case ERelationType.rtypeFXS:
					if (reltype == 14)
					{
						return true;
					}
					break;
				case ERelationType.rtypeLogic:
					if (reltype == 12 || reltype == 14 || reltype == 15 || reltype == 22 || reltype == 24 || reltype == 25)
					{
						return true;
					}
					break;
				case ERelationType.rtypeUSB:
					if (reltype == 15 || reltype == 25)
					{
						return true;
					}
					break;
			}
			return false;
		}

		//Определяет координаты линии в соответствии с абстрактным типом отношения между парой объектов.

		private void MoveRelationLine(CRelationLine L)
		{
			CObjectWP o1 = L.Object1;
			CObjectWP o2 = L.Object2;
			Point p1;
			Point p2;

			// The end points are object centres, using integer halves. A 5-pixel-wide object at
			// Left 0 gives a centre X of 2.
			p1 = new Point(o1.Left + o1.Width / 2, o1.Top + o1.Height / 2);
			p2 = new Point(o2.Left + o2.Width / 2, o2.Top + o2.Height / 2);


			EGraphicType t = L.GraphicType;
			switch (t)
			{
				case EGraphicType.gtUserDefine:
					// A new user-defined line starts as a straight two-point segment from centre
					// to centre.
					if (L.Points.Count==0)
					{
						L.Points.Add(p1);
						L.Points.Add(p2);
					}
					else
					{
						Point P0 = (Point)L.Points[0];
						Point PN = (Point)L.Points[L.Points.Count - 1];
						// If both end points moved by the same offset as their objects, the whole
						// shape is shifted, keeping user-drawn bends. Otherwise only the two end
						// points are snapped to the object centres. For example, with P0 = (10,10)
						// and p1 = (15,12), every vertex moves by (5,2).
						if (P0.X - p1.X == PN.X - p2.X && P0.Y - p1.Y == PN.Y - p2.Y)
						{                //Произвести смещение вершин, соответствующее смещению позиции источника.
							for (int j = 0; j < L.Points.Count; j++)
							{
								Point v = (Point)L.Points[j];
								v.Offset(p1.X - P0.X, p1.Y - P0.Y);
								L.Points[j] = v;
							}
						}
						else
						{
							L.Points[0] = p1;
							L.Points[L.Points.Count - 1] = p2;
						}
					}
					break;
			}
		}


		//Обновляет ассоциативные массивы объектов - находит слои областей и комнату, в которой находится объект на плоскости.
		private void UpdateCovering()
		{
			//Очищаем все ссылки на объекты, в которые может входить объект, на основании списка объектов, содержащихся на настоящий момент в
			//ассоциативных массивах области и комнаты на данном слое.
			for (int i = 0; i < m_LevelObjectList.Count; i++)
			{
				CObjectWP obj = (CObjectWP)m_LevelObjectList[i];
				switch (obj.Type)
				{
					case EObjectWPType.wptypeRegion:
						(obj as CObjectWPRegion).RoomColl.Clear();
						continue;
					case EObjectWPType.wptypeRoom:
						(obj as CObjectWPRoom).ObjectColl.Clear();
						(obj as CObjectWPRoom).ParentRegion = null;
						continue;
					case EObjectWPType.wptypeServer:
					case EObjectWPType.wptypeSipGate:
					case EObjectWPType.wptypeComputer:
					case EObjectWPType.wptypeAnalogPhone:
					case EObjectWPType.wptypeUSBPhone:
					case EObjectWPType.wptypeIpPhone:
					case EObjectWPType.wptypeVirtualPhone:
						(obj as IWP).ParentRoom = null;						
						continue;
				}
			}

			this.UpdateRegionCovering();
			this.UpdateRoomCovering();
		}

		private void UpdateRegionCovering()
		{
			//Определяем к какому слою относятся объекты - ищем область, в которую входит объект.
			for (int i = 0; i < m_LevelObjectList.Count; i++)
			{
				CObjectWP region = (CObjectWP)m_LevelObjectList[i];
				// This assumes m_LevelObjectList holds regions first, then rooms, then devices.
				// The scan stops at the first non-region, and a reordered list would silently
				// leave links unset.
				if (region.Type != EObjectWPType.wptypeRegion)
				{
					//14.11.2007 - Эффективно завершаем работу алгоритма, если список объектов представлен сначала обектами-областьми.
					//В онном многоуровневой структуры дальнейший расчет бессмыслен.
					//Если не будет реализовано дополнительное условие - требуется дополнительное условие, чтобы при перемещении объектов из одной области в другую все заработало корректно.
					return;
				}

				CObjectWPRegion reg = (region as CObjectWPRegion);

				for (int j = i + 1; j < m_LevelObjectList.Count; j++)
				{
					CObjectWP obj = (CObjectWP)m_LevelObjectList[j];
					if (obj.Type != EObjectWPType.wptypeRegion && obj.Type != EObjectWPType.wptypeRoom)
						break; //Это эффективность и точность вычислений с 1 прохода. Основная старая проблема.

					if (obj.Type == EObjectWPType.wptypeRoom)
					{
						// Only rooms lying fully inside the region's rectangle on the current
						// level are attached. A room already held elsewhere is moved, and a later
						// region in the list that also covers it wins.
						if (obj.InSelectionFull(0, 0, reg.Left, reg.Top, reg.Left + reg.Width, reg.Top + reg.Height, m_CurrentLevel))
						{
							CObjectWPRoom room = obj as CObjectWPRoom;
							if (room.ParentRegion != null)
								room.ParentRegion.RoomColl.Remove(room);
							room.ParentRegion = reg;
							reg.RoomColl.Add(room);
						}
					}
				}
			}
		}

		private void UpdateRoomCovering()
		{
			//Определяем к какому слою относятся объекты - ищем область, в которую входит объект.
			for (int i = 0; i < m_LevelObjectList.Count; i++)
			{
				CObjectWP room = (CObjectWP)m_LevelObjectList[i];
				if (room.Type == EObjectWPType.wptypeRegion)
				{
					continue;
				}

				// Rooms follow regions, so the first device ends the outer loop.
				if (room.Type != EObjectWPType.wptypeRoom)
				{
					//14.11.2007 - Эффективно завершаем работу алгоритма, если список объектов представлен сначала обектами-областьми.
					//В онном многоуровневой структуры дальнейший расчет бессмыслен.
					//Если не будет реализовано дополнительное условие - требуется дополнительное условие, чтобы при перемещении объектов из одной области в другую все заработало корректно.
					return;
				}

				CObjectWPRoom rom = (room as CObjectWPRoom);

				//Ищем объекты, входящие в область и, если таковые найдены - устанавливаем соответствующее значение ссылок.
				for (int j = i + 1; j < m_LevelObjectList.Count; j++)
				{
					CObjectWP obj = (CObjectWP)m_LevelObjectList[j];
					if (obj.Type != EObjectWPType.wptypeRegion && obj.Type != EObjectWPType.wptypeRoom)
					{
						if (obj.InSelectionFull(0, 0, rom.Left, rom.Top, rom.Left + rom.Width, rom.Top + rom.Height, m_CurrentLevel))
						{
							//В комнату можно запихнуть только 5 типов объектов - computer,analog,usbphone,ipphone,server
							switch (obj.Type)
							{
								case EObjectWPType.wptypeServer:
								case EObjectWPType.wptypeComputer:
								case EObjectWPType.wptypeAnalogPhone:
								case EObjectWPType.wptypeUSBPhone:
								case EObjectWPType.wptypeIpPhone:
									IWP wp = obj as IWP;
									if (wp.ParentRoom != null)
									{
										wp.ParentRoom.ObjectColl.Remove(wp as CObjectWP);	
									}
									rom.ObjectColl.Add(wp as CObjectWP);
									wp.ParentRoom = rom;
									break;
								case EObjectWPType.wptypeVirtualPhone:
									continue; //Продолжаем идти дальше, поскольку виртуальные телефоны сами по себе не привязываются к комнатам.
							}
						}
					}
				}//Внутренний цикл FOR
			}//Внешний цикл FOR
		}

		//Устанавливает область изменения размеров.
		private void StartResizingRegion()
		{
			m_IsResizing = true;

            // During a resize the cursor is clipped to the picture box. The clip must be lifted
            // again in both StopResizing and AbortResizing.
            Cursor.Clip = pBox.RectangleToScreen(pBox.ClientRectangle);
		}

		//Проверяет, можно ли начинать изменение размеров зоны.
		private bool CanResizingRegion(CObjectWP obj, int x, int y)
		{
			bool returnresult = false;
			int delta = 2;
			// Each corner has a grab zone of plus or minus 2 pixels. StartSelection is set to the
			// opposite, fixed corner and EndSelection to the dragged one. Corners are tested in
			// the order top-left, bottom-left, top-right, bottom-right, so the first match wins
			// where zones overlap on tiny regions.
			if (x >= obj.Left - delta && x <= obj.Left + delta && y >= obj.Top - delta && y <= obj.Top + delta)
			{
				//Зона для захватывания - левый верхний угол. Левый нижний угол - нулевой. Правый нижний - общий. Правый верхний темповый.
				ClientStatic.CursorSetToControl(System.Windows.Forms.Cursors.SizeNWSE, this);
				this.StartSelection.X = obj.Left + obj.Width;
				this.StartSelection.Y = obj.Top + obj.Height;
				this.EndSelection.X = obj.Left;
				this.EndSelection.Y = obj.Top;
				returnresult = true;
			}
			else
				if (x >= obj.Left - delta && x <= obj.Left + delta && y >= obj.Top + obj.Height - delta && y <= obj.Top + obj.Height + delta)
				{
					//Зона для захватывания - левый нижний угол. Левый верхний угол - нулевой. Правый нижний - темповый. Правый верхний общий.
					ClientStatic.CursorSetToControl(System.Windows.Forms.Cursors.SizeNESW, this);
					this.StartSelection.X = obj.Left + obj.Width;
					this.StartSelection.Y = obj.Top;
					this.EndSelection.X = obj.Left;
					this.EndSelection.Y = obj.Top + obj.Height;
					returnresult = true;
				}
				else
					if (x >= obj.Left + obj.Width - delta && x <= obj.Left + obj.Width + delta && y >= obj.Top - delta && y <= obj.Top + delta)
					{
						//Зона для захватывания - правый верхний угол. Левый верхний угол - темповый. Левый нижний - нулевой. Правый нижний - общий.
						ClientStatic.CursorSetToControl(System.Windows.Forms.Cursors.SizeNESW, this);
						this.StartSelection.X = obj.Left;
						this.StartSelection.Y = obj.Top + obj.Height;
						this.EndSelection.X = obj.Left + obj.Width;
						this.EndSelection.Y = obj.Top;
						returnresult = true;
					}
					else
						if (x >= obj.Left + obj.Width - delta && x <= obj.Left + obj.Width + delta && y >= obj.Top + obj.Height - delta && y <= obj.Top + obj.Height + delta)
						{
							//Зона для захватывания - правый нижний угол. Левый верхний угол - фиксированный. Левый нижний - темповый. Правый верхний - нулевой.
							ClientStatic.CursorSetToControl(System.Windows.Forms.Cursors.SizeNWSE, this);
							this.StartSelection.X = obj.Left;
							this.StartSelection.Y = obj.Top;
							this.EndSelection.X = obj.Left + obj.Width;
							this.EndSelection.Y = obj.Top + obj.Height;
							returnresult = true;
						}
						else
						{
							returnresult = false;
						}

			return returnresult;
		}

		//Завершает изменение размеров с коррекцией позиции и размера.
		private void StopResizing()
		{
			if (m_RegionResizingFrameDrawn)
			{
				ClearRegionResizingFrame();
			}

			cbLevel.Refresh();
			// The new bounds come from the Temp selection points, so TempStartSelection must be
			// the top-left corner. Otherwise Width or Height would come out negative.
			CObjectWP region = SelectedObjects[0] as CObjectWP;
			region.Left = TempStartSelection.X;
			region.Top = TempStartSelection.Y;
			region.Width = TempEndSelection.X - TempStartSelection.X;
			region.Height = TempEndSelection.Y - TempStartSelection.Y;
			m_IsResizing = false;
			this.m_CanResize = false;

			// Resizing can change which rooms and devices a region covers, so coverage is
			// recomputed before the redraw.
			this.UpdateCovering();
			this.RedrawWindowSelf();

			//Снимаем ограничения мыши
            Cursor.Clip = CGraphic.ScreenBounds;
			ClientStatic.CursorClearToControl(this);
		}

		//Отменяет изменение размеров.
		private void AbortResizing()
		{
			if (m_RegionResizingFrameDrawn)
			{
				ClearRegionResizingFrame();
			}

			this.ResetFlags();

			//Снимаем ограничения мыши
            Cursor.Clip = CGraphic.ScreenBounds;
			ClientStatic.CursorClearToControl(this);
		}

		//Ищет пустое имя по начальному имени.
		private string GetEmptyName(EObjectWPType type, string FirstName, string CheckName)
		{
			//Ищем пустое название для объекта.
			//Номер тек. типа объектов в сценарии.
			int maxnum = 0;
			bool found = false;
			// An empty CheckName is treated as taken, so a generated name is always returned.
			if (CheckName == "")
				found = true;
			//Пробегаем по загруженным объектам.
			for (int i = 0; i < m_Script.ObjectList.Count; i++)
			{
				string Name = ((CObjectWP)m_Script.ObjectList[i]).Name; //По умолчанию NetIpDevice_*.
				if (!found && Name == CheckName)	//Если имена совпадают
					found = true;
				// Only names made of the prefix plus a number count toward the maximum, and other
				// suffixes are ignored. With names Room3 and Room7, the result is Room8.
				if (Name.Length > FirstName.Length && Name.Substring(0, FirstName.Length) == FirstName)	//Если наш тип
				{
					try
					{
						int num = int.Parse(Name.Substring(FirstName.Length, Name.Length - FirstName.Length));
						if (num > maxnum)
							maxnum = num;
					}
					catch
					{ }
				}
			}//for
			maxnum++; //NetIpDevice_maxnum
			string EmptyName = FirstName + maxnum;
			// CheckName is kept only if no object already has that exact name.
			if (!found)
				EmptyName = CheckName;
			return EmptyName;
		}

		//Ищет пустой номер.
		private int GetEmptyId(int CheckId)
		{
			bool found = false;
			// An id of 0 is never kept. A taken id or 0 gets MaxId + 1, while a free id is kept
			// and raises MaxId to at least that value.
			if (CheckId == 0)
				found = true;
			if (!found)
			{
				for (int i = 0; i < m_Script.ObjectList.Count; i++)
				{
					if (((CObjectWP)m_Script.ObjectList[i]).Id == CheckId)
					{
						found = true;
						break;
					}
				}//for
			}//if
			if (!found)
			{
				m_Script.MaxId = Math.Max(CheckId, m_Script.MaxId);
				return CheckId;
			}
			else
			{
				m_Script.MaxId++;
				return m_Script.MaxId;
			}
		}

		//Находит пустой порядковый номер сервера.
		private int GetEmptyServerNum()
		{
			ObjectWPItemCollection LS = new ObjectWPItemCollection();
			CObjectWP o;
			for (int i = 0; i < m_Script.ObjectList.Count; i++)
			{
				o = m_Script.ObjectList[i] as CObjectWP;
				if (o.Type == EObjectWPType.wptypeServer)
					LS.Add(o);
			}

			int maxnum = 0;
			bool found;
			// This returns the smallest positive ServerNum that no server uses. With servers
			// numbered 1, 2 and 4, it returns 3.
			do
			{
				maxnum++;
				found = false;
				for (int i = 0; i < LS.Count; ++i)
				{
					CObjectWPServer item = LS[i] as CObjectWPServer;
					if (item.ServerNum == maxnum)
					{
						found = true;
						break;
					}
				}
			}
			while (found);
			return maxnum;
		}

		//Находит последний свободный слой.
		private int GetNextLayer()
		{
			// Layers are never reused. Each call takes a new number above MaxLayer.
			m_Script.MaxLayer++;
			return m_Script.MaxLayer;
		}

		//Находит подходящее имя, учитывая, сколких типов объектов в данном случае может быть.
		//для областей Область, Area.
		//для комнат Комната, Room.
		//для прочего - NetIpPhone, PCIpPhone, USBPhone, SipGate, Virtual, FXSGate
		private string GetName(EObjectWPType type, string RealName)
		{
			//Находим имя-основу.
			string FirstName = CObjectWP.GetDefaultName(type);

			//Находим подходящее имя.
			string EmptyName = GetEmptyName(type, FirstName, RealName);

			return EmptyName;
		}
	}
}
