using galriTra.Controls;
using galriTra.Controls.FormObjectInspector;

namespace galriTra.FormDesigner.Common
{
	/// <summary>
	/// The base of what drives a talk form (the Designer at design time, the Runner at run time): the
	/// form control it works on, its mode, and the data of the form being edited (name, sheets).
	/// </summary>
	public abstract class AbstractExecuter
	{
		protected FormCtrl m_Form;
		private EExecuterMode m_eExecuterMode = EExecuterMode.DialogScripts;
		private CFormData m_FormData = new CFormData();

		public EExecuterMode ExecuterMode
		{
			get { return m_eExecuterMode; }
			set { m_eExecuterMode = value; }
		}

		public CFormData FormData
		{
			get { return m_FormData; }
			set { m_FormData = value; }
		}

		public FormCtrl Form
		{
			get { return m_Form; }
		}

		public virtual void Init(FormCtrl form)
		{
			m_Form = form;
		}
	}
}
