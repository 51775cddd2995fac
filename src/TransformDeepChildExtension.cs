using System.Collections.Generic;
using UnityEngine;

public static class TransformDeepChildExtension
{
    // The first match below parent, breadth first, inactive objects too. name may be a path
    // ("A/B"): a descendant A with child B. When nothing matches, the deepest part of the path that
    // exists is continued with Transform.Find (which makes what is missing), else parent.Find(name).
    public static Transform FindDeepChild(this Transform parent, string name)
    {
        string[] parts = name.Split('/');
        for (int n = parts.Length; n > 0; n--)
        {
            Transform found = Search(parent, parts, n);
            if (found != null)
            {
                return n == parts.Length ? found : found.Find(string.Join("/", parts, n, parts.Length - n));
            }
        }
        return parent.Find(name);
    }

    public static List<Transform> FindAllDeepChild(this Transform parent, string name)
    {
        var result = new List<Transform>();
        var queue = new Queue<Transform>();
        queue.Enqueue(parent);
        while (queue.Count > 0)
        {
            foreach (Transform child in queue.Dequeue())
            {
                if (!child) continue;
                if (child.name == name) result.Add(child);
                queue.Enqueue(child);
            }
        }
        return result;
    }

    // The first descendant named parts[0] whose children follow parts[1..count-1].
    private static Transform Search(Transform parent, string[] parts, int count)
    {
        var queue = new Queue<Transform>();
        queue.Enqueue(parent);
        while (queue.Count > 0)
        {
            foreach (Transform child in queue.Dequeue())
            {
                if (!child) continue;
                if (child.name == parts[0])
                {
                    Transform t = child;
                    for (int i = 1; i < count && t != null; i++)
                    {
                        t = Child(t, parts[i]);
                    }
                    if (t != null) return t;
                }
                queue.Enqueue(child);
            }
        }
        return null;
    }

    private static Transform Child(Transform t, string name)
    {
        foreach (Transform child in t)
        {
            if (child && child.name == name) return child;
        }
        return null;
    }
}
