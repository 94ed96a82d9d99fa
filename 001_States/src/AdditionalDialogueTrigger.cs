/// <summary>
/// Two trigger kinds for additional dialogue: quest and secretencounter.
/// </summary>
public enum AdditionalDialogueTrigger
{
	quest,
	secretencounter,
}
