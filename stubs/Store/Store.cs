// Stand-in for the app store's in-app purchase service (App Store / Google Play / Amazon in-app
// billing), which the game asks whether the player has bought a product. Here nothing is bought:
// every product answers "not purchased" until a test's own MarkPurchased call buys it.
using System.Collections.Generic;

public static class Store
{
	static readonly HashSet<string> purchased = new HashSet<string>();

	/// <summary>True only for a product marked bought by MarkPurchased.</summary>
	public static bool IsPurchased(string productId)
	{
		return purchased.Contains(productId);
	}

	/// <summary>Host side (tests): records that the player bought the product.</summary>
	public static void MarkPurchased(string productId)
	{
		purchased.Add(productId);
	}

	/// <summary>Host side (tests): forgets every purchase.</summary>
	public static void Reset()
	{
		purchased.Clear();
	}
}
