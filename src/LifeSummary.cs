/*
 * Shows the end-of-life story built from GameData counters and types it out letter by letter.
 * Start is a coroutine: it hides the replay button, assembles the text from thresholds on item
 * value, jail, relationships and final money, and waits for the typing tween to finish. It then
 * asks for a user name or uploads the game records, and shows the replay button. A click anywhere
 * on the panel speeds up the running tween.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Linq;

public class LifeSummary : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Holds the typing tween only while it runs, so OnPointerClick can tell whether there is
    /// anything to speed up.
    /// </summary>
    Tween tween;

    IEnumerator Start()
    {
        // The replay button stays hidden until the text has finished typing and the records step
        // has started.
        transform.Find("ButtonReplay").gameObject.SetActive(false);
        var text = transform.Find("Text").GetComponent<Text>();
        text.gameObject.SetActive(true);
        text.text = "";
        var data = GameData.Instance;
        string content = $"20岁的你刚步入社会，没有一技之长，受到捡钱的启发，你选择通过捡钱来谋生。\n\n";
        content += $"在你的职业生涯中，你总共捡到了{data.StealItemCount}个物品，总价值为{Utilty.MoneyText(data.StealItemValue)}元，";
        // Item value bands: below 100,000 the run counts as poor, below 1,000,000 as average,
        // below 100,000,000 as good, and above that it names planes or military items found.
        if (data.StealItemValue < 10_0000)
        {
            // Within the poor band, 80 or more items picks the line about many items of little
            // worth.
            content += data.StealItemCount >= 80 ? $"虽然捡的东西挺多，但基本上都不怎么值钱" : $"基本上没捡到什么值钱的东西";
            content += "。总的来说，这一生混得挺惨的。";
        }
        else
        {
            content += $"通过售卖你捡来的东西，你总共获得了{Utilty.MoneyText(data.SellItemMoney)}元，个人资产最高达到了{Utilty.MoneyText(data.HighMoney)}元，";
            if (data.StealItemValue < 1_0000_00)
                content += "总的来说，捡钱技术只能算是一般。";
            else if (data.StealItemValue < 1_00_0000_00)
                content += "总的来说，捡钱技术还算不错。";
            else
            {
                // Each stolen item name is looked up again in Items to read its category; the two
                // flags pick one of three sentences, or none when neither category was found.
                bool hasPlane = data.StolenItems.Any(i => Items.GetItemByName(i).Category == ItemCategory.飞机);
                bool hasMilitary = data.StolenItems.Any(i => Items.GetItemByName(i).Category == ItemCategory.军工);
                if (hasPlane && !hasMilitary)
                    content += "你甚至还捡到过飞机，";
                else if (!hasPlane && hasMilitary)
                    content += "你甚至还捡到过军火，";
                else if (hasPlane && hasMilitary)
                    content += "你甚至还捡到过飞机和军火，";
                content += "在江湖上，被称为捡怪，只有别人想不到的，没有你捡不到的。";
            }
        }
        content += "\n\n";
        if (data.GotoJailCount == 0)
            content += "然而由于你有很强的安全意识，并没有人发现你捡钱有什么奇怪的地方。";
        else
            content += $"但你在捡东西的时候，总有人认为你在偷东西，你总共被警察抓获{data.GotoJailCount}次" + (data.JailYears > 0 ? $"，被判有期徒刑累计达{Utilty.TimeText(data.JailYears * 12)}。" : "。");
        content += "\n\n";
        if (data.GotGirls.Count > 0)
        {
            content += $"在感情生活方面，你追到了{data.GotGirls.Count}个女仔，她们为你生下了{data.ChildrenHighCount}个孩子";
            if (data.GirlRunawayCount > 0 && data.ChildrenDiedCount == 0)
                content += $"，但由于你付不起生活费，你的女仔跑了{data.GirlRunawayCount}次。";
            else if (data.GirlRunawayCount == 0 && data.ChildrenDiedCount > 0)
                content += $"，但由于你付不起生活费，你的{data.ChildrenDiedCount}个孩子饿死了。";
            else if (data.GirlRunawayCount > 0 && data.ChildrenDiedCount > 0)
                content += $"，但由于你付不起生活费，你的女仔跑了{data.GirlRunawayCount}次，你的{data.ChildrenDiedCount}个孩子饿死了。";
            else
                content += "。";
        }
        else
        {
            content += "在感情生活方面，你一个女仔都没有追上，到死都还是个老处男。";
        }
        content += "\n\n";
        // A life sentence is checked before death in jail, and both come before the retirement
        // endings, which are banded by money at 100,000 and 10,000,000.
        if (data.StayAtJailForever)
            content += $"你在{data.StartStayAtJailAge}岁时因犯盗窃罪被判入狱，最后在监狱里过完余生，在弥留之际时，你很后悔当初的选择，如果有来生，你希望做一个正直的人。";
        else if (data.DiedInJail)
            content += $"你在{data.StartStayAtJailAge}岁时因犯盗窃罪被判入狱，最后病死在监狱里，在弥留之际时，你很后悔当初的选择，如果有来生，你希望做一个正直的人。";
        else if (data.Money < 100000)
            content += $"在{data.Age}岁时你决定退休好好过日子，但忙忙碌碌一辈子，也没攒下什么钱，只能靠救济艰难度日，晚景凄惨。";
        else if (data.Money < 10000000)
            content += $"在{data.Age}岁时你决定退休好好过日子，虽然没捡到什么特别值钱的东西，但好在攒下了一些钱，晚年生活也算是平静安稳。";
        else
            content += $"在{data.Age}岁时你决定退休好好过日子，这辈子你把捡钱这门学问研究到了极致，搞了不少钱，过上了幸福安康的晚年生活";
        // Typing time is 0.07 seconds per character, so a text of 200 characters takes 14 seconds
        // at normal speed.
        tween = text.DOText(content, content.Length * 0.07f, true, ScrambleMode.None, null);
        yield return tween.WaitForCompletion();
        tween = null;
        // With no user name the name dialog is opened and no upload is made here; otherwise the
        // records are uploaded right away.
        if (Achievements.Instance.UserName == null)
            InputUsernameDialog.Create();
        else
            FindObjectOfType<Game>().UploadGameRecords();

        transform.Find("ButtonReplay").gameObject.SetActive(true);
        transform.Find("ButtonReplay").GetComponent<Button>().onClick.AddListener(() =>
        {
            // Replay is called on the Game object before the Start scene is loaded.
            FindObjectOfType<Game>().Replay();
            SceneManager.LoadScene("Start");
            Audio.PlayButtonClickSound();
        });
    }

    public static void Create()
    {
        // The prefab is placed under the first Canvas that FindObjectOfType returns.
        Instantiate(Resources.Load<GameObject>("Prefabs/LifeSummary"), FindObjectOfType<Canvas>().transform);
    }

    void Update()
    {
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (tween != null)
            tween.timeScale = 10;
    }
}
