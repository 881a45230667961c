/*
 * Each button is one bit, so buttons combine with |: Primary|Secondary gives 3.
 */
namespace Zenvitor.ZalveTec.GroupControl
{
	public static class AndroidMotionEventButton
	{
		public const uint Primary = 1 << 0;
		public const uint Secondary = 1 << 1;
		public const uint Tertiary = 1 << 2;
		public const uint Back = 1 << 3;
		public const uint Forward = 1 << 4;
	}
}
