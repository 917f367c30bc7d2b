// The start's scene: builds the objects that the game's Unity scene would hold, with the inspector
// values as plain data and blank named art and sounds, wires the uGUI buttons and prints the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the whole scene in its constructor and then drives it. Run steps whole 0.02 s frames,
/// Press runs a wired Controller method followed by one frame, and Screenshot writes the shown
/// texts, panels and positions, plus what OnGUI drew in the last frame, as lines of text.
/// </summary>
public class Game {
	public readonly Controller controller;
	/// <summary>
	/// Maps each button name to the panel that must be shown for the button to work and to the
	/// Controller method it calls.
	/// </summary>
	readonly Dictionary<string, (GameObject panel, Action click)> buttons;

	public Game() {
		// Clears the objects, time and input of any earlier Game, but not the static fields of the
		// game's scripts.
		Scene.Clear();
		// The name "Controller" matters, because Purchaser and shoott look the object up by that
		// name in Awake.
		Controller c = controller = new GameObject("Controller").AddComponent<Controller>();
		// Every Guns array has ten entries, and index i describes gun i; the types cycle pump,
		// double, semi-auto.
		c.gnames = Guns(i => "GUN " + (i + 1));
		c.types = Guns(i => new[] { "pump", "double", "semi-auto" }[i % 3]);
		// Gun 0 gets 1 s and gun 9 gets 1 − 9·0.08 = 0.28 s; shoott waits half of this between
		// shots, so gun 0 fires every 0.5 s.
		c.delays = Guns(i => 1 - i * 0.08f);
		c.ammus = Guns(i => 20 + i * 5);
		// Starts at zero for all ten guns; the tests expect entries for owned guns to be set once
		// the scene wakes.
		c.iguns = new int[10];
		// The names run from back1 to back10, because Textures counts from 1.
		c.backs = Textures("back", 10);
		c.gbul = Textures("bullet", 5);
		c.gbuy = Textures("buy", 9);
		c.frame1 = new Texture { name = "frame" };
		c.gexit = new Texture { name = "exit" };
		c.gselect = new Texture { name = "select" };
		c.skin = new GUISkin();
		c.clayclip = new AudioClip { name = "launch" };
		c.text1 = Text("text1");
		c.text2 = Text("text2");
		c.text3 = Text("text3");
		c.text4 = Text("text4");
		c.menuMain = new GameObject("menuMain");
		c.midui = new GameObject("midui");
		// Hidden panels block their buttons in Press until the Controller shows them.
		c.midui.SetActive(false);
		c.insui = new GameObject("insui");
		c.insui.SetActive(false);
		c.exit = new GameObject("exit");
		c.plane = new GameObject("plane");
		// Screenshot and the tests read the background's name from this Renderer's material
		// texture.
		c.plane.AddComponent<Renderer>();
		c.mainCamera = new GameObject("Main Camera").AddComponent<Camera>();
		c.gunCamera = new GameObject("Gun Camera").AddComponent<Camera>();
		// Placed so that gun panel 0 fills the screen when the gun screen opens.
		c.gunCamera.transform.position = new Vector3(0, -1.44f, 1.7f);
		c.gunCamera.gameObject.SetActive(false);
		c.target = new GameObject("target");
		c.target.transform.position = new Vector3(0, 0, 30);

		GameObject clayObject = new GameObject("clay");
		clayObject.AddComponent<Rigidbody>();
		clayObject.AddComponent<Animator>();
		clay clayScript = clayObject.AddComponent<clay>();
		clayScript.explosion = new AudioClip { name = "explosion" };
		GameObject smoke = new GameObject("smoke");
		smoke.transform.SetParent(clayObject.transform);
		clayScript.smokeclay = smoke.AddComponent<ParticleSystem>();
		// Prefab takes the clay out of the scene, so it gets no messages and Find cannot see it;
		// Instantiate later remaps smokeclay to the clone's own smoke.
		c.clayPrefab = Scene.Prefab(clayObject);

		// The gun holds the ten gun models; only gun 0's is shown.
		GameObject arma = new GameObject("armaPrefab");
		// Instantiate also remaps arrays of objects, so each gun instance's guns point at that
		// instance's own child models.
		arma.AddComponent<Aimer>().guns = Enumerable.Range(0, 10).Select(i => {
			GameObject model = new GameObject("model" + i);
			model.transform.SetParent(arma.transform);
			model.SetActive(i == 0);
			return model;
		}).ToArray();
		shoott gun = arma.AddComponent<shoott>();
		gun.shotclip = new AudioClip { name = "shot" };
		gun.radius = 1.5f;
		c.armaPrefab = Scene.Prefab(arma);
		// The scene has not woken yet, so this instance's scripts get Awake at Scene.Wake below,
		// together with everything else.
		c.arma = c.player = UnityEngine.Object.Instantiate(arma, new Vector3(0.55f, -2.9f, -20), Quaternion.Euler(new Vector3(0, -8.400001f, 0)));
		// Instantiate appends "(Clone)", and the tests find the gun by this exact name.
		c.arma.name = "armaPrefab";

		new GameObject("Purchaser").AddComponent<Purchaser>();
		for (int i = 0; i < 10; i++) {
			new GameObject("gun model " + i).AddComponent<GunRotation>();
		}
		buttons = new Dictionary<string, (GameObject, Action)> {
			["mainStart"] = (c.menuMain, c.mainStart), ["mainLeader"] = (c.menuMain, c.mainLeader),
			["mainFull"] = (c.menuMain, c.mainFull), ["midNext"] = (c.midui, c.midNext),
			["miGun"] = (c.midui, c.miGun), ["mainExit"] = (c.exit, c.mainExit),
		};
		// Runs last, so every Awake can find the objects built above. Hidden objects such as the
		// texts, midui, insui and the gun camera wake when they are first shown.
		Scene.Wake();
	}

