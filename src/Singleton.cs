using UnityEngine;

// One instance of T per start of the program: a new start (Startup.Awake) makes fresh instances on
// first use.
public class Singleton<T> where T : class, new()
{
    private static T instance;
    private static int madeInStart = -1;

    public static T Instance
    {
        get
        {
            if (instance == null || madeInStart != Startup.starts)
            {
                madeInStart = Startup.starts;
                instance = new T();
            }
            return instance;
        }
    }

    protected static U FindObjectOfType<U>() where U : Object
    {
        return Object.FindObjectOfType<U>();
    }
}
