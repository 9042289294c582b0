// Stand-in for DOTween (DG.Tweening): DOMove, DOScale, DOPunchScale and DOText (TMP_Text) with OnComplete; linear tweens run by a hidden "[DOTween]" updater object.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using TMPro;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum ScrambleMode { None, All, Uppercase, Lowercase, Numerals, Custom }

	public class Tweener
	{
		internal UnityEngine.Object target;
		internal float duration, elapsed;
		internal Action<float> apply;
		internal TweenCallback onComplete;

		public Tweener OnComplete(TweenCallback action) { onComplete = action; return this; }
	}

	// The hidden updater; a scene reset destroys it and with it the running tweens.
	class DOTweenComponent : MonoBehaviour
	{
		internal static DOTweenComponent instance;
		internal readonly List<Tweener> tweens = new List<Tweener>();

		void Update()
		{
			float dt = Time.deltaTime;
			foreach (var t in tweens.ToArray())
			{
				if (t.target == null) { tweens.Remove(t); continue; }
				t.elapsed += dt;
				bool done = t.elapsed >= t.duration;
				t.apply(done ? 1f : t.elapsed / t.duration);
				if (!done) continue;
				tweens.Remove(t);
				t.onComplete?.Invoke();
			}
		}
	}

	public static class ShortcutExtensions
	{
		const string Upper = "ABCDEFGHIJKLMNOPQRSTUVWXYZ", Lower = "abcdefghijklmnopqrstuvwxyz", Digits = "0123456789";
		static readonly System.Random scrambler = new System.Random(0);

		static Tweener Start(UnityEngine.Object target, float duration, Action<float> apply)
		{
			if (DOTweenComponent.instance == null)
				DOTweenComponent.instance = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
			var t = new Tweener { target = target, duration = duration, apply = apply };
			DOTweenComponent.instance.tweens.Add(t);
			return t;
		}

		public static Tweener DOMove(this Transform t, Vector3 endValue, float duration)
		{
			Vector3 from = t.position;
			return Start(t, duration, k => t.position = Vector3.Lerp(from, endValue, k));
		}

		public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
		{
			Vector3 from = t.localScale;
			return Start(t, duration, k => t.localScale = Vector3.Lerp(from, endValue, k));
		}

		public static Tweener DOScale(this Transform t, float endValue, float duration)
		{
			return t.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		// Goes out to start + punch and back, vibrato times, ending exactly at the start scale.
		public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato)
		{
			Vector3 from = t.localScale;
			int n = Math.Max(1, vibrato);
			return Start(t, duration, k => t.localScale = k >= 1f ? from : from + punch * Mathf.Sin(Mathf.PI * k * n));
		}

		// Reveals endValue left to right; the unrevealed rest shows random characters of the scramble set. Rich text is not parsed.
		public static Tweener DOText(this TMP_Text t, string endValue, float duration, bool richTextEnabled, ScrambleMode scrambleMode)
		{
			string chars = scrambleMode == ScrambleMode.Numerals ? Digits : scrambleMode == ScrambleMode.Uppercase ? Upper
				: scrambleMode == ScrambleMode.Lowercase ? Lower : scrambleMode == ScrambleMode.All ? Upper + Lower + Digits : "";
			return Start(t, duration, k =>
			{
				if (k >= 1f) { t.text = endValue; return; }
				int n = (int)(endValue.Length * k);
				var sb = new StringBuilder(endValue, 0, n, endValue.Length);
				if (chars.Length > 0)
					for (int i = n; i < endValue.Length; i++) sb.Append(chars[scrambler.Next(chars.Length)]);
				t.text = sb.ToString();
			});
		}
	}
}
