/*
 * Lists the owned houses in MyHouses as rows cloned from a template, shows total capacity, and
 * lets each house be sold through a confirm dialog. Selling changes GameData and then calls
 * UpdateView, which rebuilds the rows and resizes the panel from the height recorded in Awake.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class TabLive_House : Tab
{
    public Button ButtonBuyHouse;
    public RectTransform ContentPanel;
    public GameObject BuyHouseDialogPrefab;
    /// <summary>
    /// This is the panel height before any rows are added. Each rebuild adds row heights to it
    /// rather than to the current size.
    /// </summary>
    float ContentPanelHeight;

    void Awake()
    {
        ContentPanelHeight = ContentPanel.sizeDelta.y;
        ButtonBuyHouse.onClick.AddListener(() =>
        {
            Instantiate(BuyHouseDialogPrefab, FindObjectOfType<Canvas>().transform);
        });
    }

    public override void UpdateView()
    {
        var data = GameData.Instance;
        ContentPanel.Find("Title").GetComponent<Text>().text = $"住宅({data.MyHouses.Count}/10)";
        ContentPanel.Find("Capacity").GetComponent<Text>().text = $"总共可住{data.GetPeopleCapacity()}人";
        var panel = ContentPanel.Find("Items");
        var item = panel.GetChild(0);
        // Row 0 is the template. Deferred Destroy leaves childCount unchanged while this loop
        // runs.
        for (int i = 1; i < panel.childCount; ++i) Destroy(panel.GetChild(i).gameObject);

        foreach (var houseName in data.MyHouses)
        {
            var house = Houses.GetHouseByName(houseName);

            var itemData = Instantiate(item, panel);
            itemData.gameObject.SetActive(true);
            itemData.Find("Name").GetComponent<Text>().text = houseName;
            itemData.Find("Capacity").GetComponent<Text>().text = $"可住{house.Capacity}人";
            
            itemData.Find("ButtonSell").GetComponent<Button>().onClick.AddListener(()=>
            {
                // A sale returns half of house.Price, so a house bought for 500000 sells for
                // 250000.
                var sellPrice = house.Price / 2;
                ConfirmDialog.Create()
                    .SetTitle("卖掉" + houseName)
                    .SetContent("是否确定以" + Utilty.MoneyText(sellPrice) + "元的价格卖掉此住宅?")
                    .SetConfirmAction(()=>
                    {
                        // Nothing changes until the dialog is confirmed; then the name leaves
                        // MyHouses and the money is credited.
                        data.MyHouses.Remove(houseName);
                        data.Money += sellPrice;
                        UpdateView();
                        return true;
                    });
            });
        }
        // The height grows by one template row per house, so 2 houses with 60-high rows add 120.
        ContentPanel.sizeDelta = new Vector2(ContentPanel.sizeDelta.x, ContentPanelHeight) + new Vector2(0,
            data.MyHouses.Count * ((item as RectTransform).sizeDelta.y));
        foreach (var button in transform.GetComponentsInChildren<Button>())
        {
            button.onClick.RemoveListener(Audio.PlayButtonClickSound);
            button.onClick.AddListener(Audio.PlayButtonClickSound);
        }
    }
    

    void Update()
    {
    }
}
