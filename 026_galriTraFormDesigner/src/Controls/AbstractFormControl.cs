/*
 * Base for controls placed on a form designer: the constructor stores the executer and location,
 * takes the executer's form as the container, and creates an empty context menu. Derived classes
 * supply location, size, parent and resizing, and create the menu items themselves. Dispose
 * releases each menu item and then the menu, nulling each field so a repeated call finds nothing
 * left to dispose.
 */
using System;
using System.Resources;
using System.Windows.Forms;

using galriTra.FormDesigner.Common;

using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;

using System.Drawing;

namespace galriTra.FormDesigner.Controls
{
	public abstract class AbstractFormControl : IFormControl, IDisposable
	{
		protected AbstractExecuter m_Executor;

		protected FormCtrl m_Container;

		protected Point m_Location = new Point(0, 0);

		protected EFormObject m_Type;

		#region Контекстное меню
		public ContextMenu m_ContextMenu;

		public MenuItem MenuItemDelete;
		public MenuItem MenuItemCut;
		public MenuItem MenuItemCopy;
		public MenuItem MenuItemPaste;
		public MenuItem MenuItemTemplate;
		#endregion //Контекстное меню

		#region Конструкторы
		public AbstractFormControl(AbstractExecuter Exc, Point Location)
		{
			// Exc must be non-null, since its Form is read on the next line.
			m_Executor = Exc;
			this.m_Container = Exc.Form;
			this.m_Location = Location;

			m_ContextMenu = new ContextMenu();
		}
		#endregion //Конструкторы

		protected virtual void ContextMenu_OnDelete(object sender, EventArgs e)
		{
		}

		public abstract Point Location { get; set; }

		public abstract Size Size { get; }

		public AbstractExecuter Executer
		{
			get { return m_Executor; }
		}

		/// <summary>
		/// Yields null when the executer is an AbstractExecuter of another type, because of the as
		/// cast.
		/// </summary>
		protected Designer Designer
		{
			get { return m_Executor as Designer; }
		}

		public FormCtrl Container
		{
			get { return m_Container; }
			set { m_Container = value; }
		}
		public abstract IFormHolder Parent { get; }

		public virtual EFormObject Type { get { return m_Type; } }

		public abstract void Resize();
		public abstract void UpdateSize(IFormControl sender);

		#region IDisposable Members

		public virtual void Dispose()
		{
			if (MenuItemDelete != null)
				MenuItemDelete.Dispose();
			MenuItemDelete = null;

			if (MenuItemCut != null)
				MenuItemCut.Dispose();
			MenuItemCut = null;


			if (MenuItemCopy != null)
				MenuItemCopy.Dispose();
			MenuItemCopy = null;

			if (MenuItemPaste != null)
				MenuItemPaste.Dispose();
			MenuItemPaste = null;


			if (MenuItemTemplate != null)
				MenuItemTemplate.Dispose();
			MenuItemTemplate = null;

			// The menu is released after its items.
			if (m_ContextMenu != null)
				m_ContextMenu.Dispose();
			m_ContextMenu = null;
		}

		#endregion
	}
}
