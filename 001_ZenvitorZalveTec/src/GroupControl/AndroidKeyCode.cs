/*
 * Android key codes as int constants, usable in switch cases and key events.
 */
namespace Zenvitor.ZalveTec.GroupControl
{
	public static class AndroidKeyCode
	{
		public const int Back = 4;
		public const int Home = 3;
		public const int Menu = 82;
		public const int AppSwitch = 187;
		public const int Power = 26;
		public const int VolumeUp = 24;
		public const int VolumeDown = 25;
	}
}
