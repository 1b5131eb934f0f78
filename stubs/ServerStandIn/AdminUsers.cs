// Stand-in for the product's telephony server: the administration of users, roles and their
// rights (013 Users, 047). The users, departments and roles kept here are the ones the server
// logs in with: a user saved here logs in with its login and password, with the rights of its
// roles. What the admin saves is kept in memory; the roles of the start come from the data file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using lanvaria.Objects;

namespace lanvaria.ServerStandIn
{
	public partial class ClientHandler
	{
		#region users
		public CUser Admin_UserGroup_GetUserDB(Guid id)
		{
			RequireLogin();
			lock (Server.AdminLock)
			{
				StandInServer.UserRecord r = Server.FindUser(id);
				if (r == null) return null;
				Server.Attach(r.User);
				r.User.Password = Crypt.GetMD5_ANSI_1251(r.Password);
				return r.User;
			}
		}

		/// <summary>Saves a user (a new one by its id); a login another user has is refused.</summary>
		public void Admin_UserGroup_User_Save(CUser user)
		{
			RequireLogin();
			if (String.IsNullOrEmpty(user.Login)) throw new ArgumentException("Empty login");
			lock (Server.AdminLock) Server.SaveUser(user);
		}

		public void Admin_UserGroup_User_Delete(Guid id)
		{
			RequireLogin();
			lock (Server.AdminLock) Server.DeleteUser(id);
		}

		/// <summary>The numbers whose rule rings a user, by user.</summary>
		public Hashtable Admin_Numbers_GetUserNumbers()
		{
			RequireLogin();
			Hashtable res = new Hashtable();
			lock (Server.AdminLock)
				foreach (CNumberPlan np in Server.Numbers)
					foreach (CNumberAction act in np.Actions)
					{
						CRule rule = act.ReactObject as CRule;
						if (act.Type != EIntNumberType.intRule || rule == null) continue;
						foreach (CRuleRecord rr in rule.RuleRec)
						{
							if (rr.AddrType != EInnerPhAddress.ipaUser) continue;
							ArrayList l = res[rr.ReactID] as ArrayList;
							if (l == null) res[rr.ReactID] = l = new ArrayList();
							if (!l.Contains(np.Prefix)) l.Add(np.Prefix);
						}
					}
			return res;
		}

		public CUserPhotoImage Admin_GetUserPhotoImage(Guid iduser)
		{
			RequireLogin();
			lock (Server.AdminLock)
			{
				CUserPhotoImage p;
				return Server.Photos.TryGetValue(iduser, out p) ? p : null;
			}
		}

		/// <summary>
		/// Sets the user's photo: from the file the client uploaded (ImageFileInfo.Location), or its
		/// data as given; one with neither deletes the photo.
		/// </summary>
		public void Admin_SetUserPhotoImage(CUserPhotoImage image)
		{
			RequireLogin();
			byte[] data = image.Data;
			if (image.ImageFileInfo != null && File.Exists(image.ImageFileInfo.Location))
			{
				data = File.ReadAllBytes(image.ImageFileInfo.Location);
				File.Delete(image.ImageFileInfo.Location);
			}
			lock (Server.AdminLock)
			{
				if (data == null) { Server.Photos.Remove(image.UserId); return; }
				CUser me = Current.User;
				Server.Photos[image.UserId] = new CUserPhotoImage()
				{
					UserId = image.UserId,
					Data = data,
					ImageFileInfo = null,
					ModifiedUser = image.ModifiedUser ?? new CGuidString(me.ID, me.NonEmptyName)
				};
			}
		}

		public string Files_GetTempFilePath()
		{
			RequireLogin();
			return Path.Combine(Path.GetTempPath(), "lanvaria-" + Guid.NewGuid().ToString("N") + ".tmp");
		}

		public void UploadFileToServerNoDT(string path, bool isrelative, int offset, byte[] data)
		{
			RequireLogin();
			string p = FilesPath(path, isrelative);
			Directory.CreateDirectory(Path.GetDirectoryName(p));
			using (FileStream fs = new FileStream(p, offset == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write))
			{
				fs.Seek(offset, SeekOrigin.Begin);
				fs.Write(data, 0, data.Length);
			}
		}
		#endregion

