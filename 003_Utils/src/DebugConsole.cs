/*
 * Creates the in-game debug console once the resource loader reaches this type, and offers static
 * wrappers that register delegates as IngameDebugConsole commands or run a command line. Start
 * only queues Init, so the console object and the two built-in commands exist only after the
 * loading queue has run it. The static members need no DebugConsole instance, and IsVisible
 * returns false until a DebugLogManager exists.
 */
using System;

using UnityEngine;
using IngameDebugConsole;

public class DebugConsole : MonoBehaviour {
	[SerializeField] private GameObject consolePrefab = default;

	private void Start() {
		ResourceManager.instance.AddToLoadingQueue(Init, GetType());
	}

	private void Init() {
		GameObject console = Instantiate(consolePrefab);
		console.name = "Console";

		InitCommands();
	}

	public static bool IsVisible() {
		if (DebugLogManager.instance == null)
			return false;

		return DebugLogManager.instance.IsVisible();
	}

	/// <summary>
	/// Every overload forwards unchanged to DebugLogConsole.AddCommand; the delegate type decides
	/// which argument types the console parses, and a Func's last type argument is its return
	/// value, so Func&lt;T1, T2&gt; takes one argument.
	/// </summary>
	public static void AddCommand(string command, string description, Action method, string namespaceName = "") {
		DebugLogConsole.AddCommand(command, description, method, namespaceName);
	}

	public static void AddCommand<T1>(string command, string description, Action<T1> method, string namespaceName = "") {
		DebugLogConsole.AddCommand(command, description, method, namespaceName);
	}

	public static void AddCommand<T1>(string command, string description, Func<T1> method, string namespaceName = "") {
		DebugLogConsole.AddCommand(command, description, method, namespaceName);
	}

	public static void AddCommand<T1, T2>(string command, string description, Action<T1, T2> method, string namespaceName = "") {
		DebugLogConsole.AddCommand(command, description, method, namespaceName);
	}

	public static void AddCommand<T1, T2>(string command, string description, Func<T1, T2> method, string namespaceName = "") {
		DebugLogConsole.AddCommand(command, description, method, namespaceName);
	}

	public static void AddCommand<T1, T2, T3>(string command, string description, Action<T1, T2, T3> method, string namespaceName = "") {
		DebugLogConsole.AddCommand(command, description, method, namespaceName);
	}

	public static void AddCommand<T1, T2, T3>(string command, string description, Func<T1, T2, T3> method, string namespaceName = "") {
		DebugLogConsole.AddCommand(command, description, method, namespaceName);
	}

	public static void AddCommand<T1, T2, T3, T4>(string command, string description, Action<T1, T2, T3, T4> method, string namespaceName = "") {
		DebugLogConsole.AddCommand(command, description, method, namespaceName);
	}

	public static void AddCommand<T1, T2, T3, T4>(string command, string description, Func<T1, T2, T3, T4> method, string namespaceName = "") {
		DebugLogConsole.AddCommand(command, description, method, namespaceName);
	}

	public static void AddCommand<T1, T2, T3, T4, T5>(string command, string description, Func<T1, T2, T3, T4, T5> method, string namespaceName = "") {
		DebugLogConsole.AddCommand(command, description, method, namespaceName);
	}

	/// <summary>
	/// Parses and runs a whole command line such as "reset" or "toggleui"; DebugShortcuts runs its
	/// key bindings through it.
	/// </summary>
	public static void Execute(string command) {
		DebugLogConsole.ExecuteCommand(command);
	}

	private void InitCommands() {
		// toggleui is registered under the "ui" namespace name, while reset uses the default empty
		// one.
		AddCommand("reset", "Resets the scene", ConsoleCommands.Reset);
		AddCommand("toggleui", "Toggles UI visibility", ConsoleCommands.ToggleUi, "ui");
	}

	private class ConsoleCommands {
		public static void Reset() {
			// Restarting is refused unless scene load progress is exactly 1, so reset does nothing
			// while a transition is running.
			if (SceneTransitionManager.instance.GetSceneLoadProgress() != 1f)
				return;

			SceneTransitionManager.instance.RestartGameScene();
		}

		public static void ToggleUi() {
			UiManagerBase[] uiManagers = FindObjectsOfType<UiManagerBase>();

			foreach(UiManagerBase uiManager in uiManagers) {
				Camera cam = uiManager.GetUiCamera();
				// Each camera is flipped on its own, so if some UI cameras are on and others off,
				// the mix is inverted rather than unified.
				cam.enabled = !cam.enabled;
			}
		}
	}
}
