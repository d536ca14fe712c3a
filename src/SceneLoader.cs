/*
 * Persistent singleton that loads scenes by build index through BeamNetwork. It pauses the network
 * message queue, opens the loading page, waits delay seconds and calls BeamNetwork.LoadLevel. The
 * loading page is closed from the sceneLoaded event. Awake turns off automatic scene syncing, so
 * each client loads scenes through its own calls here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using BeamNetworking;

public class SceneLoader : MonoBehaviour
{
    public static SceneLoader instance;
    public LoadingPage loadingPage;

    public float delay = 0.5f;

    public virtual void LoadScene(int index, string status = "", bool forceReload = false)
    {
        // Loading the active scene is skipped unless forceReload is set. Example: with scene 0
        // active, LoadScene(1) proceeds and LoadScene(0) does nothing.
        if (SceneManager.GetActiveScene().buildIndex != index || forceReload)
        {
            // Both flags are set before the delay, so the network pause covers the wait as well as
            // the load.
            BeamNetwork.IsMessageQueueRunning = false;
            BeamNetwork.loadingLevelAndPausedNetwork = true;

            loadingPage.Open(status);
            StartCoroutine(WaitAndLoadScene(index));
        }
    }

    protected virtual IEnumerator WaitAndLoadScene(int index)
    {
        yield return new WaitForSeconds(delay);
        BeamNetwork.LoadLevel(index);
    }

    protected virtual void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        // Kept across loads so its sceneLoaded handler can close the loading page once the new
        // scene arrives.
        DontDestroyOnLoad(gameObject);

        BeamNetwork.AutomaticallySyncScene = false;
    }

    public virtual void OnEnable()
    {
        // Subscribed here and removed in OnDisable, so re-enabling does not add duplicate
        // handlers.
        SceneManager.activeSceneChanged += ActiveSceneChanged;
        SceneManager.sceneLoaded += SceneLoaded;
        SceneManager.sceneUnloaded += SceneUnloaded;
    }

    public virtual void OnDisable()
    {
        SceneManager.activeSceneChanged -= ActiveSceneChanged;
        SceneManager.sceneLoaded -= SceneLoaded;
        SceneManager.sceneUnloaded -= SceneUnloaded;
    }

    protected virtual void ActiveSceneChanged(Scene current, Scene next)
    {
    }

    protected virtual void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Runs for every loaded scene, including additive loads.
        loadingPage.Close();
    }

    protected virtual void SceneUnloaded(Scene scene)
    {
    }
}