		#region roles
		public ArrayList AdminRoles_GetAllRights()
		{
			RequireLogin();
			return new ArrayList(StandInServer.RightsCatalogue);
		}

		public ArrayList AdminRoles_LoadRoles(bool withusercount)
		{
			RequireLogin();
			lock (Server.AdminLock) return new ArrayList(Server.BuildRoles().Values);
		}

		public void AdminRole_SaveRole(CRole2 role)
		{
			RequireLogin();
			lock (Server.AdminLock) Server.SaveRole(role);
		}

		/// <summary>Removes the role from the roles and the users; the roles built on it keep the rights they were given.</summary>
		public void AdminRole_RemoveRole(CRole2 role)
		{
			RequireLogin();
			lock (Server.AdminLock) Server.RemoveRole(role);
		}

		public void AdminRoles_SaveUserRoles(CUser user, ArrayList checkedrights, ArrayList uncheckedrights)
		{
			RequireLogin();
			lock (Server.AdminLock) Server.SaveUserRoles(user, checkedrights, uncheckedrights);
		}
		#endregion
		#region rights (who controls whom, lines, the outgoing line order)
		public ArrayList Admin_UserGroup_GetUserNamesAndGroupsDB()
		{
			RequireLogin();
			ArrayList res = new ArrayList();
			foreach (CUser u in Server.UsersFor(new CUserDBSearchParam()))
				res.Add(new CUserSimple() { Id = u.ID, Name = u.NonEmptyName, DepartmentName = u.ParentGroup == null ? "" : u.ParentGroup.Name });
			return res;
		}

		public Hashtable Admin_UserGroup_GetUsersControlsDB()
		{
			RequireLogin();
			Hashtable res = new Hashtable();
			foreach (CUser u in Server.UsersFor(new CUserDBSearchParam() { bLoadDeleted = true }))
				res[u.ID] = new ArrayList(u.ControlledByMeGuids ?? new ArrayList());
			return res;
		}

		public void Admin_UserGroup_SaveControlled(Hashtable controls, bool bycontroller)
		{
			RequireLogin();
			lock (Server.AdminLock) Server.SaveControlled(controls, bycontroller);
		}

		public Hashtable Admin_UserGroup_GetUsersLineControlsDB()
		{
			RequireLogin();
			lock (Server.AdminLock) return StandInServer.Pairs(Server.LineControls, true);
		}

		public void Admin_UserControlledLines_SaveHashes(Hashtable controls, bool byuser)
		{
			RequireLogin();
			lock (Server.AdminLock) StandInServer.SavePairs(Server.LineControls, controls, byuser);
		}

		public void Admin_UserExtLineSequence_GetHashes(ref Hashtable users, ref Hashtable lines)
		{
			RequireLogin();
			lock (Server.AdminLock)
			{
				users = StandInServer.Pairs(Server.ExtLineOrder, true);
				lines = StandInServer.Pairs(Server.ExtLineOrder, false);
			}
		}

		public void Admin_UserExtLineSequence_SaveHashes(Hashtable users)
		{
			RequireLogin();
			lock (Server.AdminLock) StandInServer.SavePairs(Server.ExtLineOrder, users, true);
		}
		#endregion
	}

	public partial class StandInServer
	{
		/// <summary>The lines and routes each user controls, and each user's external lines in the order of its outgoing calls (user id to ids).</summary>
		public readonly Dictionary<Guid, List<Guid>> LineControls = new Dictionary<Guid, List<Guid>>();
		public readonly Dictionary<Guid, List<Guid>> ExtLineOrder = new Dictionary<Guid, List<Guid>>();

