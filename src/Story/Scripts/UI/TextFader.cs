/*
 * Fades every child Text from clear to opaque, holds it, fades it out, waits, and repeats, with
 * one MEC coroutine per Text. OnEnable starts the looping fades and DoOneShotFadeInAndOut starts
 * single runs. Each run starts the next one itself, and CancelWith ties every run to this
 * GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MEC;

public class TextFader : MonoBehaviour {

	[SerializeField] private float fadeInTime = 1;
	[SerializeField] private float waitTime_on = 1;
	[SerializeField] private float fadeOutTime = 1;
	[SerializeField] private float waitTime_off = 1;
	[SerializeField] private bool StartTransparent = true;
	[SerializeField] private bool OneShot = false;

	// Use this for initialization
	void Start () {
		
	}

	void OnEnable() {
		// Texts are made clear on enable; the repeating fade is started only when OneShot is
		// false, otherwise the text stays clear until DoOneShotFadeInAndOut is called.
		if (StartTransparent) {
			foreach (Text text in GetComponentsInChildren<Text>()) {
				// For spawn fade in
				text.color = new Color(text.color.r, text.color.g, text.color.b, 0);
				if (!OneShot) {
					Timing.RunCoroutine(FadeTextInAndOut(text).CancelWith(gameObject));
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	IEnumerator<float> FadeTextInAndOut(Text text) {

		// Fade in
		float time_elapsed = 0;
		float time_percent = 0;
		Color text_transparent = new Color(text.color.r, text.color.g, text.color.b, 0);
		Color text_opaque      = new Color(text.color.r, text.color.g, text.color.b, 1);
		// time_percent can pass 1 on the last frame; Color.Lerp clamps its t, so alpha ends at
		// exactly 0 or 1. With fadeInTime = 1 at 60 fps, this takes about 60 frames.
		do {
			// Scaled deltaTime, so the fade stops while Time.timeScale is 0.
			time_elapsed += Time.deltaTime;
			time_percent = time_elapsed / fadeInTime;
			text.color = Color.Lerp(text_transparent, text_opaque, time_percent);

			yield return Timing.WaitForOneFrame;
		} while (time_percent < 1);

		// Wait on
		time_elapsed = 0;
		do {
			time_elapsed += Time.deltaTime;
			time_percent = time_elapsed / waitTime_on;

			yield return Timing.WaitForOneFrame;
		} while (time_percent < 1);

		// Fade out
		time_elapsed = 0;
		do {
			time_elapsed += Time.deltaTime;
			time_percent = time_elapsed / fadeOutTime;
			text.color = Color.Lerp(text_opaque, text_transparent, time_percent);

			yield return Timing.WaitForOneFrame;
		} while (time_percent < 1);

		// Wait off
		time_elapsed = 0;
		do {
			time_elapsed += Time.deltaTime;
			time_percent = time_elapsed / waitTime_off;

			yield return Timing.WaitForOneFrame;
		} while (time_percent < 1);

		// Loop with recursion
		if (!OneShot) {
			// Instead of an outer loop, a fresh coroutine is started for the same Text when this
			// one ends.
			Timing.RunCoroutine(FadeTextInAndOut(text).CancelWith(gameObject));
		}


	}


	public void DoOneShotFadeInAndOut() {
		foreach (Text text in GetComponentsInChildren<Text>()) {
			Timing.RunCoroutine(FadeTextInAndOut(text).CancelWith(gameObject));
		}
	}

}
