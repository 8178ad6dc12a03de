using UnityEngine;

/// <summary>
/// Flags of the game's current mode, shared by the screens.
/// </summary>
public class MasterManager : MonoBehaviour
{
	public static MasterManager Instance
	{
		get
		{
			return instance;
		}
	}

	private static MasterManager instance;

	// False while the game is busy (a battle, a maze room); quest alerts wait for true.
	public bool _isAvailable = true;
	public bool isAvailable
	{
		get { return _isAvailable; }
		set { _isAvailable = value; }
	}

	public bool showMainMenu;
	public bool runFromBattle;
	public bool showPlayerSheet = true;
	public bool battleMode;

	void Awake()
	{
		instance = this;
	}
}
