/*
 * Assembles the game's scene in code. Every root and prefab is created inactive with its
 * components, and the serialized fields of GameController and its companions are filled, either
 * directly or by name through Set. The theme tiles and effects are registered as FastPoolManager
 * pools, and Player.Load then brings the roots up together. On the way Build fills two static
 * registries, the shown objects and the named text components, which Board, Text, Active, Lit and
 * View read back after frames have run. Build must run first: it clears and refills those
 * registries, and buildings stays null until it has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Builds the game's main scene as Unity loads it (every object inactive, serialized fields set,
// then all switched on), and reads back what the scene shows.
public static class MainScene
{
	// Top level of each theme, in set order 0, 100 ... 500.
	public static readonly int[] TopLevels = { 10, 10, 17, 10, 13, 10 };

	/// <summary>
	/// Panels and labels that Active reports. Shown and the theme labels in Build fill it, and each
	/// Build clears it first.
	/// </summary>
	static readonly List<GameObject> shown = new List<GameObject>();
	/// <summary>
	/// Text components keyed by object name, so names must differ: a later Text call with the same
	/// name replaces the earlier entry.
	/// </summary>
	static readonly Dictionary<string, TMP_Text> texts = new Dictionary<string, TMP_Text>();
	/// <summary>
	/// The 76 unlock images in index order, whose alpha Lit reads.
	/// </summary>
	static List<Image> buildings;

	public static GameController Build()
	{
		// Both registries are static, so without clearing, a second Build would still report
		// objects of the earlier scene.
		shown.Clear();
		texts.Clear();
		List<GameObject> roots = new List<GameObject>();
		// Top-level objects are created inactive and collected in roots, which is the list
		// Player.Load later activates.
		GameObject Root(string name, params Type[] types)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			roots.Add(go);
			return With(go, types);
		}

		GameObject cam = Root("Main Camera", typeof(Camera), typeof(CC_PhotoFilter));
		// Camera.main finds the camera by this tag, and View reads the photo filter through it.
		cam.tag = "MainCamera";
		// The filter starts disabled, so View prints it as off until the game turns it on.
		cam.GetComponent<CC_PhotoFilter>().enabled = false;
		Root("EventSystem", typeof(EventSystem));

		// Prefabs stay under an inactive holder, so only their clones come alive.
		GameObject prefabs = Root("Prefabs");
		// Kept out of roots so Player.Load never activates the holder. Pool clones are made
		// without a parent, so FastInstantiate can switch them on.
		roots.Remove(prefabs);
		GameObject guiAnim = Child(prefabs, "GUIAnimSystem", typeof(GUIAnimSystem));
		// Ids 9998 and 9999 lie above every tile id, the highest being 5 * 100 + 10 = 510, so they
		// cannot clash with a tile pool.
		FastPoolManager.CreatePool(9998, Child(prefabs, "Floor", typeof(Renderer)));
		GameObject points = Child(prefabs, "Points", typeof(TextMesh));
		points.AddComponent<TextFloatGone>();
		FastPoolManager.CreatePool(9999, points);
		for (int set = 0; set < TopLevels.Length; set++)
		{
			for (int level = 1; level <= TopLevels[set]; level++)
			{
				// Tile pool ids are set * 100 + level: the Modern set (index 2) with 17 levels
				// gives pools 201 to 217.
				GameObject tile = Child(prefabs, "Tile" + (set * 100 + level), typeof(Tile));
				// The level stored on each prefab is what Board prints for a clone on the grid.
				tile.GetComponent<Tile>().level = level;
				Child(tile, "Sprite", typeof(Renderer));
				FastPoolManager.CreatePool(set * 100 + level, tile);
			}
		}

		GameObject ui = Root("Canvas");
		GameObject title = Shown(ui, "Title");
		Counter(ui, "Population");
		Counter(ui, "Best");
		GameObject gameOver = Shown(ui, "GameOverPanel", typeof(Button));
		Child(gameOver, "Label");
		Child(gameOver, "Restart");
		Text(gameOver, "GameOverScore");
		Child(gameOver, "Share");
		GameObject themeButton = Child(ui, "ThemeButton");
		string[] themes = { "Original", "Cartoon", "Modern", "Farm", "21st", "AOE" };
		// One label per theme, in the themes order; they are handed to GameController below as
		// theme1 to theme6.
		TextMeshProUGUI[] labels = themes.Select(t => Text(themeButton, t + "Label")).ToArray();
		shown.AddRange(labels.Select(l => l.gameObject));
		GameObject themePanel = Shown(ui, "ThemePanel");
		// Only the last three themes get prices, named FarmPrice, 21stPrice and AOEPrice, which
		// are the names View prints.
		TextMeshProUGUI[] prices = themes.Skip(3).Select(t => Text(themePanel, t + "Price")).ToArray();
		GameObject unlockPanel = Shown(ui, "UnlockPanel");
		// 76 images named Building0 to Building75; the same list goes to SaveController as its
		// images array.
		buildings = Enumerable.Range(0, 76).Select(i => Child(unlockPanel, "Building" + i, typeof(Image)).GetComponent<Image>()).ToList();
		GameObject thunderButton = Shown(ui, "ThunderButton");
		TextMeshProUGUI thunderCount = Text(Child(thunderButton, "Badge"), "ThunderCount");
		GameObject bubble = Shown(ui, "LevelBubble", typeof(Image), typeof(RectTransform));
		TextMeshProUGUI bubbleText = Text(bubble, "LevelText");
		// Starts at "0" so that View prints a value before the game writes one.
		bubbleText.text = "0";
		GameObject soundButton = Child(ui, "SoundButton", typeof(Image));
		GameObject dayNight = Child(ui, "DayNightButton", typeof(Image));

		GameObject audio = Root("Audio");
		InAudioNode Node(string name) { return Child(audio, name, typeof(InAudioNode)).GetComponent<InAudioNode>(); }

		GameObject controller = Root("GameController", typeof(GameController), typeof(ScoreController), typeof(SaveController),
			typeof(SwipeScript), typeof(MyAnalytics), typeof(Purchase), typeof(GooglePlay));
		GameController gc = controller.GetComponent<GameController>();
		// The six tile counts take the TopLevels numbers in theme order, matching the pools
		// created above.
		gc.tilePrefabs = TopLevels[0];
		gc.cartoonTilePrefabs = TopLevels[1];
		gc.modernTilePrefabs = TopLevels[2];
		gc.farmTilePrefabs = TopLevels[3];
		gc.twentyFirstPrefabs = TopLevels[4];
		gc.ageOfEmprePrefabs = TopLevels[5];
		gc.tutorial = Shown(ui, "Tutorial");
		gc.rain = Shown(ui, "Rain");
		gc.snow = Shown(ui, "Snow");
		gc.highBubbleObj = bubble;
		gc.highBubble = bubbleText;
		// Set writes the field by name through reflection, so it can reach private fields; a name
		// that matches no field leaves Field returning null, and SetValue then throws.
		Set(gc, "themePanel", themePanel);
		// theme1 to theme6 receive labels[0] to labels[5], and theme4Cost to theme6Cost receive
		// prices[0] to prices[2], so Farm's price label goes to theme4Cost.
		for (int i = 0; i < 6; i++) Set(gc, "theme" + (i + 1), labels[i]);
		for (int i = 0; i < 3; i++) Set(gc, "theme" + (i + 4) + "Cost", prices[i]);
		Set(gc, "gridSizePanel", Shown(ui, "GridSizePanel"));
		Set(gc, "unlockPanel", unlockPanel);
		GameObject thunder = Shown(ui, "Thunder");
		Set(gc, "thunder", thunder);
		Set(gc, "thunderCount", thunderCount);
		Set(gc, "high", Node("high"));
		Set(gc, "click", Node("click"));
		Set(gc, "spawn", Node("spawn"));
		Set(gc, "music", Child(audio, "music", typeof(InMusicGroup)).GetComponent<InMusicGroup>());
		Set(gc, "thunderTutorial", Shown(ui, "ThunderTutorialPanel"));
		Set(gc, "soundImage", soundButton.GetComponent<Image>());
		GameObject restartPanel = Shown(ui, "RestartPanel");
		Set(gc, "restartPanel", restartPanel);
		Set(gc, "quitPanel", Shown(ui, "QuitPanel"));
		Set(gc, "guianimPref", guiAnim);
		controller.GetComponent<ScoreController>().gameOver = gameOver;
		Set(controller.GetComponent<SaveController>(), "images", buildings.ToArray());

		GameObject colors = Root("ColorChanger", typeof(ColorChanger));
		colors.GetComponent<ColorChanger>().daynight = dayNight.GetComponent<Image>();

		AdManager ads = Root("AdManager", typeof(AdManager)).GetComponent<AdManager>();
		ads.titleobj = title;
		// The same ad unit strings serve both the Android and the iOS fields.
		ads.admobBanner = ads.ios_admobBanner = "banner-unit";
		ads.admobInterstitial = ads.ios_admobInterstitial = "interstitial-unit";

		// What the game shows only when it asks for it starts hidden.
		foreach (GameObject go in labels.Select(l => l.gameObject).Concat(new[] { gameOver, thunderButton, bubble, gc.tutorial, gc.rain, gc.snow, thunder, restartPanel }))
			go.SetActive(false);
		// All roots are activated together, as in a Unity scene load. The objects switched off
		// just above stay inactive, because each was deactivated on itself.
		Player.Load(roots.ToArray());
		return gc;
	}

	static GameObject Child(GameObject parent, string name, params Type[] types)
	{
		// Only RectTransform is passed to the constructor, because it has to replace the Transform
		// when the object is made; With adds the other components afterwards.
		GameObject go = new GameObject(name, types.Where(t => t == typeof(RectTransform)).ToArray());
		// Parenting under an inactive object keeps the child inactive in the hierarchy until its
		// root is activated.
		go.transform.parent = parent.transform;
		return With(go, types);
	}

	// Components are added while the object is inactive, so they wake only when the scene loads.
	static GameObject With(GameObject go, Type[] types)
	{
		foreach (Type t in types.Where(t => t != typeof(RectTransform))) go.AddComponent(t);
		return go;
	}

	// A panel or label whose state the view prints.
	static GameObject Shown(GameObject parent, string name, params Type[] types)
	{
		GameObject go = Child(parent, name, types);
		shown.Add(go);
		return go;
	}

	static TextMeshProUGUI Text(GameObject parent, string name)
	{
		TextMeshProUGUI text = Child(parent, name, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
		texts[name] = text;
		return text;
	}

	// A tagged counter with its number as child 1.
	static GameObject Counter(GameObject parent, string tag)
	{
		GameObject go = Child(parent, tag);
		go.tag = tag;
		// Label is created first, so the number text lands at child index 1.
		Child(go, "Label");
		Text(go, tag + "Number").text = "0";
		return go;
	}

	static FieldInfo Field(object o, string name)
	{
		// The lookup searches only the runtime type, so a private field declared in a base class
		// is not found.
		return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
	}

	public static void Set(object o, string field, object value) { Field(o, field).SetValue(o, value); }
	public static object Get(object o, string field) { return Field(o, field).GetValue(o); }

	// The board as rows of levels, top row = highest grid y, '.' for an empty cell.
	public static string Board()
	{
		// The board is read from whichever GameController the scene holds.
		GameController gc = UnityEngine.Object.FindObjectOfType<GameController>();
		// isotiles is indexed [x, y]: dimension 0 counts columns, dimension 1 rows.
		GameObject[,] tiles = (GameObject[,])Get(gc, "isotiles");
		List<string> rows = new List<string>();
		// y runs downward so the top line is the highest row: on a 4 by 4 board with one level-2
		// tile at x 0, y 3, the first line reads "2 . . .".
		for (int y = tiles.GetLength(1) - 1; y >= 0; y--)
			rows.Add(string.Join(" ", Enumerable.Range(0, tiles.GetLength(0)).Select(x => tiles[x, y] == null ? "." : tiles[x, y].GetComponent<Tile>().level.ToString())));
		return string.Join("\n", rows);
	}

	// The text shown on the named object (a counter, price, badge, bubble or panel).
	public static string Text(string name) { return texts[name].text; }

	// The names of the panels and labels that are on screen.
	public static List<string> Active() { return shown.Where(g => g.activeInHierarchy).Select(g => g.name).ToList(); }

	// The indices of the lit building images.
	public static List<int> Lit() { return Enumerable.Range(0, buildings.Count).Where(i => buildings[i].color.a == 1f).ToList(); }

	public static string View()
	{
		CC_PhotoFilter filter = Camera.main.GetComponent<CC_PhotoFilter>();
		// Each name here must exist in texts, or the dictionary lookup throws, so View relies on
		// every label Build created; the filter density is printed with three decimals.
		return "population " + Text("PopulationNumber") + "  best " + Text("BestNumber") + "  level " + Text("LevelText") + "  thunder " + Text("ThunderCount")
			+ "  game-over score " + Text("GameOverScore") + "\nprices: Farm " + Text("FarmPrice") + ", 21st " + Text("21stPrice") + ", AOE " + Text("AOEPrice")
			+ "\n" + Board() + "\nshown: " + string.Join(", ", Active()) + "\nlit buildings: " + string.Join(" ", Lit())
			+ "\nfilter: " + (filter.enabled ? "on " + filter.density.ToString("0.000") : "off");
	}
}