		/// <summary>The kept pairs as a table: by user (user to its ids, in order) or by the other side (id to its users).</summary>
		public static Hashtable Pairs(Dictionary<Guid, List<Guid>> kept, bool byuser)
		{
			Hashtable res = new Hashtable();
			foreach (KeyValuePair<Guid, List<Guid>> e in kept)
				foreach (Guid id in e.Value)
				{
					Guid key = byuser ? e.Key : id, val = byuser ? id : e.Key;
					ArrayList l = res[key] as ArrayList;
					if (l == null) res[key] = l = new ArrayList();
					l.Add(val);
				}
			if (byuser)
				foreach (Guid u in kept.Keys)
					if (!res.ContainsKey(u)) res[u] = new ArrayList();
			return res;
		}

		/// <summary>Takes the full lists of the table: by user (user to its ids) or by the other side (id to its users).</summary>
		public static void SavePairs(Dictionary<Guid, List<Guid>> kept, Hashtable table, bool byuser)
		{
			foreach (DictionaryEntry e in table)
			{
				Guid key = (Guid)e.Key;
				List<Guid> ids = new List<Guid>();
				foreach (object o in (ArrayList)e.Value)
					if (o is Guid && !ids.Contains((Guid)o)) ids.Add((Guid)o);
				if (byuser) { kept[key] = ids; continue; }
				foreach (List<Guid> l in kept.Values) l.Remove(key);
				foreach (Guid u in ids)
				{
					List<Guid> l;
					if (!kept.TryGetValue(u, out l)) kept[u] = l = new List<Guid>();
					l.Add(key);
				}
			}
		}

		/// <summary>Sets whom the users control (their ControlledByMeGuids) and who controls them (ControlsMeGuids).</summary>
		public void SaveControlled(Hashtable controls, bool bycontroller)
		{
			lock (m_Lock)
			{
				Dictionary<Guid, List<Guid>> kept = new Dictionary<Guid, List<Guid>>();
				foreach (UserRecord r in m_Users.Values)
				{
					List<Guid> l = new List<Guid>();
					if (r.User.ControlledByMeGuids != null)
						foreach (object o in r.User.ControlledByMeGuids) if (o is Guid) l.Add((Guid)o);
					kept[r.User.ID] = l;
				}
				SavePairs(kept, controls, bycontroller);
				foreach (UserRecord r in m_Users.Values)
				{
					r.User.ControlledByMeGuids = new ArrayList();
					r.User.ControlsMeGuids = new ArrayList();
				}
				foreach (KeyValuePair<Guid, List<Guid>> e in kept)
				{
					UserRecord boss = FindUser(e.Key);
					if (boss == null) continue;
					foreach (Guid id in e.Value)
					{
						UserRecord u = FindUser(id);
						if (u == null || id == e.Key) continue;
						boss.User.ControlledByMeGuids.Add(id);
						u.User.ControlsMeGuids.Add(e.Key);
					}
				}
			}
		}

		/// <summary>A role as kept: its base role by id and its own values of the rights.</summary>
		private class RoleRecord
		{
			public Guid Id;
			public string Name;
			public bool IsAdmin;
			public Guid ParentId;
			public CRoleRightValues Rights = new CRoleRightValues();
		}

		/// <summary>What the user editor sends as the password when it was left unchanged.</summary>
		private const string PasswordUnchanged = "E98ED498-4A1D-499C-8E68-469E980CF103";

		private readonly List<RoleRecord> m_Roles = new List<RoleRecord>();
		/// <summary>The roles of each user, and its own rights; a user with an entry has its rights from them.</summary>
		private readonly Dictionary<Guid, List<Guid>> m_UserRoles = new Dictionary<Guid, List<Guid>>();
		private readonly Dictionary<Guid, CRoleRightValues> m_UserOwnRights = new Dictionary<Guid, CRoleRightValues>();
		public readonly Dictionary<Guid, CUserPhotoImage> Photos = new Dictionary<Guid, CUserPhotoImage>();

		/// <summary>The rights of ERoleRights: a view group (a hundred) is the root of the views in it.</summary>
		public static readonly CRoleRight2[] RightsCatalogue = MakeRightsCatalogue();

