/*
 * Holds per-store key strings alongside their related button and price label.
 */
using UnityEngine;

public class ProductKey : MonoBehaviour
{
	public string key;
	public string key_ios;
	public string key_android;
	public string key_amazon;
	public GUIButton button;
	public UILabel priceTag;
}
