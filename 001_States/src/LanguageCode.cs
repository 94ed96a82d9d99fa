// Columns of the localisation sheets. EN..RU are the game's languages; AA, AB, AS and AY are
// extra columns the sheets use for data that does not change with the language
// (portrait or content type, speaker position, map place, mood).
public enum LanguageCode
{
	EN,
	FR,
	ES,
	IT,
	DE,
	PT_BR,
	RU,
	AA,
	AB,
	AS,
	AY,
}
