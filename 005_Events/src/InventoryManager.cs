using System.Collections.Generic;
using UnityEngine;

using Events.Core;
using Events.Progression;
using Events.DataStorage;

public class BasicItems {
	public static string GEM = "gem";
	public static string COIN = "coin";
	public static string SKIPPIT = "skippit";
	public static string HEART = "heart";
}

/**
 * Controls the player's collectables like coins and gems.
 */
public class InventoryManager : MonoBehaviour {
	/* CLASS MEMBERS */
	public static InventoryManager instance;

	// Saving
	private const int SAVE_FILE_VERSION = 1;
	private const string SAVE_FILE_NAME = "gems.bin"; 

	/* ATTRIBUTES */
	private Dictionary<string, long> items;
	private Dictionary<string, long> currentLevelItemsCollected;

	/* METHODS */
	void Awake () {
		Singleton.Singleton.SetInstance(this, ref instance);
	}

	void Start(){
		ResourceManager.instance.AddToLoadingQueue(Init, GetType().ToString());

		// Events
		EventManager.instance.AddListener<AddItem>(this, OnAddItem);
		EventManager.instance.AddListener<SpendItem>(this, OnSpendItem);

		EventManager.instance.AddListener<Events.Progression.Start>(this, OnStart);
		EventManager.instance.AddListener<Win>(this, OnWin);
		EventManager.instance.AddListener<Fail>(this, OnFail);

		EventManager.instance.AddListener<Events.DataStorage.CloudSaveLoaded>(this, Load);
	}

	/// <summary>
	/// Both dictionaries must exist before Load, because Load registers ids through
	/// CheckAddItemType.
	/// </summary>
	private void Init(){
		InitDebugCommands();

		// Init items dictionary
		items = new Dictionary<string, long>();

		// Init level items
		currentLevelItemsCollected = new Dictionary<string, long>();

		// Load saved data from local
		Load();
	}

	/// <summary>
	/// An unknown id is added with a count of 0 instead of throwing.
	/// </summary>
	public long GetItemCount(string id){
		CheckAddItemType(id);
		return items[id];
	}

	public long GetGemCount(){
		return GetItemCount(BasicItems.GEM);
	}

	//------------------------------------------------------------------//
	// SAVE METHODS														//
	//------------------------------------------------------------------//
	private void Load() {
		// First time?
		if(!GameSave.Exists(SAVE_FILE_NAME)){
			InitFirstTime();
			return;
		}

		// Load file
		GameSave save = new GameSave(GameSave.Type.READ, -1);
		save.Load(SAVE_FILE_NAME);

		// Data from previous file version
		if(save.GetVersion() == 0){
			// Migrate to new generic item system
			CheckAddItemType(BasicItems.GEM);
			items[BasicItems.GEM] = save.ReadInt();
		}else{

			// Read items and save to memory
			int count = save.ReadInt();
			// Version 1 layout: item count, then an id and a long per item. Ids that are not in
			// the file keep their current values in memory.
			for (int i = 0; i < count; ++i) {
				string id = save.ReadString();
				long itemCount = save.ReadLong();

				CheckAddItemType(id);
				items[id] = itemCount;
			}
		}
	}

	private void InitFirstTime(){
		// Create file
		Save();
	}

	/// <summary>
	/// Writes every known id, including ones registered only by a lookup with a count of 0.
	/// </summary>
	private void Save(){
		// Create file
		GameSave save = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION);

		// Save items
		save.WriteInt(items.Count);

		foreach(KeyValuePair<string, long> pair in items) {
			save.WriteString(pair.Key);
			save.WriteLong(pair.Value);
		}