		private static CRoleRight2[] MakeRightsCatalogue()
		{
			List<CRoleRight2> res = new List<CRoleRight2>();
			foreach (ERoleRights r in Enum.GetValues(typeof(ERoleRights)))
			{
				int v = (int)r;
				string knot = v >= 100 && v % 100 != 0 ? (v / 100 * 100) + "." + v : v.ToString();
				res.Add(new CRoleRight2() { Id = IdOf("right:" + r), Code = r.ToString(), Name = r.ToString(), Knot = knot });
			}
			return res.ToArray();
		}

		/// <summary>role|&lt;name&gt;|&lt;administrators' role: 1 or 0&gt;|&lt;rights granted, comma-separated&gt;</summary>
		private void LoadRole(string[] f)
		{
			RoleRecord r = new RoleRecord() { Id = IdOf("role:" + f[1]), Name = f[1], IsAdmin = f[2] == "1" };
			foreach (string code in f[3].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) r.Rights[code] = 1;
			m_Roles.Add(r);
		}

		/// <summary>The roles as the client gets them: linked to their base roles and the roles built on them, with their users counted.</summary>
		public Dictionary<Guid, CRole2> BuildRoles()
		{
			Dictionary<Guid, CRole2> res = new Dictionary<Guid, CRole2>();
			foreach (RoleRecord r in m_Roles)
			{
				CRole2 role = new CRole2() { Id = r.Id, Name = r.Name, IsAdmin = r.IsAdmin };
				foreach (string code in r.Rights.Codes) role.Rights[code] = r.Rights[code];
				foreach (List<Guid> ids in m_UserRoles.Values)
					if (ids.Contains(r.Id)) role.UserCount++;
				res[r.Id] = role;
			}
			foreach (RoleRecord r in m_Roles)
			{
				CRole2 parent;
				if (r.ParentId == Guid.Empty || !res.TryGetValue(r.ParentId, out parent)) continue;
				res[r.Id].ParentRole = parent;
				if (parent.Childrens == null) parent.Childrens = new ArrayList();
				parent.Childrens.Add(res[r.Id]);
			}
			return res;
		}

		/// <summary>Gives the user's object its roles and its own rights as kept.</summary>
		public void Attach(CUser u)
		{
			Dictionary<Guid, CRole2> roles = BuildRoles();
			u.Roles = new ArrayList();
			List<Guid> ids;
			if (m_UserRoles.TryGetValue(u.ID, out ids))
				foreach (Guid id in ids)
					if (roles.ContainsKey(id)) u.Roles.Add(roles[id]);
			CRoleRightValues own;
			u.DominateRole = null;
			if (m_UserOwnRights.TryGetValue(u.ID, out own) && own.Codes.Count > 0)
			{
				u.DominateRole = new CRole2(u.Name, u.ID.ToString());
				foreach (string code in own.Codes) u.DominateRole.Rights[code] = own[code];
			}
		}

		/// <summary>The users of the search, with their departments and roles.</summary>
		public CUserCollection UsersFor(CUserDBSearchParam search)
		{
			CUserCollection res = new CUserCollection();
			lock (AdminLock)
				lock (m_Lock)
					foreach (UserRecord r in m_Users.Values)
					{
						if (r.User.IsDeleted && !search.bLoadDeleted) continue;
						Attach(r.User);
						if (search.onlyForRole != Guid.Empty && !r.User.RoleIsSet(search.onlyForRole)) continue;
						r.User.ParentGroup = m_Groups.Find(g => g.ID == r.User.ParentGroupID);
						res.Add(r.User);
					}
			return res;
		}

