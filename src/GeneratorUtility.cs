/*
 * Lets static code start a coroutine on the singleton instance, but only while the application is
 * playing.
 */
using Magic;
using System.Collections;
using UnityEngine;

public class GeneratorUtility : SingletonMagic<GeneratorUtility>
{
    public static void StartCoroutine(IEnumerator run, object runOn)
    {
        InstanceCheck();
        if (Application.isPlaying)
            _instance.StartCoroutine(run);
    }
}
