using System;
using lanvaria.Objects;

namespace lanvaria.Service.ScriptLogicSpace
{
	/// <summary>A user an IVR object addresses (a mailbox's addressee).</summary>
	[Serializable]
	public class CUserIVR
	{
		public CUserIVR()
		{
		}

		public CUserIVR(CGuidString user)
		{
			Id = user.Id;
			Name = user.Name;
		}

		public Guid Id { get; set; }
		public string Name { get; set; } = "";
		/// <summary>What the address lists show.</summary>
		public string Caption { get { return Name; } }

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>A department an IVR object addresses.</summary>
	[Serializable]
	public class CGroupIVR
	{
		public CGroupIVR()
		{
		}

		public CGroupIVR(CGuidString group)
		{
			Id = group.Id;
			Name = group.Name;
		}

		public Guid Id { get; set; }
		public string Name { get; set; } = "";
		public string Caption { get { return Name; } }

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>An internal number an IVR object addresses.</summary>
	[Serializable]
	public class CNumberIVR
	{
		public CNumberIVR()
		{
		}

		public CNumberIVR(string number)
		{
			Number = number;
		}

		public string Number { get; set; } = "";
		public string Caption { get { return Number; } }

		public override string ToString()
		{
			return Number;
		}
	}
}
