// Stand-in for GUI Animator (GUIAnimSystem): MoveIn shows an element at once; MoveOut hides it after a 0.5 s animation unless a MoveIn comes first.
using System.Collections.Generic;
using UnityEngine;

public class GUIAnimSystem : MonoBehaviour
{
	public static GUIAnimSystem Instance;
	const float AnimationTime = 0.5f;
	Dictionary<Transform, float> closing;

	// Made here, not in an initializer, so a clone of the prefab does not share the prefab's dictionary.
	void Awake() { Instance = this; closing = new Dictionary<Transform, float>(); }

	public void MoveIn(Transform trans, bool isRecursive)
	{
		closing.Remove(trans);
		trans.gameObject.SetActive(true);
	}

	public void MoveOut(Transform trans, bool isRecursive)
	{
		closing[trans] = AnimationTime;
	}

	void Update()
	{
		foreach (var t in new List<Transform>(closing.Keys))
		{
			float left = closing[t] - Time.deltaTime;
			if (left > 0f) { closing[t] = left; continue; }
			closing.Remove(t);
			if (t != null) t.gameObject.SetActive(false);
		}
	}
}
