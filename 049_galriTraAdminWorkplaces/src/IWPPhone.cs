using galriTra.Admin.Workplaces;
using System;
using System.Windows.Forms;
namespace galriTra.Admin.Workplaces{
	/// <summary>
	/// Interface for Phone workplace
	/// </summary>
	public interface IWPPhone{
		/// <summary>
		/// Line Object
		/// </summary>
		lanvaria.Objects.CIntLine IntLine{ get; set; }
		/// <summary>
		/// Identifies the line separately from the IntLine object, so the workplace can reference a
		/// line by guid alone.
		/// </summary>
		System.Guid LineGuid{ get; set; }
		/// <summary>
		/// Logical object
		/// </summary>
		CObjectWP ParentLogic{ get; set; }

		/// <summary>
		/// Department is held as a guid paired with a string rather than as a full department
		/// object.
		/// </summary>
		lanvaria.Objects.CGuidString Department{ get; set; }		
	}
}
