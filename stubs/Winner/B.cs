// Stand-in for Winner.CommonUtils.Win32.B: the bit values src/CProfile.cs uses in EProfileXmlFlags.
namespace Winner.CommonUtils.Win32
{
	public static class B
	{
		public const int V1 = 1;
		public const int V2 = 2;
		public const int V3 = 4;
		public const int V4 = 8;
	}
}