		public void SaveUser(CUser u)
		{
			lock (m_Lock)
			{
				UserRecord r = FindUser(u.ID);
				UserRecord same = FindUser(u.Login);
				if (same != null && same != r) throw new InvalidOperationException("The login " + u.Login + " is taken");
				if (r == null) r = new UserRecord() { Password = "", Number = "" };
				else m_Users.Remove(r.User.Login);
				if (u.PasswordClear != PasswordUnchanged) r.Password = u.PasswordClear ?? "";
				u.ParentGroup = m_Groups.Find(g => g.ID == u.ParentGroupID);
				u.IsJustCreated = false;
				if (u.Rights == null) u.Rights = new ArrayList();
				foreach (UserRecord o in m_Users.Values)
				{
					Mark(o.User.ControlsMeGuids, u.ID, u.ControlledByMeGuids != null && u.ControlledByMeGuids.Contains(o.User.ID));
					Mark(o.User.ControlledByMeGuids, u.ID, u.ControlsMeGuids != null && u.ControlsMeGuids.Contains(o.User.ID));
				}
				r.User = u;
				m_Users[u.Login] = r;
			}
			List<Guid> ids = RoleIds(u);
			if (ids.Count > 0 || m_UserRoles.ContainsKey(u.ID)) m_UserRoles[u.ID] = ids;
			SetRightsByRoles();
		}

		private static void Mark(ArrayList ids, Guid id, bool set)
		{
			if (ids == null) return;
			if (set && !ids.Contains(id)) ids.Add(id);
			else if (!set) ids.Remove(id);
		}

		private static List<Guid> RoleIds(CUser u)
		{
			List<Guid> ids = new List<Guid>();
			if (u.Roles != null)
				foreach (CRole2 role in u.Roles)
					if (!ids.Contains(role.Id)) ids.Add(role.Id);
			return ids;
		}

		public void DeleteUser(Guid id)
		{
			lock (m_Lock)
			{
				UserRecord r = FindUser(id);
				if (r == null) return;
				m_Users.Remove(r.User.Login);
				foreach (UserRecord o in m_Users.Values)
				{
					Mark(o.User.ControlsMeGuids, id, false);
					Mark(o.User.ControlledByMeGuids, id, false);
				}
			}
			m_UserRoles.Remove(id);
			m_UserOwnRights.Remove(id);
			Photos.Remove(id);
		}

		public void SaveRole(CRole2 role)
		{
			RoleRecord r = m_Roles.Find(x => x.Id == role.Id);
			if (r == null) m_Roles.Add(r = new RoleRecord() { Id = role.Id });
			r.Name = role.Name;
			r.ParentId = role.ParentRole == null ? Guid.Empty : role.ParentRole.Id;
			r.Rights = new CRoleRightValues();
			foreach (string code in role.Rights.Codes) r.Rights[code] = role.Rights[code];
			SetRightsByRoles();
		}

		public void RemoveRole(CRole2 role)
		{
			m_Roles.RemoveAll(x => x.Id == role.Id);
			if (role.Childrens != null)
				foreach (CRole2 child in role.Childrens)
				{
					RoleRecord c = m_Roles.Find(x => x.Id == child.Id);
					if (c == null) continue;
					c.ParentId = Guid.Empty;
					c.Rights = new CRoleRightValues();
					foreach (string code in child.Rights.Codes) c.Rights[code] = child.Rights[code];
				}
			foreach (RoleRecord c in m_Roles)
				if (c.ParentId == role.Id) c.ParentId = Guid.Empty;
			foreach (List<Guid> ids in m_UserRoles.Values) ids.Remove(role.Id);
			SetRightsByRoles();
		}

		public void SaveUserRoles(CUser user, ArrayList granted, ArrayList denied)
		{
			m_UserRoles[user.ID] = RoleIds(user);
			CRoleRightValues own = new CRoleRightValues();
			foreach (CRoleRight2 right in RightsCatalogue)
			{
				if (granted != null && granted.Contains(right.Id)) own[right.Code] = 1;
				else if (denied != null && denied.Contains(right.Id)) own[right.Code] = 0;
			}
			m_UserOwnRights[user.ID] = own;
			SetRightsByRoles();
		}

		/// <summary>The rights each user the admin gave roles to logs in with: by its roles and its own rights.</summary>
		private void SetRightsByRoles()
		{
			lock (m_Lock)
				foreach (UserRecord r in m_Users.Values)
				{
					if (!m_UserRoles.ContainsKey(r.User.ID)) continue;
					Attach(r.User);
					r.User.Rights = r.User.RightsByRoles(RightsCatalogue);
				}
		}
	}
}
