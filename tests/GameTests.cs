/*
 * Each test wipes the saved prefs and builds a fresh Game through Install, then plays it by
 * setting fingers, stepping Scene.Frame, pressing wired buttons or tapping buttons found in
 * GUI.drawn. The helpers build on each other: Install, then BetweenLevels, then Playing, with
 * Anchor and Shoot aiming during play. Assertions read Controller statics, shown panels and texts,
 * saved prefs and captured console output. Tests must run one at a time because the scene, input,
 * prefs file and Controller statics are all static and shared. Store.pays and
 * InterstitialAd.offline are set inside try/finally, so later tests see the defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppStore;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test loads the start's scene anew and plays it through touches, button presses and frames.
public class GameTests {
	/// <summary>
	/// The gun's x position and its pitch at the moment finger 0 anchored; Shoot measures its drag
	/// from these values.
	/// </summary>
	float px, py;

	// A new install, with the prefs given saved; statics outlive a scene as in Unity, so gun 0 is set again.
	static Game Install(params (string key, int value)[] prefs) {
		// Deleting the prefs file keeps an earlier test's hiscore, purchases or instruction flag
		// from leaking into this test.
		PlayerPrefs.DeleteAll();
		foreach (var (key, value) in prefs) {
			PlayerPrefs.SetInt(key, value);
		}
		Controller.ngun = 0;
		return new Game();
	}

	// From the menu through level 1's intro to the menu between levels.
	static Game BetweenLevels(params (string key, int value)[] prefs) {
		Game game = Install(prefs);
		game.Press("mainStart");
		// 3.1 s covers the level intro; the tests expect step 120 and the mid menu afterwards.
		game.Run(3.1f);
		return game;
	}

	// Into play at level 1, on an install that has seen the instruction panel.
	static Game Playing(params (string key, int value)[] prefs) {
		// Without the ins flag, midNext would open the instruction panel (step 130) instead of
		// starting play.
		Game game = BetweenLevels(prefs.Append(("ins", 1)).ToArray());
		game.Press("midNext");
		return game;
	}

	/// <summary>
	/// A hidden text reads as "", so assertions on hidden texts see an empty string.
	/// </summary>
	static string Text(GameObject text) => text.activeSelf ? text.GetComponent<Text>().text : "";
	static string Back(Game game) => game.controller.plane.GetComponent<Renderer>().material.mainTexture.name;

	static void Touch(int id, float x, float y) {
		Input.FingerDown(id, x, y);
		// On the first frame the finger becomes a Began touch, and on later frames Moved or
		// Stationary.
		Scene.Frame();
	}

	static void Lift(int id) {
		Input.FingerUp(id);
		// This frame reports Ended, and the finger is gone by the next frame.
		Scene.Frame();
	}

	// What the game printed and logged while it acted.
	static string Said(Action act) {
		// Captures both streams, since Debug.Log writes to the error stream while ads and the
		// leaderboard write to standard output; finally restores them even if act throws.
		TextWriter output = Console.Out, error = Console.Error, said = new StringWriter();
		Console.SetOut(said);
		Console.SetError(said);
		try {
			act();
		} finally {
			Console.SetOut(output);
			Console.SetError(error);
		}
		return said.ToString();
	}

	static (string kind, Rect rect, string what) Button(string texture) =>
		GUI.drawn.FirstOrDefault(d => d.kind == "button" && d.what == texture && d.rect.y >= 0 && d.rect.y < Screen.height);

	// Taps the button drawn on screen with this texture in the last frame.
	static void Click(string texture) {
		Rect r = Button(texture).rect;
		// Converts the rect centre to the bottom-left origin that touches use. Finger 5 leaves the
		// aiming fingers 0 and 1 untouched.
		Touch(5, r.x + r.width / 2, Screen.height - r.y - r.height / 2);
		Lift(5);
	}

	// Finger 0 comes down on the left half, where Aimer anchors the aim.
	void Anchor() {
		Touch(0, 320, 400);
		Transform gun = GameObject.Find("armaPrefab").transform;
		px = gun.position.x;
		// eulerAngles reads back in 0..360, so a reading of 350 becomes a pitch of −10.
		py = gun.eulerAngles.x > 180 ? gun.eulerAngles.x - 360 : gun.eulerAngles.x;
	}

	// Drags finger 0 so that the target lands on the flying clay and fires with finger 1 in that frame.
	void Shoot() {
		Vector3 p = Controller.clay.transform.position;
		// Inverts the drag relations the drag test asserts: target x = 21 − 55·gun x, and gun x
		// moves 3.5 units per 1280 pixels. Example: a clay at x 10 needs gun x (21 − 10)/55 = 0.2.
		// The y term does the same with the pitch.
		Input.FingerDown(0, 320 + ((21 - p.x) / 55 - px) * Screen.width / 3.5f, 400 + ((-1 - p.y) / 0.91f - py) * 14 / 1.85f);
		// Finger 1 comes down in the same frame that finger 0 moves, so the clay cannot move
		// between the aim and the shot.
		Touch(1, 960, 400);
		Lift(1);
	}

	void ClearLevel() {
		Anchor();
		while (Controller.step == 1) {
			// Fires only at a flying clay and otherwise just advances time until the level ends.
			if (Controller.clay != null) Shoot(); else Scene.Frame();
		}
	}

	[Fact]
	public void StartReadsPrefsSignsInLoadsAnAdAndShowsTheMenu() {
		Game game = null;
		string said = Said(() => { game = Install(("hiscore", 40), ("3.g", 1)); Scene.Frame(); });
		Assert.Equal(1000, Controller.step);
		Assert.True(game.controller.menuMain.activeSelf);
		Assert.Equal("hiscore 40", Text(game.controller.text4));
		// The saved "3.g" flag adds gun 3 to gun 0.
		Assert.Equal(new[] { 1, 0, 0, 1, 0, 0, 0, 0, 0, 0 }, game.controller.iguns);
		Assert.Contains("social auth:True", said);
		Assert.Contains("interLoaded", said);
	}

	[Fact]
	public void LevelIntroLeadsToTheMidMenuWithAnAd() {
		Game game = Install();
		game.Press("mainStart");
		Assert.Equal("LEVEL 01", Text(game.controller.text1));
		Assert.Equal("SHOOT 3 CLAYS OUT OF 12", Text(game.controller.text2));
		Assert.Equal("back1", Back(game));
		string said = Said(() => game.Run(3.1f));
		Assert.Equal(120, Controller.step);
		Assert.True(game.controller.midui.activeSelf);
		Assert.Contains("interstitial shown", said);
	}

	[Fact]
	public void InstructionPanelShowsOncePerInstall() {
		Game game = BetweenLevels();
		game.Press("midNext");
		Assert.Equal(130, Controller.step);
		Assert.True(game.controller.insui.activeSelf);
		game.Run(4.1f);
		Assert.Equal(1, Controller.step);
		Assert.False(game.controller.insui.activeSelf);

		// A new Game without Install keeps the prefs file, so the saved instruction flag sends
		// midNext straight to play.
		game = new Game();
		game.Press("mainStart");
		game.Run(3.1f);
		game.Press("midNext");
		Assert.Equal(1, Controller.step);
	}

	[Fact]
	public void ClaysFlyUnderGravityAndCountAsMissedOffTheField() {
		Game game = null;
		string said = Said(() => game = Playing());
		Assert.Equal("CLAYS 0/1", Text(game.controller.text3));
		Assert.Contains("sound launch", said);
		GameObject flying = Controller.clay;
		float highest = 0;
		// Follows the same clay object until Controller.clay is cleared, recording its highest
		// point.
		while (Controller.clay != null) {
			Scene.Frame();
			highest = Math.Max(highest, flying.transform.position.y);
		}
		Vector3 p = flying.transform.position;
		Assert.True(p.x > 175 || p.y < -15);
		Assert.True(p.x > -30 && highest > 0);
		// About two seconds later the next clay launches and counts toward the total.
		game.Run(2.1f);
		Assert.Equal("CLAYS 0/2", Text(game.controller.text3));
	}

	[Fact]
	public void LeftHalfDragMovesGunAndTargetWithinLimits() {
		Game game = Playing();
		Touch(0, 300, 400);
		// Moving 100 pixels right and 30 pixels up from the anchor. Example: gun x becomes 0.55 +
		// 100·3.5/1280 ≈ 0.823.
		Touch(0, 400, 430);
		Transform gun = GameObject.Find("armaPrefab").transform, target = game.controller.target.transform;
		Assert.Equal(0.55 + 100 * 3.5 / 1280, gun.position.x, 3);
		Assert.Equal(21 - gun.position.x * 55, target.position.x, 3);
		Assert.Equal(-1 - 30 * 1.85 / 14 * 0.91, target.position.y, 3);
		// This drag goes past both limits: gun x stops at 1.4 and the target's height stops at −1
		// + 36·0.91.
		Touch(0, 639, 100);
		Assert.Equal(1.4, gun.position.x, 3);
		Assert.Equal(21 - 1.4 * 55, target.position.x, 3);
		Assert.Equal(-1 + 36 * 0.91, target.position.y, 3);
		// Finger 0 lifts while finger 1 stays down on the right; the next left touch anchors anew.
		Touch(1, 960, 400);
		Lift(0);
		Scene.Frame();
		Touch(0, 100, 400);
		Assert.Equal(1.4, gun.position.x, 3);
		// A gun that starts pitched up places the target above the horizon.
		UnityEngine.Object.Instantiate(game.controller.armaPrefab, gun.position, Quaternion.Euler(new Vector3(-10, 0, 0)));
		// The new instance wakes at once because the scene has woken, and the target is read
		// without any frame in between.
		Assert.Equal(-1 + 10 * 0.875, target.position.y, 3);
	}

	[Theory]
	[InlineData(1)]
	[InlineData(0)]
	public void ShotAimedAtTheFlyingClayHitsItUsesARoundAndSoundsOnlyWithSoundfx(int soundfx) {
		int rounds = 0;
		string said = Said(() => {
			Playing(("soundfx", soundfx));
			Anchor();
			rounds = Controller.amuleft;
			Shoot();
		});
		Assert.Equal("CLAYS 1/1", Text(GameObject.Find("text3")));
		Assert.Equal(rounds - 1, Controller.amuleft);
		Assert.True(Controller.clay == null);
		foreach (string clip in new[] { "launch", "shot", "explosion" }) {
			// With soundfx 0, none of the three clips may be played.
			Assert.Equal(soundfx == 1, said.Contains("sound " + clip));
		}
	}

	[Fact]
	public void NoShotBeforeTheFireDelayAndAMissCountsNothing() {
		Game game = Playing();
		Anchor();
		Touch(1, 960, 400);
		Lift(1);
		int rounds = Controller.amuleft;
		// The second tap comes under half a second after the first shot, inside gun 0's 0.5 s
		// delay, so no round is used.
		game.Run(0.4f);
		Touch(1, 960, 400);
		Lift(1);
		Assert.Equal(rounds, Controller.amuleft);
		game.Run(0.1f);
		Touch(1, 960, 400);
		Assert.Equal(rounds - 1, Controller.amuleft);
		// The aim never moved to the clay, so the shot is a miss and the count stays at 0/1.
		Assert.Equal("CLAYS 0/1", Text(game.controller.text3));
	}

	[Fact]
	public void ClearedLevelsAddTheirBonusAndLeadToMoreClaysAndTheNextBackground() {
		Game game = Playing();
		var intros = new List<string>();
		for (int level = 2, score = 0; level <= 11; level++) {
			ClearLevel();
			// A cleared level scores 25, plus 25 for every clay above the objective.
			score += 25 + (Controller.claywon - Controller.clayobjective) * 25;
			Assert.Equal("LEVEL CLEARED", Text(game.controller.text1));
			Assert.Equal("SCORE " + score, Text(game.controller.text4));
			game.Run(3.1f);
			Assert.Equal("LEVEL " + level.ToString("00"), Text(game.controller.text1));
			intros.Add(Controller.clayobjective + "/" + Controller.claytotal + " " + Back(game));
			game.Run(3.1f);
			game.Press("midNext");
		}
		// The expected intros raise the objective by one each level and the total by one every
		// second level; the background cycles back2 through back10, then back1.
		Assert.Equal(new[] { "4/13 back2", "5/13 back3", "6/14 back4", "7/14 back5", "8/15 back6",
			"9/15 back7", "10/16 back8", "11/16 back9", "12/17 back10", "13/17 back1" }, intros);
	}

	[Theory]
	[InlineData(97, 18, 1, "b2")]
	[InlineData(17, 3, 0, "a2")]
	public void AmmoRowHasAnIconPerFiveRoundsAndOneForTheRest(int rounds, int row1, int row2, string partial) {
		Playing();
		Controller.amuleft = rounds;
		Scene.Frame();
		// Splits the icons into a top row (y < 70) and a second row, and strips the "bullet"
		// prefix to leave the round count.
		var icons = GUI.drawn.Where(d => d.kind == "texture").Select(d => (d.rect.y < 70 ? "a" : "b") + d.what.Substring(6));
		// Example: 97 rounds make 19 full icons plus 2 over, so 18 full icons go in the top row, 1
		// in the second and a partial "2" icon. 17 rounds give 3 full icons plus "a2".
		Assert.Equal(Enumerable.Repeat("a5", row1).Concat(Enumerable.Repeat("b5", row2)).Append(partial), icons);
	}

	[Fact]
	public void LastRoundFailsTheLevelSavesTheHiscoreAndReturnsToTheMenu() {
		Game game = Playing();
		Controller.score = 30;
		Touch(1, 960, 400);
		Func<bool> shotSound = () => Scene.objects.Any(o => o.GetComponent<AudioSource>()?.clip.name == "shot");
		Assert.True(shotSound());
		while (Controller.step == 1) {
			Scene.Frame();
		}
		Assert.Equal("LEVEL FAILED", Text(game.controller.text1));
		Assert.Equal("NEW HISCORE", Text(game.controller.text2));
		Assert.Equal(30, PlayerPrefs.GetInt("hiscore", 0));
		// No shot sound object may remain once the level has failed.
		Assert.False(shotSound());
		game.Run(3.1f);
		Assert.Equal(1000, Controller.step);
		Assert.Equal("hiscore 30", Text(game.controller.text4));
	}

	[Fact]
	public void GunScreenShowsTenPanelsScrollsSpinsAndExits() {
		Game game = BetweenLevels();
		game.Press("miGun");
		Assert.Equal(100, Controller.step);
		var labels = GUI.drawn.Where(d => d.kind == "label").ToList();
		Assert.Equal(Enumerable.Range(1, 10).Select(i => "GUN " + i), labels.Where(d => d.what.StartsWith("GUN")).Select(d => d.what));
		Assert.Contains("fire delay: 0.5 sec", labels.Select(d => d.what));
		Transform model = GameObject.Find("gun model 0").transform;
		float turn = model.eulerAngles.y;
		Click("exit");
		// The two frames of Click turn the model by 2 degrees in total.
		Assert.Equal(turn + 2, model.eulerAngles.y, 3);
		Assert.Equal(120, Controller.step);
		Assert.True(game.controller.midui.activeSelf);

		game.Press("miGun");
		float top = GUI.drawn.First(d => d.what == "GUN 1").rect.y;
		Touch(0, 640, 200);
		// Dragging the finger 330 pixels up should scroll the panels up by more than 300 pixels.
		Touch(0, 640, 530);
		Assert.True(GUI.drawn.First(d => d.what == "GUN 1").rect.y < top - 300);
	}

	[Fact]
	public void LockedGunStaysLockedWhenTheStoreDeclinesAndIsSelectableOncePaid() {
		Game game = BetweenLevels(("ins", 1));
		game.Press("miGun");
		for (int swipe = 0; swipe < 3; swipe++) {
			// Three upward swipes of 660 pixels each bring the buy3 button onto the screen.
			Touch(0, 640, 10);
			Touch(0, 640, 670);
			Lift(0);
		}
		string said = Said(() => Click("buy3"));
		Assert.Contains("purchase declined: 3.gun", said);
		Assert.Equal(0, PlayerPrefs.GetInt("3.g", 0));
		// A locked gun offers no select button.
		Assert.Null(Button("select").what);

		Store.pays = true;
		try {
			Click("buy3");
		} finally {
			Store.pays = false;
		}
		Assert.Equal(1, PlayerPrefs.GetInt("3.g", 0));
		Click("select");
		Assert.Equal(120, Controller.step);
		GameObject[] models = GameObject.Find("armaPrefab").GetComponent<Aimer>().guns;
		// Only model 3 of the scene's gun remains shown.
		Assert.Equal(new[] { 3 }, Enumerable.Range(0, 10).Where(i => models[i].activeSelf));
		game.Press("midNext");
		Assert.Equal(game.controller.ammus[3], Controller.amuleft);
	}

	[Fact]
	public void PaidFullVersionIsSavedAndStopsTheAds() {
		Game game = Install();
		game.Press("mainFull");
		Assert.Equal(0, PlayerPrefs.GetInt("g.fv", 0));
		Store.pays = true;
		try {
			game.Press("mainFull");
		} finally {
			Store.pays = false;
		}
		Assert.Equal(1, PlayerPrefs.GetInt("g.fv", 0));
		// With the full version saved, the level intro must show no interstitial.
		string said = Said(() => { game.Press("mainStart"); game.Run(3.1f); });
		Assert.Equal(120, Controller.step);
		Assert.DoesNotContain("interstitial shown", said);
	}

	[Fact]
	public void LeaderboardOpensAtMostOnceEveryThreeSeconds() {
		Game game = Install();
		// Presses come at 3.1 s, then 1 s later, then 2.1 s after that; the middle press falls
		// within three seconds and must be ignored.
		game.Run(3.1f);
		string said = Said(() => {
			game.Press("mainLeader");
			game.Run(1);
			game.Press("mainLeader");
			game.Run(2.1f);
			game.Press("mainLeader");
		});
		Assert.Equal(2, said.Split("leaderboard:").Length - 1);
	}

	[Fact]
	public void ExitInPlayReportsANewHiscoreAndEscapeQuits() {
		Game game = Playing();
		Controller.score = 1000;
		game.Press("mainExit");
		Assert.Equal(1000, Controller.step);
		Assert.Equal("hiscore 1000", Text(game.controller.text4));
		Assert.Equal(1000, PlayerPrefs.GetInt("hiscore", 0));
		Assert.Contains("YOUR_LEADERBOARD_ID 1000", Said(() => game.Press("mainLeader")));
		Input.Key(KeyCode.Escape);
		// The Escape key counts as pressed on the next frame, which quits the application.
		Scene.Frame();
		Assert.True(Application.quitting);
	}

	[Fact]
	public void AdReloadsAfterItClosesAndFailedLoadsRetryTenTimes() {
		Game game = Install(("ins", 1));
		string said = Said(() => {
			game.Press("mainStart");
			game.Run(3.1f);
			game.Press("midNext");
			game.Press("mainExit");
			game.Press("mainStart");
			game.Run(3.1f);
		});
		// One ad is shown for each of the two intros, so the ad must reload after closing.
		Assert.Equal(2, said.Split("interstitial shown").Length - 1);

		InterstitialAd.offline = true;
		try {
			said = Said(() => Install());
		} finally {
			InterstitialAd.offline = false;
		}
		// The expected count is the first load plus ten retries.
		Assert.Equal(11, said.Split("loadAd").Length - 1);
	}

	[Fact]
	public void MouseButtonBecomesOneTouch() {
		Install();
		Assert.Empty(InputHelper.GetTouches());
		Input.Mouse(true, 100, 200);
		Scene.Frame();
		Touch touch = InputHelper.GetTouches().Single();
		Assert.Equal((TouchPhase.Began, 100f, 200f, 0), (touch.phase, touch.position.x, touch.position.y, touch.fingerId));
		Input.Mouse(true, 130, 260);
		Scene.Frame();
		touch = InputHelper.GetTouches().Single();
		// The delta is measured from the last mouse position: (130 − 100, 260 − 200) = (30, 60).
		Assert.Equal((TouchPhase.Moved, 30f, 60f), (touch.phase, touch.deltaPosition.x, touch.deltaPosition.y));
		Input.Mouse(false, 150, 250);
		Scene.Frame();
		touch = InputHelper.GetTouches().Single();
		// Releasing the button ends the touch at the release point: the delta (150 − 130, 250 −
		// 260) is (20, −10).
		Assert.Equal((TouchPhase.Ended, 150f, 20f, -10f), (touch.phase, touch.position.x, touch.deltaPosition.x, touch.deltaPosition.y));
		Scene.Frame();
		Assert.Empty(InputHelper.GetTouches());
	}
}
