using System;

namespace lanvaria.Service.TaskManagerSpace
{
	/// <summary>Who searches the abonent list for the operator: the service or the client.</summary>
	public enum EDirectDBOperatorSearchMethod
	{
		Service,
		Client,
	}
}
