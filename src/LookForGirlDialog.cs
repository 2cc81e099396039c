/*
 * Lists every girl not yet in MyGirls by cloning the first child of Content, showing her dating
 * progress with a date button. A date first checks house capacity, then asks for confirmation with
 * the exact new progress, takes the price and stores the new progress. Reaching full progress adds
 * her to the family and closes the dialog; otherwise the list is rebuilt with the new values.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class LookForGirlDialog : Dialog
{
    public RectTransform Content;

    void Start()
    {
        UpdateView();
    }

    void UpdateView()
    {
        Transform template = Content.GetChild(0);
        // The loop starts at 1 so the template at index 0 is kept; Destroy is deferred, so
        // childCount does not shrink during the loop.
        for (int i = 1; i < Content.childCount; i++)
        {
            Destroy(Content.GetChild(i).gameObject);
        }
        var data = GameData.Instance;
        foreach (var girl in Girls.AllItems.Where(g => !data.MyGirls.Contains(g.Name)))
        {
            var diaolog = Instantiate(template, Content);
            diaolog.gameObject.SetActive(true);
            // A girl not in DatingGirls starts at 0 progress.
            float progress = data.DatingGirls.ContainsKey(girl.Name) ? data.DatingGirls[girl.Name] : 0;
            // The next progress is drawn once, when the row is built, so the confirm text shows
            // the exact value that will be stored; 0.9 plus 0.15 is capped to 1.
            float progress2 = UnityEngine.Mathf.Min(progress + UnityEngine.Random.Range(0.01f, 0.2f), 1);
            diaolog.Find("Name").GetComponent<Text>().text = girl.Name + $"({(int)(progress * 100)}%)";
            diaolog.Find("Brief").GetComponent<Text>().text = girl.Brief;
            diaolog.Find("Image").GetComponent<Image>().sprite = girl.Image;
            // Price and name are copied into locals so the button and confirm closures use this
            // row's values.
            int datePrice = girl.DatePrice;
            string girlName = girl.Name;
            diaolog.Find("ButtonDate").GetComponent<Button>().onClick.AddListener(() =>
            {
                // Girls and children together count against house capacity, so a date is refused
                // once a new member could not be housed.
                if (data.MyGirls.Count + data.MyChildren.Count >= data.GetPeopleCapacity())
                    AlertDialog.Create().Show("无法约会", "人数已达到住宅容纳上限，请购买新的住宅！");
                else
                {
                    ConfirmDialog.Create().SetTitle("约会")
                        .SetContent($"是否愿意花费{Utilty.MoneyText(datePrice)}元与她约会(约会进度从{(int)(progress * 100)}%提高到{(int)(progress2 * 100)}%)")
                        .SetConfirmAction(() =>
                        {
                            if (data.Money < datePrice)
                                AlertDialog.Create().Show($"钱不够！");
                            else
                            {
                                data.Money -= datePrice;
                                data.DatingGirls[girlName] = progress2;
                                // The check uses 0.99999 rather than 1 so a float that lands just
                                // below 1 still counts as success.
                                if (progress2 >= 0.99999f)
                                {
                                    AlertDialog.Create().Show($"追求成功！");
                                    data.GetGirl(girlName);
                                    Close();
                                    FindObjectOfType<TabLive_Family>().UpdateView();
                                }
                                UpdateView();
                            }
                            // Returning true lets the confirm dialog proceed in both the
                            // short-of-money case and the paid case.
                            return true;
                        });
                }
            });
        }

        foreach (var button in Content.GetComponentsInChildren<Button>())
        {
            button.onClick.RemoveListener(Audio.PlayButtonClickSound);
            button.onClick.AddListener(Audio.PlayButtonClickSound);
        }
    }

    void Update()
    {
    }
}
