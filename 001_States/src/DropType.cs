/// <summary>
/// These are bit flags, so kinds combine: Equipment | Usable is 5.
/// </summary>
[System.Flags]
public enum DropType
{
	Equipment = 1,
	Trinket = 2,
	Usable = 4,
}
