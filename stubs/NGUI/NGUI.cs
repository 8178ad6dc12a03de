// Stand-in for the NGUI user-interface plug-in: the widget components the game sets (sprite name,
// colour, label text, sprite animation prefix). They keep the values only; nothing is drawn.
using UnityEngine;

/// <summary>An image from a sprite atlas.</summary>
public class UISprite : MonoBehaviour
{
	public string spriteName;
	public Color color;

	/// <summary>In NGUI it sizes the sprite to its pixels in the atlas; there is no atlas here.</summary>
	public void MakePixelPerfect()
	{
	}
}

/// <summary>Plays the atlas sprites whose names start with namePrefix on the object's UISprite.</summary>
public class UISpriteAnimation : MonoBehaviour
{
	public string namePrefix;
}

/// <summary>A text widget.</summary>
public class UILabel : MonoBehaviour
{
	public string text;
}

/// <summary>Tints a button on hover and press.</summary>
public class UIButtonColor : MonoBehaviour
{
}
