using System;
using System.Collections;
using System.Collections.Generic;
using lanvaria.Objects;

namespace lanvaria.Service
{
	/// <summary>
	/// The server calls of the administration screens (013): settings, lines and routes, numbers,
	/// plugins, monitoring, hardware.
	/// </summary>
	public partial interface ICPInternal
	{
		#region lines and routes
		ExtLineItemCollection Admin_LinesExt_GetAll();
		IntLineItemCollection Admin_LinesInt_GetAll();
		void Admin_LineExt_Set(CExtLine line);
		void Admin_LineInt_Set(CIntLine line);
		LineStreamCollection Admin_LineStream_GetAll_woLines();
		LineStreamCollection Admin_LineStream_GetAll_withLines();
		CCallRouteCollection Admin_CallRoutes_GetAll();
		void Admin_CallRoutes_Save(CCallRoute route);
		void Admin_CallRoutes_Delete(Guid id);
		bool Admin_ReloadServerFromDB(ESrvReloadDirection direction, ref string report);
		#endregion

		#region settings
		IList Admin_SettingsCommonGet();
		IList Admin_SettingsCommonGetDefaults();
		void Admin_SettingsCommonSet(IList settings);
		#endregion
	}

	public partial class SCProvider_B
	{
		#region lines and routes
		public ExtLineItemCollection Admin_LinesExt_GetAll()
		{
			return (ExtLineItemCollection)Exec("Admin_LinesExt_GetAll", new object[] { });
		}

		public IntLineItemCollection Admin_LinesInt_GetAll()
		{
			return (IntLineItemCollection)Exec("Admin_LinesInt_GetAll", new object[] { });
		}

		public void Admin_LineExt_Set(CExtLine line)
		{
			Exec("Admin_LineExt_Set", new object[] { line });
		}

		public void Admin_LineInt_Set(CIntLine line)
		{
			Exec("Admin_LineInt_Set", new object[] { line });
		}

		public LineStreamCollection Admin_LineStream_GetAll_woLines()
		{
			return (LineStreamCollection)Exec("Admin_LineStream_GetAll_woLines", new object[] { });
		}

		public LineStreamCollection Admin_LineStream_GetAll_withLines()
		{
			return (LineStreamCollection)Exec("Admin_LineStream_GetAll_withLines", new object[] { });
		}

		public CCallRouteCollection Admin_CallRoutes_GetAll()
		{
			return (CCallRouteCollection)Exec("Admin_CallRoutes_GetAll", new object[] { });
		}

		public void Admin_CallRoutes_Save(CCallRoute route)
		{
			Exec("Admin_CallRoutes_Save", new object[] { route });
		}

		public void Admin_CallRoutes_Delete(Guid id)
		{
			Exec("Admin_CallRoutes_Delete", new object[] { id });
		}

		public bool Admin_ReloadServerFromDB(ESrvReloadDirection direction, ref string report)
		{
			object[] args = new object[] { direction, report };
			bool res = (bool)Exec("Admin_ReloadServerFromDB", args);
			report = (string)args[1];
			return res;
		}
		#endregion

		#region settings
		public IList Admin_SettingsCommonGet()
		{
			return (IList)Exec("Admin_SettingsCommonGet", new object[] { });
		}

		public IList Admin_SettingsCommonGetDefaults()
		{
			return (IList)Exec("Admin_SettingsCommonGetDefaults", new object[] { });
		}

		public void Admin_SettingsCommonSet(IList settings)
		{
			Exec("Admin_SettingsCommonSet", new object[] { settings });
		}
		#endregion
	}
}
