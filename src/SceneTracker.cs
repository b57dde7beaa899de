using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// Remembers the scenes the player has left, so a back button can return to them.
/// </summary>
public static class SceneTracker
{
    private static readonly List<string> _lastScenes = new List<string>();

    public static void ChangeScene(string sceneName)
    {
        _lastScenes.Add(SceneManager.GetActiveScene().name);
        SceneManager.LoadScene(sceneName);
    }

    public static void LoadLastScene()
    {
        // Nothing recorded leaves the player where they are.
        if (_lastScenes.Count == 0)
        {
            return;
        }

        string lastScene = _lastScenes[_lastScenes.Count - 1];
        _lastScenes.RemoveAt(_lastScenes.Count - 1);
        SceneManager.LoadScene(lastScene);
    }
}
