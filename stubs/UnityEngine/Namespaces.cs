// Stand-in for the engine's UI, scene and event namespaces: only what src/ calls.
using System;

namespace UnityEngine.UI
{
    public class Text : Component { public string text; }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        // The build settings: what builds each scene, by index; the player sets it.
        public static Action[] scenes;
        internal static int pending = -1;

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => pending = sceneBuildIndex;
    }
}

namespace UnityEngine.Events { }
