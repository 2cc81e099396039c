/*
 * Shows what happens after a theft and applies the penalty. Show types out one of two texts, sets
 * the fine, prison months and health loss, and then reveals the accept button and, when an ad can
 * be shown, the ad button. Accepting applies Pulishment at once, unless it would drop health to
 * zero or keep the player jailed to age 70; then a dialog first offers an ad. Watching an ad
 * reloads Main and skips the punishment. The fields are only meaningful after Show finishes,
 * because Pulishment reads them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class GotoJail : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Non-null only while a text is typing out, so OnPointerClick can speed it up.
    /// </summary>
    private Tween tween;
    private long Fine;
    private long PrisonMonths;
    private int HeathDrop;

    private void Start()
    {

        // 注册按钮事件
        transform.Find("Button").GetComponent<Button>().onClick.AddListener(() =>
        {
            GameData gameData = GameData.Instance;
            Game game = FindObjectOfType<Game>();
            
            // Health equal to the drop also counts, since Pulishment treats zero health as death.
            if (gameData.Health <= HeathDrop && game.CanShowAd())
            {
                ConfirmDialog.Create().SetTitle("健康值过低").SetContent("是否确定接受惩罚？一旦接受，你的健康值将低于0，你将会在监狱里死去！同时游戏结束").SetConfirmText("看广告").SetConfirmAction(() =>
                {
                    game.ShowAd(() =>
                    {

                        // The ad path reloads Main without touching money, health or prison time.
                        SceneManager.LoadScene("Main");
                    });

                    return true;

                }).SetCancelText("接受惩罚").SetCancelAction(Pulishment);
                    
                   
            }
            else if (gameData.Age+PrisonMonths/12 >= 70 && game.CanShowAd())
            {
                ConfirmDialog.Create().SetTitle("坐牢时间过长").SetContent("是否确定接受惩罚？一旦接受，你将会在监狱里度过余生！同时游戏结束").SetConfirmText("看广告").SetConfirmAction(() =>
                {
                    game.ShowAd(() =>
                    {

                        SceneManager.LoadScene("Main");
                    });

                    return true;

                }).SetCancelText("接受惩罚").SetCancelAction(Pulishment);
                   

            }
            else
            {
                // Reached when no ad can be shown or the penalty is survivable.
                Pulishment();
            }

        });
        transform.Find("ButtonAd").GetComponent<Button>().onClick.AddListener(() =>
        {
            FindObjectOfType<Game>().ShowAd(() =>
            {
                SceneManager.LoadScene("Main");
            });


        });


        // 注册按钮音效
        foreach (var b in transform.GetComponentsInChildren<Button>(true))
        {
            // Removing before adding keeps a second Start from registering the click sound twice.
            b.onClick.RemoveListener(Audio.PlayButtonClickSound);
            b.onClick.AddListener(Audio.PlayButtonClickSound);

        }
    }

    private void Pulishment()
    {
        GameData gameData = GameData.Instance;
        // The fine is clamped so money never goes negative.
        gameData.Money = System.Math.Max(gameData.Money - Fine, 0);
        gameData.GotoPrison(PrisonMonths);
        gameData.Health -= HeathDrop;
        // Age is read after GotoPrison, so the prison time counts toward the age-70 check.
        if (gameData.Health <= 0)
        {
            gameData.DiedInJail = true;
            // A fatal punishment ends the life here; at 70 or older the Age setter has already
            // opened the summary.
            if (gameData.Age < 70)
                LifeSummary.Create();
        }
        else if (gameData.Age < 70)
        {

            SceneManager.LoadScene("Main");
        }
    }


    public void SetData(long stealSuccessValue,long stealFailValue)
    {
        StartCoroutine(Show(stealSuccessValue,stealFailValue));
    }


    IEnumerator Show(long stealSuccessValue,long stealFailValue)
    {
     

        Transform btn = transform.Find("Button");
        btn.gameObject.SetActive(false);
        transform.Find("ButtonAd").gameObject.SetActive(false);

        // A failed steal counts for half. For example, 1200 stolen plus 600 failed gives 1500.
        long stealValue = stealSuccessValue + stealFailValue/2;


        // Below 1000 the fixed text is used and PrisonMonths is not assigned in this branch.
        if (stealValue<1000)
        {
            Text text = transform.Find("Text1").GetComponent<Text>();
            text.gameObject.SetActive(true);
            string content = text.text;
            text.text = "";
            tween = text.DOText(content, content.Length * 0.1f);
            yield return tween.WaitForCompletion();
            tween = null;
            Fine = 500;
            btn.GetComponentInChildren<Text>().text = "接受惩罚(健康值-5)";
            HeathDrop = 5;
            btn.gameObject.SetActive(true);
            transform.Find("ButtonAd").gameObject.SetActive(FindObjectOfType<Game>().CanShowAd());
        }
        else
        {
            Text text = transform.Find("Text2").GetComponent<Text>();
            text.gameObject.SetActive(true);
            string content = text.text;
            text.text = "";


            // This is one month per 1000 of weighted value, rounded down. For example, 1500 gives
            // 1 month.
            long months = stealValue/1000;

         

            // The placeholders $1 and $4 both receive the successful amount, and $3 receives the
            // prison time.
            content=content.Replace("$1", Utilty.MoneyText(stealSuccessValue)).Replace("$2", Utilty.MoneyText(stealFailValue)).Replace("$3",Utilty.TimeText(months)).Replace("$4", Utilty.MoneyText(stealSuccessValue));
            tween = text.DOText(content, content.Length * 0.1f);
            yield return tween.WaitForCompletion();
            tween = null;
            // The whole successful haul is taken as the fine.
            Fine = stealSuccessValue;

            PrisonMonths = (long)months;
            btn.gameObject.SetActive(true);
            transform.Find("ButtonAd").gameObject.SetActive(FindObjectOfType<Game>().CanShowAd());
            // The cast truncates before doubling. For example, a value of 25000 gives log10 4.39,
            // then 4, then a health drop of 8.
            HeathDrop = (int)Mathf.Log10(stealValue) * 2;
        }


        // 清空背包
        FindObjectOfType<StealManager>().ClearBag();


    }


    public void OnPointerClick(PointerEventData eventData)
    {
        if (tween !=null)
        {
            // A tap speeds the typing tenfold instead of skipping it.
            tween.timeScale = 10;
        }

    }

}
