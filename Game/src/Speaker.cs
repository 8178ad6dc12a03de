// Quest chats use Master and Player1-4; maze chats use Player, NPC, Book, Popup and NPCRight.
public enum Speaker
{
	Master,
	Player1,
	Player2,
	Player3,
	Player4,
	Player,
	NPC,
	Book,
	Popup,
	NPCRight
}
