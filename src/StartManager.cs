/*
 * Runs the intro scene. It preloads Main with activation held, wires the buttons and hides all
 * children, then fades in three texts and scales in two choice buttons. Choosing work opens an
 * odd-jobs panel, and closing that panel fades in two more texts and allows continuing. A click on
 * this object then lets Main activate. Returning players also see a skip button that activates
 * Main at once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class StartManager : MonoBehaviour, IPointerClickHandler
{
    private void Awake()
    {
        Game.Create();
    }

    public GameObject Prefab_DoOddJobs;

    bool CanContinue;
    AsyncOperation asyncOperation;

    IEnumerator Start()
    {
        CanContinue = false;

        asyncOperation = SceneManager.LoadSceneAsync("Main");
        // Held back so the scene loads during the intro and switches only when skip or a continue
        // click sets this to true.
        asyncOperation.allowSceneActivation = false;

        // Passing true includes inactive buttons, so the hidden ones also get exactly one sound
        // listener.
        foreach (var button in transform.GetComponentsInChildren<Button>(true))
        {
            button.onClick.RemoveListener(Audio.PlayButtonClickSound);
            button.onClick.AddListener(Audio.PlayButtonClickSound);
        }

        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }

        transform.Find("Skip").GetComponent<Button>().onClick.AddListener(() =>
        {
            asyncOperation.allowSceneActivation = true;
        });

        transform.Find("ButtonBusiness").GetComponent<Button>().onClick.AddListener(() =>
        {
            AlertDialog.Create(false).Show("做生意你又不会做！");
        });

        transform.Find("ButtonWork").GetComponent<Button>().onClick.AddListener(() =>
        {
            var doOddJobGO = Instantiate(Prefab_DoOddJobs, this.transform);
            // Zeroing offsetMax puts the panel's upper-right corner on its anchor.
            doOddJobGO.GetComponent<RectTransform>().offsetMax = Vector2.zero;

            var doOddJobsComponent = doOddJobGO.GetComponent<DoOddJobs>();

            doOddJobsComponent.FirstTry = true;

            // Closing the panel starts the second part of the intro.
            doOddJobsComponent.SetCloseAction(() =>
            {
                StartCoroutine(ContinueToSteal());
            });
        });

        // Skip visibility is read before the flag is set, so a first play hides it and later
        // launches show it.
        transform.Find("Skip").gameObject.SetActive(Achievements.Instance.NotFirstPlay);
        Achievements.Instance.NotFirstPlay = true;

        //先显示文本1
        foreach (var n in new[] { "Text1", "Text2", "Text3" })
        {
            var textcomp = transform.Find(n).GetComponent<Text>();
            textcomp.gameObject.SetActive(true);

            var oldc = textcomp.color;
            textcomp.color = new Color(oldc.r, oldc.g, oldc.b, 0);
            // Each text starts transparent, and the next one waits for the previous one-second
            // fade to finish.
            yield return textcomp.DOFade(1, 1).WaitForCompletion();
        }

        transform.Find("ButtonBusiness").gameObject.SetActive(true);
        transform.Find("ButtonWork").gameObject.SetActive(true);

        transform.Find("ButtonBusiness").localScale = Vector3.zero;
        transform.Find("ButtonWork").localScale = Vector3.zero;
        // Both buttons scale together over the same 0.5s, so waiting on the second tween covers
        // both.
        transform.Find("ButtonBusiness").DOScale(Vector3.one, 0.5f);
        yield return transform.Find("ButtonWork").DOScale(Vector3.one, 0.5f).WaitForCompletion();
    }

    IEnumerator ContinueToSteal()
    {
        //展现文本2
        foreach (var n in new[] { "Text4", "Text5" })
        {
            var textcomp = transform.Find(n).GetComponent<Text>();
            textcomp.gameObject.SetActive(true);

            var oldc = textcomp.color;
            textcomp.color = new Color(oldc.r, oldc.g, oldc.b, 0);
            yield return textcomp.DOFade(1, 1f).WaitForCompletion();
        }

        transform.Find("Text6").gameObject.SetActive(true);
        // Clicks advance only from here on; earlier clicks do nothing.
        CanContinue = true;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (CanContinue)
        {
            asyncOperation.allowSceneActivation = true;
        }
    }
}
