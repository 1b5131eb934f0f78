/*
 * Merges an imported map description into the drawing editor. It takes a hashtable of levels, each
 * holding a list of objects, or a legacy top-level object list. Each object is matched by id
 * against objects already on the map: a match is updated in place, and an unmatched item of a
 * supported type is created. Regions and rooms are checked for size, computers and IP phones are
 * linked to a chosen server, and IP phones can also be linked to a computer, users and a
 * department. After each level, the covering and the places or rooms are rebuilt. The editor then
 * returns to the starting level and reports how many objects were added and updated.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using lanvaria.Objects;
using static galriTra.Controls.CProperties;


namespace galriTra.Admin.Workplaces.Drawing
{
    public partial class WPEditorControl : UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
    {
        /// <summary>
        /// Walks every level in the data, switching the editor to that level and then creating or
        /// updating its objects. Objects created earlier in the same call go into ooHash, so later
        /// items, such as a phone naming a computer, can find them.
        /// </summary>
        public void ImportSettings(Hashtable data) {
            // The localized base-layer name, used as the level name when the legacy form is
            // wrapped; if it is empty, level matching is skipped and every level maps to number 0.
            var lrUnsetLeft = Lang.Get("cli.modules.admin.map.level0", "Основной слой");

            // Added and updated totals for the whole import, shown in the final notification; they
            // are kept separate from the per-level counters that drive rebuilding.
            var objectListLength = 0;
            var machineListLength = 0;

            // Remembered so the selection can be restored at the end, because each imported level
            // switches the combo box to its own level.
            var fromLevel = m_CurrentLevel;

            // объекты могут передаваться или в блоке levels (новый вариант), или в блоке objects (старый вариант)
            // если нет блока levels, то создаем его вручную, и записываем objects в качестве objects первого уровня
            var levels = data["levels"] as ArrayList;
            // With no levels block, the legacy objects list is wrapped as one level named after
            // the current level, so the loop below handles both forms the same way.
            if (levels == null) {
                levels = new ArrayList();
                var level = new Hashtable();

                levels.Add(level);

                // Falls back to the localized base-layer name when the current level has no title,
                // so the wrapped level still matches an existing entry by name.
                var s = Utils.IsNullString(m_Script.Levels[m_CurrentLevel], "");
                if (string.IsNullOrEmpty(s)) s = lrUnsetLeft;
                level["name"] = s;

                var olist = data["objects"] as ArrayList;
                if (olist != null) level["objects"] = olist;
            }

            // построим хеш-таблицу: по имени объекта -> объект, в дальнейшем будем искать принимаемые объекты в объектах на карте
            // если передаваемый объект совпадает с имеющимся по Id, то собираем имеющийся объект, по параметрам ставим принятое
            var ooHash = new Hashtable();
            // The server that computers and IP phones get as ParentLAN when marked connected; it
            // stays null when the map has no server, and then no TCP lines are built.
            CObjectWPServer ps = null;

            // Indexes every object on the map by WorkPlaceId, which is the id carried in imported
            // items, so matching by id needs one lookup per item.
            for (var i = 0; i < m_Script.ObjectList.Count; i++) {
                var obj = (CObjectWP)m_Script.ObjectList[i];
                ooHash[obj.WorkPlaceId] = obj;
                if (obj.Type != EObjectWPType.wptypeServer) continue;

                var srv = obj as CObjectWPServer;
                // Takes the first server, but a later server with PBXSS set replaces one without
                // it. With servers A (no PBXSS), B (PBXSS) and C (PBXSS), B is chosen.
                if (ps == null) {
                    ps = srv;
                } else if (ps.PBXSS == false && srv.PBXSS) {
                    ps = srv;
                }
            }

            // Each level is handled in full (select, sort, create or update, rebuild) before the
            // next one starts.
            for (var i = 0; i < levels.Count; i++) {
                var level = levels[i] as Hashtable;

                var levelTitle = Utils.IsNullString(level["name"], "");

                // Level 0 is the fallback number when the title is empty or the base-layer name is
                // empty.
                var levelNumber = 0;
                var levelFound = false;

                {
                    // Looks for an existing level with exactly the same title; the comparison is
                    // ordinal and case-sensitive.
                    if (!(string.IsNullOrEmpty(levelTitle) || string.IsNullOrEmpty(lrUnsetLeft))) {
                        foreach (DictionaryEntry entry in m_Script.Levels) {
                            if (!entry.Value.ToString().Equals(levelTitle)) continue;

                            // The keys of m_Script.Levels are boxed ints, so a key of another type
                            // would throw here.
                            levelNumber = (int) entry.Key;
                            levelFound = true;
                            break;
                        }

                        if (!levelFound) {
                            // The new level gets the lowest unused number from 0 upward. With
                            // levels 0, 1 and 3 present, a new title gets number 2.
                            while (m_Script.Levels.Contains(levelNumber)) {
                                levelNumber++;
                            }
                            m_Script.Levels[levelNumber] = levelTitle;
                            var lo = new CObjectString(levelNumber, levelTitle);
                            // The new level is also added to the combo box, so that the selection
                            // step below can find it.
                            cbLevel.Properties.Items.Add(lo);
                        }
                    }
                }

                // Selects the target level so that objects are created on it. Resetting to -1
                // first makes the assignment a real change of selection even if the index was
                // already set.
                if (m_CurrentLevel != levelNumber) {
                    var index = cbLevel.Properties.Items.IndexOf(new CObjectString(levelNumber, levelTitle));
                    if (index >= 0) {
                        cbLevel.SelectedIndex = -1;
                        cbLevel.SelectedIndex = index;
                    }
                }

                // создание словаря по ListType -> ArrayList (для приоритетного создания объектов)
                var olist = level["objects"] as ArrayList ?? new ArrayList();
                {
                    // Groups the level's items by imported type, so that they can be replayed in a
                    // fixed creation order.
                    var hash = new Hashtable();

                    // внесем данные в hash
                    for (var j = 0; j < olist.Count; j++) {
                        // An item is assumed to be a Hashtable; the type string is mapped through
                        // internal_GetImportedObjectType, the same mapping used again in the main
                        // loop.
                        var item = olist[j] as Hashtable;
                        var v = Utils.IsNullString(item["type"], "");
                        var type = internal_GetImportedObjectType(v);

                        var lst = hash[type] as ArrayList;
                        if (lst == null) {
                            lst = new ArrayList();
                            hash[type] = lst;
                        }
                        lst.Add(item);
                    }
                    // The level's own list is refilled in place. Items whose type is not among the
                    // nine listed below are dropped and never imported.
                    olist.Clear();

                    // Regions and rooms come first, then servers and gates, then computers, then
                    // phones. Because computers come before phones, a phone's "computer" id can be
                    // found in ooHash even when that computer is created in this same import.
                    ArrayList arr = null;
                    arr = hash[EObjectWPType.wptypeRegion] as ArrayList;
                    if (arr != null) olist.AddRange(arr);
                    arr = hash[EObjectWPType.wptypeRoom] as ArrayList;
                    if (arr != null) olist.AddRange(arr);
                    arr = hash[EObjectWPType.wptypeServer] as ArrayList;
                    if (arr != null) olist.AddRange(arr);
                    arr = hash[EObjectWPType.wptypeSipGate] as ArrayList;
                    if (arr != null) olist.AddRange(arr);
                    arr = hash[EObjectWPType.wptypeComputer] as ArrayList;
                    if (arr != null) olist.AddRange(arr);
                    arr = hash[EObjectWPType.wptypeAnalogPhone] as ArrayList;
                    if (arr != null) olist.AddRange(arr);
                    arr = hash[EObjectWPType.wptypeIpPhone] as ArrayList;
                    if (arr != null) olist.AddRange(arr);
                    arr = hash[EObjectWPType.wptypeVirtualPhone] as ArrayList;
                    if (arr != null) olist.AddRange(arr);
                    arr = hash[EObjectWPType.wptypeUSBPhone] as ArrayList;
                    if (arr != null) olist.AddRange(arr);
                }

                // Per-level counts of created objects and of TCP and logic lines built; a nonzero
                // sum triggers the rebuild after the level.
                var importedObjectCount = 0;
                var importedDebugCount = 0;
                // перебираем каждый объект в списке принятых
                for (var j = 0; j < olist.Count; j++) {
                    var item = olist[j] as Hashtable;
                    // сначала, найдем Id объекта
                    var v = item["id"];
                    // A Guid value or Guid text is used directly; otherwise a non-blank id is
                    // hashed into a Guid, so the same text id maps to the same object on every
                    // import. Blank ids skip the item.
                    var objectId = Utils.IsNullGuid(v, Guid.Empty);

                    if (objectId.Equals(Guid.Empty)) {
                        var s = Utils.IsNullString(v, "");
                        if (string.IsNullOrWhiteSpace(s)) continue;
                        objectId = new Guid(Crypt.GetMD5_ANSI(s));
                    }

                    // найдем тип объекта
                    v = item["type"];
                    var s2 = Utils.IsNullString(v, "");
                    // The type is resolved again from the item, because the sorted list holds the
                    // raw hashtables and not their groups.
                    var type = internal_GetImportedObjectType(s2);
                    // найдем существующий объект
                    var existObject = ooHash[objectId] as CObjectWP;
                    // An id that matches an object of a different type is skipped, so an existing
                    // object is never reinterpreted as another class.
                    if (existObject != null && existObject.Type != type) continue;

                    switch (type) {
                        // Servers, SIP gates and analog phones are sorted but neither created nor
                        // updated; wptypeNone items end up here too.
                        case EObjectWPType.wptypeNone:
                        case EObjectWPType.wptypeServer:
                        case EObjectWPType.wptypeSipGate:
                        case EObjectWPType.wptypeAnalogPhone:
                            break;

                        case EObjectWPType.wptypeRegion:
                        {
                            // int.MaxValue marks a missing or unreadable coordinate. It fails
                            // every 10000 check, so an update keeps the old value and a creation
                            // is rejected.
                            var l = Utils.IsNullInt(item["left"], int.MaxValue);
                            var t = Utils.IsNullInt(item["top"], int.MaxValue);
                            var w = Utils.IsNullInt(item["width"], int.MaxValue);
                            var h = Utils.IsNullInt(item["height"], int.MaxValue);
                            if (existObject != null) {
                                // собрать
                                var relocated = existObject as CObjectWPRegion;
                                // An existing region is moved to the imported level. Name and
                                // description keep their current values when the item lacks them.
                                relocated.Level = levelNumber;
                                relocated.Name = Utils.IsNullString(item["name"], relocated.Name);
                                relocated.Info = Utils.IsNullString(item["description"], relocated.Info);
                                if (l <= 10000) relocated.Left = l;
                                if (t <= 10000) relocated.Top = t;
                                if (w <= 10000) relocated.Width = w;
                                if (h <= 10000) relocated.Height = h;
                                // The colour is only replaced when a "color" key is present. The
                                // low 24 bits are split into red, green and blue, and the top byte
                                // is discarded: 0x336699 gives R=0x33, G=0x66, B=0x99 at full
                                // opacity.
                                if (item.Contains("color")) {
                                    var x = Utils.IsNullUInt(item["color"], uint.MaxValue);
                                    relocated.BackColor = Color.FromArgb((int) ((x%0x1000000)/0x10000), (int) (x%0x10000/0x100), (int) (x%0x100));
                                }
                                // Updates count toward the "updated" total but not toward
                                // importedObjectCount, so an update by itself does not trigger a
                                // rebuild.
                                machineListLength++;
                                break;
                            }
                            
                            // проверка корректности принятых данных
                            if (l > 10000 || t > 10000 || w > 10000 || h > 10000) break;
                            if (l < 0 || t < 0 || w < 10 || h < 10) break;

                            // создать объект заново
                            var created = CreateNewObject(type, l, t, w, h, false);
                            var c = created as CObjectWPRegion;
                            c.Level = levelNumber;
                            c.WorkPlaceId = objectId;
                            ooHash[objectId] = c;
                            c.Name = Utils.IsNullString(item["name"], "");
                            c.Info = Utils.IsNullString(item["description"], "");

                            // Unlike an update, creation always sets a colour. A missing "color"
                            // reads as uint.MaxValue, whose low 24 bits give white (255, 255,
                            // 255).
                            var cl = Utils.IsNullUInt(item["color"], uint.MaxValue);
                            c.BackColor = Color.FromArgb((int) ((cl%0x1000000)/0x10000), (int) (cl%0x10000/0x100), (int) (cl%0x100));
                            objectListLength++;
                            importedObjectCount++;
                            break;
                        }

                        case EObjectWPType.wptypeRoom:
                        {
                            // Rooms follow exactly the same rules as regions: the int.MaxValue
                            // sentinel, the 10000 limit, a minimum size of 10 and the same colour
                            // decoding.
                            var l = Utils.IsNullInt(item["left"], int.MaxValue);
                            var t = Utils.IsNullInt(item["top"], int.MaxValue);
                            var w = Utils.IsNullInt(item["width"], int.MaxValue);
                            var h = Utils.IsNullInt(item["height"], int.MaxValue);
                            if (existObject != null) {
                                // собрать
                                var relocated = existObject as CObjectWPRoom;
                                relocated.Level = levelNumber;
                                relocated.Name = Utils.IsNullString(item["name"], relocated.Name);
                                relocated.Info = Utils.IsNullString(item["description"], relocated.Info);
                                if (l <= 10000) relocated.Left = l;
                                if (t <= 10000) relocated.Top = t;
                                if (w <= 10000) relocated.Width = w;
                                if (h <= 10000) relocated.Height = h;
                                if (item.Contains("color")) {
                                    var x = Utils.IsNullUInt(item["color"], uint.MaxValue);
                                    relocated.BackColor = Color.FromArgb((int) ((x%0x1000000)/0x10000), (int) (x%0x10000/0x100), (int) (x%0x100));
                                }
                                machineListLength++;
                                break;
                            }
                            
                            // проверка корректности принятых данных
                            if (l > 10000 || t > 10000 || w > 10000 || h > 10000) break;
                            if (l < 0 || t < 0 || w < 10 || h < 10) break;

                            // создать объект заново
                            var created = CreateNewObject(type, l, t, w, h, false);
                            var c = created as CObjectWPRoom;
                            c.Level = levelNumber;
                            c.WorkPlaceId = objectId;
                            ooHash[objectId] = c;
                            c.Name = Utils.IsNullString(item["name"], "");
                            c.Info = Utils.IsNullString(item["description"], "");

                            var cl = Utils.IsNullUInt(item["color"], uint.MaxValue);
                            c.BackColor = Color.FromArgb((int) ((cl%0x1000000)/0x10000), (int) (cl%0x10000/0x100), (int) (cl%0x100));
                            objectListLength++;
                            importedObjectCount++;

                            break;
                        }

                        // Computers have no size; when an item omits fields, an existing computer
                        // keeps its position and texts.
                        case EObjectWPType.wptypeComputer: {
                            CObjectWPComputer relocated = null;

                            if (existObject != null) {
                                // есть уже существующий объект
                                relocated = existObject as CObjectWPComputer;

                                // собрать
                                relocated.Level = levelNumber;
                                // A missing left or top leaves the current coordinate unchanged,
                                // because the current value is passed as the fallback.
                                relocated.Left = Utils.IsNullInt(item["left"], relocated.Left);
                                relocated.Top = Utils.IsNullInt(item["top"], relocated.Top);
                                relocated.Name = Utils.IsNullString(item["name"], relocated.Name);
                                relocated.Info = Utils.IsNullString(item["description"], relocated.Info);
                                relocated.Address = Utils.IsNullString(item["address"], relocated.Address);
                                // The server link only changes when "connected" is present. A
                                // missing or unreadable value counts as true, and the computer is
                                // attached to ps.
                                if (item.Contains("connected")) {
                                    var wasConnected = relocated.ParentLAN != null;
                                    relocated.ParentLAN = Utils.IsNullBool(item["connected"], true) ? ps : null;
                                    var nowConnected = relocated.ParentLAN != null;

                                    // A TCP line is built only on a change from unconnected to
                                    // connected, so repeating an import does not add duplicate
                                    // lines.
                                    if (nowConnected && !wasConnected) {
                                        BuildRelationLine(ps, relocated, ERelationType.rtypeTCP, "");
                                        importedDebugCount++;
                                    } else if (!nowConnected && wasConnected) {
                                        // On disconnect, the first line of this object that
                                        // touches ps is found in ObjectLineHash, keyed by the
                                        // object's Id, and deleted.
                                        var objList = (RelationLineItemCollection) ObjectLineHash[relocated.Id];
                                        CRelationLine psLine = null;
                                        for (var k = 0; k < objList.Count; k++) {
                                            if (objList[k].Object1 != ps && objList[k].Object2 != ps) continue;
                                            psLine = objList[k];
                                            break;
                                        }
                                        if (psLine != null) {
                                            OperationDeleteLine(psLine);
                                        }
                                    }
                                }
                                machineListLength++;
                                break;
                            }
                            
                            // A new computer with no coordinates is placed at -100, -100.
                            var l = Utils.IsNullInt(item["left"], -100);
                            var t = Utils.IsNullInt(item["top"], -100);

                            // создать объект заново
                            var created = CreateNewObject(type, l, t, 0, 0, false);
                            var c = created as CObjectWPComputer;
                            c.Level = levelNumber;
                            c.WorkPlaceId = objectId;
                            ooHash[objectId] = c;
                            c.Name = Utils.IsNullString(item["name"], "");
                            c.Info = Utils.IsNullString(item["description"], "");
                            c.Address = Utils.IsNullString(item["address"], "");
                            // A new computer is connected by default; it gets a TCP line only when
                            // a server exists.
                            c.ParentLAN = Utils.IsNullBool(item["connected"], true) ? ps : null;
                            if (c.ParentLAN != null) {
                                BuildRelationLine(ps, c, ERelationType.rtypeTCP, "");
                                importedDebugCount++;
                            }
                            objectListLength++;
                            importedObjectCount++;
                            break;
                        }

                        case EObjectWPType.wptypeIpPhone: {
                            CObjectWPIpPhone relocated = null, c = null;

                            // проверка адреса
                            var s = Utils.IsNullString(item["address"], "");
                            if (s != "") {
                                var parts = s.Split(':');
                                s = "";
                                if (parts.Length > 0 && parts.Length <= 2) {
                                    var addr = IPAddress.Any;
                                    ushort port = 0;
                                    if (IPAddress.TryParse(parts[0], out addr)) {
                                        if (parts.Length == 2) {
                                            if (ushort.TryParse(parts[1], out port)) {
                                                s = addr + ":" + port;
                                            }
                                        }
                                    }
                                }
                            }

                            // получим список кодеков
                            ArrayList codecs = null;
                            // codecs stays null when the key is absent, which lets an existing
                            // phone keep its codec list.
                            if (item.Contains("codecs")) {
                                codecs = new ArrayList();
                                // A list supplies codec numbers one by one. Negative results and
                                // repeats are dropped, and the first occurrence keeps its
                                // position.
                                var clist = item["codecs"] as IList;
                                if (clist != null) {
                                    for (int k = 0; k < clist.Count; k++) {
                                        var codec = Utils.IsNullInt(clist[k], -1);
                                        if (codec >= 0 && !codecs.Contains(codec)) codecs.Add(codec);
                                    }
                                }
                                else {
                                    var txt = Utils.IsNullString(item["codecs"], "");
                                    if (txt.Length > 0) {
                                        // Commas, spaces and tabs all become separators. For
                                        // example, "0, 8 8" splits into "0", "", "8", "8" and
                                        // yields the list [0, 8].
                                        txt = txt.Replace(',', ';').Replace(' ', ';').Replace('\t', ';');
                                    }
                                    foreach (var token in txt.Split(';')) {
                                        var n = Utils.IsNullInt(token, -1);
                                        if (n >= 0 && !codecs.Contains(n)) codecs.Add(n);
                                    }
                                }
                            }

                            // вычислим отдел
                            CGuidString department = null;
                            // No "department" key leaves department null, so an existing phone
                            // keeps its department. A blank name sets an empty department, and any
                            // other name is looked up by exact match.
                            if (item.Contains("department")) {
                                var gName = Utils.IsNullString(item["department"], "");
                                if (string.IsNullOrWhiteSpace(gName)) {
                                    department = new CGuidString(Guid.Empty, "");
                                }
                                else {
                                    for (var k = 0; k < m_Script.Groups.Count; k++) {
                                        if (!m_Script.Groups[k].Name.Equals(gName)) continue;
                                        department = m_Script.Groups[k];
                                        break;
                                    }
                                    if (department == null) {
                                        // An unknown department name is created with a new Guid
                                        // and added to the script groups, so later items with the
                                        // same name reuse it.
                                        department = new CGuidString(Guid.NewGuid(), gName);
                                        m_Script.Groups.Add(department);
                                    }
                                }
                            }

                            // Every field of an existing phone falls back to its current value
                            // when the item lacks it.
                            if (existObject != null) {
                                // есть уже существующий объект
                                relocated = existObject as CObjectWPIpPhone;

                                // собрать
                                relocated.Level = levelNumber;
                                relocated.Left = Utils.IsNullInt(item["left"], relocated.Left);
                                relocated.Top = Utils.IsNullInt(item["top"], relocated.Top);
                                relocated.Name = Utils.IsNullString(item["name"], relocated.Name);
                                relocated.Info = Utils.IsNullString(item["description"], relocated.Info);
                                relocated.UseRegistration = Utils.IsNullBool(item["useregistration"], relocated.UseRegistration);
                                relocated.AccountName = Utils.IsNullString(item["username"], relocated.AccountName);
                                relocated.AccountPass = Utils.IsNullString(item["password"], relocated.AccountPass);
                                // An empty or rejected address does not overwrite the current one.
                                if (!string.IsNullOrEmpty(s)) relocated.Address = s;
                                // Registration and a fixed address exclude each other: a
                                // registering phone loses its address, and a non-registering phone
                                // loses its password.
                                if (relocated.UseRegistration) relocated.Address = ""; 
                                else relocated.AccountPass = "";    // пароль не принимается из файла
                                if (department != null)
                                    relocated.Department = department;
                                
                                /*
                                    При приёме настроек, если переопределяются данные пользователя, терялась связь 
                                    пользователя с местом. Для этого в файлы настроек добавлено место пользователя:
                                    'DefaultUserID': null или 'Guid'
                                    'WebsockUserID': null или 'Guid' - соответственно
                                    Поиск пользователя по ID выполнен через метод 'GetById'.
                                */
                                if (item.Contains("defaultuserid")) {
                                    // A present key with an empty or unreadable Guid clears the
                                    // default user. An id not found among the users leaves the
                                    // current user in place.
                                    var userId = Utils.IsNullGuid(item["defaultuserid"], Guid.Empty);
                                    if (userId == Guid.Empty) {
                                        relocated.DefaultUser = null;       // не указан пользователь по умолчанию
                                    }
                                    else {
                                        var user = m_Script.Users.GetById(userId);
                                        if (user != null) relocated.DefaultUser = user;
                                    }
                                }
                                if (item.Contains("websockuserid")) {
                                    var userId = Utils.IsNullGuid(item["websockuserid"], Guid.Empty);
                                    if (userId == Guid.Empty) {
                                        relocated.WebsockUser = null;
                                    }
                                    else {
                                        var user = m_Script.Users.GetById(userId);
                                        if (user != null) relocated.WebsockUser = user;
                                    }
                                }
                                // The imported codec list replaces the old one. An empty list
                                // becomes [0], so a phone never ends up with no codec.
                                if (codecs != null) {
                                    relocated.CodecList = codecs;
                                    if (relocated.CodecList.Count == 0) {
                                        relocated.CodecList.Add(0);
                                    }
                                }

                                // The server link follows the same transition rules as for
                                // computers: a line is built or deleted only when the connected
                                // state actually changes.
                                if (item.Contains("connected")) {
                                    var wasConnected = relocated.ParentLAN != null;
                                    relocated.ParentLAN = Utils.IsNullBool(item["connected"], true) ? ps : null;
                                    var nowConnected = relocated.ParentLAN != null;

                                    if (nowConnected && !wasConnected) {
                                        BuildRelationLine(ps, relocated, ERelationType.rtypeTCP, "");
                                        importedDebugCount++;
                                    }
                                    else if (!nowConnected && wasConnected) {
                                        var objList = (RelationLineItemCollection) ObjectLineHash[relocated.Id];
                                        CRelationLine psLine = null;
                                        for (var k = 0; k < objList.Count; k++) {
                                            if (objList[k].Object1 != ps && objList[k].Object2 != ps) continue;
                                            psLine = objList[k];
                                            break;
                                        }
                                        if (psLine != null) {
                                            OperationDeleteLine(psLine);
                                        }
                                    }
                                }

                                // The "computer" key relinks the phone's logical parent. An empty
                                // Guid means unlinking, and any other Guid names a computer by
                                // WorkPlaceId.
                                if (item.Contains("computer")) {
                                    var wasConnected = relocated.ParentLogic != null;
                                    var compId = Utils.IsNullGuid(item["computer"], Guid.Empty);
                                    var nowConnected = compId != Guid.Empty;

                                    // The old logic line is deleted when the phone is unlinked or
                                    // moved to a different computer; the new one is built below.
                                    if (wasConnected && (!nowConnected || relocated.ParentLogic.WorkPlaceId != compId)) {
                                        var objList = (RelationLineItemCollection) ObjectLineHash[relocated.Id];
                                        CRelationLine compLine = null;
                                        for (var k = 0; k < objList.Count; k++) {
                                            if (objList[k].Object1 != relocated.ParentLogic &&
                                                objList[k].Object2 != relocated.ParentLogic) continue;
                                            compLine = objList[k];
                                            break;
                                        }
                                        if (compLine != null) {
                                            OperationDeleteLine(compLine);
                                        }
                                    }

                                    if (nowConnected) {
                                        if (!wasConnected || relocated.ParentLogic.WorkPlaceId != compId) {
                                            // The computer is looked up in ooHash, so it may be an
                                            // object from the map or one created earlier in this
                                            // import. An unknown id builds no line.
                                            var comp = ooHash[compId] as CObjectWP;
                                            if (comp != null) {
                                                BuildRelationLine(comp, relocated, ERelationType.rtypeLogic, "");
                                                importedDebugCount++;
                                            }
                                        }
                                    }
                                }

                                // An existing line keeps its translit mode when the key is absent.
                                // For disconnectmode, "bye" or "0" gives 0, "busytone" or "1"
                                // gives 1, and any other value leaves it unchanged.
                                if (relocated.IntLine != null) {
                                    relocated.IntLine.SipMakeTranslit = Utils.IsNullInt(item["translitmode"], relocated.IntLine.SipMakeTranslit);
                                    var disconnectmode = Utils.IsNullString(item["disconnectmode"], "");
                                    switch (disconnectmode) {
                                        case "bye":
                                        case "0":
                                            relocated.IntLine.SipBusyMode = 0;
                                            break;
                                        case "busytone":
                                        case "1":
                                            relocated.IntLine.SipBusyMode = 1;
                                            break;
                                        // default: не обновляем
                                    }
                                    // The line's caption, address and SIP credentials are copied
                                    // from the phone after all the rules above have run, so they
                                    // match the cleaned values. The SIP login is empty when the
                                    // phone does not register.
                                    relocated.IntLine.Caption = relocated.Name;
                                    relocated.IntLine.Address = relocated.Address;
                                    relocated.IntLine.SipUser = relocated.AccountName;
                                    relocated.IntLine.SipLogin = relocated.UseRegistration ? relocated.AccountName : "";
                                    relocated.IntLine.SipPass = relocated.AccountPass;
                                }

                                machineListLength++;
                            }
                            else {
                                // нет такого объекта
                                var l = Utils.IsNullInt(item["left"], -100);
                                var t = Utils.IsNullInt(item["top"], -100);

                                // создать объект заново
                                var created = CreateNewObject(type, l, t, 0, 0, false);
                                c = created as CObjectWPIpPhone;
                                c.Level = levelNumber;
                                c.WorkPlaceId = objectId;
                                ooHash[objectId] = c;
                                c.Name = Utils.IsNullString(item["name"], "");
                                c.Info = Utils.IsNullString(item["description"], "");
                                // A new phone registers by default. The address or the password is
                                // then cleared by the same exclusive rule as for updates.
                                c.UseRegistration = Utils.IsNullBool(item["useregistration"], true);
                                c.AccountName = Utils.IsNullString(item["username"], "");
                                c.AccountPass = Utils.IsNullString(item["password"], "");
                                c.Address = s;
                                // Both users are looked up directly from the item; a missing or
                                // unknown id gives whatever GetById returns for that id.
                                c.DefaultUser = m_Script.Users.GetById(Utils.IsNullGuid(item["defaultuserid"], Guid.Empty)); // Очистка не нужна, т.к. новый, созданный объект
                                c.WebsockUser = m_Script.Users.GetById(Utils.IsNullGuid(item["websockuserid"], Guid.Empty));
                                if (c.UseRegistration) c.Address = "";
                                else c.AccountPass = ""; 
                                // A new phone always gets a codec list, and [0] when none was
                                // imported.
                                if (codecs == null) codecs = new ArrayList();
                                c.CodecList = codecs;
                                if (c.CodecList.Count == 0) {
                                    c.CodecList.Add(0);
                                }
                                // A new phone starts with no line and an empty department unless
                                // one was imported.
                                c.LineGuid = Guid.Empty;
                                c.IntLine = null;
                                if (department != null)
                                    c.Department = department;
                                else
                                    c.Department = new CGuidString(Guid.Empty, "");

                                // Server and computer links are built as for updates, but without
                                // checking any previous state.
                                c.ParentLAN = Utils.IsNullBool(item["connected"], true) ? ps : null;
                                if (c.ParentLAN != null) {
                                    BuildRelationLine(ps, c, ERelationType.rtypeTCP, "");
                                    importedDebugCount++;
                                }

                                var compId = Utils.IsNullGuid(item["computer"], Guid.Empty);
                                if (compId != Guid.Empty) {
                                    var comp = ooHash[compId] as CObjectWP;
                                    if (comp != null) {
                                        BuildRelationLine(comp, c, ERelationType.rtypeLogic, "");
                                        importedDebugCount++;
                                    }
                                }

                                if (c.IntLine != null) {
                                    // New phones use different fallbacks than updates: a missing
                                    // translit mode becomes -1, and any disconnect value other
                                    // than "busytone" or "1" becomes 0.
                                    c.IntLine.SipMakeTranslit = Utils.IsNullInt(item["translitmode"], -1);
                                    var disconnectmode = Utils.IsNullString(item["disconnectmode"], "");
                                    switch (disconnectmode) {
                                        case "busytone":
                                        case "1":
                                            c.IntLine.SipBusyMode = 1;
                                            break;
                                        default:
                                            c.IntLine.SipBusyMode = 0;
                                            break;
                                    }
                                    c.IntLine.Caption = c.Name;
                                    c.IntLine.Address = c.Address;
                                    c.IntLine.SipUser = c.AccountName;
                                    c.IntLine.SipLogin = c.UseRegistration ? c.AccountName : "";
                                    c.IntLine.SipPass = c.AccountPass;
                                }
                                objectListLength++;
                                importedObjectCount++;
                            }

                            // Exactly one of relocated and c is set here, depending on whether the
                            // phone was updated or created.
                            var phoneObject = relocated ?? c;
                        
                            // удаляется связь пользователя по умолчанию, если она есть у других объектов
                            if (phoneObject.DefaultUser != null && phoneObject.DefaultUser.Id != Guid.Empty) {
                                for (var k = 0; k < m_Script.ObjectList.Count; k++) {
                                    var contrl = m_Script.ObjectList[k] as CObjectWP;
                                    if (contrl == phoneObject) continue;
                                    switch (contrl.Type) {
                                        case EObjectWPType.wptypeIpPhone: {
                                                var phone = (CObjectWPIpPhone)contrl;
                                                if (phone.DefaultUser == null ||
                                                    phone.DefaultUser.Id != phoneObject.DefaultUser.Id)
                                                    continue;
                                                phone.DefaultUser = new CGuidString(Guid.Empty, "");
                                                break;
                                            }
                                        case EObjectWPType.wptypeAnalogPhone: {
                                                var phone = (CObjectWPAnalogPhone)contrl;
                                                if (phone.DefaultUser == null ||
                                                    phone.DefaultUser.Id != phoneObject.DefaultUser.Id)
                                                    continue;
                                                phone.DefaultUser = new CGuidString(Guid.Empty, "");
                                                break;
                                            }
                                        case EObjectWPType.wptypeVirtualPhone: {
                                                var phone = (CObjectWPVirtualPhone)contrl;
                                                if (phone.DefaultUser == null ||
                                                    phone.DefaultUser.Id != phoneObject.DefaultUser.Id)
                                                    continue;
                                                phone.DefaultUser = new CGuidString(Guid.Empty, "");
                                                break;
                                            }
                                        // Objects of other types, including USB phones, are not
                                        // checked.
                                        default:
                                        continue;
                                    }
                                }
                            }

                            // удаляется WebsockUser, если она есть у других объектов
                            if (phoneObject.WebsockUser != null && phoneObject.WebsockUser.Id != Guid.Empty) {
                                // The same one-owner rule is applied to the WebsockUser, checked
                                // across IP, analog and virtual phones.
                                for (var k = 0; k < m_Script.ObjectList.Count; k++) {
                                    var contrl = m_Script.ObjectList[k] as CObjectWP;
                                    if (contrl == phoneObject) continue;
                                    switch (contrl.Type) {
                                        case EObjectWPType.wptypeIpPhone: {
                                                var phone = contrl as CObjectWPIpPhone;
                                                if (phone.WebsockUser == null ||
                                                    phone.WebsockUser.Id != phoneObject.WebsockUser.Id)
                                                    continue;
                                                phone.WebsockUser = new CGuidString(Guid.Empty, "");
                                                break;
                                            }
                                        case EObjectWPType.wptypeAnalogPhone: {
                                                var phone = contrl as CObjectWPAnalogPhone;
                                                if (phone.WebsockUser == null ||
                                                    phone.WebsockUser.Id != phoneObject.WebsockUser.Id)
                                                    continue;
                                                phone.WebsockUser = new CGuidString(Guid.Empty, "");
                                                break;
                                            }
                                        case EObjectWPType.wptypeVirtualPhone: {
                                                var phone = (CObjectWPVirtualPhone)contrl;
                                                // Unlike the two cases above, this case changes the
                                                // phone only on a match instead of skipping with
                                                // continue; the effect is the same.
                                                if (phone.WebsockUser != null && phone.WebsockUser.Id == phoneObject.WebsockUser.Id) {
                                                    phone.WebsockUser = new CGuidString(Guid.Empty, "");
                                                }
                                                break;
                                            }
                                    }
                                }
                            }

                        }

                            // The IP phone case ends here; the braces above close its own scope.
                            break;// end case wptypeIpPhone:

                        default:
                            break;
                    }
                }

                // определим, если ли среди созданных объектов области/помещения
                var regionCount = 0;
                var roomCount = 0;
                // Counts regions and rooms in m_LevelObjectList, the objects of the level
                // currently selected, which is the level just imported.
                for (var k = 0; k < m_LevelObjectList.Count; k++) {
                    var controlk = (CObjectWP) m_LevelObjectList[k];
                    switch (controlk.Type) {
                        case EObjectWPType.wptypeRegion:
                            regionCount++;
                            break;
                        case EObjectWPType.wptypeRoom:
                            roomCount++;
                            break;
                    }
                }
                // The covering is refreshed whenever the level has any region or room, even if
                // nothing in them changed.
                if (regionCount + roomCount > 0) UpdateCovering();
                // Places are rebuilt only when this level created objects or built lines; rooms
                // take priority over plain places when the level has any.
                if (importedObjectCount + importedDebugCount > 0) {
                    if (roomCount > 0) miRebuildRooms_Click(this, null);
                    else miRebuildPlaces_Click(this, null);
                }
            }

            // возврат на исходный слой
            if (m_CurrentLevel != fromLevel) {
                // Returns to the level that was current before the import. The lookup uses an
                // empty title, so it depends on how CObjectString compares items.
                var fromIndex = cbLevel.Properties.Items.IndexOf(new CObjectString(fromLevel, ""));
                if (fromIndex >= 0) {
                    cbLevel.SelectedIndex = -1;
                    cbLevel.SelectedIndex = fromIndex;
                }
            }

            // The first placeholder is the number of objects added and the second is the number
            // updated, summed over all levels.
            var msg = "Импорт настроек завершен.\r\nДобавлено объектов: {0}\r\nОбновлено объектов: {1}";
            msg = Lang.Get(m_LangPref + "notify.importfinished", msg);
            // The localized template must keep the {0} and {1} placeholders in this order, or
            // string.Format will put the counts in the wrong places or throw.
            msg = string.Format(msg, objectListLength, machineListLength);
            ClientStatic.Notify.ShowMild(msg);
        }
    }
}
