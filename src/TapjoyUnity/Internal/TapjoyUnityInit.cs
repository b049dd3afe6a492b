using TapjoyUnity.Internal.UnityCompat;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TapjoyUnity.Internal
{
    /// <summary>
    /// A MonoBehaviour that handles the attachment of Unity APIs to Tapjoy's wrapper APIs on Android and iOS.
    /// </summary>
    public sealed class TapjoyUnityInit : MonoBehaviour
    {
        private static bool initialized = false;

        /// <summary>
        /// Attaches many Unity events and functions to the Tapjoy framework at once.
        /// </summary>
        private void Awake()
        {
            if (!initialized)
            {
                initialized = true;

                // Initialize any platform-specific apis. This should be the first initialization so Tapjoy can awaken the APIs in time.
              
#if UNITY_ANDROID
                ApiBindingAndroid.Install();
#elif UNITY_IOS
                ApiBindingIos.Install();
#endif

                SceneManager.activeSceneChanged += (oldScene, newScene) => UnityDependency.OnActiveSceneChanged(Wrap(oldScene), Wrap(newScene));
                SceneManager.sceneLoaded += (scene, mode) => UnityDependency.OnSceneLoaded(Wrap(scene), (int)mode);
                SceneManager.sceneUnloaded += scene => UnityDependency.OnSceneUnloaded(Wrap(scene));

                UnityDependency.sceneCount = () => SceneManager.sceneCount;
                UnityDependency.GetActiveScene = () => Wrap(SceneManager.GetActiveScene());
                UnityDependency.GetSceneAt = (index) => Wrap(SceneManager.GetSceneAt(index));

                UnityDependency.ToJson = JsonUtility.ToJson;
            }
        }

        private static SceneCompat Wrap(Scene scene)
        {
            return new SceneCompat(scene, scene.IsValid(), scene.buildIndex, scene.name, scene.path);
        }
    }
}
