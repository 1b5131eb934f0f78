/*
 * The contract ClientFormsControl uses for each editor panel: wiring its Next and Cancel handlers,
 * docking, parenting and hiding it, handing it the shared form, and clearing it.
 */
using System;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Admin.ClientForms
{
	/// <summary>
	/// Интерфейс для работы с редакторами панелей
	/// </summary>
	public interface IClientFormEditor 
	{
		System.EventHandler NextClick 
        {
			get;
			set;
		}

		System.EventHandler CancelClick 
        {
			get;
			set;
		}

		DockStyle Dock 
        {
			set;
		}

		Control Parent
        {
			set;
		}

		bool Visible 
        {
			set;
		}

		CClientForm ClientForm 
        {
			get;
			set;
		}

		void Clear();
	}//IClientFormEditor
}
