/*
 * Builds the family tab from GameData.Instance, with one row per entry in MyGirls and one per
 * entry in MyChildren, each cloned from the first child of an "Items" container that acts as a
 * template. UpdateView rebuilds both lists. A make-baby attempt changes the data and then calls
 * UpdateView again, so rows, counts and panel heights follow it. Awake must run first, because the
 * panel heights it records are the base for the per-row growth.
 */
using UnityEngine.UI;
using UnityEngine;

public class TabLive_Family : Tab
{
    public Button FindGril;
    public RectTransform GirlPanel;
    public RectTransform ChildrenPanel;
    public GameObject LookForGirlDialogPrefab;
    /// <summary>
    /// These are base heights taken in Awake, before rows exist. Each rebuild starts from them, so
    /// repeated calls don't keep stretching the panels.
    /// </summary>
    float GirlPanelHeight;
    float ChildrenPanelHeight;
    void Awake()
    {
        FindGril.onClick.AddListener(() =>
        {
            Instantiate(LookForGirlDialogPrefab, FindObjectOfType<Canvas>().transform);
        });
        GirlPanelHeight = GirlPanel.sizeDelta.y;
        ChildrenPanelHeight = ChildrenPanel.sizeDelta.y;
    }

    public override void UpdateView()
    {
        UpdateGirlPanel();
        UpdateChildrenPanel();


        // Removing and then adding keeps exactly one click-sound listener on each button, however
        // often UpdateView runs.
        foreach(var button in transform.GetComponentsInChildren<Button>())
        {
            button.onClick.RemoveListener(Audio.PlayButtonClickSound);
            button.onClick.AddListener(Audio.PlayButtonClickSound);
        }
    }

    private void UpdateGirlPanel()
    {
        var data = GameData.Instance;
        GirlPanel.Find("Title").GetComponent<Text>().text = $"我的女仔({data.MyGirls.Count})";
        var panel = GirlPanel.Find("Items");
        var item = panel.GetChild(0);
        // Child 0 stays as the template. Destroy is deferred to the end of the frame, so
        // childCount doesn't shrink during this loop and every old row is removed.
        for (int i = 1; i < panel.childCount; ++i) Destroy(panel.GetChild(i).gameObject);

        foreach (var girlName in data.MyGirls)
        {
            var girl = Girls.GetGirlByName(girlName);

            var itemData = Instantiate(item, panel);
            itemData.gameObject.SetActive(true);

            itemData.Find("Name").GetComponent<Text>().text = girlName;
            itemData.Find("Image").GetComponent<Image>().sprite = girl.Image;
            itemData.Find("Price").GetComponent<Text>().text = Utilty.MoneyText(girl.YearExpense) + "元";
            var status = data.GetGirlStatus(girlName);
            // Only an idle girl shows the button. After an attempt her status becomes
            // MakeBabySucceed or MakeBabyFail, which swaps the button for the matching marker.
            itemData.Find("ButtonMakeBaby").gameObject.SetActive(status == GirlStatus.Idle);
            itemData.Find("MakeBabyFail").gameObject.SetActive(status == GirlStatus.MakeBabyFail);
            itemData.Find("MakeBabySucceed").gameObject.SetActive(status == GirlStatus.MakeBabySucceed);

            itemData.Find("ButtonMakeBaby").GetComponent<Button>().onClick.AddListener(() =>
            {
                // The first check compares girls plus children against the housing capacity. The
                // second blocks the attempt when health is below 60.
                if (data.MyGirls.Count + data.MyChildren.Count >= data.GetPeopleCapacity())
                {
                    AlertDialog.Create().Show("无法生孩子", "人数已达到住宅容纳上限，请购买新的住宅！");
                }
                else if (data.Health < 60)
                {
                    AlertDialog.Create().Show("无法生孩子", "健康值低于60，无法生孩子！");
                }
                else
                {
                    // Random.value lies in [0,1], so the success chance equals MakeBabyProba. With
                    // 0.3, a roll of 0.25 succeeds and 0.4 fails.
                    var success = Random.value < girl.MakeBabyProba;
                    data.SetGirlStatus(girlName, success ? GirlStatus.MakeBabySucceed : GirlStatus.MakeBabyFail);
                    AlertDialog.Create().Show("生孩子" + (success ? "成功" : "失败"));
                    // Each attempt costs 3 health either way. At 61 health, one attempt leaves 58,
                    // which blocks the next one.
                    data.Health -= 3;
                    UpdateView();
                }
            });
        }

        // The height is the base plus one template height per girl. With a base of 100, rows of 80
        // and 3 girls, the panel becomes 340.
        GirlPanel.sizeDelta = new Vector2(GirlPanel.sizeDelta.x, GirlPanelHeight) + new Vector2(0,
            data.MyGirls.Count * ((item as RectTransform).sizeDelta.y));
    }

    private void UpdateChildrenPanel()
    {
        var data = GameData.Instance;
        ChildrenPanel.Find("Title").GetComponent<Text>().text = $"我的孩子({data.MyChildren.Count})";
        var panel = ChildrenPanel.Find("Items");
        var item = panel.GetChild(0);
        for (int i = 1; i < panel.childCount; ++i) Destroy(panel.GetChild(i).gameObject);

        foreach (var child in data.MyChildren)
        {
            var itemData = Instantiate(item, panel);
            itemData.gameObject.SetActive(true);

            itemData.Find("Name").GetComponent<Text>().text = child.Name;
            itemData.Find("Age").GetComponent<Text>().text = $"年龄：{child.Age}岁";
            itemData.Find("YearExpense").GetComponent<Text>().text = "年生活费：" + Utilty.MoneyText(child.YearExpense) + "元";
            // A child row shows one of three states: still growing, in jail while JailYears is
            // positive, or a toggle bound to WillSteal.
            if (!child.EnoughYearForSteal)
            {
                itemData.Find("Growing").gameObject.SetActive(true);
                itemData.Find("Toggle").gameObject.SetActive(false);
                itemData.Find("Jail").gameObject.SetActive(false);
            }
            else if (child.JailYears > 0)
            {
                itemData.Find("Growing").gameObject.SetActive(false);
                itemData.Find("Toggle").gameObject.SetActive(false);
                itemData.Find("Jail").gameObject.SetActive(true);
            }
            else
            {
                itemData.Find("Growing").gameObject.SetActive(false);
                itemData.Find("Toggle").gameObject.SetActive(true);
                itemData.Find("Jail").gameObject.SetActive(false);
                var toggle = itemData.Find("Toggle").GetComponent<Toggle>();
                // isOn is set before the listener is attached, so this assignment doesn't pass
                // through it. Later toggles write WillSteal without a rebuild.
                toggle.isOn = child.WillSteal;
                toggle.onValueChanged.AddListener(value =>
                {
                    child.WillSteal = value;
                });
            }
        }

        ChildrenPanel.sizeDelta = new Vector2(ChildrenPanel.sizeDelta.x, ChildrenPanelHeight) + new Vector2(0,
            data.MyChildren.Count * ((item as RectTransform).sizeDelta.y));
    }

    void Update()
    {
    }
    
}
