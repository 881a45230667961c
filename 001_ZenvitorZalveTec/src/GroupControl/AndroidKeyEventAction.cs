/*
 * Key actions stored as one byte; Down is 0, the enum's default.
 */
namespace Zenvitor.ZalveTec.GroupControl
{
	public enum AndroidKeyEventAction : byte
	{
		Down = 0,
		Up = 1,
	}
}
