/*
 * Loads the next scene in the background: Main once the game has been played before, otherwise
 * Start. Activation waits until a one-second pause and a one-second image fade have both finished.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SplashManager : MonoBehaviour
{
    // Start is called before the first frame update
    IEnumerator Start()
    {
        var asyncOperation = SceneManager.LoadSceneAsync(Achievements.Instance.NotFirstPlay ? "Main" : "Start");
        asyncOperation.allowSceneActivation = false;

        yield return new WaitForSeconds(1);

        var image = transform.GetComponentInChildren<Image>();
        yield return image.DOFade(0, 1f).WaitForCompletion();

        asyncOperation.allowSceneActivation = true;
    }
}
