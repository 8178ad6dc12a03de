using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Shows chats as balloons (MediaLibrary's chat balloon prefabs) on the UI root.
/// </summary>
public class ChatManager : MonoBehaviour
{
	public static ChatManager Instance
	{
		get
		{
			return instance;
		}
	}

	private static ChatManager instance;

	// How long each line of a chat stays up.
	const float secondsPerLine = 3f;

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Shows the lines one after the other. Before each line the owner gets "ChatUpdated" with the
	/// number of lines left, that one included; after the last, its "ChatEnded" runs. The list
	/// itself is left as it is, so it can be shown again.
	/// </summary>
	public void AddChat(List<Chat> lines, GameObject owner)
	{
		StartCoroutine(ShowChat(new List<Chat>(lines), owner));
	}

	IEnumerator ShowChat(List<Chat> lines, GameObject owner)
	{
		for (int i = 0; i < lines.Count; i++)
		{
			owner.SendMessage("ChatUpdated", lines.Count - i);
			ShowBaloon(lines[i], secondsPerLine);
			yield return new WaitForSeconds(secondsPerLine);
		}

		owner.SendMessage("ChatEnded");
	}

	/// <summary>
	/// A player says a random line of the category (Interface sheet, keys Chat_[category]_1, _2, ...)
	/// for that many seconds. Nothing is shown when the category has no lines.
	/// </summary>
	public void RandomChat(ChatCategory category, float seconds)
	{
		List<string> texts = new List<string>();
		while (true)
		{
			string text = Language.Get("Chat_" + category + "_" + (texts.Count + 1), "Interface");
			if (text.Contains("#!#"))
			{
				break;
			}
			texts.Add(text);
		}

		if (texts.Count > 0)
		{
			Chat chat = new Chat();
			chat.text = texts[Random.Range(0, texts.Count)];
			chat.speaker = Speaker.Player;
			ShowBaloon(chat, seconds);
		}
	}

	// The balloon of the speaker with the text; it goes away by itself.
	void ShowBaloon(Chat chat, float seconds)
	{
		GameObject baloon = (GameObject)Instantiate(BaloonPrefab(chat.speaker));
		baloon.transform.parent = ScreenHelper.Instance.transform;
		baloon.GetComponentInChildren<UILabel>().text = chat.text;

		Destroy(baloon, seconds);
	}

	// Players speak in the plain balloon, NPCRight on the right, everyone else on the left.
	GameObject BaloonPrefab(Speaker speaker)
	{
		switch (speaker)
		{
			case Speaker.Player:
			case Speaker.Player1:
			case Speaker.Player2:
			case Speaker.Player3:
			case Speaker.Player4:
				return MediaLibrary.Instance.panelChatBaloon;

			case Speaker.NPCRight:
				return MediaLibrary.Instance.panelChatBaloonNPCRight;

			default:
				return MediaLibrary.Instance.panelChatBaloonNPCLeft;
		}
	}
}
