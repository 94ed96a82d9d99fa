// The start: does what Unity does when it opens the game's scene, then runs frames on the player's commands.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
	/// <summary>Builds the scene's root objects with the game's own components.</summary>
	public static Transform Boot(string saveFolder)
	{
		Directory.CreateDirectory(saveFolder);
		Application.persistentDataPath = Path.GetFullPath(saveFolder);

		var camera = new GameObject("Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<UICamera>();

		var library = new GameObject("GameLibrary");
		library.SetActive(false);
		GameLibrary lib = library.AddComponent<GameLibrary>();
		lib.campaigns = Resources.LoadAll<Campaign>("Campaigns").ToList();
		lib.monstersTypes = Resources.LoadAll<Character>("Monsters").Append(Resources.Load<Character>("Tarraskyy")).ToList();
		lib.playersTypes = Resources.LoadAll<Character>("Characters").ToList();
		lib.playersRaces = Resources.LoadAll<CharacterRace>("Races").ToList();
		lib.playersClass = Resources.LoadAll<CharacterClass>("Classes").ToList();
		lib.items = Resources.LoadAll<Item>("Items").ToList();
		lib.conditions = Resources.LoadAll<Condition>("Conditions").ToList();
		lib.DLCs = Resources.LoadAll<DLC>("DLC").ToList();
		lib.paradoxLoginPopupPrefab = Resources.Load<GameObject>("Popups/Panel-ParadoxLogin");
		lib.paradoxRegisterPopupPrefab = Resources.Load<GameObject>("Popups/Panel-ParadoxRegister");
		library.SetActive(true);

		var root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		ScreenHelper screens = root.AddComponent<ScreenHelper>();
		foreach (GameObject manager in Resources.LoadAll<GameObject>("Scene"))
			UnityEngine.Object.Instantiate(manager).name = manager.name;
		screens.newPanels = Resources.LoadAll<GameObject>("Panels").ToList();
		Engine.Run(1f);
		lib.fadeToBlack = root.transform.Find("Panel-ScreenOverlays/FadeToBlack").GetComponent<UISprite>();
		return root.transform;
	}

	public static int Main(string[] args)
	{
		if (args.Length == 3 && args[0] == "--servers")
		{
			// the account and feed stand-ins of stubs/ on this machine, on PORT and PORT + 1, keeping their files in FOLDER, until the input ends
			int port = int.Parse(args[1]);
			using (var account = Stubs.AccountServer.Start(port, args[2]))
			using (var feed = Stubs.FeedServer.Start(port + 1, args[2]))
			{
				Console.WriteLine(ParadoxAccountManager.ServerSetting + "=" + account.Url);
				Console.WriteLine("MAGAZINE_FEED_URL=" + feed.Url);
				while (Console.ReadLine() != null) { }
			}
			return 0;
		}
		string saveFolder = args.Length > 0 ? args[0] : Path.Combine(Environment.CurrentDirectory, "saves");
		// a number after the folder seeds the game's random numbers, so that the same input plays out the same
		if (args.Length > 1) UnityEngine.Random.seed = int.Parse(args[1]);
		Transform screen = Boot(saveFolder);
		// level 0 opens the game's scene again, a named level the roots of Resources/Scene-NAME; the scene objects and the assets bound to them go, as Unity unloads them
		Application.LevelLoader = level =>
		{
			GameObject[] roots = level is string name ? Resources.LoadAll<GameObject>("Scene-" + name) : null;
			if (!(level is int i && i == 0) && !(roots?.Length > 0)) { Debug.LogError("no scene " + level + " in this build"); return; }
			foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject).ToList())
				UnityEngine.Object.Destroy(go);
			Engine.Frame();
			Resources.UnloadUnusedAssets();
			if (roots == null) screen = Boot(saveFolder);
			else foreach (GameObject root in roots) (screen = UnityEngine.Object.Instantiate(root).transform).name = root.name;
		};
		string line;
		while (!Application.isQuitting && (line = Console.ReadLine()) != null)
			if (!UICamera.Execute(line, screen, Console.Out)) break;
		return 0;
	}
}
