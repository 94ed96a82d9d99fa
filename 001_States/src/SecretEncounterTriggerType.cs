/// <summary>
/// Secret encounter triggers: an inventory item, used consumables, or background element.
/// </summary>
public enum SecretEncounterTriggerType
{
	ItemInInventory,
	UseConsumables,
	HasRandomBGElement,
}
