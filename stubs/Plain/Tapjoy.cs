// Stand-in for the Tapjoy SDK (TapjoyUnity, TapjoyUnity.Internal): the video-ads service is a plain stand-in. It connects on
// the frame after the game starts listening, takes any user id that is not empty, has content for every placement it is
// asked for, and plays a blank video over VideoSeconds of game time. The ad service's own server is told of each video
// watched to its end (currencyCallback: the user id set, the placement's name), as its server-to-server callback would.
using System;
using UnityEngine;

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        static Action onConnectSuccess;
        static bool connecting;
        internal static string userId;
        // The game server's currency callback, which the ad service's server calls for a watched video.
        public static Action<string, string> currencyCallback;

        // The game listening is the SDK's start: it connects on the next frame.
        public static event Action OnConnectSuccess
        {
            add { onConnectSuccess += value; connecting = true; userId = null; TJPlacement.Start(); }
            remove { onConnectSuccess -= value; }
        }
        public static event Action OnConnectFailure;
        public static event Action OnSetUserIDSuccess;
        public static event Action<string> OnSetUserIDFailure;

        internal static void Frame()
        {
            if (connecting)
            {
                connecting = false;
                Raise(onConnectSuccess, h => h());
            }
        }

        public static void SetUserID(string userId)
        {
            if (string.IsNullOrEmpty(userId))
            {
                Raise(OnSetUserIDFailure, h => h("no user id"));
                return;
            }
            Tapjoy.userId = userId;
            Raise(OnSetUserIDSuccess, h => h());
        }

        // Listeners on destroyed objects (of a start before the engine's reset) hear nothing.
        internal static void Raise<T>(T handlers, Action<T> call) where T : Delegate
        {
            if (handlers == null) return;
            foreach (Delegate h in handlers.GetInvocationList())
            {
                if (!(h.Target is UnityEngine.Object listener) || listener) call((T)h);
            }
        }
    }

    public class TJActionRequest
    {
        public void Completed() { }
    }

    public class TJPlacement
    {
        public const float VideoSeconds = 3f;
        static TJPlacement playing;
        static float played;

        public static event Action<TJPlacement> OnRequestSuccess;
        public static event Action<TJPlacement, string> OnRequestFailure;
        public static event Action<TJPlacement> OnContentReady;
        public static event Action<TJPlacement> OnContentShow;
        public static event Action<TJPlacement> OnContentDismiss;
        public static event Action<TJPlacement, TJActionRequest, string> OnPurchaseRequest;
        public static event Action<TJPlacement, TJActionRequest, string, int> OnRewardRequest;
        public static event Action<TJPlacement> OnVideoStart;
        public static event Action<TJPlacement, string> OnVideoError;
        public static event Action<TJPlacement> OnVideoComplete;

        public string name { get; private set; }
        bool ready;

        public static TJPlacement CreatePlacement(string placementName)
        {
            return new TJPlacement { name = placementName };
        }

        internal static void Start()
        {
            playing = null;
            EngineHost.OnTweens -= Frame;
            EngineHost.OnTweens += Frame;
        }

        static void Frame(float deltaTime)
        {
            Tapjoy.Frame();
            if (playing == null || (played += deltaTime) < VideoSeconds) return;
            TJPlacement watched = playing;
            playing = null;
            Debug.Log("Tapjoy: video of " + watched.name + " watched");
            if (Tapjoy.currencyCallback != null) Tapjoy.currencyCallback(Tapjoy.userId, watched.name);
            Tapjoy.Raise(OnVideoComplete, h => h(watched));
            Tapjoy.Raise(OnContentDismiss, h => h(watched));
        }

        public void RequestContent()
        {
            ready = true;
            Tapjoy.Raise(OnRequestSuccess, h => h(this));
            Tapjoy.Raise(OnContentReady, h => h(this));
        }

        public bool IsContentReady() { return ready; }
        public bool IsContentAvailable() { return ready; }

        // One video at a time; a shown content is used up until requested again.
        public void ShowContent()
        {
            if (!ready || playing != null) return;
            ready = false;
            playing = this;
            played = 0f;
            Debug.Log("Tapjoy: video of " + name + " playing");
            Tapjoy.Raise(OnContentShow, h => h(this));
            Tapjoy.Raise(OnVideoStart, h => h(this));
        }
    }
}

namespace TapjoyUnity.Internal
{
    using TapjoyUnity.Internal.UnityCompat;

    public delegate TResult TapjoyFunc<TResult>();
    public delegate TResult TapjoyFunc<T, TResult>(T arg);

    public static class ApiBindingAndroid
    {
        public static void Install() { }
    }

    public static class UnityDependency
    {
        public static TapjoyFunc<int> sceneCount;
        public static TapjoyFunc<SceneCompat> GetActiveScene;
        public static TapjoyFunc<int, SceneCompat> GetSceneAt;
        public static TapjoyFunc<object, string> ToJson;

        public static void OnActiveSceneChanged(SceneCompat oldScene, SceneCompat newScene) { }
        public static void OnSceneLoaded(SceneCompat scene, int mode) { }
        public static void OnSceneUnloaded(SceneCompat scene) { }
    }
}

namespace TapjoyUnity.Internal.UnityCompat
{
    public class SceneCompat
    {
        public object scene;
        public bool valid;
        public int buildIndex;
        public string name;
        public string path;

        public SceneCompat(object scene, bool valid, int buildIndex, string name, string path)
        {
            this.scene = scene;
            this.valid = valid;
            this.buildIndex = buildIndex;
            this.name = name;
            this.path = path;
        }
    }
}
