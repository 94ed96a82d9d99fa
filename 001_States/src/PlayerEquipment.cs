// How many hand slots a held item needs (Item.SlotRequirement).
public static class PlayerEquipment
{
	public const int TWO_HANDS_REQUIRED = 2;
	public const int THREE_HANDS_REQUIRED = 3;
}
