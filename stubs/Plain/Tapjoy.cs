// Stand-in for the Tapjoy SDK (TapjoyUnity, TapjoyUnity.Internal): the video-ads service is a plain stand-in; it never connects and has no content.
using System;

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        public static event Action OnConnectSuccess;
        public static event Action OnConnectFailure;
        public static event Action OnSetUserIDSuccess;
        public static event Action<string> OnSetUserIDFailure;


        public static void SetUserID(string userId)
        {
            if (OnSetUserIDFailure != null) OnSetUserIDFailure("not connected");
        }
    }

    public class TJActionRequest
    {
        public void Completed() { }
    }

    public class TJPlacement
    {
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

        public static TJPlacement CreatePlacement(string placementName)
        {
            return new TJPlacement { name = placementName };
        }

        public void RequestContent()
        {
            if (OnRequestFailure != null) OnRequestFailure(this, "no ad network in the stand-in");
        }

        public bool IsContentReady() { return false; }
        public bool IsContentAvailable() { return false; }
        public void ShowContent() { }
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
