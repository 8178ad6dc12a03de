/*
 * Runs one quest through the states Started, Completed, Delivered and Failed. Every write to
 * questState saves all quests and raises the update alert, and entering Started replays the
 * opening chat through UpdateQuestState. Startup loads text and places, zeroes progress and starts
 * the quest; Restartup only reloads text and places. Travel hooks (ArrivingAt, HaveBattleAtPlace)
 * choose by questType whether to advance the state or to run the QuestBattle coroutine, and
 * FixedUpdate promotes Slay and Collect quests once their count reaches howMany. Text comes from
 * language sheets keyed by the object name, and a lookup result containing "#!#" is treated as
 * missing.
 */
using System;

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Quest : MonoBehaviour {

	private bool _questAlert = false; 
	/// <summary>
	/// Each write of true starts a new alert coroutine, even if one is already showing. Writing
	/// false does not stop an alert that is already running.
	/// </summary>
	public bool questAlert
	{
		get {return _questAlert;}
		set {
			if(value) {
				StartCoroutine(QuestUpdateAlert());
			}
			_questAlert = value;
		}
	}
	
	/// <summary>
	/// Set by ChatEnded and cleared whenever the state becomes Started. FixedUpdate will not
	/// complete a quest until it is true.
	/// </summary>
	public bool initialChatOver = false;
	
	public QuestType			questType;
	public bool 				isFollowUp;
	public Quest 				previousQuest;
	public bool					isCampaignQuest;
	public string				questName;
	public DLC_Campaign			partOfDLC;
	
	
	[SerializeField] private string sheetName;
	/// <summary>
	/// Returns "&lt;campaign&gt;_&lt;sheetName&gt;" when sheetName is set. Otherwise it returns the
	/// campaign name for campaign quests, or "Generic".
	/// </summary>
	public string				SheetName
	{
		get
		{
			if(!string.IsNullOrEmpty(sheetName))
			{
				return GameManager.Instance.currentCampaign.name + "_" + sheetName;
			}
			else
			{
				return isCampaignQuest? GameManager.Instance.currentCampaign.name: "Generic";
			}
		}
	}
	
	
	[HideInInspector] public string storyInitial; [HideInInspector] public string storyInitialSpeaker = "Master";
	[HideInInspector] public string storyMiddle; [HideInInspector] public string storyMiddleSpeaker = "Master";
	[HideInInspector] public string storyEnd; [HideInInspector] public string storyEndSpeaker = "Master";
	[HideInInspector] public string storyFailed; [HideInInspector] public string storyFailedSpeaker = "Master";
	public string				what;
	public string				What
	{
		get 
		{
			string word = Language.Get(what, "DynamicDescriptions");
			// When no translation exists, the raw key in what is shown.
			return word.Contains("#!#")? what: word;
		}
	}
	public int					howMany;
	[HideInInspector] public List<Chat> chatInitial;
	[HideInInspector] public List<Chat> chatMiddle;
	[HideInInspector] public List<Chat> chatEnd;
	[HideInInspector] public List<Chat> chatFailed;
	
	public string originPlaceName;
	public string wherePlaceName;
	public string deliveryPlaceName;
	
	[HideInInspector] public string teleportInitial;[HideInInspector] public int teleportInitialIndex;
	[HideInInspector] public string teleportWin;[HideInInspector] public int teleportWinIndex;
	[HideInInspector] public string teleportLose;[HideInInspector] public int teleportLoseIndex;	
	
	public List<Character>		battle;
	private Character _monster;
	public Character monster { 
		get
		{
			// Resolved lazily and cached, and only for Slay quests with a non-empty what. The
			// setter can override the cached value.
			if(_monster == null && what.Length > 0 && hasMonster)
			{
				_monster = GameLibrary.Instance.GetMonster(what);
			}
			
			return _monster;
		}
		set
		{
			_monster = value;
		}
	}
	
	public Item item { 
		// Looked up on each access, with no caching.
		get { return GameLibrary.Instance.GetItem(what); }
	}
	
	public List<Quest>			preRequisites;
	public Quest				followUp;
	
	/// <summary>
	/// Filled in by Startup and Restartup from the place-name strings.
	/// </summary>
	[HideInInspector] public Place				origin; 
	public Item 				prizeItem;
	
	public List<string>			monstersThatDrop;
	
	[HideInInspector] public Place				where; 
	[HideInInspector] public Place				deliveryPlace; 
	
	public GameObject			cinematicsPrefab;
	
	[HideInInspector] public bool				completed = false;
	
	[HideInInspector] public QuestState 		_questState;
	public bool ignoreBossMusic = false;
	public QuestState 			questState
	{
		get
		{
			return _questState;
		}
		// Order matters: the value is stored first, the alert is raised, a change to Started
		// resets the chat flag and replays the chat, and the save comes last. Every assignment
		// saves, even when the state does not change.
		set
		{
			_questState = value;
			questAlert = true;
			
			if(_questState == QuestState.Started)
			{
				initialChatOver = false;
				UpdateQuestState();
			}			
			
			SaveManager.Instance.SaveQuests();
		}
	}
	
	public void UpdateQuestState()
	{
		// Each state plays its own chat list. An empty list goes straight to ChatEnded, which
		// marks the chat as done and reopens the quest panel.
		if(_questState == QuestState.Started)
		{
			// A quest already past its opening chat skips the teleport and the chat.
			if(initialChatOver)
			{
				StartCoroutine(ChatEnded());
			}
			else
			{
				// The teleport to the origin happens before the opening chat is queued.
				Teleport(originPlaceName);
				if(chatInitial.Count > 0)
				{
					ChatManager.Instance.AddChat(chatInitial,gameObject);
				}
				else
				{
					StartCoroutine(ChatEnded());
				}
			}
		}
		else if(_questState == QuestState.Completed)
		{
			if(chatMiddle.Count > 0)
			{
				ChatManager.Instance.AddChat(chatMiddle,gameObject);
			}
			else
			{
				StartCoroutine(ChatEnded());
			}
		}
		else if(_questState == QuestState.Delivered)
		{
			if(chatEnd.Count > 0)
			{
				ChatManager.Instance.AddChat(chatEnd,gameObject);
			}
			else
			{
				StartCoroutine(ChatEnded());
			}
		}	
		else if(_questState == QuestState.Failed)
		{
			if(chatFailed.Count > 0)
			{
				ChatManager.Instance.AddChat(chatFailed,gameObject);
			}
			else
			{
				StartCoroutine(ChatEnded());
			}
		}
	}

	public string Story
	{
		get
		{
			if(questState == QuestState.Started)
			{
				return storyInitial;
			}
			else if(questState == QuestState.Completed)
			{
				// A Completed quest falls back to the opening story when no middle story was
				// loaded.
				return storyMiddle.Length > 0? storyMiddle: storyInitial;
			}
			else if(questState == QuestState.Delivered)
			{
				return storyEnd;
			}
			else
			{
				// Failed, and any other state, shows the failed story.
				return storyFailed;
			}
		}
	}
	
	public string StorySpeaker
	{
		get
		{
			if(questState == QuestState.Started)
			{
				return storyInitialSpeaker;
			}
			else if(questState == QuestState.Completed)
			{
				return storyMiddle.Length > 0? storyMiddleSpeaker: storyInitialSpeaker;
			}
			else if(questState == QuestState.Delivered)
			{
				return storyEndSpeaker;
			}
			else
			{
				return storyFailedSpeaker;
			}
		}
	}
	
	public float increaseGold
	{
		get
		{		
			// The bonus depends on the type alone: Collect gives 0.5, and every other type gives
			// 0.
			switch(questType)
			{
			case QuestType.Collect:
				return 0.5f;
					
			default:
					return 0;
			};
		}
	}
	
	public float increaseExperience
	{
		get
		{		
			switch(questType)
			{
				case QuestType.Slay:
					return 0.5f;
				
				default:
					return 0;
			};
		}
	}
	
	public float increaseChanceItem
	{
		get
		{		
			switch(questType)
			{
			case QuestType.Rescue:
			case QuestType.Deliver:
				return 1f;
					
			default:
					return 0;
			};
		}
	}
	
	public float increaseChanceEquip
	{
		get
		{		
			switch(questType)
			{
			case QuestType.Escort:
				return 1f;
					
			default:
					return 0;
			};
		}
	}	
			
	public bool hasBattle
	{
		get
		{		
			switch(questType)
			{
				case QuestType.Battle:
					return true;
				
				default:
					return false;
			};
		}
	}
	
	
	public bool hasWhat
	{
		get
		{		
			switch(questType)
			{
				case QuestType.Deliver:
				case QuestType.Escort:
				case QuestType.Rescue:
					return true;
				
				default:
					return false;
			};
		}
	}
	
	public bool hasMonster
	{
		get
		{		
			switch(questType)
			{
				case QuestType.Slay:
					return true;
				
				default:
					return false;
			};
		}
	}
	
	public bool hasItem
	{
		get
		{		
			switch(questType)
			{
				case QuestType.Collect:
					return true;
				
				default:
					return false;
			};
		}
	}
	
	public bool hasHowMany
	{
		get
		{		
			switch(questType)
			{
				case QuestType.Collect:
				case QuestType.Slay:
					return true;
				
				default:
					return false;
			};
		}
	}
	
	
	[HideInInspector] public int currentHowMany;
	public int CurrentHowMany
	{
		get{ return currentHowMany;	}
		set
		{
			// Clamped to howMany (a target of 5 set to 7 stores 5), and every write saves the
			// quests.
			currentHowMany = Mathf.Min(value,howMany);
			
			SaveManager.Instance.SaveQuests();
		}
	}
	
	public string typeDescription
	{
		get
		{		
			return Language.Get("Quest_Description_" + questType.ToString(),"DynamicDescriptions");
		}
	}

	public int experienceGained
	{
		get
		{
			// (60 + avg² × 15) × (1 + bonus). With avg 4 and bonus 0.1 this gives (60 + 240) × 1.1
			// = 330.
			return Mathf.RoundToInt((60+GameManager.Instance.levelAvg*GameManager.Instance.levelAvg*15)*(1f+GameManager.Instance.experienceOnQuests));
		}
	}
	
	public int goldGained
	{
		get
		{
			// Scales with the party's average level: an average of 10 gives 15.
			return Mathf.RoundToInt(GameManager.Instance.levelAvg*1.5f);
		}
	}
	
	//Main function, called on GameManager.StartCampaign and for each follow up quest that is accepted
	public void Startup()
	{
		// Chat must be loaded before the state is set to Started, because that assignment reads
		// chatInitial right away.
		PopulateChat();
		
		where = GameLibrary.Instance.GetPlace(wherePlaceName);
		deliveryPlace = GameLibrary.Instance.GetPlace(deliveryPlaceName);
		origin = GameLibrary.Instance.GetPlace(originPlaceName);
		
		CurrentHowMany = 0;
		
		questState = QuestState.Started;
		// Counts stash items the player already holds, so a Collect quest can start with progress.
		StashUpdated();
	}
	
	//Restarts quests from previous saves, keeping the progress
	public void Restartup()
	{
		// State and CurrentHowMany are left untouched, and no chat is replayed.
		PopulateChat();
		
		where = GameLibrary.Instance.GetPlace(wherePlaceName);
		deliveryPlace = GameLibrary.Instance.GetPlace(deliveryPlaceName);
		origin = GameLibrary.Instance.GetPlace(originPlaceName);
	}
	
	public void StashUpdated()
	{
		// Only Collect quests track the stash.
		if(!hasItem) return;
		
		// The count is rebuilt from zero on each stash change. Every stash entry matching item is
		// summed, and the setter clamps and saves on each step.
		CurrentHowMany = 0;
		
		foreach(KeyValuePair<Item,int> stashItem in GameManager.Instance.itemStash)
		{
			if(stashItem.Key == item)
			{
				CurrentHowMany += stashItem.Value;
			}
		}
	}

	public void ChatUpdated(int i)
	{
		if(questState == QuestState.Started)
		{
			if(teleportInitial.Length > 0 && GameLibrary.Instance.PlaceIsValid(teleportInitial) && i == chatInitial.Count - teleportInitialIndex)
			{
				Teleport(teleportInitial);
			}
		}
		else if(questState == QuestState.Delivered)
		{
			if(teleportWin.Length > 0 && GameLibrary.Instance.PlaceIsValid(teleportWin) && i == chatEnd.Count - teleportWinIndex)
			{
				Teleport(teleportWin);
			}
		}	
		else if(questState == QuestState.Failed)
		{
			if(teleportLose.Length > 0 && GameLibrary.Instance.PlaceIsValid(teleportLose) && i == chatFailed.Count - teleportLoseIndex)
			{
				Teleport(teleportLose);
			}
		}
	}
	
	public IEnumerator ChatEnded()
	{
		// Marks the chat as finished and saves before any cinematics, so an interrupted cinematic
		// does not replay the chat.
		questAlert = false;
		initialChatOver = true;
		
		SaveManager.Instance.SaveQuests();
		
		//This should only trigger on turning in a quest that has a cinematics to show
		if(questState == QuestState.Delivered && cinematicsPrefab != null)
		{
			GameObject go = ScreenHelper.Instance.GetScreen("Panel-Cinematics");
			go.SetActiveRecursively(true);
			
			// The quest panel is reopened only after the cinematics coroutine finishes.
			yield return StartCoroutine(go.GetComponent<CinematicsScreen>().StartCinematics(cinematicsPrefab));
		}

		ScreenHelper.Instance.GetScreen("Panel-Quest").SetActiveRecursively(true);
	}
	
	void Teleport(string place)
	{
		// Every quest teleport also adds one unit to the campaign duration.
		GameManager.Instance.place = place;
		GameManager.Instance.IncreaseCampaignDuration(1);
	}
	
	public bool HaveBattleAtPlace(string place)
	{		
		// Starts a battle and returns true only while the quest is Started. Battle and Rescue
		// quests fight only at wherePlaceName.
		if(questType == QuestType.Battle && questState == QuestState.Started)
		{
			if(place == wherePlaceName)
			{
				StartCoroutine(QuestBattle(place));
				return true;
			}
		}
		
		//Escort and Deliver have battle anywhere it passes before completion
		else if(questType == QuestType.Deliver || questType == QuestType.Escort)
		{
			if(questState == QuestState.Started)
			{
				StartCoroutine(QuestBattle(place));
				return true;
			}
		}
		else if(questType == QuestType.Rescue)
		{
			if(questState == QuestState.Started && place == wherePlaceName)
			{
				StartCoroutine(QuestBattle(place));
				return true;
			}
		}
		
		return false;
	}
	
	public bool ArrivingAt(string place)
	{
		// A Travel quest completes at wherePlaceName. If that place is also the delivery place and
		// a follow-up exists, it is delivered at once. Reaching only the delivery place delivers
		// it directly.
		if(questType == QuestType.Travel && questState == QuestState.Started)
		{
			if(place == wherePlaceName)
			{
				if(place == deliveryPlaceName && followUp != null)
				{
					QuestCompleteAndDelivered();
				}
				else
				{
					questState = QuestState.Completed;
				}
				return true;
			}
			else if(place == deliveryPlaceName)
			{
				QuestCompleteAndDelivered();
				return true;
			}
		}
		
		if(questType == QuestType.Battle && questState == QuestState.Started)
		{
			if(place == wherePlaceName)
			{
				StartCoroutine(QuestBattle(place));
				return true;
			}
		}
		else if(questType == QuestType.Slay && questState == QuestState.Started)
		{
			// Slay and Collect only raise the alert and return false. Their completion is handled
			// in FixedUpdate.
			if(place == wherePlaceName)
			{
				questAlert = true;
			}
		}
		else if(questType == QuestType.Collect && questState == QuestState.Started)
		{
			if(place == wherePlaceName)
			{
				questAlert = true;
			}
		}
		
		//Escort and Deliver have battle anywhere it passes before completion
		else if(questType == QuestType.Deliver || questType == QuestType.Escort)
		{
			if(questState == QuestState.Started)
			{
				StartCoroutine(QuestBattle(place));
				return true;
			}
		}
		else if(questType == QuestType.Rescue)
		{
			if(questState == QuestState.Started && place == wherePlaceName)
			{
				StartCoroutine(QuestBattle(place));
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// The outcome is judged after each fight: the quest succeeds only if the party did not flee
	/// and at least one player is alive.
	/// </summary>
	public IEnumerator QuestBattle(string arrivingAt)
	{
		if(questType == QuestType.Battle)
		{
			ScreenHelper.Instance.GetScreen("Panel-Map").SendMessage("Close", SendMessageOptions.DontRequireReceiver);
			ScreenHelper.Instance.GetScreen("Panel-Quest").SetActiveRecursively(false);
			
			// Blocks other master activity during the fight, which also keeps QuestUpdateAlert
			// waiting.
			MasterManager.Instance.isAvailable = false;
			
			Helper.Alert(Language.Get("Quest_BeingAttacked_Title","Interface"),Language.Get("Quest_BeingAttacked","Interface"),null);
			while(AlertWindow.alertCount > 0)
			{
				yield return 1;
			}
			
			BattleManager.Instance.ClearMonsters();		
			int index = 0;
			// Monsters are placed in the order of the battle list, at positions 0, 1, 2 and so on.
			foreach(Character monster in battle)
			{
				BattleManager.Instance.AddMonster(monster,index);
				index++;
			}
			yield return StartCoroutine(BattleManager.Instance.BattleMode());
			
			if(MasterManager.Instance.runFromBattle == false && GameManager.Instance.PlayersAlive() > 0)
			{
				QuestCompleteAndDelivered();
			}
			else
			{
				questState = QuestState.Failed;
			}
			
			MasterManager.Instance.isAvailable = true;
		}
		else if(questType == QuestType.Escort || questType == QuestType.Deliver)
		{
			ScreenHelper.Instance.GetScreen("Panel-Map").SendMessage("Close");
			ScreenHelper.Instance.GetScreen("Panel-Quest").SetActiveRecursively(false);
			
			MasterManager.Instance.isAvailable = false;
			
			Helper.Alert(Language.Get("Quest_BeingAttacked_Title","Interface"),Language.Get("Quest_BeingAttacked_Escort","Interface").Replace("[item]",What),null);
			while(AlertWindow.alertCount > 0)
			{
				yield return 1;
			}
			
			// A surviving Deliver or Escort quest advances only when the encounter happens at
			// wherePlaceName. Anywhere else the state stays Started.
			yield return StartCoroutine(BattleManager.Instance.RandomEncounter(""));
			yield return 1;
			
			if(MasterManager.Instance.runFromBattle == false && GameManager.Instance.PlayersAlive() > 0)
			{
				if(arrivingAt == wherePlaceName)
				{
					if(arrivingAt == deliveryPlaceName && followUp != null)
					{
						QuestCompleteAndDelivered();
					}
					else
					{
						questState = QuestState.Completed;
					}
				}
			}
			else
			{
				questState = QuestState.Failed;
			}
			
			MasterManager.Instance.isAvailable = true;
		}
		else if(questType == QuestType.Rescue && arrivingAt == wherePlaceName)
		{
			ScreenHelper.Instance.GetScreen("Panel-Map").SendMessage("Close");
			ScreenHelper.Instance.GetScreen("Panel-Quest").SetActiveRecursively(false);
			
			MasterManager.Instance.isAvailable = false;
			
			string alertText = Language.Get("Quest_BeingAttacked_Rescue","Interface");
			alertText = alertText.Replace("[X]", GameLibrary.Instance.GetPlace(arrivingAt).GetMonsters().Count.ToString());
			alertText = alertText.Replace("[item]",What);		
			Helper.Alert(Language.Get("Quest_BeingAttacked_Title","Interface"),alertText,null);
			while(AlertWindow.alertCount > 0)
			{
				yield return 1;
			}
						
			// Availability is restored before the fights here, unlike the other branches.
			MasterManager.Instance.isAvailable = true;
			
			BattleManager.Instance.ClearMonsters();		
			// Runs one fight per monster type of the place. The monsters are cleared before each
			// fight.
			foreach(Character monster in GameLibrary.Instance.GetPlace(arrivingAt).GetMonsters())
			{
				BattleManager.Instance.ClearMonsters();
				
				// An elite appears alone. Random.Range with ints excludes the upper bound, so
				// other monsters come in groups of 2 or 3.
				int amount = monster.isElite? 1: UnityEngine.Random.Range(2,4);
				
				for(int i = 0; i < amount;i++)
				{
					BattleManager.Instance.AddMonster(monster);
				}
				
				yield return StartCoroutine(BattleManager.Instance.BattleMode());
				yield return 1;
			
				// Any fight lost or fled fails the quest and ends the chain. The quest is
				// delivered only when all fights are won.
				if(MasterManager.Instance.runFromBattle == true || GameManager.Instance.PlayersAlive() == 0)
				{
					questState = QuestState.Failed;
					yield break;
				}
			}
			
			QuestCompleteAndDelivered();
		}
	}
	
	void FixedUpdate()
	{
		// Runs every physics step. The move to Completed stops it from firing again, because the
		// state is no longer Started.
		if(questType == QuestType.Slay || questType == QuestType.Collect)
		{
			if(questState == QuestState.Started && CurrentHowMany >= howMany && initialChatOver)
			{
				// The current place is matched by display name. A quest with a follow-up is
				// delivered on the spot, and otherwise it stays Completed.
				if(deliveryPlace.placeName == GameLibrary.Instance.GetCurrentPlace().placeName && followUp != null)
				{
					QuestCompleteAndDelivered();
				}
				else
				{
					questState = QuestState.Completed;
				}
			}
		}
	}
	
	public void QuestCompleteAndDelivered()
	{
		// Sets completed before changing the state. Assigning Delivered saves the quests and plays
		// the end chat.
		completed = true;
		questState = QuestState.Delivered;

		if(questType == QuestType.Collect)
		{
			// Removes howMany copies of item, one at a time.
			for(int i = 0; i < howMany; i++)
			{
				GameManager.Instance.RemoveItemFromStash(item);
			}
		}
	}

	private GameObject updateAlertGO;
	IEnumerator QuestUpdateAlert()
	{
		// Waits until the master is available. The alert is skipped entirely when the main menu is
		// showing.
		while(MasterManager.Instance.isAvailable == false)
		{
			yield return 1;
		}
		
		if(MasterManager.Instance.showMainMenu)
		{
			yield break;
		}
		
		MediaLibrary.Instance.PlayAudio("effect_gaingold");
		GameObject go = (GameObject)GameObject.Instantiate(MediaLibrary.Instance.questUpdateAlert);
		go.transform.parent = ScreenHelper.Instance.transform;
		go.GetComponentInChildren<UISprite>().MakePixelPerfect();
		go.transform.localScale = new Vector3(1f,1f,1f);
		go.transform.localPosition = new Vector3(0,50,2);
		
		// Only the latest alert is tracked, so that OnDisable can remove it.
		updateAlertGO = go;
		
		// Uses real time, so the 2-second display ignores Time.timeScale. It is cut short if the
		// menu opens or the master becomes busy.
		float timer = Time.realtimeSinceStartup + 2f;
		while(timer > Time.realtimeSinceStartup)
		{
			if(MasterManager.Instance.showMainMenu || !MasterManager.Instance.isAvailable)
			{
				Destroy(go);
				yield break;
			}

			yield return 0;
		}
		Destroy(go);
	}


	public void PopulateChat()
	{
		string sheet = this.SheetName;

		// Each section overwrites its field only when its key is found, so inspector values remain
		// otherwise. Keys have the form "<id>_Title", "<id>_Initial", and so on.
		string word = Language.Get(QuestNameId() + "_" + "Title",sheet);
		if(!word.Contains("#!#"))
		{
			questName = word;
		}
		
		PopulateChatType(chatInitial,"Initial",ref teleportInitial,ref teleportInitialIndex);
		word = Language.Get(QuestNameId() + "_" + "Initial",sheet);
		if(!word.Contains("#!#"))
		{
			storyInitial = word;
			storyInitialSpeaker = Language.GetFromCache(LanguageCode.AA, QuestNameId() + "_" + "Initial",sheet);
		}
		
		// Uses the overload without teleport parameters, so any action found in the middle chat is
		// discarded.
		PopulateChatType(chatMiddle,"Middle");
		word = Language.Get(QuestNameId() + "_" + "Middle",sheet);
		if(!word.Contains("#!#"))
		{
			storyMiddle = word;
			storyMiddleSpeaker = Language.GetFromCache(LanguageCode.AA, QuestNameId() + "_" + "Middle",sheet);
		}
		
		PopulateChatType(chatEnd,"End",ref teleportWin,ref teleportWinIndex);
		word = Language.Get(QuestNameId() + "_" + "End",sheet);
		if(!word.Contains("#!#"))
		{
			storyEnd = word;
			storyEndSpeaker = Language.GetFromCache(LanguageCode.AA, QuestNameId() + "_" + "End",sheet);
		}
		
		PopulateChatType(chatFailed,"Failed",ref teleportLose,ref teleportLoseIndex);
		word = Language.Get(QuestNameId() + "_" + "Failed",sheet);
		if(!word.Contains("#!#"))
		{
			storyFailed = word;
			storyFailedSpeaker = Language.GetFromCache(LanguageCode.AA, QuestNameId() + "_" + "Failed",sheet);
		}
	}

	public void PopulateChatType(List<Chat> list, string chatType)
	{
		// The throwaway locals absorb the teleport outputs.
		int index = 0;
		string teleportPlace = string.Empty;

		PopulateChatType(list, chatType, ref teleportPlace, ref index);
	}

	public void PopulateChatType(List<Chat> list, string chatType, ref string teleportPlace, ref int teleportIndex)
	{
		string sheet = this.SheetName;
		
		// Probes "_1" first. If it is missing, the existing list is kept unchanged instead of
		// being cleared.
		string word = Language.Get(QuestNameId() + "_" + chatType + "_1",sheet);
		if(!word.Contains("#!#"))
		{
			list.Clear();
			
			int index = 1;
			
			while(true)
			{
				string relativeKey = (QuestNameId() + "_" + chatType + "_" + index);
				word = Language.Get(relativeKey,sheet);
				if(word.Contains("#!#"))
				{
					break;
				}
				
				string npc = Language.GetFromCache(LanguageCode.AA, relativeKey, sheet);
				string speakerString = Language.GetFromCache(LanguageCode.AB, relativeKey, sheet);
				string actionString = Language.GetFromCache(LanguageCode.AS, relativeKey, sheet);
				// A non-empty action column sets the teleport target with a zero-based index. A
				// later line with an action overwrites an earlier one.
				if(!actionString.Contains("#!#") && actionString.Length > 0)
				{
					teleportPlace = actionString;
					teleportIndex = index - 1;
				}
				
				word = Language.Get(relativeKey, sheet);
				
				Chat c = new Chat();
				c.text = word;
				// "0" to "3" map to Master and Player1 to Player3, and any other value maps to
				// Player4.
				c.speaker = speakerString == "0"? Speaker.Master: (speakerString == "1"? Speaker.Player1: speakerString == "2"? Speaker.Player2: speakerString == "3"? Speaker.Player3: Speaker.Player4);
				c.NPCSprite = npc;
				
				list.Add(c);
				
				index++;
			}
		}
	}
	
	public string QuestNameId()
	{
		// Strips a trailing "(clone)" of 7 characters, ignoring case, so "Q1(Clone)" becomes "Q1".
		return gameObject.name.EndsWith("(clone)", StringComparison.OrdinalIgnoreCase)? gameObject.name.Substring(0,gameObject.name.Length - 7): gameObject.name;
	}
	
	void OnDisable()
	{
		// Removes a still-visible update alert so it does not outlive the quest.
		if(updateAlertGO != null)
		{
			Destroy(updateAlertGO);
		}
	}
}