		// Write to local and cloud
		save.Save(SAVE_FILE_NAME, false);
	}

	/// <summary>
	/// Counts are not checked for sign here; only values above 1 are told apart from single
	/// pickups.
	/// </summary>
	private void OnAddItem(AddItem data){
		long itemCountToAdd = data.count;

		// Do we need to register new type?
		CheckAddItemType(data.id);

		// Add gems
		items[data.id] += itemCountToAdd;

		// Add to current level count
		// If count is > 1, we can come from debug or IAP, so don't fill current level items
		if(itemCountToAdd > 1){
			// Save inmediatelly in this case
			Save();
		}else{
			currentLevelItemsCollected[data.id] += 1;
		}

		Events.Progression.ItemCountChanged retEvent = new Events.Progression.ItemCountChanged(data.id, items[data.id]);
		EventManager.instance.Call<Events.Progression.ItemCountChanged>(retEvent);
	}

	private void OnSpendItem(SpendItem data){
		long itemCountToSpend = data.count;

		// Do we need to register new type?
		CheckAddItemType(data.id);

		// Can't spend more items than we own
		if(itemCountToSpend > items[data.id]){
			return;
		}

		// Spend item
		items[data.id] -= itemCountToSpend;

		// Save
		Save();

		// Return event
		Events.Progression.ItemCountChanged retEvent = new Events.Progression.ItemCountChanged(data.id, items[data.id]);
		EventManager.instance.Call<Events.Progression.ItemCountChanged>(retEvent);
	}

	/// <summary>
	/// Resets the per-level tally only for ids already known; new ids start at 0 through
	/// CheckAddItemType.
	/// </summary>
	private void OnStart(){
		// Init. itmes for the current level to 0
		foreach(KeyValuePair<string, long> pair in items){
			CheckAddItemType(pair.Key);
			currentLevelItemsCollected[pair.Key] = 0;
		}
	}

	/// <summary>
	/// Re-sends every total so listeners update after a level that saved single pickups only now.
	/// </summary>
	private void OnWin(){
		Save();

		// Force item changed from now on
		foreach(KeyValuePair<string, long> pair in items) {
			Events.Progression.ItemCountChanged retEvent = new Events.Progression.ItemCountChanged(pair.Key, pair.Value);
			EventManager.instance.Call<Events.Progression.ItemCountChanged>(retEvent);
		}
	}

	private void OnFail(){
		// Save collected items even if the player didn't win
		Save();

		// Force item changed from now on
		foreach(KeyValuePair<string, long> pair in items) {
			Events.Progression.ItemCountChanged retEvent = new Events.Progression.ItemCountChanged(pair.Key, pair.Value);
			EventManager.instance.Call<Events.Progression.ItemCountChanged>(retEvent);
		}
	}


	public long GetCurrentLevelCollectedItemCount(string id){
		CheckAddItemType(id);
		return currentLevelItemsCollected[id];
	}

	public long GetCurrentLevelCollectedGemCount(){
		return GetCurrentLevelCollectedItemCount(BasicItems.GEM);
	}

	/// <summary>
	/// Keeps both dictionaries holding the same ids, so indexing either one by a checked id cannot
	/// throw.
	/// </summary>
	private void CheckAddItemType(string id){
		// Do we need to register new type?
		if(!items.ContainsKey(id)){
			items.Add(id, 0);
		}

		// Register new item to current level collected dictionary
		if(!currentLevelItemsCollected.ContainsKey(id)){
			currentLevelItemsCollected.Add(id, 0);
		}
	}
	//------------------------------------------------------------------//
	// CONSOLE COMMANDS													//
	//------------------------------------------------------------------//
	private void InitDebugCommands(){
		// Register commands
		DebugConsole.AddCommand<int>("setgems", "Sets the number of gems", ConsoleCommands.SetGems, "progression");
		DebugConsole.AddCommand<int>("addgems", "Adds the desired amount of gems", ConsoleCommands.AddGems, "progression");
		DebugConsole.AddCommand<int>("spendgems", "Spends the desired amount of gems", ConsoleCommands.SpendGems, "progression");

		// Shortcuts
		if(App.GetShortcutsConfig().currency){
			DebugShortcuts.Add(KeyCode.G, "addgems 1000", "spendgems 1000");
		}
	}

	private class ConsoleCommands{
		/// <summary>
		/// Turns the target into a delta. Example: 300 owned, setgems 100 spends 200; a negative
		/// target is treated as 0.
		/// </summary>
		public static void SetGems(int count){
			long current = InventoryManager.instance.GetGemCount();

			// Parameter fix
			count = (int)Mathf.Max(count, 0);

			if(count > current){
				AddGems((int)(count - current));
			}else if(count < current){
				SpendGems((int)(current - count));
			}
		}

		public static void AddGems(int count){
			if(count == 0){
				return;
			}

			// The count is sent as an absolute value, so a negative argument also adds gems.
			Events.Progression.AddItem evt = new Events.Progression.AddItem(BasicItems.GEM, (int)Mathf.Abs(count));
			EventManager.instance.Call<Events.Progression.AddItem>(evt);

			// Add particles
			if(Mathf.Abs(count) > 1){
				Events.UI.AddItemParticlesWorld data = new Events.UI.AddItemParticlesWorld(BasicItems.GEM, new Vector3(100, 100, 0), 20);
				EventManager.instance.Call<Events.UI.AddItemParticlesWorld>(data);
			}
		}

		public static void SpendGems(int count){
			// Parameter fix
			count = Mathf.Min(count, (int)InventoryManager.instance.GetGemCount());

			Events.Progression.SpendItem evt = new Events.Progression.SpendItem(BasicItems.GEM, (int)Mathf.Abs(count));

			EventManager.instance.Call<Events.Progression.SpendItem>(evt);
		}
	}
}
