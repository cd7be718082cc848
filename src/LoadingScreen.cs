/*
 * Survives the scene change, additively loads the scene that follows the active one in build
 * order, then unloads the active scene and fires a completion event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class LoadingScreen : MonoBehaviour
{
    [SerializeField] private float _destroyDelay = 1;

    [SerializeField] private UnityEvent _onLoadComplete;

    private IEnumerator Start()
    {
        DontDestroyOnLoad(gameObject);

        yield return null;

        int sceneId = SceneManager.GetActiveScene().buildIndex + 1;

        AsyncOperation load = SceneManager.LoadSceneAsync(sceneId, LoadSceneMode.Additive);

        // This wait keeps the screen up for at least one second, even when the load finishes
        // sooner.
        yield return new WaitForSeconds(1);

        while (!load.isDone)
            yield return null;

        SceneManager.UnloadSceneAsync(SceneManager.GetActiveScene().buildIndex);

        _onLoadComplete.Invoke();

        Destroy(gameObject, _destroyDelay);
    }
}
