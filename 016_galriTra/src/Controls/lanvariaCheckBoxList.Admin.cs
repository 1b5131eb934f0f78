namespace galriTra.Controls
{
	public partial class ItemInfo
	{
		/// <summary>The object the item stands for (its Value).</summary>
		public object Object
		{
			get { return Value; }
			set { Value = value; }
		}
	}
}
