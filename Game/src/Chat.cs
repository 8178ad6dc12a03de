/// <summary>
/// One line of a chat: the text, who says it and, for NPC lines, the NPC's sprite.
/// </summary>
[System.Serializable]
public class Chat
{
	public string text;
	public Speaker speaker;
	public string NPCSprite;
}
