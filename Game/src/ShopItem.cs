/*
 * Holds references to a shop entry's sprites, hourglass panel and button color.
 */
using UnityEngine;

public class ShopItem : MonoBehaviour
{
	public UISprite sprite;
	public UISprite background;
	public GameObject hourglassPanel;
	public UIButtonColor btnColor;
}
