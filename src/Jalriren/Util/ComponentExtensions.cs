/*
 * Adds GameObject and Component helpers for deep child search, RectTransform access, change-only
 * activation and clearing children. Each Component overload passes its gameObject to the
 * GameObject version.
 */
using System;
using UnityEngine;

/// <summary>
/// GameObject / Component の拡張。どの名前空間からも使えるようグローバルに置く。
/// </summary>
public static class ComponentExtensions
{
    /// <summary>
    /// 子孫を名前で深さ優先に探す（非アクティブも含む）。見つからなければ transform.Find（"a/b" のパスも可）。
    /// </summary>
    public static GameObject FindDeep(this GameObject self, string name, bool ignoreCase = false)
    {
        // The deep search compares whole names only, so a slash path such as "a/b" is left to
        // transform.Find.
        Transform found = FindDeepInChildren(self.transform, name, ignoreCase);
        if (found == null)
        {
            found = self.transform.Find(name);
        }
        return found == null ? null : found.gameObject;
    }

    public static GameObject FindDeep(this Component self, string name, bool ignoreCase = false)
    {
        return self.gameObject.FindDeep(name, ignoreCase);
    }

    private static Transform FindDeepInChildren(Transform parent, string name, bool ignoreCase)
    {
        StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        // Searches depth-first in pre-order: a child is checked before its own children, and the
        // first match in child order is returned. Enumerating a Transform includes inactive
        // children.
        foreach (Transform child in parent)
        {
            if (child == null)
            {
                continue;
            }
            if (string.Equals(child.name, name, comparison))
            {
                return child;
            }
            Transform found = FindDeepInChildren(child, name, ignoreCase);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static RectTransform GetRectTransform(this GameObject self)
    {
        // Null when the object has a plain Transform.
        return self.transform as RectTransform;
    }

    public static RectTransform GetRectTransform(this Component self)
    {
        return self.transform as RectTransform;
    }

    /// <summary>
    /// 状態が変わる時だけ SetActive する。
    /// </summary>
    public static void SetActiveEx(this GameObject self, bool value)
    {
        if (self.activeSelf != value)
        {
            self.SetActive(value);
        }
    }

    public static void SetActiveEx(this Component self, bool value)
    {
        self.gameObject.SetActiveEx(value);
    }

    public static void DestroyAllChild(this GameObject self)
    {
        // Destroy is deferred to the end of the frame, so the enumeration is not disturbed, and
        // the children still exist until then.
        foreach (Transform child in self.transform)
        {
            UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    public static void DestroyAllChild(this Component self)
    {
        self.gameObject.DestroyAllChild();
    }
}
