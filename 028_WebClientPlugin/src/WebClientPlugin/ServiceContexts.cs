using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace WebClientPlugin
{
    /// <summary>
    /// The module an install or update works on, and the user who asked for it.
    /// </summary>
    internal class CServiceInstallModuleContext
    {
        public string moduleid = "";
        public Guid userid = Guid.Empty;
    }

    /// <summary>
    /// Carries the module context and the SQL script being built while a module's objects,
    /// privileges and web services are registered.
    /// </summary>
    internal class ControlWebServiceContext
    {
        public CServiceInstallModuleContext manifest;
        public StringBuilder sqlbuild;
        public string moduleknot = "";
        public Guid IDBasicAdmin = Guid.Empty;
        /// <summary>
        /// The basic roles; a manifest names one by its index here, or any role by its id.
        /// </summary>
        public List<Guid> basics = new List<Guid>();

        /// <summary>
        /// Appends to sqlbuild the grants of the right to the basic admin role and to each role the
        /// manifest lists for it.
        /// </summary>
        public void ApplyRole(Guid idright, IList roles)
        {
            List<Guid> ids = new List<Guid>();
            if (IDBasicAdmin != Guid.Empty) ids.Add(IDBasicAdmin);
            if (roles != null)
            {
                foreach (object r in roles)
                {
                    Guid id;
                    int idx;
                    if (r is int && (int)r >= 0 && (int)r < basics.Count) id = basics[(int)r];
                    else if (r is string && int.TryParse((string)r, out idx) && idx >= 0 && idx < basics.Count) id = basics[idx];
                    else if (r == null || !Guid.TryParse(r.ToString(), out id)) continue;
                    if (!ids.Contains(id)) ids.Add(id);
                }
            }
            foreach (Guid idrole in ids)
            {
                sqlbuild.Append(String.Format(@"
exec dbo.WO_UserRoles_EnableRightToRole
        @modulecode = '{0}',
        @moduleknot = '{1}',
        @userid = '{2}',
        @idrole = '{3}',
        @idright = '{4}'
", manifest.moduleid.Replace("'", "''"), moduleknot.Replace("'", "''"), manifest.userid, idrole, idright));
            }
        }

        public void StoreSubRights(Guid idright, IList roles)
        {
            ApplyRole(idright, roles);
        }
    }
}
