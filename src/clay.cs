/*
 * A clay target that, when hit, marks itself shot, optionally plays an explosion, picks a random
 * break animation, emits smoke and destroys itself after 0.45 seconds. Sounds play on a temporary
 * object, and only when Controller.soundfx is set.
 */
using UnityEngine;

public class clay : MonoBehaviour
{
    public bool shot = false;
    private GameObject source = null;

    public Animator anim;

    public ParticleSystem smokeclay;

    public AudioClip explosion;


    private void Start()
    {
        anim = GetComponent<Animator>();
    }

    public void explode(bool sound)
    {
        shot = true;
        if (sound) playAudio(explosion, 0.5f, false);
        // Integer Random.Range excludes its upper bound, so "random" gets 0, 1 or 2.
        anim.SetFloat("random",Random.Range(0, 3));
        anim.SetBool("hit", true);
        Destroy(gameObject, 0.45f);
        smokeclay.Emit(3);
    }

    private void playAudio(AudioClip clip, float volume, bool loop)
    {
        if (Controller.soundfx)
        {
            // Stops any sound this target started earlier, so only one plays at a time.
            if (source != null)
            {
                Destroy(source);
                source = null;
            }
            GameObject gameObject = new GameObject("audio");
            AudioSource audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.clip = clip;
            audioSource.volume = volume;
            audioSource.loop = loop;
            audioSource.Play();
            Destroy(gameObject, clip.length);
            source = gameObject;
        }
    }

}
