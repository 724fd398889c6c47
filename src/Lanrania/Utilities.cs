/*
 * Clones a game object as a prefab template under one shared parent made on first use, which is
 * hidden, unsaved, inactive and kept across scene loads, so the clones stay inactive too.
 */
using UnityEngine;

namespace Lanrania;

internal static class Utilities
{
    private static GameObject _prefabParent;
    internal static GameObject CreatePrefab(GameObject gameObject, string name = null)
    {
        if (!_prefabParent)
        {
            _prefabParent = new GameObject("LanraniaPrefabs");
            GameObject.DontDestroyOnLoad(_prefabParent);
            _prefabParent.hideFlags = HideFlags.HideAndDontSave;
            _prefabParent.SetActive(false);
        }
        GameObject obj = GameObject.Instantiate<GameObject>(gameObject, _prefabParent.transform);
        if (name != null)
            obj.name = name;
        return obj;
    }
}
