using UnityEngine;

/// <summary>
/// The gun on armaPrefab. While Aimer.shoot is set, a round is left and the fire delay has passed,
/// it fires; the shot hits the flying clay when the clay lies within radius of the target.
/// </summary>
public class shoott : MonoBehaviour {

	public AudioClip shotclip;
	public float radius;
	private float nextShot = 0;
	private GameObject source = null;
	private Controller controller;
	private Aimer aimer;

	void Awake() {
		controller = GameObject.Find("Controller").GetComponent<Controller>();
		aimer = GetComponent<Aimer>();
	}

	void FixedUpdate() {
		if (!Aimer.shoot || Controller.amuleft <= 0 || Time.time < nextShot) {
			return;
		}
		// The fire delay is half the gun's delay, the value the gun screen shows.
		nextShot = Time.time + controller.delays[Controller.ngun] / 2;
		Controller.amuleft = Controller.amuleft - 1;
		playAudio(shotclip);

		GameObject flying = Controller.clay;
		if (flying == null || flying.GetComponent<clay>().shot) {
			return;
		}
		// Only x and y count: the target stands in the plane the clays fly through.
		float dx = flying.transform.position.x - aimer.target.position.x;
		float dy = flying.transform.position.y - aimer.target.position.y;
		if (dx * dx + dy * dy <= radius * radius) {
			flying.GetComponent<clay>().explode(true);
			Controller.claywon = Controller.claywon + 1;
			controller.setText3("CLAYS " + Controller.claywon + "/" + Controller.claydone);
			Controller.clay = null;
			Controller.clayTime = Time.time;
		}
	}

	private void playAudio(AudioClip clip) {
		if (Controller.soundfx) {
			CleanSound();
			GameObject gameObject = new GameObject("audio");
			AudioSource audioSource = gameObject.AddComponent<AudioSource>();
			audioSource.clip = clip;
			audioSource.Play();
			source = gameObject;
		}
	}

	// Destroys the gun's sound object, so that no shot sound outlasts the level.
	public void CleanSound() {
		if (source != null) {
			Destroy(source);
			source = null;
		}
	}
}
