// The engine's part: builds the scene in code, calls Start, runs frames and passes typed button presses and drags to the game.
using System;
using System.Globalization;
using System.Reflection;
using BrivaVik;
using DG.Tweening;
using Gamelogic.Grids;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds one built scene: its root and the components that the engine's part and the tests reach
/// into. Objects added through Add without a parent hang under root, so destroying root takes them
/// all down.
/// </summary>
public class Scene {
	/// <summary>
	/// At 30 frames a second, one Frame advances tweens by 1/30 s, so Wait(0.6f) runs Round(18) =
	/// 18 frames.
	/// </summary>
	public const float FrameTime = 1f / 30;
	/// <summary>
	/// Only the latest scene is kept, so Build can destroy its predecessor.
	/// </summary>
	static Scene last;
	public readonly GameObject root = new GameObject("Scene");
	public GetClosestCell game;
	public GameManager manager;
	public LevelsJSON levels;
	public Camera mainCam, pieceCam;

	// A fresh scene: the last one is destroyed and the running tweens are killed.
	public static Scene Build() {
		// Destroying the old root sends OnDestroy down its hierarchy, so the old PieceDrag drops
		// its static EasyTouch handlers; otherwise a drag would reach both scenes.
		if (last != null) GameObject.Destroy(last.root);
		// Tweens sit in a static list; left alive, they would keep writing to the old scene's
		// objects on the next Frame.
		DOTween.KillAll();
		var s = last = new Scene();
		// Portrait 540 x 960 at orthographic size 4.5, so 960 / 9 gives about 106.7 pixels per
		// world unit.
		s.mainCam = s.Cam("Main Camera", 540, 960);
		// Camera.main looks for this tag, and both EasyTouch.Drag and PieceDrag go through
		// Camera.main.
		s.mainCam.gameObject.tag = "MainCamera";
		s.pieceCam = s.Cam("Piece Camera", 384, 384);
		// The piece camera stays off until a drop asks for the colour check; its 384 x 384 frame
		// is the buffer that Paint writes and Texture2D.ReadPixels reads.
		s.pieceCam.enabled = false;
		s.pieceCam.frame = new Color[384 * 384];

		var grid = s.Add("Grid");
		var g = s.game = grid.AddComponent<GetClosestCell>();
		// Radius 3 gives 1 + 6 + 12 + 18 = 37 cells, the count the tests expect.
		g.BuildHexagon(3, 1.039171f, 1.2000173f);
		s.manager = grid.AddComponent<GameManager>();
		s.levels = grid.AddComponent<LevelsJSON>();
		// All these links are set here, and Start is sent only at the end of Build, after them.
		grid.AddComponent<PieceDrag>().GCC = g;
		s.manager.GCC = g;
		s.manager.LJ = g.LJ = s.levels;
		g.GM = s.manager;
		g.MainCam = s.mainCam;
		g.PieceCam = s.pieceCam;
		var grab = s.pieceCam.gameObject.AddComponent<Grab>();
		grab.coArr = g;
		grab.GM = s.manager;
		grab.PieceCam = s.pieceCam;
		g.SfxPlace = grid.AddComponent<AudioSource>();
		g.SfxPick = grid.AddComponent<AudioSource>();
		g.Level = grid.AddComponent<AudioSource>();

		var canvas = s.Add("Canvas");
		canvas.AddComponent<ActivityView>();
		g.levels = s.Panel("Levels", canvas);
		g.IAPMenu = s.Panel("IAP Menu", canvas);
		g.menuButton = s.Button("Menu", canvas);
		g.helpButton = s.Button("Help", canvas);
		g.levelsButton = s.Button("Levels Button", canvas);
		g.backButton = s.Button("Back", canvas);
		g.forwardButton = s.Button("Forward", canvas);
		g.hintButton = s.Button("Hint", canvas);
		g.LayersButton = s.Button("Layers", canvas);
		g.leveltext = s.Add("Level Number", canvas).AddComponent<Text>();
		g.levelname = s.Add("Level Name", canvas).AddComponent<Text>();
		g.hintCount = s.Add("Hint Count", canvas).AddComponent<Text>();
		g.levelcheck = s.Add("Check", canvas).AddComponent<Image>();
		g.Lock = s.Add("Lock", canvas).AddComponent<Image>();
		g.levelcheck.enabled = g.Lock.enabled = false;
		g.text = s.Add("Title", canvas).AddComponent<CanvasGroup>();
		g.text.alpha = 0;

		g.tutorial = s.Add("Tutorial");
		// Three transparent tutorial sprites; children 1 and 2 carry a DOTweenAnimation with id
		// right, and the tests treat those two as the arrows.
		for (int i = 0; i < 3; i++) {
			var sprite = s.Add("Tutorial " + i, g.tutorial).AddComponent<SpriteRenderer>();
			sprite.color = new Color(1, 1, 1, 0);
			if (i > 0) sprite.gameObject.AddComponent<DOTweenAnimation>().id = "right";
		}
		g.tutorial.SetActive(false);

		// Three names make three levels; Levels explains why no more fit.
		s.Levels(new[] { "First Light", "Two Hands", "Third Time" });
		// Start goes out only once the whole hierarchy exists: root first, then each child
		// depth-first in the order it was added.
		s.Start(s.root);
		return s;
	}

