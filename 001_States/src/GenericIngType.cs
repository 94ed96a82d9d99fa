/// <summary>
/// Kinds of generic ingredient: Result, Equipment, Scroll or Charm.
/// </summary>
public enum GenericIngType
{
	Result,
	Equipment,
	Scroll,
	Charm,
}
