/*
 * Enumerations for streaming mode, screen-edge region and popup side; Region and PopupSide number
 * the same names differently.
 */
namespace VirtualPuck.Utils
{
	public enum StreamingMode
	{
		TCP_VIDEO,
		COMBINED_AV_V1
	}

    public enum Region
    {
       Left = 0,
       Top = 1,
       Right = 2,
       Bottom = 3,
       None = 4
    }

    public enum PopupSide
    {
       Left = 0,
       Right = 1,
       Top = 2,
       Bottom = 3
    }
}