	// Blank placeholder content: level n has n + 1 pieces, its names and hint spots, and empty save slots.
	void Levels(string[] names) {
		// Both point lists hold four entries, and 0-based level n uses n + 2 of them, so three
		// names need at most four; a fourth name would index past the end.
		PointyHexPoint[] starts = { new(0, -2), new(2, -2), new(1, -3), new(3, -3) }, spots = { new(0, 0), new(1, 0), new(0, 1), new(1, -1) };
		levels.levelNames = names;
		levels.list = new LevelsJSON.LevelList { level = new bool[names.Length] };
		levels.saveLocation = new LevelsJSON.LevelLocations { level = new LevelsJSON.Level[names.Length] };
		levels.hintLocation = new LevelsJSON.LevelLocations { level = new LevelsJSON.Level[names.Length] };
		for (int n = 0; n < names.Length; n++) {
			// D2 pads the number, so n = 1 gives Level02, which the tests see as Level02(Clone).
			// The prefab has no parent, so it stays outside root, never gets Start, and is reached
			// only through Resources.assets.
			var prefab = new GameObject("Level" + (n + 1).ToString("D2"));
			Add("Background", prefab).AddComponent<SpriteRenderer>();
			var pieces = Add("Pieces", prefab);
			var save = new LevelsJSON.Piece[n + 2];
			var hint = new LevelsJSON.Piece[n + 2];
			for (int i = 0; i < n + 2; i++) {
				var piece = Add("p" + (i + 1), pieces).AddComponent<SpriteRenderer>();
				// Later pieces draw on top: p1 has order 1 and p2 has order 2.
				piece.sortingOrder = i + 1;
				// Map gives grid-local positions, so each authored start is relative to the
				// level's Pieces object.
				piece.transform.localPosition = game.Map[starts[i]];
				save[i] = new LevelsJSON.Piece();
				hint[i] = new LevelsJSON.Piece { pieces = game.Map[spots[i]], layer = i + 1 };
			}
			levels.saveLocation.level[n] = new LevelsJSON.Level { pieces = save };
			levels.hintLocation.level[n] = new LevelsJSON.Level { pieces = hint };
			// The prefab is registered under its name so that Resources.Load("Level01") returns
			// it; a second Build overwrites the entry.
			Resources.assets[prefab.name] = prefab;
		}
	}

	GameObject Add(string name, GameObject parent = null) {
		var g = new GameObject(name);
		g.transform.parent = (parent ?? root).transform;
		return g;
	}

	Camera Cam(string name, int width, int height) {
		var cam = Add(name).AddComponent<Camera>();
		cam.transform.localPosition = new Vector3(0, 0, -10);
		cam.orthographicSize = 4.5f;
		cam.pixelWidth = width;
		cam.pixelHeight = height;
		return cam;
	}

	/// <summary>
	/// The tests read a button's state from all three parts: Button.interactable, the CanvasGroup's
	/// alpha and the Image's colour.
	/// </summary>
	GameObject Button(string name, GameObject parent) {
		var g = Add(name, parent);
		g.AddComponent<Image>();
		g.AddComponent<Button>();
		g.AddComponent<CanvasGroup>();
		return g;
	}

	GameObject Panel(string name, GameObject parent) {
		var g = Add(name, parent);
		g.AddComponent<NonDrawingGraphic>();
		var group = g.AddComponent<CanvasGroup>();
		// Panels start invisible, and they neither take clicks nor block them.
		group.alpha = 0;
		group.interactable = group.blocksRaycasts = false;
		return g;
	}

	/// <summary>
	/// SendMessage reaches every component that has a Start method of any access level; components
	/// without one are skipped.
	/// </summary>
	void Start(GameObject g) {
		g.SendMessage("Start");
		foreach (Transform child in g.transform) Start(child.gameObject);
	}

