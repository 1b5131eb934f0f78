using System;

namespace lanvaria.Service.ScriptLogicSpace
{
	/// <summary>
	/// Where a web form of a talk script comes from (the script editor's source dialog edits it,
	/// the web designers open it): a page file in the script's _StaticWeb folder, or a link (an
	/// argument: a string or a variable computed when the script runs) with its proxy.
	/// </summary>
	[Serializable]
	public partial class CWebFormSource
	{
		public EWebFormSrcType SourceType { get; set; } = EWebFormSrcType.Local;
		public CArgument Link { get; set; } = new CArgument(EArgumentType.Const);
		public string FileName { get; set; } = "";
		public bool UseProxy { get; set; }
		public EProxyType ProxyType { get; set; } = EProxyType.Common;
		public string ProxyAddress { get; set; } = "";
		public int ProxyPort { get; set; }
		public string ProxyLogin { get; set; } = "";
		public string ProxyPassword { get; set; } = "";

		public override string ToString()
		{
			return SourceType == EWebFormSrcType.Local ? FileName : (Link == null ? "" : Link.ToString());
		}
	}
}
