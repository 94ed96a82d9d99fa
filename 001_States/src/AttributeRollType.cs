/// <summary>
/// The attribute a roll is made against: none, Body, Senses, Mind or GenericOneDie.
/// </summary>
public enum AttributeRollType
{
	none,
	Body,
	Senses,
	Mind,
	GenericOneDie,
}
