namespace ActivationLib
{
	/// <summary>
	/// Результат операции с лицензией (значения совпадают с ActivationManager.ELicenseResult)
	/// </summary>
	public enum OperationResult : int
	{
		Success = 0,
		NoNetwork = 2,
		NoService = 3
	}
}
