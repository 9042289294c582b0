// Stand-in for FastPool: pools keyed by id that reuse deactivated instances of a prefab or clone new ones.
using System.Collections.Generic;
using UnityEngine;

public static class FastPoolManager
{
	static readonly Dictionary<int, FastPool> pools = new Dictionary<int, FastPool>();

	public static FastPool GetPool(int id)
	{
		pools.TryGetValue(id, out var pool);
		return pool;
	}

	// For the host (the real add-on sets pools up in the inspector); replaces a pool with the same id.
	public static FastPool CreatePool(int id, GameObject prefab)
	{
		return pools[id] = new FastPool(prefab);
	}
}

public class FastPool
{
	readonly GameObject prefab;
	readonly List<GameObject> kept = new List<GameObject>();

	public FastPool(GameObject prefab) { this.prefab = prefab; }

	public GameObject FastInstantiate()
	{
		kept.RemoveAll(g => g == null);
		GameObject go = kept.Find(g => !g.activeSelf);
		if (go != null) kept.Remove(go);
		else
		{
			// Cloned inactive so Awake/OnEnable run after the position is set, as when placed by the pool.
			bool was = prefab.activeSelf;
			if (was) prefab.SetActive(false);
			go = Object.Instantiate(prefab);
			if (was) prefab.SetActive(true);
		}
		go.transform.position = prefab.transform.position;
		go.SetActive(true);
		return go;
	}

	public void FastDestroy(GameObject go)
	{
		go.SetActive(false);
		if (!kept.Contains(go)) kept.Add(go);
	}
}
