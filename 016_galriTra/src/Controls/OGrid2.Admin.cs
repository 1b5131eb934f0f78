namespace galriTra.Controls
{
	public partial class OGrid2
	{
		public partial class CDataColumn
		{
			/// <summary>The kinds of text editor a column's cells may have.</summary>
			public enum ETextEditorStyle
			{
				Default,
				Text,
			}

			/// <summary>The kind of text editor of the column's cells (the admin lines tables set it).</summary>
			public ETextEditorStyle TextEditorStyle = ETextEditorStyle.Default;
		}
	}
}
