using lanvaria.Objects;

namespace galriTra.Activation.Components
{
	/// <summary>
	/// Вариант лицензирования (сборка продукта), который предлагается на странице L01_Product.
	/// Type: 1 - регистрационный номер и пароль, 2 - данные организации, 3 - и то, и другое
	/// (так его читает L05_AutoFields).
	/// </summary>
	public class AProductInfo
	{
		public int Code;
		public int Type;
		public string Name = "";
		public string Hint = "";
		public string Descr = "";
		/// <summary>
		/// Имя программного комплекса, которое L04_ActivationMode подставляет в описание.
		/// </summary>
		public string ConceptName = "";

		public AProductInfo()
		{
		}

		public AProductInfo(CProductInfo info, string conceptname)
		{
			Code = info.ProductCode;
			Type = info.ProductType;
			Name = info.ProductName;
			Hint = info.ProductHint;
			Descr = info.ProductDescr;
			ConceptName = conceptname;
		}
	}
}
