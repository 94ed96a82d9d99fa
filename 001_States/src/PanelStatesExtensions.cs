// The name of the panel a state stands for: PanelStates.RollPartyDices -> "Panel-RollPartyDices".
public static class PanelStatesExtensions
{
	public static string ToPanelNameString(this PanelStates state)
	{
		return "Panel-" + state;
	}
}
