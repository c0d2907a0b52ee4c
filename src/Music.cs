/*
 * Keeps a single persistent music player whose AudioSource volume fades toward targetVol each
 * physics step on unscaled time, stopping playback at zero volume and resuming it above zero.
 */
using UnityEngine;

public class Music : MonoBehaviour
{
	public static Music me;
	public static float targetVol = 1.0f;
	public static float fadeDur = 1.0f;
	AudioSource au;
	float lastTime;
	bool playing = true;
	bool activated = true;

	void Awake()
	{
		if (me)
		{
			Destroy(gameObject);
			return;
		}
		me = this;
		DontDestroyOnLoad(gameObject);

		au = GetComponent<AudioSource>();
		au.volume = 0;
		au.Play();
		lastTime = Time.unscaledTime;
	}

	public static void SetActivated (bool a)
	{
		if (!me)
			return;
		if (a == me.activated)
			return;
		
		me.activated = a;
		if (a)
		{
			me.gameObject.SetActive(true);
			me.au.volume = 0;
			if (targetVol > 0)
				me.au.Play();
		} else {
			me.au.Stop();
			me.gameObject.SetActive(false);
		}
	}

	void FixedUpdate()
	{
		// Steps of 0.25 s or more skip the fade instead of jumping; a 0.02 s step with fadeDur 1
		// moves the volume by 0.02.
		if (Time.unscaledTime > lastTime && Time.unscaledTime < lastTime + 0.25f)
		{
			au.volume = Mathf.MoveTowards(au.volume, targetVol, (Time.unscaledTime - lastTime) / fadeDur);
		}
		lastTime = Time.unscaledTime;

		if (au.volume == 0 && playing)
		{
			au.Stop();
			playing = false;
		} else if (au.volume > 0 && !playing) {
			au.Play();
			playing = true;
		}
	}
}
