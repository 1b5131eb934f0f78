/*
 * Extends the base scheme with a level map and user lists, and saves and loads the whole scheme as
 * XML. WriteToXml puts system attributes on the root and then writes levels, objects and
 * relations, each section with a Quantity attribute. The static ReadFromXml(string) walks the file
 * node by node and hands each counted section to a chapter reader. After reading, it ties relation
 * lines to the loaded objects and then refreshes user references. The UpdateLineNumber overloads
 * give lines a SystemNum of the form ServerNum * 10000 plus a category block plus a counter.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using lanvaria.Objects;
using System.Net;


namespace galriTra.Admin.Workplaces
{
	/// <summary>
	/// Класс-наследник от CScript, добавляющий специфичную для WP-схемы информацию
	/// </summary>
	[Serializable]
	public class CWPScript:CScript
	{

		#region Поля

		//список групп, доступных пользователю
		GuidStringItemCollection m_Groups = null;
		public GuidStringItemCollection Groups
		{
			get { return m_Groups; }
			set { m_Groups = value; }
		}

		//список пользователей, доступных пользователю
		GuidStringItemCollection m_Users = null;
		/// <summary>
		/// UpdateUserLinks replaces this with the full user list from ClientStatic.CP, and the
		/// objects' user references are then pointed at entries of this list.
		/// </summary>
		public GuidStringItemCollection Users
		{
			get { return m_Users; }
			set { m_Users = value; }
		}

		//карта этажей схемы
		private Hashtable m_Levels = new Hashtable();
		/// <summary>
		/// Maps an int level id to its display name. There is only a getter, so callers change the
		/// table's contents but never replace the table. ReadFromXml clears it and seeds id 0 with
		/// a localized default name before any level element is read.
		/// </summary>
		public Hashtable Levels
		{
			get { return m_Levels; }
		}

		#endregion

		#region Конструктор/Деструктор

		public CWPScript()
		{

		}

		public override void Dispose()
		{
			base.Dispose();
		}

		#endregion

		#region Работа с xml

		/// <summary>
		/// Возвращает версию схемы
		/// </summary>
		/// <returns></returns>
		private double GetVersion()
		{
			// Written as the ScriptVersion attribute and passed to every object and relation
			// writer. ReadXml_ObjectChapter converts type codes from files whose version is below
			// 80530, so this value has to stay above that threshold.
			return 120327;
		}

		/// <summary>
		/// Записать в xml-файл
		/// </summary>
		/// <param name="writer"></param>
		public override void WriteToXml(XmlTextWriter writer, string Username)
		{
			double version = this.GetVersion(); //версия данного кода записи
			string xmlversion = "2.0"; //стандартная версия "формата" xml

			writer.WriteStartElement("lanvaria");
			writer.WriteAttributeString("Version", xmlversion);

			//системные атрибуты
			writer.WriteAttributeString("ScriptType", "WP");
			// The reader normalizes both '.' and ',' to the current culture's decimal separator
			// before parsing, so this culture-formatted value reads back on machines with either
			// separator.
			writer.WriteAttributeString("ScriptVersion", version.ToString());
			writer.WriteAttributeString("LastWriteUser", Username);
			writer.WriteAttributeString("LastWriteServer", Dns.GetHostName());
			// Only ScriptVersion is parsed back by ReadFromXml. This attribute and the other
			// informational ones are never parsed back.
			writer.WriteAttributeString("LastWriteDate", DateTime.Now.ToString());

			//сохраняем этажи
			writer.WriteStartElement("Levels");
			// The reader handles exactly Quantity nodes after the Levels element, so this count
			// must equal the number of level children written below. Hashtable enumeration order
			// is unspecified, so level order in the file may vary.
			writer.WriteAttributeString("Quantity", Levels.Count.ToString());
			IDictionaryEnumerator enm = Levels.GetEnumerator();
			while (enm.MoveNext())
			{
				writer.WriteStartElement("level");
				writer.WriteAttributeString("id", enm.Key.ToString());
				writer.WriteAttributeString("name", enm.Value.ToString());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			//сохраняем объекты xml-файл
			writer.WriteStartElement("Objects");
			// The cast below assumes every ObjectList item is a CObjectWP.
			writer.WriteAttributeString("Quantity", (this.ObjectList.Count).ToString());
			for (int i = 0; i < ObjectList.Count; i++)
			{
				//записать объект
				CObjectWP OC = (CObjectWP)ObjectList[i];
				OC.WriteToXml(writer, version);
			}
			writer.WriteEndElement();

			//сохраняем связующие линии в xml-файл
			writer.WriteStartElement("Relations");
			// Relations come after Objects. On load, each line's endpoints are matched by Id
			// against the objects already in ObjectList.
			writer.WriteAttributeString("Quantity", (this.LineList.Count).ToString());
			for (int i = 0; i < this.LineList.Count; i++)
			{
				//записать объект
				CRelationLine RL = (CRelationLine)LineList[i];
				CRelationLine.WriteToXml(writer, version, RL);
			}
			writer.WriteEndElement();
			
			writer.WriteEndElement();//закрываем lanvaria
		}

		/// <summary>
		/// Загрузка объектов схемы из файла
		/// </summary>
		/// <param name="FileName">имя файла</param>
		/// <returns>объект, содержащий объекты и схемы</returns>
		static public CWPScript ReadFromXml(string FileName)
		{
			// Order matters here. ReadFromXml must fill ObjectList before UpdateUserLinks walks
			// it, and LocalAddress is only set when both succeed. If parsing throws, finally still
			// closes the file and the exception reaches the caller.
			CWPScript script = new CWPScript();
			XmlTextReader reader = null;
			try
			{
				reader = new XmlTextReader(FileName);
				// With whitespace nodes dropped, each element is one Read step.
				// CRelationLine.ReadFromXml and the chapter readers count Read calls, so stray
				// text nodes would shift every later field.
				reader.XmlResolver = null;
				reader.WhitespaceHandling = WhitespaceHandling.None;
				script.ReadFromXml(reader);
				script.UpdateUserLinks();
				script.LocalAddress = FileName;
			}
			finally
			{
				if(reader != null)
				{
					reader.Close();
				}
			}

			return script;
		}

		/// <summary>
		/// Загрузка объектов схемы из ридера
		/// </summary>
		/// <param name="reader">Xml-ридер.</param>
		public override void ReadFromXml(XmlTextReader reader)
		{
			base.ReadFromXml(reader);

			// Stays -1 until the root element is met. While it is negative, every node's
			// attributes are scanned for ScriptVersion, and that includes the root's own
			// attributes in the same pass.
			int ChapterType = -1; //-1 - не определено, 0 - оглавление, 1 - Этажи, 2 - Объекты, 3 - Связи
			int Quant = 0;

			string SaveInfo = "";
			string DebugInfo = "";

			double version = 0;

			this.m_Levels.Clear();
			this.m_Levels[0] = Lang.Get("cli.modules.admin.map.level0", "Основной слой");

			//читаем дерево xml-файла
			while (reader.Read())
			{
				//получаем системную инфо о скрипте
				if (ChapterType < 0)
				{
					// Either root name is accepted. Only the first node with one of these names
					// switches the method into section parsing.
					if (reader.Name == "lanvaria" || reader.Name == "Pribemex")
					{
						ChapterType = 0;
					}
					if (reader.AttributeCount > 0)
					{
						// After this attribute loop the reader rests on an attribute node. Because
						// of that, the Element check below fails for the root, and the next Read
						// moves on to its first child.
						while (reader.MoveToNextAttribute())
						{
							if (reader.Name.CompareTo("ScriptVersion") == 0)
							{
								string sys_separ = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
								// Both separators are mapped to the current culture's one before
								// parsing. For example, with ',' as the separator, "8.5" becomes
								// "8,5" and parses as 8.5.
								version = double.Parse(reader.Value.Replace(".", sys_separ).Replace(",", sys_separ));
							}
							SaveInfo = SaveInfo + "\n" + reader.NodeType.ToString() + ":" + reader.Name + ":" + reader.Value;
						}
					}
				}

				XmlNodeType Type = reader.NodeType;
				DebugInfo = DebugInfo + Type.ToString() + " | " + reader.Name + " | " + reader.Value + "\n";

				//открывающийся Элемент
				if (Type == XmlNodeType.Element)
				{
					switch (reader.Name)
					{
						case "Levels":
							// If Quantity is missing or not positive, no chapter reader runs. The
							// outer loop then visits the children itself, and they match none of
							// the section names.
							ChapterType = 1;
							Quant = 0;
							string Levels_str = reader.GetAttribute("Quantity");
							if (Levels_str != null)
							{
								Quant = int.Parse(Levels_str);
							}

							if (Quant <= 0)
							{
								break;
							}

							// The chapter reader advances the shared reader, and the outer while
							// continues from wherever it stopped.
							ReadXml_LevelChapter(reader, version, Quant);
							break;
						case "Objects":
							ChapterType = 2;
							Quant = 0;
							string Objs_str = reader.GetAttribute("Quantity");
							if (Objs_str != null)
							{
								Quant = int.Parse(Objs_str);
							}

							if (Quant <= 0)
							{
								break;
							}

							ReadXml_ObjectChapter(reader, version, Quant);
							break;
						case "Relations":
							ChapterType = 3;
							Quant = 0;
							string Relations_str = reader.GetAttribute("Quantity");
							if (Relations_str != null)
							{
								Quant = int.Parse(Relations_str);
							}

							// Same pattern as the other sections. Relations are read only when
							// Quantity > 0.
							if (Quant > 0)
							{
								ReadXml_RelationChapter(reader, version, Quant);
							}
							break;
					}
				} //(NodeType.Element)
			}//(reader.Read())

			//обработать объекты на связи
			for (int i = 0; i < this.ObjectList.Count; i++)
			{
				// Runs only after all sections are read, so every object in ObjectList exists when
				// links between objects are resolved.
				CObjectWP wo = (CObjectWP)ObjectList[i];
				wo.UpdateRelationObjects(this);
			}

			for (int i = 0; i < this.LineList.Count; i++)
			{
				CRelationLine rl = (CRelationLine)LineList[i];
				// The endpoints read for each line are swapped for the instances in ObjectList
				// with the same Id. If an Id is missing, FindObjectById logs it and the endpoint
				// becomes null.
				rl.Object1 = this.FindObjectById(rl.Object1.Id);
				rl.Object2 = this.FindObjectById(rl.Object2.Id);
			}

		}

		/// <summary>
		/// Читает список этажей
		/// </summary>
		/// <param name="reader">Xml-ридер для чтения объектов.</param>
		/// <param name="version">Версия xml файла.</param>
		/// <param name="quant">Количество объектов на соответствующей цепочке.</param>
		private void ReadXml_LevelChapter(XmlTextReader reader, double version, int quant)
		{
			// Each iteration makes exactly one Read, so quant consecutive nodes are consumed
			// whatever they are. Only level elements that have both id and name are stored, and a
			// repeated id overwrites the earlier name. Example: quant=2 with <level id="1"
			// name="A"/><level id="2" name="B"/> stores [1]="A" and [2]="B".
			for (int i = 0; i < quant; i++) //по каждому объекту
			{
				reader.Read(); //читаем всю инфо об объекте
				XmlNodeType typeTwo = reader.NodeType;
				string nameTwo = reader.Name;
				string valueTwo = reader.Value;
				if (typeTwo == XmlNodeType.Element && nameTwo == "level")
				{
					string strId = reader.GetAttribute("id");
					if(strId != null)
					{
						string strName = reader.GetAttribute("name");
						if (strName != null)
						{
							// int.Parse throws on a non-numeric id, and the exception ends the
							// whole load.
							int id = int.Parse(strId);
							this.m_Levels[id] = strName;
						}
					}
				}
			}//(критерий окончания: кол-во просмотренных объектов = кол-ву объектов в цепочке)
		}

		/// <summary>
		/// Чтение цепочки объектов.
		/// </summary>
		/// <param name="reader">Xml-ридер для чтения объектов.</param>
		/// <param name="version">Версия xml файла.</param>
		/// <param name="quant">Количество объектов на соответствующей цепочке.</param>
		private void ReadXml_ObjectChapter(XmlTextReader reader, double version, int quant)
		{
			CObjectWP CObj;

			for (int i = 0; i < quant; i++) //по каждому объекту
			{
				// One Read per counted object. A recognized object's own ReadFromXml, or the skip
				// loop below, moves the reader to that object's end, so the next Read reaches the
				// next object.
				reader.Read(); //читаем всю инфо об объекте
				XmlNodeType typeTwo = reader.NodeType;
				string nameTwo = reader.Name;
				string valueTwo = reader.Value;
				if (typeTwo == XmlNodeType.Element && nameTwo.StartsWith("O"))
				{
					string TypeStr = reader.GetAttribute("Type");
					if (TypeStr != null)
					{
						int obType = int.Parse(TypeStr);
						// Files older than 80530 use the old type numbering, which WPTypeConverter
						// maps to EObjectWPType before the cast.
						if (version < 80530)
						{
							obType = (int)WPTypeConverter.GetWPType((EObjectWPTypeOld)obType);
						}

						EObjectWPType WPType = (EObjectWPType)obType;
						// Casting an unlisted int to the enum does not throw. It simply matches no
						// case, so CObj stays null.
						CObj = null; //создание объекта в зависимости от типа
						switch (WPType)
						{
							case EObjectWPType.wptypeRoom:
								CObj = new CObjectWPRoom();
								break;
							case EObjectWPType.wptypeRegion:
								CObj = new CObjectWPRegion();
								break;
							case EObjectWPType.wptypeServer:
								CObj = new CObjectWPServer();
								break;
							case EObjectWPType.wptypeSipGate:
								CObj = new CObjectWPSipGate();
								break;
							case EObjectWPType.wptypeComputer:
								CObj = new CObjectWPComputer();
								break;
							case EObjectWPType.wptypeAnalogPhone:
								CObj = new CObjectWPAnalogPhone();
								break;
							case EObjectWPType.wptypeUSBPhone:
								CObj = new CObjectWPUSBPhone();
								break;
							case EObjectWPType.wptypeIpPhone:
								CObj = new CObjectWPIpPhone();
								break;
							case EObjectWPType.wptypeVirtualPhone:
								CObj = new CObjectWPVirtualPhone();
								break;
						}
						// Unknown type codes are skipped together with the object's child nodes,
						// leaving the reader on the object's end element.
						if (CObj != null)//объект распознан
						{
							CObj.ReadFromXml(reader, version, this);
							this.ObjectList.Add(CObj);
						}
						else if (!reader.IsEmptyElement)
						{
							// The depth is captured on the start element. The loop then stops at
							// the first end element at that same depth, which is this object's own
							// closing tag. An empty element has no closing tag, which is why such
							// elements are excluded from the scan.
							int depth = reader.Depth;
							while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
							{
							}
						}
					}
				}
			}//(критерий окончания: кол-во просмотренных объектов = кол-ву объектов в цепочке)
		}

		/// <summary>
		/// Чтение цепочки связей.
		/// </summary>
		/// <param name="reader">Xml-ридер для чтения связей.</param>
		/// <param name="version">Версия xml файла.</param>
		/// <param name="quant">Количество связей на соответствующей цепочке.</param>
		private void ReadXml_RelationChapter(XmlTextReader reader, double version, int quant)
		{
			for (int i = 0; i < quant; i++) //по каждой связи
			{
				CRelationLine RL = new CRelationLine();
				// Each relation is read by a fixed sequence of Read calls that mirrors
				// CRelationLine.WriteToXml. Its endpoint objects are rebound to ObjectList only
				// after the whole document is read.
				CRelationLine.ReadFromXml(reader, version, RL, this);
				LineList.Add(RL);
			}
		}

		#endregion

		#region Доп. методы

		/// <summary>
		/// Найти объект по Id
		/// </summary>
		/// <param name="Id">Id объекта</param>
		/// <returns>результат поиска</returns>
		public CObjectWP FindObjectById(int Id)
		{
			// Linear scan that returns the first object with a matching Id. On a miss it logs and
			// returns null, so callers must allow for null.
			for (int i = 0; i < ObjectList.Count; i++)
			{
				CObjectWP WO = (CObjectWP)ObjectList[i];
				if (WO.Id == Id)
				{
					return WO;
				}
			}
			ClientStatic.Log("ObjectWP not found: Id = " + Id.ToString());
			return null;//объект с таким идентификатором не найден в схеме
		}

		/// <summary>
		/// Обновление действующих ссылок на пользователей
		/// </summary>
		public void UpdateUserLinks()
		{
			// Loads the full user list first, because each user reference below is replaced by the
			// entry with the same Id from this list.
			m_Users = ClientStatic.CP.Info_GetAllUsersGS_DB();

			for (int i = 0; i < this.ObjectList.Count; i++)
			{
				// Non-CObjectWP items become null here. The is checks are false for null, so such
				// items are skipped.
				CObjectWP obj = this.ObjectList[i] as CObjectWP;
				if (obj is IWPDefaultUser)
				{
					IWPDefaultUser user = (obj as IWPDefaultUser);
					// Null references and Guid.Empty mean no user is set, and those are left as
					// they are.
					if (user.DefaultUser != null && user.DefaultUser.Id != Guid.Empty)
					{
						user.DefaultUser = m_Users.GetById(user.DefaultUser.Id);
					}
				}

				if (obj is IWPWebsockUser)
				{
					IWPWebsockUser user = (obj as IWPWebsockUser);
					if (user.WebsockUser != null && user.WebsockUser.Id != Guid.Empty)
					{
						user.WebsockUser = m_Users.GetById(user.WebsockUser.Id);
					}				
				}
			}
		}

		/// <summary>
		/// Each line's number is ServerNum * 10000 plus a block and a counter that starts at 1 for
		/// each category. local and pult share one counter. Example with ServerNum=2: local, local,
		/// sip gives 21001, 21002, 22001. Lines of an unlisted type keep their existing SystemNum.
		/// </summary>
		public void UpdateLineNumber(CObjectWPServer srv, ExtLineItemCollection tempext, IntLineItemCollection tempint)
		{
			int extcount = 1;
			int sipcount = 1;
			int radiocount = 1;
			int cityradiocount = 1;

			for (int i = 0; i < tempext.Count; i++)
			{
				CExtLine extln = tempext[i];
				int num = srv.ServerNum * 10000;
				bool bErr = false;
				switch (extln.LineType)
				{
					//псевдолинии
					case ELineType.local:
					case ELineType.pult:
						num += 1000;
						num += extcount;
						extcount++;
						break;
					case ELineType.sip:
						num += 2000;
						num += sipcount;
						sipcount++;
						break;
					case ELineType.walkie:
						num += 3000;
						num += radiocount;
						radiocount++;
						break;
					case ELineType.skypeout:
					case ELineType.iax:
					case ELineType.cisco:
						num += 4000;
						num += cityradiocount;
						cityradiocount++;
						break;
					default:
						bErr = true;
						break;
				}

				if (!bErr)
				{
					extln.SystemNum = num;
					extln.SystemNumStr = num.ToString();
				}
			}

			//внутренние линии
			int intcount = 1;
			for (int i = 0; i < tempint.Count; i++)
			{
				CIntLine intln = tempint[i];
				int num = srv.ServerNum * 10000;
				bool bErr = false;
				switch (intln.LineType)
				{
					// Internal hangup lines take the 5000 block, so with ServerNum=2 they run
					// 25001, 25002 and so on.
					case ELineType.hangup:
						num += 5000;
						num += intcount;
						intcount++;
						break;
					default:
						bErr = true;
						break;
				}

				if (!bErr)
				{
					intln.SystemNum = num;
					intln.SystemNumStr = num.ToString();
				}
			}
		}

		/// <summary>
		/// Обновление номеров системных линий
		/// </summary>
		/// <param name="srv"></param>
		public void UpdateLineNumber(CObjectWPServer srv)
		{
			// The server's own lines are only counted here, not renumbered. walkie lines advance
			// extcount, skypeout, iax and cisco lines advance sipcount, and simulator lines
			// advance intcount. Example: two walkie lines leave extcount at 3, so the first
			// SipGate line in the 3000 block gets ServerNum*10000+3003.
			int extcount = 1;
			int sipcount = 1;

			//внешние линии
			for (int i = 0; i < srv.ExtLines.Count; i++)
			{
				CExtLine extln = srv.ExtLines[i];
				switch (extln.LineType)
				{
					case ELineType.walkie:
						extcount++;
						continue;
					case ELineType.skypeout:
					case ELineType.iax:
					case ELineType.cisco:
						sipcount++;
						continue;
					default:
						continue;
				}
			}

			//внутренние линии
			int intcount = 1;
			for (int i = 0; i < srv.IntLines.Count; i++)
			{
				CIntLine intln = srv.IntLines[i];
				switch (intln.LineType)
				{
					case ELineType.simulator:
						intcount++;
						continue;
					default:
						continue;
				}
			}

			//линии SipGate'ов
			for (int k = 0; k < srv.TCPColl.Count; k++)
			{
				CObjectWPSipGate sipgate = srv.TCPColl[k] as CObjectWPSipGate;
				if (sipgate == null)
				{
					continue;
				}

				//пройдем по всем потокам
				for (int j = 0; j < sipgate.SipStreams.Count; j++)
				{
					CSipChannelStream stream = sipgate.SipStreams[j];
					switch (stream.LineType)
					{
						case ESipStreamLineType.Lines:
							//внешние линии
							for (int i = 0; i < stream.ExtLines.Count; i++)
							{
								CExtLine extln = stream.ExtLines[i];
								// Besides its number, each SipGate stream line is also stamped
								// with the owning server's id and name.
								extln.ServerID = srv.WorkPlaceId;
								extln.ServerName = srv.Name;
								int num = 0;
								switch (sipgate.RegType)
								{
									// The three registration types listed take the 4000 block and
									// continue sipcount. Every other type takes the 3000 block and
									// continues extcount.
									case ESipGateRegType.mts:
									case ESipGateRegType.beeline:
									case ESipGateRegType.megafon:
										num = srv.ServerNum * 10000 + 4000 + sipcount;
										sipcount++;
										break;
									default:
										num = srv.ServerNum * 10000 + 3000 + extcount;
										extcount++;
										break;
								}
								extln.SystemNum = num;
								extln.SystemNumStr = num.ToString();
							}
							break;
						case ESipStreamLineType.Simulator:
							//внутренние линии
							for (int i = 0; i < stream.IntLines.Count; i++)
							{
								CIntLine intln = stream.IntLines[i];
								intln.ServerID = srv.WorkPlaceId;
								intln.ServerName = srv.Name;
								// Simulator stream lines take the 8000 block and continue the
								// intcount left by the server's simulator lines.
								int num = srv.ServerNum * 10000 + 8000 + intcount;
								intln.SystemNum = num;
								intln.SystemNumStr = num.ToString();
								intcount++;
							}
							break;
					}
				}
			}

		}

		/// <summary>
		/// Perform update for IntLine with phone context
		/// </summary>
		/// <param name="srv"></param>
		/// <param name="ln"></param>
		public void UpdateLineNumber(CObjectWPServer srv, IWPPhone forwp, CIntLine ln)
		{
			// Hands off to the overload for the phone's runtime type. For an IWPPhone of any other
			// type, ln is left unchanged.
			if(forwp is CObjectWPUSBPhone)
			{
				UpdateLineNumber(srv, forwp as CObjectWPUSBPhone, ln);
				return;
			}

			if(forwp is CObjectWPIpPhone)
			{
				UpdateLineNumber(srv, forwp as CObjectWPIpPhone, ln);
				return;
			}

			if(forwp is CObjectWPVirtualPhone)
			{
				UpdateLineNumber(srv, forwp as CObjectWPVirtualPhone, ln);
				return;
			}
		}

		/// <summary>
		/// Collects the other USB phones on the server and on computers in its TCPColl, and records
		/// the SystemNums of their IntLines. It then takes the lowest free number in the 6000
		/// block. forwp is excluded so that it can keep its current number. Example: ServerNum=1
		/// with 16001 and 16003 taken gives 16002.
		/// </summary>
		public void UpdateLineNumber(CObjectWPServer srv, CObjectWPUSBPhone forwp, CIntLine ln)
		{
			if (srv == null)
			{
				return;
			}

			ObjectWPItemCollection coll = new ObjectWPItemCollection();

			for (int i = 0; i < srv.LogicColl.Count; i++)
			{
				CObjectWPUSBPhone tel = srv.LogicColl[i] as CObjectWPUSBPhone;
				if (tel == null || tel == forwp)
				{
					continue;
				}

				coll.Add(tel);
			}

			for (int k = 0; k < srv.TCPColl.Count; k++)
			{
				CObjectWPComputer comp = srv.TCPColl[k] as CObjectWPComputer;
				if (comp == null)
				{
					continue;
				}

				for (int i = 0; i < comp.LogicColl.Count; i++)
				{
					CObjectWPUSBPhone tel = comp.LogicColl[i] as CObjectWPUSBPhone;
					if (tel == null || tel == forwp)
					{
						continue;
					}

					coll.Add(tel);
				}
			}


			//теперь найдем первый свободный номер
			int count = 0;
			int linenum = 0;
			System.Collections.Hashtable lineids = new Hashtable();

			//заполним
			for (int i = 0; i < coll.Count; i++)
			{
				IWPPhone tel = coll[i] as IWPPhone;
				if (tel.IntLine != null)
				{
					// Only the presence of a key is checked later, so phones sharing a number
					// overwrite each other harmlessly. Boxed int keys compare by value, so
					// Contains finds them.
					lineids[tel.IntLine.SystemNum] = tel;
				}
			}

			//найдем первый свободный номер
			do
			{
				count++;
				linenum = srv.ServerNum * 10000 + 6000 + count;
			} while (lineids.Contains(linenum));

			ln.SystemNum = linenum;
			ln.SystemNumStr = linenum.ToString();
		}

		/// <summary>
		/// Same free-number search in the 7000 block. It gathers IP phones from the server's
		/// LogicColl, from its TCPColl directly, and from the TCPColl of each SipGate under the
		/// server.
		/// </summary>
		public void UpdateLineNumber(CObjectWPServer srv, CObjectWPIpPhone forwp, CIntLine ln)
		{
			if (srv == null)
			{
				return;
			}

			ObjectWPItemCollection coll = new ObjectWPItemCollection();

			for (int i = 0; i < srv.LogicColl.Count; i++)
			{
				CObjectWPIpPhone tel = srv.LogicColl[i] as CObjectWPIpPhone;
				if (tel == null || tel == forwp)
				{
					continue;
				}

				coll.Add(tel);
			}

			for (int i = 0; i < srv.TCPColl.Count; i++)
			{
				CObjectWPIpPhone tel = srv.TCPColl[i] as CObjectWPIpPhone;
				if (tel == null || tel == forwp)//только телефоны без compWP и с указанием tcp
				{
					continue;
				}															

				coll.Add(tel);
			}


			for (int k = 0; k < srv.TCPColl.Count; k++)
			{
				CObjectWPSipGate sipgate = srv.TCPColl[k] as CObjectWPSipGate;
				if (sipgate == null)
				{
					continue;
				}

				for (int i = 0; i < sipgate.TCPColl.Count; i++)
				{
					CObjectWPIpPhone tel = sipgate.TCPColl[i] as CObjectWPIpPhone;
					if (tel == null || tel == forwp)
					{
						continue;
					}

					coll.Add(tel);
				}
			}


			//теперь найдем первый свободный номер
			int count = 0;
			int linenum = 0;
			System.Collections.Hashtable lineids = new Hashtable();

			//заполним
			for (int i = 0; i < coll.Count; i++)
			{
				IWPPhone tel = coll[i] as IWPPhone;
				if (tel.IntLine != null)
				{
					lineids[tel.IntLine.SystemNum] = tel;
				}
			}

			//найдем первый свободный номер
			do
			{
				count++;
				linenum = srv.ServerNum * 10000 + 7000 + count;
			} while (lineids.Contains(linenum));

			ln.SystemNum = linenum;
			ln.SystemNumStr = linenum.ToString();
		}

		/// <summary>
		/// Same search and the same phone sources as the IP-phone overload, but for virtual phones
		/// and in the 9000 block.
		/// </summary>
		public void UpdateLineNumber(CObjectWPServer srv, CObjectWPVirtualPhone forwp, CIntLine ln)
		{
			if (srv == null)
			{
				return;
			}

			ObjectWPItemCollection coll = new ObjectWPItemCollection();

			for (int i = 0; i < srv.LogicColl.Count; i++)
			{
				CObjectWPVirtualPhone tel = srv.LogicColl[i] as CObjectWPVirtualPhone;
				if (tel == null || tel == forwp)
				{
					continue;
				}

				coll.Add(tel);
			}

			for (int i = 0; i < srv.TCPColl.Count; i++)
			{
				CObjectWPVirtualPhone tel = srv.TCPColl[i] as CObjectWPVirtualPhone;
				if (tel == null || tel == forwp)
				{
					continue;
				}

				coll.Add(tel);
			}


			for (int k = 0; k < srv.TCPColl.Count; k++)
			{
				CObjectWPSipGate sipgate = srv.TCPColl[k] as CObjectWPSipGate;
				if (sipgate == null)
				{
					continue;
				}

				for (int i = 0; i < sipgate.TCPColl.Count; i++)
				{
					CObjectWPVirtualPhone tel = sipgate.TCPColl[i] as CObjectWPVirtualPhone;
					if (tel == null || tel == forwp)
					{
						continue;
					}

					coll.Add(tel);
				}
			}


			//теперь найдем первый свободный номер
			int count = 0;
			int linenum = 0;
			System.Collections.Hashtable lineids = new Hashtable();

			//заполним
			for (int i = 0; i < coll.Count; i++)
			{
				IWPPhone tel = coll[i] as IWPPhone;
				if (tel.IntLine != null)
				{
					lineids[tel.IntLine.SystemNum] = tel;
				}
			}

			//найдем первый свободный номер
			do
			{
				count++;
				linenum = srv.ServerNum * 10000 + 9000 + count;
			} while (lineids.Contains(linenum));

			ln.SystemNum = linenum;
			ln.SystemNumStr = linenum.ToString();
		}

		#endregion
	}


}
