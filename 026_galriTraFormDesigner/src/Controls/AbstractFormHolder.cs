using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using galriTra.Controls.FormObjectInspector;
using IDataObject = lanvaria.Service.ScriptLogicSpace.Talk.Common.IDataObject;
using galriTra.FormDesigner.Common;
using lanvaria.Service.ScriptLogicSpace.Talk.Common;

namespace galriTra.FormDesigner.Controls
{
	/// <summary>
	/// The base of the designer's objects that stand on a panel of their own (a group, a line, a
	/// cell, an element, a place for a group): the panel, its painting and mouse, the data it shows.
	/// </summary>
	public abstract class AbstractFormHolder : AbstractFormControl, IFormHolder
	{
		protected UserPaintPanel m_Panel;
		protected IDataObject m_Data;

		protected AbstractFormHolder(AbstractExecuter Exc, Point Location) : base(Exc, Location)
		{
			m_Panel = new UserPaintPanel();
			m_Panel.Location = Location;
			m_Panel.Paint += new PaintEventHandler(UserPaintPanel_Paint);
			m_Panel.MouseDown += new MouseEventHandler(UserPaintPanel_MouseDown);
			m_Panel.MouseMove += new MouseEventHandler(m_Panel_MouseMove);
			m_Panel.AllowDrop = Exc is Designer;
		}

		public UserPaintPanel Panel { get { return m_Panel; } }

		public virtual IDataObject Data { get { return m_Data; } set { m_Data = value; } }

		public override Point Location
		{
			get { return m_Panel.Location; }
			set { m_Location = value; m_Panel.Location = value; }
		}

		public override Size Size { get { return m_Panel.Size; } }

		public override IFormHolder Parent { get { return null; } }

		public virtual void UpdateLayout()
		{
		}

		protected virtual void UserPaintPanel_Paint(object sender, PaintEventArgs e)
		{
		}

		public virtual void UserPaintPanel_MouseDown(object sender, MouseEventArgs e)
		{
		}

		public virtual void m_Panel_MouseMove(object sender, MouseEventArgs e)
		{
		}

		public override void Dispose()
		{
			base.Dispose();
			if (m_Panel != null && !m_Panel.IsDisposed)
				m_Panel.Dispose();
		}
	}
}
