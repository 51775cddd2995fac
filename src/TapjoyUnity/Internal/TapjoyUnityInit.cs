/*
 * Links the Tapjoy layer to Unity's scene system and JSON serializer when the first instance of
 * this component wakes. A static flag limits the setup to once per process. It installs the
 * Android binding, then subscribes lambdas to SceneManager's three scene events, each handing
 * UnityDependency SceneCompat copies of the scenes. It also gives UnityDependency delegates for
 * the scene count, the active scene, the scene at an index, and JsonUtility.ToJson.
 */
using TapjoyUnity.Internal.UnityCompat;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace TapjoyUnity.Internal
{
    public sealed class TapjoyUnityInit : MonoBehaviour
    {
        /// <summary>
        /// Static, so a second instance in a later scene skips the whole setup and no handler is
        /// subscribed twice.
        /// </summary>
        private static bool initialized;

        /// <summary>
        /// Each delegate stays in a static field after being published or subscribed, for the life
        /// of the process.
        /// </summary>
        private static TapjoyFunc<object, string> delegateForJsonUtilityToJson;
        private static UnityAction<Scene, Scene> delegateFor_SceneManager_activeSceneChanged;
        private static UnityAction<Scene, LoadSceneMode> delegateFor_SceneManager_sceneLoaded;
        private static UnityAction<Scene> delegateFor_SceneManager_sceneUnloaded;
        private static TapjoyFunc<int> delegateFor_SceneManager_sceneCount;
        private static TapjoyFunc<SceneCompat> delegateFor_SceneManager_getActiveScene;
        private static TapjoyFunc<int, SceneCompat> delegateFor_SceneManager_getSceneAt;

        private void Awake()
        {
            if (!initialized)
            {
                initialized = true;
                ApiBindingAndroid.Install();

                delegateFor_SceneManager_activeSceneChanged =
                    (oldScene, newScene) => UnityDependency.OnActiveSceneChanged(Wrap(oldScene), Wrap(newScene));
                SceneManager.activeSceneChanged += delegateFor_SceneManager_activeSceneChanged;
                delegateFor_SceneManager_sceneLoaded =
                    (scene, mode) => UnityDependency.OnSceneLoaded(Wrap(scene), (int)mode);
                SceneManager.sceneLoaded += delegateFor_SceneManager_sceneLoaded;
                delegateFor_SceneManager_sceneUnloaded =
                    scene => UnityDependency.OnSceneUnloaded(Wrap(scene));
                SceneManager.sceneUnloaded += delegateFor_SceneManager_sceneUnloaded;
                delegateFor_SceneManager_sceneCount = () => SceneManager.sceneCount;
                UnityDependency.sceneCount = delegateFor_SceneManager_sceneCount;
                delegateFor_SceneManager_getActiveScene = () => Wrap(SceneManager.GetActiveScene());
                UnityDependency.GetActiveScene = delegateFor_SceneManager_getActiveScene;
                delegateFor_SceneManager_getSceneAt = index => Wrap(SceneManager.GetSceneAt(index));
                UnityDependency.GetSceneAt = delegateFor_SceneManager_getSceneAt;

                delegateForJsonUtilityToJson = JsonUtility.ToJson;
                UnityDependency.ToJson = delegateForJsonUtilityToJson;
            }
        }

        /// <summary>
        /// Copies the scene's validity, build index, name and path into a SceneCompat.
        /// </summary>
        private static SceneCompat Wrap(Scene scene)
        {
            return new SceneCompat(scene, scene.IsValid(), scene.buildIndex, scene.name, scene.path);
        }
    }
}
