/*
 * Binds single keys to either console command strings or delegates, each optionally paired with a
 * Shift variant, and fires them from Update. Both kinds share one key space: Add refuses a key
 * already used in either list and only logs an error. The two static lists are recreated in Awake,
 * so Add must not run before then, and a newly awakened instance drops every earlier binding.
 * Default bindings for R and U are added from the loading queue when the shortcuts config enables
 * them.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

public class DebugShortcuts : MonoBehaviour {
	/// <summary>
	/// Holds one binding; description is set only for action shortcuts, and console bindings show
	/// their command text in the help string instead.
	/// </summary>
	private class DebugShortcut<T> {
		public KeyCode key;
		public T command;
		public T shiftCommand;
		public string description;
		public bool hasShiftCommand;

		public DebugShortcut(KeyCode key, T command, string description) {
			this.key = key;
			this.command = command;
			this.description = description;

			hasShiftCommand = false;
		}

		public DebugShortcut(KeyCode key, T command, T shiftCommand, string description) {
			this.key = key;
			this.command = command;
			this.shiftCommand = shiftCommand;
			this.description = description;

			hasShiftCommand = true;
		}
	}

	private static List<DebugShortcut<string>> consoleShortcuts;
	private static List<DebugShortcut<Action>> actionShortcuts;

	private void Awake() {
		consoleShortcuts = new List<DebugShortcut<string>>();
		actionShortcuts = new List<DebugShortcut<Action>>();
	}

	private void Start() {
		ResourceManager.instance.AddToLoadingQueue(InitDefaultShortcuts, GetType());
	}

	private static void InitDefaultShortcuts() {
		if (App.GetShortcutsConfig().reset)
			Add(KeyCode.R, "reset");

		if (App.GetShortcutsConfig().toggleUi)
			Add(KeyCode.U, "toggleui");
	}

	public static void Add(KeyCode key, string consoleCommand, string shiftCommand = null) {
		DebugShortcut<string> shortcut;
		// With T as string, passing null selects the three-argument constructor, leaving
		// description null and hasShiftCommand false.
		if (shiftCommand == null)
			shortcut = new DebugShortcut<string>(key, consoleCommand, null);
		else
			shortcut = new DebugShortcut<string>(key, consoleCommand, shiftCommand, null);

		if (ConsoleShortcutExists(key)) {
			Debug.LogError("Key " + key.ToString() + " already is a console shortcut and command \"" + consoleCommand + "\" can't be attached to it");
			return;
		}

		if (ActionShortcutExists(key)) {
			Debug.LogError("Key " + key.ToString() + " is registered as an action shortcut and console command \"" + consoleCommand + "\" can't be attached to it");
			return;
		}

		consoleShortcuts.Add(shortcut);
	}

	public static void Add(KeyCode key, string description, Action action, Action shiftAction = null) {
		DebugShortcut<Action> shortcut;
		if (shiftAction == null)
			shortcut = new DebugShortcut<Action>(key, action, description);
		else
			shortcut = new DebugShortcut<Action>(key, action, shiftAction, description);

		if (ActionShortcutExists(key)) {
			Debug.LogError("Key " + key.ToString() + " already is an action shortcut and the new action can't be attached to it");
			return;
		}

		if (ConsoleShortcutExists(key)) {
			Debug.LogError("Key " + key.ToString() + " is registered as a console shortcut and the new action shortcut can't be attached to it");
			return;
		}

		actionShortcuts.Add(shortcut);
	}

#region Help
	/// <summary>
	/// Console lines each end in a newline while action lines are only separated, e.g. console
	/// bindings on R and U plus one F1 action give "R: reset\nU: toggleui\nF1:
	/// &lt;description&gt;"; with no action shortcuts the text ends in a newline.
	/// </summary>
	public static string _GetHelpString() {
		StringBuilder sb = new StringBuilder();

		string lineDelimiter = "\n";

		for (int i = 0; i < consoleShortcuts.Count; i++) {
			sb.Append(consoleShortcuts[i].key.ToString() + ": " +
				consoleShortcuts[i].command +
				(consoleShortcuts[i].hasShiftCommand ? " / " + consoleShortcuts[i].shiftCommand : "") +
				lineDelimiter);
		}

		for (int i = 0; i < actionShortcuts.Count; i++) {
			sb.Append(actionShortcuts[i].key.ToString() + ": " + actionShortcuts[i].description);
			if (i != actionShortcuts.Count - 1)
				sb.Append(lineDelimiter);
		}

		return sb.ToString();
	}
#endregion

	private static bool ConsoleShortcutExists(KeyCode key) {
		for (int i = 0; i < consoleShortcuts.Count; i++)
			if (consoleShortcuts[i].key == key)
				return true;
		return false;
	}

	private static bool ActionShortcutExists(KeyCode key) {
		for (int i = 0; i < actionShortcuts.Count; i++)
			if (actionShortcuts[i].key == key)
				return true;
		return false;
	}

#region Update
	private static bool IsShiftKeyDown() {
		return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
	}

	private static void UpdateShortcuts<T>(List<DebugShortcut<T>> list, Action<DebugShortcut<T>, bool> run) {
		for (int i = 0; i < list.Count; i++) {
			DebugShortcut<T> shortcut = list[i];

			// A plain press fires only while no Shift key is held; Shift plus the key fires the
			// Shift variant, or nothing when the binding has none.
			if (Input.GetKeyDown(shortcut.key) && !IsShiftKeyDown()) {
				run(shortcut, false);
			} else if (shortcut.hasShiftCommand && Input.GetKeyDown(shortcut.key) && IsShiftKeyDown()) {
				run(shortcut, true);
			}
		}
	}

	private static void Run(DebugShortcut<string> shortcut, bool shift) {
		DebugConsole.Execute(shift ? shortcut.shiftCommand : shortcut.command);
	}

	/// <summary>
	/// Action bindings invoke the delegate directly, while console bindings go through
	/// DebugConsole.Execute.
	/// </summary>
	private static void Run(DebugShortcut<Action> shortcut, bool shift) {
		if (!shift) {
			shortcut.command();
		} else {
			shortcut.shiftCommand();
		}
	}

	private void Update() {
		// Skipped while the console is open, so typing into it does not also trigger shortcuts.
		if (DebugConsole.IsVisible())
			return;

		UpdateShortcuts(consoleShortcuts, Run);
		UpdateShortcuts(actionShortcuts, Run);
	}
#endregion
}
