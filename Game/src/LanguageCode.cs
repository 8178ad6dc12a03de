/// <summary>
/// Column codes of the language sheets. EN is the English text. AA, AB and AS are extra columns:
/// the NPC sprite, the speaker code and a teleport place of a chat line.
/// </summary>
public enum LanguageCode
{
	AA,
	AB,
	AS,
	EN
}
