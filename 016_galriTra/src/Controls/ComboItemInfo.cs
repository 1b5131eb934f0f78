namespace galriTra.Controls
{
	/// <summary>An item of a combo: the value it stands for and the text it shows. Two are equal when their values are.</summary>
	public class ComboItemInfo
	{
		public ComboItemInfo(object value, string text)
		{
			Value = value;
			Text = text;
		}

		public object Value { get; set; }
		public string Text { get; set; }

		public override string ToString()
		{
			return Text;
		}

		public override bool Equals(object obj)
		{
			ComboItemInfo o = obj as ComboItemInfo;
			return o != null && Equals(o.Value, Value);
		}

		public override int GetHashCode()
		{
			return Value == null ? 0 : Value.GetHashCode();
		}
	}
}
