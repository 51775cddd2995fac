using UnityEngine;

// The game's resource loader: assets by path under Resources.
public static class GSResources
{
    public static Object Load(string path)
    {
        return Resources.Load(path);
    }

    public static T Load<T>(string path) where T : Object
    {
        return Resources.Load<T>(path);
    }
}
