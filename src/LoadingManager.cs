/*
 * Static helpers over SceneManager that load a scene through the "loading" scene, load one
 * directly (optionally async), or unload one.
 */
using UnityEngine.SceneManagement;

public class LoadingManager
{
    /// <summary>
    /// A call with only a name binds to this overload, because C# prefers it over the one with
    /// default parameters. ManagerDataLoader later reads the stored name.
    /// </summary>
    public static void LoadScene(string name) // Загрузка сцена - Грузиться сцена Loading
    {
        theGame.Startup.LoadLevelAfterAuth = name;
        SceneManager.LoadScene("loading");
    }

    public static void LoadScene(string name, LoadSceneMode sceneMode = LoadSceneMode.Single, bool async = false)
    {
        if (async)
        {
            SceneManager.LoadSceneAsync(name, sceneMode);
        }
        else
        {
            SceneManager.LoadScene(name, sceneMode);
        }
    }
    public static void UnloadScene(string name)
    {
        SceneManager.UnloadSceneAsync(name);
    }
}