	// One engine frame: the tweens advance, then each enabled camera renders and its GameObject gets OnPostRender.
	public void Frame() {
		DOTween.ManualUpdate(FrameTime);
		// Camera.current is what Texture2D.ReadPixels reads from, so a piece-camera OnPostRender
		// sees its own frame. allCameras is rebuilt each frame, so the piece camera takes part
		// only while it is enabled.
		foreach (var cam in Camera.allCameras) {
			Camera.current = cam;
			cam.gameObject.SendMessage("OnPostRender");
		}
	}

	public void Wait(float seconds) {
		// The frame count is rounded: Wait(0.3f) runs 9 frames, and a wait below 1/60 s runs none.
		for (int i = 0; i < MathF.Round(seconds / FrameTime); i++) Frame();
	}

	/// <summary>
	/// Pixels are stored row by row: (2, 1) writes index 1 * 384 + 2 = 386. An x outside 0..383
	/// lands on another row.
	/// </summary>
	public void Paint(int x, int y, Color color) { pieceCam.frame[y * pieceCam.pixelWidth + x] = color; }

	public Transform Pieces {
		get {
			// GetClosestCell keeps the loaded level in a private field, which is read here by
			// reflection. Child 1 is Pieces because Background was added first. A missing or
			// destroyed level converts to false and gives null.
			var level = (GameObject)typeof(GetClosestCell).GetField("level", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game);
			return level ? level.transform.GetChild(1) : null;
		}
	}

	public Transform Piece(string name) {
		// The first piece with that name wins; with no level loaded, the call also throws.
		if (Pieces) foreach (Transform piece in Pieces) if (piece.name == name) return piece;
		throw new ArgumentException("no piece " + name + " on screen");
	}

	public void Run(string line) {
		// Runs of spaces are dropped, and an empty line becomes "" and hits the unknown-command
		// case. Missing arguments throw IndexOutOfRangeException. Numbers parse with the current
		// culture, which Main sets to invariant.
		var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		switch (w.Length > 0 ? w[0] : "") {
			case "LoadLevel": game.LoadLevel(int.Parse(w[1])); break;
			case "OpenLevels": game.OpenLevels(); break;
			case "CloseLevels": game.CloseLevels(int.Parse(w[1])); break;
			case "UnloadLevel": game.UnloadLevel(); break;
			case "ShowTut": game.ShowTut(); break;
			case "Hint": game.Hint(); break;
			case "OpenIAP": game.OpenIAP(); break;
			case "CloseIAP": game.CloseIAP(); break;
			case "LayerL": game.LayerL(); break;
			// The target is a main-camera screen point, not a world point.
			case "drag": EasyTouch.Drag(Piece(w[1]).gameObject, new Vector2(float.Parse(w[2]), float.Parse(w[3]))); break;
			case "paint": Paint(int.Parse(w[1]), int.Parse(w[2]), new Color(float.Parse(w[3]), float.Parse(w[4]), float.Parse(w[5]), float.Parse(w[6]))); break;
			case "wait": Wait(float.Parse(w[1])); break;
			default: throw new ArgumentException("unknown command: " + line);
		}
	}

	static string On(bool on) => on ? "on" : "off";

	/// <summary>
	/// One status line: the texts, the flags as on or off, then each on-screen piece's world
	/// position to two decimals and its sorting order.
	/// </summary>
	public string Screen() {
		var g = game;
		string line = "level " + g.leveltext.text + " " + g.levelname.text + " | hints " + g.hintCount.text + " | check " + On(g.levelcheck.enabled)
			+ " | touch " + On(EasyTouch.GetEnabled()) + " | tutorial " + On(g.tutorial.activeSelf) + " | levels " + On(g.levels.GetComponent<CanvasGroup>().interactable)
			+ " | IAP " + On(g.IAPMenu.GetComponent<CanvasGroup>().interactable) + " | lock " + On(GetClosestCell.LayerLocked);
		if (Pieces) foreach (Transform p in Pieces) line += " | " + p.name + " (" + p.position.x.ToString("0.00") + ", " + p.position.y.ToString("0.00") + ") layer " + p.GetComponent<SpriteRenderer>().sortingOrder;
		return line;
	}
}

static class Program {
	static void Main() {
		// Makes "0.5" parse and "0.00" print with a dot, whatever the machine's locale.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		var scene = Scene.Build();
		Console.WriteLine(scene.Screen());
		// Reads commands until the end of input.
		for (string line; (line = Console.ReadLine()) != null;) {
			try {
				scene.Run(line);
			} catch (Exception e) {
				// Calls made through reflection, such as SendMessage in Frame, wrap the real
				// exception, so its inner message is printed instead.
				Console.WriteLine("error: " + (e.InnerException ?? e).Message);
			}
			// The screen is printed after every command, whether it failed or not.
			Console.WriteLine(scene.Screen());
		}
	}
}
