// Stands in for Unity's UnityEngine.SceneManagement: the game has one scene, which Engine builds.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// Builds the scene anew at the end of the frame.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.reload = true;
    }
}
