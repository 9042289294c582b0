/*
 * Toggles a camera photo filter and, while it is on, slowly cycles its density and shows the
 * button fully opaque.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ColorChanger : MonoBehaviour {
	public Image daynight;
	CC_PhotoFilter photoFilter;
	bool enable;
	int dir = 1;

	Color buttonColor = new Color(0.2784314f, 0.56078434f, 0.5372549f);
	// Use this for initialization
	void Start () {
		photoFilter = Camera.main.GetComponent<CC_PhotoFilter> ();
	}
	
	/// <summary>
	/// Steps of 0.005 every 0.4 s make a full sweep from 0 to 1 take about 80 s; dir is kept across
	/// toggles, so a restart may begin fading down.
	/// </summary>
	IEnumerator Coloring() {
		while (true) {
			if (photoFilter.density >= 1f) {
				photoFilter.density = 1f;
				dir *= -1;
			} else if (photoFilter.density <= 0f) {
				photoFilter.density = 0f;
				dir *= -1;
			}
			photoFilter.density += .005f * dir;
			yield return new WaitForSeconds (.4f);
		}
	}

	public void Toggle() {
		photoFilter.density = 0.35f;
		enable = !enable;

		if (enable) {
			StartCoroutine ("Coloring");
			buttonColor.a = 1f;
			daynight.color = buttonColor;
			photoFilter.enabled = true;
		} else {
			StopAllCoroutines ();
			buttonColor.a = 0.5f;
			daynight.color = buttonColor;
			photoFilter.enabled = false;
		}
	}
}
