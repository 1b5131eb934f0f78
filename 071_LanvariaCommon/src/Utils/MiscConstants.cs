namespace Lanvaria.Common.Utils
{
	public static class MiscConstants
	{
		public const int MILLISECONDS_ONE_MINUTE = 60 * 1000;
	}
}
