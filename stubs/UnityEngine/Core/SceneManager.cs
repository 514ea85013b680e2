// Stand-in for UnityEngine.SceneManagement (Unity can't run here): scenes are builders the host registers
// with EngineHost.RegisterScene; LoadScene swaps scenes at the end of the current frame.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string m_Name;

        public string name
        {
            get { return m_Name ?? ""; }
        }
    }

    public static class SceneManager
    {
        // At the end of the frame: every object not kept by DontDestroyOnLoad is destroyed, then the scene is
        // built. An unknown name logs an error and loads nothing.
        public static void LoadScene(string sceneName)
        {
            EngineHost.RequestSceneLoad(sceneName);
        }

        public static Scene GetActiveScene()
        {
            Scene scene = new Scene();
            scene.m_Name = EngineHost.ActiveSceneName;
            return scene;
        }
    }
}
