using System;
using System.Collections;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;

namespace lanvaria.Objects
{
	/// <summary>
	/// A client form (the card of a contact or contractor, 043/062): its name, sheets, who may edit it
	/// and its data, and the dates of its server and local copies. The body (the designer's layout)
	/// travels as a file of its own (ClientForms\name.xml), not with the record.
	/// </summary>
	[Serializable]
	public class CClientForm
	{
		/// <summary>The version of the layout format the form's file is written in.</summary>
		public const double FormVersion = 2.0;

		public Guid Id = Guid.NewGuid();
		public string Name = "";
		public Guid OwnerId;
		public string OwnerName = "";
		public DateTime VersionServer = DateTime.MinValue;
		public DateTime VersionClient = DateTime.MinValue;
		/// <summary>The sheets of the form (CClientFormList).</summary>
		public ArrayList Lists = new ArrayList();
		/// <summary>Who may edit the form (CClientFormRigth).</summary>
		public ArrayList RigthEditForm = new ArrayList();
		/// <summary>Who may edit the data the form shows (CClientFormRigth).</summary>
		public ArrayList RigthEditFormData = new ArrayList();
		[NonSerialized]
		private DataForm m_FormBody;

		public CClientForm()
		{
		}

		public CClientForm(string name, Guid ownerid)
		{
			Name = name;
			OwnerId = ownerid;
		}

		/// <summary>The designer's layout of the form (read from and written to its file).</summary>
		public DataForm FormBody
		{
			get { return m_FormBody; }
			set { m_FormBody = value; }
		}

		public double GetFormVersion()
		{
			return FormVersion;
		}
	}

	/// <summary>A sheet (list) of a client form.</summary>
	[Serializable]
	public class CClientFormList
	{
		public string Name = "";

		public CClientFormList()
		{
		}

		public CClientFormList(string name)
		{
			Name = name;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>A user or a group granted a right on a client form.</summary>
	[Serializable]
	public class CClientFormRigth
	{
		public Guid SubjectId;
		public bool IsGroup;

		public CClientFormRigth()
		{
		}

		public CClientFormRigth(Guid subjectid, bool isgroup)
		{
			SubjectId = subjectid;
			IsGroup = isgroup;
		}
	}
}
