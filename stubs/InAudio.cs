// Stand-in for InAudio: the sound device logs what plays and at what volume, keeping node volumes and music group mutes.
using System;
using System.Collections.Generic;
using UnityEngine;

public class InAudioNode : MonoBehaviour { }

public class InMusicGroup : MonoBehaviour { }

public static class InAudio
{
	static readonly Dictionary<InAudioNode, float> volumes = new Dictionary<InAudioNode, float>();

	/// <summary>
	/// The emitter is ignored; InAudio plays the sound from it.
	/// </summary>
	public static void Play(GameObject emitter, InAudioNode node)
	{
		float v = volumes.TryGetValue(node, out var x) ? x : 1f;
		Debug.Log(v > 0f ? FormattableString.Invariant($"[sound] {node.name} (volume {v})") : $"[sound] {node.name} (silent, volume 0)");
	}

	public static void SetVolumeForNode(GameObject emitter, InAudioNode node, float volume)
	{
		volumes[node] = volume;
		Debug.Log(FormattableString.Invariant($"[sound] {node.name} volume set to {volume}"));
	}

	public static class Music
	{
		static readonly HashSet<InMusicGroup> muted = new HashSet<InMusicGroup>();

		public static void Play(InMusicGroup group)
		{
			Debug.Log(muted.Contains(group) ? $"[music] {group.name} (silent, muted)" : $"[music] {group.name} plays (volume 1)");
		}

		public static void Mute(InMusicGroup group, bool mute)
		{
			if (mute) muted.Add(group); else muted.Remove(group);
			Debug.Log($"[music] {group.name} {(mute ? "muted" : "unmuted")}");
		}
	}
}
