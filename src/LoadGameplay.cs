/*
 * Loads the scene named in the inspector on top of the current scene as soon as this object wakes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadGameplay : MonoBehaviour
{
    [SerializeField]
    private string sceneName;

    private void Awake()
    {
        SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
    }
}
