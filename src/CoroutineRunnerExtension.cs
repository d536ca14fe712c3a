/*
 * Lets any IEnumerator be started as a coroutine without a caller MonoBehaviour, by lazily
 * creating one hidden runner object and reusing it through a static field.
 */
using UnityEngine;
using System.Collections;

public static class CoroutineRunnerExtension
{
    public static Coroutine RunCoroutine(this IEnumerator ienum)
    {
        // Use a seperate monobehavior that exists only for running coroutines
        if (coroutineRunner == null)
        {
            coroutineRunner = new GameObject("[CoroutineRunner]").AddComponent<CoroutineRunner>();
            // These flags keep the runner out of the hierarchy, the inspector, and saved scenes
            // and builds.
            coroutineRunner.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontSaveInBuild;
            coroutineRunner.gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontSaveInBuild;
        }
        return coroutineRunner.StartCoroutine(ienum);
    }
    public class CoroutineRunner : MonoBehaviour { }
    private static CoroutineRunner coroutineRunner;
}