	static T[] Guns<T>(Func<int, T> value) => Enumerable.Range(0, 10).Select(value).ToArray();
	/// <summary>
	/// Example: Textures("bullet", 5) gives bullet1 through bullet5.
	/// </summary>
	static Texture[] Textures(string name, int count) => Enumerable.Range(1, count).Select(i => new Texture { name = name + i }).ToArray();

	static GameObject Text(string name) {
		GameObject text = new GameObject(name);
		text.AddComponent<Text>();
		text.SetActive(false);
		return text;
	}

	/// <summary>
	/// The count of frames is rounded. Example: 3.1 s gives 155 frames. The loop stops early once
	/// something calls Application.Quit.
	/// </summary>
	public void Run(float seconds) {
		for (int i = 0; i < Math.Round(seconds / 0.02f) && !Application.quitting; i++) {
			Scene.Frame();
		}
	}

	// Clicks the uGUI button wired to Controller.name; false when its panel is not shown.
	public bool Press(string name) {
		// An unknown name also returns false.
		if (!buttons.TryGetValue(name, out var button) || !button.panel.activeSelf) {
			return false;
		}
		button.click();
		// The click runs between frames, so one frame follows to redraw OnGUI before anyone reads
		// the screen.
		Scene.Frame();
		return true;
	}

	public string Screenshot() {
		Controller c = controller;
		var s = new StringBuilder($"time {Time.time:0.00} step {Controller.step}\n");
		foreach (GameObject text in new[] { c.text1, c.text2, c.text3, c.text4 }.Where(t => t.activeSelf)) {
			s.Append("text: " + text.GetComponent<Text>().text + "\n");
		}
		// Lists the shown panels in this fixed order, each preceded by a space.
		s.Append("shown:" + string.Concat(new[] { c.menuMain, c.midui, c.insui, c.exit }.Where(p => p.activeSelf).Select(p => " " + p.name)) + "\n");
		s.Append("background: " + c.plane.GetComponent<Renderer>().material.mainTexture.name + "\n");
		// A destroyed clay compares equal to null here, so it is not printed.
		if (Controller.clay != null) {
			s.Append($"clay {Controller.clay.transform.position.x:0.0},{Controller.clay.transform.position.y:0.0}\n");
		}
		if (c.target.activeSelf) {
			s.Append($"target {c.target.transform.position.x:0.0},{c.target.transform.position.y:0.0}\n");
		}
		// Keeps only entries that overlap the 1280×800 screen, so panels scrolled out of view drop
		// out.
		var onScreen = GUI.drawn.Where(d => d.rect.x < Screen.width && d.rect.x + d.rect.width > 0 && d.rect.y < Screen.height && d.rect.y + d.rect.height > 0).ToList();
		foreach (var d in onScreen.Where(d => d.kind != "texture")) {
			s.Append(d.kind == "label" ? "label: " + d.what + "\n"
				: $"button {d.what} at {d.rect.x + d.rect.width / 2:0},{Screen.height - d.rect.y - d.rect.height / 2:0}\n");
		}
		// Counts textures by name. Example: eighteen full ammo icons print as " bullet5 x18".
		var textures = onScreen.Where(d => d.kind == "texture").GroupBy(d => d.what).Select(g => " " + g.Key + " x" + g.Count());
		if (textures.Any()) {
			s.Append("textures:" + string.Concat(textures) + "\n");
		}
		return s.ToString();
	}
}
