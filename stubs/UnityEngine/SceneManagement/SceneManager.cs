// Stand-in for the Unity engine: scene loading, carried out by the engine's loop at the next frame.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.PendingScene = sceneName;
    }
}
