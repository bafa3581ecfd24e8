// Working replacement for DOTween (DG.Tweening): tweens move only when the engine's frame calls DOTween.ManualUpdate.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening {
	public delegate void TweenCallback();
	public enum Ease { Unset, Linear, InQuad, OutQuad }
	public enum LoopType { Restart, Yoyo }

	public class Tween {
		internal Object target;
		internal float duration;
		internal Func<Action<float>> setup;
		Action<float> apply;
		float delay, elapsed;
		int loops = 1;
		LoopType loopType;
		Ease ease;
		TweenCallback onStart, onComplete;
		bool started, alive = true;

		public Tween SetEase(Ease ease) { this.ease = ease; return this; }
		/// <summary>
		/// Unlike DOTween, a loop count of -1 is not infinite here: the end time duration * loops
		/// is negative, so the tween completes on its first step.
		/// </summary>
		public Tween SetLoops(int loops, LoopType loopType) { this.loops = loops; this.loopType = loopType; return this; }
		public Tween SetDelay(float delay) { this.delay = delay; return this; }
		public Tween OnStart(TweenCallback action) { onStart = action; return this; }
		public Tween OnComplete(TweenCallback action) { onComplete = action; return this; }
		public bool IsPlaying() => alive;
		public bool IsInitialized() => alive;
		public void Kill() { alive = false; DOTween.running.Remove(this); }

		internal void Step(float deltaTime) {
			elapsed += deltaTime;
			if (!alive || elapsed < delay) return;
			if (!started) {
				started = true;
				apply = setup?.Invoke();
				onStart?.Invoke();
			}
			float t = Math.Min(elapsed - delay, duration * loops);
			int loop = duration > 0 ? Math.Min((int)(t / duration), loops - 1) : 0;
			float p = duration > 0 ? t / duration - loop : 1;
			if (loopType == LoopType.Yoyo && loop % 2 == 1) p = 1 - p;
			apply?.Invoke(ease == Ease.Linear ? p : ease == Ease.InQuad ? p * p : p * (2 - p));
			if (t >= duration * loops) {
				Kill();
				onComplete?.Invoke();
			}
		}
	}

	public static class DOTween {
		internal static readonly List<Tween> running = new List<Tween>();

		// setup runs when the tween starts: it reads the start value and returns the setter for an eased progress from 0 to 1.
		internal static Tween To(Object target, float duration, Func<Action<float>> setup) {
			var tween = new Tween { target = target, duration = duration, setup = setup };
			running.Add(tween);
			return tween;
		}

		public static void ManualUpdate(float deltaTime) { foreach (var t in running.ToArray()) t.Step(deltaTime); }
		public static void KillAll() { foreach (var t in running.ToArray()) t.Kill(); }
	}

	public static class DOVirtual {
		/// <summary>
		/// ignoreTimeScale is ignored, since the stub has no time scale.
		/// </summary>
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true) => DOTween.To(null, delay, null).OnComplete(callback);
	}

	public static class ShortcutExtensions {
		public static Tween DOFade(this CanvasGroup target, float endValue, float duration) => DOTween.To(target, duration, () => { float s = target.alpha; return e => target.alpha = s * (1 - e) + endValue * e; });
		public static Tween DOFade(this Image target, float endValue, float duration) => DOTween.To(target, duration, () => { var s = target.color; return e => target.color = new Color(s.r, s.g, s.b, s.a * (1 - e) + endValue * e); });
		public static Tween DOFade(this SpriteRenderer target, float endValue, float duration) => DOTween.To(target, duration, () => { var s = target.color; return e => target.color = new Color(s.r, s.g, s.b, s.a * (1 - e) + endValue * e); });
		public static Tween DOOrthoSize(this Camera target, float endValue, float duration) => DOTween.To(target, duration, () => { float s = target.orthographicSize; return e => target.orthographicSize = s * (1 - e) + endValue * e; });
		public static Tween DOMoveX(this Transform target, float endValue, float duration) => DOTween.To(target, duration, () => { var s = target.position; return e => target.position = new Vector3(s.x * (1 - e) + endValue * e, s.y, s.z); });
		public static Tween DOLocalMove(this Transform target, Vector3 endValue, float duration) => DOTween.To(target, duration, () => { var s = target.localPosition; return e => target.localPosition = s * (1 - e) + endValue * e; });
		public static Tween DOScale(this Transform target, float endValue, float duration) => DOTween.To(target, duration, () => { var s = target.localScale; return e => target.localScale = s * (1 - e) + new Vector3(endValue, endValue, endValue) * e; });
		public static void DOKill(this Component target) { foreach (var t in DOTween.running.ToArray()) if (ReferenceEquals(t.target, target)) t.Kill(); }
	}

	// A tween set up in the editor; here only whether it plays is kept.
	public class DOTweenAnimation : MonoBehaviour {
		static readonly List<DOTweenAnimation> all = new List<DOTweenAnimation>();
		public string id;
		public bool playing = true;

		public DOTweenAnimation() { all.Add(this); }
		public void DOPause() { playing = false; }
		/// <summary>
		/// DOTween's DORewind also moves the tween back to its start values; here it only stops
		/// playing.
		/// </summary>
		public void DORewind() { playing = false; }
		public void DORestartAllById(string id) { foreach (var a in all) if (a && a.id == id) a.playing = true; }
	}
}
