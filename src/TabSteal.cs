/*
 * Refreshes the steal tab from the shared game data: skill level and experience, bag capacity,
 * equipment count, three item panels and three map buttons. The usable-item, equipment and
 * property panels each clear old clones of a template row, add new rows, and set their height to
 * the base recorded in Awake plus one row per entry. Unlocked maps load the Steal scene with a
 * 1-based map index, while locked maps offer a purchase. Each data-changing action calls
 * UpdateView again, rebuilding the whole tab.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TabSteal : Tab
{
    public Button ButtonMap1;
    public Button ButtonMap2;
    public Button ButtonMap3;
    public Text StealExp;
    public Text BagCapacity;
    public Text EquipmentCount;

    public RectTransform EquipmentPanel;
    public RectTransform PropertyPanel;

    float PropertyPanelHeight;
    float EquipmentPanelHeight;

    public RectTransform CanUseItemPanel;

    float CanUseItemPanelHeight;

    private void Awake()
    {
        // Base heights are read once, before any rows exist, so each refresh sizes panels from the
        // base instead of compounding.
        EquipmentPanelHeight = EquipmentPanel.sizeDelta.y;
        CanUseItemPanelHeight = CanUseItemPanel.sizeDelta.y;
        PropertyPanelHeight = PropertyPanel.sizeDelta.y;
    }

    public override void UpdateView()
    {
        var gameData = GameData.Instance;

        StealExp.text = string.Format("Lv{0}({1}/{2})", gameData.SkillLevel, gameData.SkillExp, gameData.SkillLevelExp);
        BagCapacity.text = string.Format("{0}kg", gameData.BagWeightCapacity);
        EquipmentCount.text = string.Format("({0}/{1})", gameData.Equipments.Count, gameData.EquipmentCapacity);

        UpdateCanUseItemPanel();
        UpdateEquipmentPanel();
        UpdatePropertyPanel();

        Button[] buttons = new[] { ButtonMap1, ButtonMap2, ButtonMap3 };

        foreach (var button in buttons)
        {
            // UpdateView runs repeatedly, so old handlers are cleared to stop them stacking. The
            // click sound removed here is added back below.
            button.onClick.RemoveAllListeners();
        }

        for (int i = 0; i < gameData.Maps.Length; i++)
        {
            // The Disabled overlay shows only for locked maps.
            buttons[i].transform.Find("Disabled").gameObject.SetActive(!gameData.Maps[i]);

            if (gameData.Maps[i])
            {
                // Scene selection uses i+1 (map 0 becomes index 1), while the unlock path uses the
                // 0-based i for Maps and MapPrices.
                int temp = i + 1;
                buttons[i].onClick.AddListener(() =>
                {
                    StealManager.SelectMapIndex = temp;
                    SceneManager.LoadScene("Steal");
                });
            }
            else
            {
                int temp = i;
                buttons[i].onClick.AddListener(() =>
                {
                    ConfirmDialog.Create()
                    .SetContent("解锁该地图需花费" + Utilty.MoneyText(gameData.MapPrices[temp]) + "元")
                    .SetConfirmText("解锁")
                    .SetConfirmAction(() =>
                    {
                        // With too little money, an alert shows and false is returned without
                        // charging: a price of 500 against 300 money fails.
                        if (gameData.Money < gameData.MapPrices[temp])
                        {
                            AlertDialog.Create(false).Show("钱不够");
                            return false;
                        }

                        // Pays, unlocks, then refreshes so this button gets the enter-map handler.
                        gameData.Money -= gameData.MapPrices[temp];
                        gameData.Maps[temp] = true;
                        UpdateView();
                        return true;
                    });
                });
            }
        }

        // Each active button, including freshly cloned rows and the map buttons cleared above,
        // ends up with exactly one click-sound listener.
        foreach (var button in transform.GetComponentsInChildren<Button>())
        {
            button.onClick.RemoveListener(Audio.PlayButtonClickSound);
            button.onClick.AddListener(Audio.PlayButtonClickSound);
        }
    }

    private void UpdatePropertyPanel()
    {
        var gameData = GameData.Instance;
        var content = PropertyPanel.Find("Items");
        var template = content.GetChild(0);

        // Child 0 is the hidden template and stays. Destroy is deferred, so the loop still sees
        // all the old children.
        for (int i = 1; i < content.childCount; i++)
        {
            Destroy(content.GetChild(i).gameObject);
        }

        var height = ((RectTransform)template).sizeDelta.y;
        var count = 0;

        // This row appears only while punishment waivers remain.
        if (gameData.AvoidPunishmentTimes > 0)
        {
            var item = Instantiate(template, content);
            item.gameObject.SetActive(true);
            item.GetComponent<Text>().text = string.Format("还可免除{0}次捡起失败惩罚", GameData.Instance.AvoidPunishmentTimes);

            count++;
        }

        foreach (var fp in GameData.Instance.FailProbas)
        {
            var item = Instantiate(template, content);
            item.gameObject.SetActive(true);

            var n = fp.Key;

            // Some keys get a suffix for display, and the rest show as they are.
            if (fp.Key == "数码")
            {
                n = n + "产品";
            }
            else if (fp.Key == "办公")
            {
                n = n + "物品";
            }
            else if (fp.Key == "医疗")
            {
                n = n + "器械";
            }
            else if (fp.Key == "军工")
            {
                n = n + "产品";
            }

            // Values act as multipliers shown as a percentage cut: 0.75 gives RoundToInt(25) =
            // 25%. The escape key describes time, and every other key describes pickup failure
            // chance.
            if (fp.Key == "逃跑")
            {
                n = n + string.Format("：减少逃跑时间{0}%", Mathf.RoundToInt((1f - fp.Value) * 100));
            }
            else
            {
                n = n + string.Format("：减少捡起失败概率{0}%", Mathf.RoundToInt((1f - fp.Value) * 100));
            }

            item.GetComponent<Text>().text = n;

            count++;
        }

        // Height is the base plus one template height per row, so two rows of 30 add 60.
        PropertyPanel.sizeDelta = new Vector2(PropertyPanel.sizeDelta.x, PropertyPanelHeight + height * count);
    }

    private void UpdateEquipmentPanel()
    {
        var gameData = GameData.Instance;
        var content = EquipmentPanel.Find("Items");
        var template = content.GetChild(0);
        var height = ((RectTransform)template).sizeDelta.y;

        for (int i = 1; i < content.childCount; i++)
        {
            Destroy(content.GetChild(i).gameObject);
        }

        // Counting by name makes duplicates share one row with a ×count label.
        var dic = new Dictionary<string, int>();

        foreach (var i in gameData.Equipments)
        {
            if (!dic.ContainsKey(i))
            {
                dic[i] = 0;
            }

            dic[i]++;
        }

        foreach (var i in dic)
        {
            // Looked up per row, so that row's buttons act on its own item.
            var item = BuyItems.GetItemByName(i.Key);
            var g = Instantiate(template, content);
            g.gameObject.SetActive(true);
            g.Find("Name").GetComponent<Text>().text = i.Key + " ×" + i.Value;
            g.Find("ButtonDetails").GetComponent<Button>().onClick.AddListener(delegate
            {
                AlertDialog.Create(false).Show(item.Name, item.Function + (item.IsConsumable ? "[一次性消耗]" : ""));
            });

            g.Find("ButtonDrop").GetComponent<Button>().onClick.AddListener(delegate
            {
                // Drops one piece by name, then rebuilds the whole tab so the counts and header
                // refresh.
                gameData.DropEquipment(item.Name);
                UpdateView();
            });
        }

        EquipmentPanel.Find("Nothing").gameObject.SetActive(gameData.Equipments.Count == 0);
        // Height grows per distinct name, not per piece: [A, A, B] adds two rows.
        EquipmentPanel.sizeDelta = new Vector2(EquipmentPanel.sizeDelta.x, EquipmentPanelHeight + height * dic.Count);
    }

    private void UpdateCanUseItemPanel()
    {
        var gameData = GameData.Instance;
        var content = CanUseItemPanel.Find("Items");
        var template = content.GetChild(0);
        var height = ((RectTransform)template).sizeDelta.y;

        for (int i = 1; i < content.childCount; i++)
        {
            Destroy(content.GetChild(i).gameObject);
        }

        // Same name counting as the equipment panel: one row per distinct usable item.
        var dic = new Dictionary<string, int>();

        foreach (var i in gameData.CanUseItems)
        {
            if (!dic.ContainsKey(i))
            {
                dic[i] = 0;
            }

            dic[i]++;
        }

        foreach (var i in dic)
        {
            var item = BuyItems.GetItemByName(i.Key);
            var g = Instantiate(template, content);
            g.gameObject.SetActive(true);
            g.Find("Name").GetComponent<Text>().text = i.Key + " ×" + i.Value;
            g.Find("ButtonDetails").GetComponent<Button>().onClick.AddListener(delegate
            {
                AlertDialog.Create(false).Show(item.Name, item.Function + (item.IsConsumable ? "[一次性消耗]" : ""));
            });

            g.Find("ButtonUse").GetComponent<Button>().onClick.AddListener(delegate
            {
                // A false return is reported as full equipment slots, and nothing is refreshed.
                if (gameData.EquipItem(item.Name))
                {
                    UpdateView();
                }
                else
                {
                    AlertDialog.Create(false).Show("已达到装备槽上限！");
                }
            });
        }

        // The Nothing placeholder shows only when the list is empty.
        CanUseItemPanel.Find("Nothing").gameObject.SetActive(gameData.CanUseItems.Count == 0);
        CanUseItemPanel.sizeDelta = new Vector2(CanUseItemPanel.sizeDelta.x, CanUseItemPanelHeight + height * dic.Count);
    }
}
