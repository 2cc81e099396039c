/*
 * Drives the market tab in three sections over GameData.Instance: inventory, selling and buying.
 * UpdateView refreshes the header counts, rebuilds each section from its template row, restarts a
 * once-per-second poll that shows or hides the two ad rows, and attaches a sound to each button.
 * Every action (drop, sell, buy, ad reward) edits GameData and then calls UpdateView, so the list
 * indices captured by row callbacks always match the current Inventory.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;

public class TabMarket : Tab
{
    public RectTransform InventoryPanel;
    public RectTransform SellPanel;
    public RectTransform BuyPanel;
    public Text InventoryCapacity;
    public Text SellCount;
    public Text BuyCount;
    /// <summary>
    /// These are the base heights of the MarketNeed and Items sub-panels, read before rows are
    /// added. UpdateSellView adds row heights to them.
    /// </summary>
    float SellPanel1Height;
    float SellPanel2Height;

    Game game;

    void Awake()
    {
        SellPanel1Height = (SellPanel.Find("MarketNeed") as RectTransform).sizeDelta.y;
        SellPanel2Height = (SellPanel.Find("Items") as RectTransform).sizeDelta.y;

        // BuyPanel children 0 and 1 are fixed ad rows. The template for bought items sits at child
        // 2.
        BuyPanel.GetChild(0).Find("ButtonWatch").GetComponent<Button>().onClick.AddListener(()=>{
            game.ShowAd(()=>{
                GameData.Instance.AvoidPunishmentTimes += 10;
                AlertDialog.Create().Show("获得10次免除捡起失败惩罚的机会！");
            });
        });
        BuyPanel.GetChild(1).Find("ButtonWatch").GetComponent<Button>().onClick.AddListener(()=>{
            game.ShowAd(()=>{
                GameData.Instance.Money += GameData.Instance.GetMoneyByWatchAd;
                AlertDialog.Create().Show("获得金钱" + Utilty.MoneyText(GameData.Instance.GetMoneyByWatchAd) + "元");
            });
        });

        // game is assigned after the listeners are attached. That works because the listeners only
        // read it later, when clicked.
        game = FindObjectOfType<Game>();
    }

    /// <summary>
    /// Re-evaluates game.CanShowAd every second and shows or hides both ad rows, until the
    /// coroutines are stopped.
    /// </summary>
    IEnumerator CheckAd()
    {
        var wait = new WaitForSeconds(1);
        while(true){
            BuyPanel.GetChild(0).gameObject.SetActive(game.CanShowAd());
            BuyPanel.GetChild(1).gameObject.SetActive(game.CanShowAd());
            yield return wait;
        }
    }

    public override void UpdateView()
    {
        var data = GameData.Instance;
        InventoryCapacity.text = $"库存({data.Inventory.Count}/{data.InventoryCapacity})";
        // Counts inventory entries whose sell price is above zero. These are the entries that can
        // appear in the sell section.
        SellCount.text = $"售卖({data.Inventory.Select(i => i.Item1).Count(i => data.GetItemSellPrice(i) > 0)})";
        BuyCount.text = $"购买({data.CanBuyItems.Count})";
        UpdateInventoryView();
        UpdateSellView();
        UpdateBuyView();

        BuyPanel.GetChild(1).Find("Name").GetComponent<Text>().text = "看广告获得金钱" + Utilty.MoneyText(data.GetMoneyByWatchAd) + "元";

        // Stopping before starting leaves a single CheckAd loop running, even when UpdateView is
        // called many times.
        StopAllCoroutines();
        StartCoroutine(CheckAd());

        foreach(var button in InventoryPanel.GetComponentsInChildren<Button>())
        {
            button.onClick.RemoveListener(Audio.PlayDropSound);
            button.onClick.AddListener(Audio.PlayDropSound);
        }
        foreach(var button in SellPanel.GetComponentsInChildren<Button>())
        {
            button.onClick.RemoveListener(Audio.PlayMoneySound);
            button.onClick.AddListener(Audio.PlayMoneySound);
        }
        foreach(var button in BuyPanel.GetComponentsInChildren<Button>())
        {
            button.onClick.RemoveListener(Audio.PlayButtonClickSound);
            button.onClick.AddListener(Audio.PlayButtonClickSound);
        }
    }

    /// <summary>
    /// The poll only runs while the tab is enabled. UpdateView starts it again.
    /// </summary>
    void OnDisable(){
        StopAllCoroutines();
    }

    private void UpdateInventoryView()
    {
        var item = InventoryPanel.GetChild(0);
        for (int i = 1; i < InventoryPanel.childCount; ++i) Destroy(InventoryPanel.GetChild(i).gameObject);

        var data = GameData.Instance;
        for (int i = 0; i < data.Inventory.Count; ++i)
        {
            // Each Inventory entry is a tuple of item name and found probability.
            var (itemName, itemFoundProba) = data.Inventory[i];
            var itemData = Instantiate(item, InventoryPanel);
            itemData.gameObject.SetActive(true);
            itemData.Find("Name").GetComponent<Text>().text = itemName + "[" + Items.GetItemByName(itemName).Category.ToString() + "]";
            // The probability is truncated to a whole percent, so 0.456 shows as 45%.
            itemData.Find("FoundProba").GetComponent<Text>().text = $"{(int)(itemFoundProba*100)}%";

            // A copy of i is made for each row, so each closure removes its own entry. The rebuild
            // after a removal recreates rows with fresh indices.
            int index = i;
            itemData.Find("ButtonDrop").GetComponent<Button>().onClick.AddListener(() =>
            {
                data.Inventory.RemoveAt(index);
                UpdateView();
            });
        }

        // The "Nothing" placeholder shows only when the inventory is empty.
        InventoryPanel.parent.Find("Nothing").gameObject.SetActive(data.Inventory.Count == 0);
    }

    private void UpdateSellView()
    {
        var data = GameData.Instance;

        {
            var marketNeedPanel = SellPanel.Find("MarketNeed/Items");
            var marketNeedItem = marketNeedPanel.GetChild(0);
            for (int i = 1; i < marketNeedPanel.childCount; ++i)
                Destroy(marketNeedPanel.GetChild(i).gameObject);
            foreach (var marketNeed in data.MarketNeeds)
            {
                var itemData = Instantiate(marketNeedItem, marketNeedPanel);
                itemData.gameObject.SetActive(true);
                // Demand values map to four bands with cut-offs at 0.25, 0.5 and 0.75. For
                // example, 0.6 falls in the third band.
                itemData.GetComponent<Text>().text = marketNeed.Key.ToString() + ": " + ((marketNeed.Value < 0.25f) ? "几乎无人问津" : (marketNeed.Value < 0.5f) ? "部分人表示有兴趣" : (marketNeed.Value < 0.75f) ? "很多人前来咨询" : "供不应求");
            }
            SellPanel.Find("MarketNeed/Nothing").gameObject.SetActive(data.MarketNeeds.Count == 0);
            (SellPanel.Find("MarketNeed") as RectTransform).sizeDelta = new Vector2((SellPanel.Find("MarketNeed") as RectTransform).sizeDelta.x, SellPanel1Height)
                + new Vector2(0, (marketNeedItem as RectTransform).sizeDelta.y * data.MarketNeeds.Count);
        }

        {
            var SellItems = SellPanel.Find("Items/Items");
            var SellItemTemplate = SellItems.GetChild(0);
            var SellItemTempletHeight = (SellItemTemplate as RectTransform).sizeDelta.y;
            for (int i = 1; i < SellItems.childCount; ++i) Destroy(SellItems.GetChild(i).gameObject);
            // The placeholder and the panel height both count only entries with a positive sell
            // price. This matches the rows created by the loop below.
            SellPanel.Find("Items/Nothing").gameObject.SetActive(!data.Inventory.Any(kv => data.GetItemSellPrice(kv.Item1) > 0));
            (SellPanel.Find("Items") as RectTransform).sizeDelta = new Vector2((SellPanel.Find("Items") as RectTransform).sizeDelta.x, SellPanel2Height)
                + new Vector2(0, data.Inventory.Count(kv => data.GetItemSellPrice(kv.Item1) > 0) * SellItemTempletHeight);
            for (int i = 0; i < data.Inventory.Count; ++i)
            {
                var (itemName, itemFoundProba) = data.Inventory[i];

                var itemPrice = data.GetItemSellPrice(itemName);

                // Unsellable items (price 0) get no row, even though they stay in the inventory.
                if (itemPrice == 0)
                {
                    continue;
                }

                var item = Items.GetItemByName(itemName);

                var itemData = Instantiate(SellItemTemplate, SellItems);
                itemData.gameObject.SetActive(true);

                itemData.Find("Name").GetComponent<Text>().text = itemName + "[" + item.Category.ToString() + "]";
                itemData.Find("Price").GetComponent<Text>().text = Utilty.MoneyText(itemPrice) + "元";

                // index is the position in the full Inventory, not in the sell list, so RemoveAt
                // removes the correct entry even when earlier items were skipped.
                int index = i;
                itemData.Find("ButtonSell").GetComponent<Button>().onClick.AddListener(() =>
                {
                    GameData.Instance.Money += itemPrice;
                    // The sale is added both to Money and to the running total SellItemMoney.
                    GameData.Instance.SellItemMoney += itemPrice;
                    data.Inventory.RemoveAt(index);
                    UpdateView();
                });
            }
        }
    }

    private void UpdateBuyView()
    {
        var data = GameData.Instance;
        var Buy = BuyPanel;
        var BuyTemplate = Buy.GetChild(2);
        // Removal starts at 3 so the two ad rows and the template at child 2 survive.
        for (int i = 3; i < Buy.childCount; ++i) Destroy(Buy.GetChild(i).gameObject);
        // The "Nothing" placeholder shows only when no items are for sale and the first ad row is
        // hidden.
        BuyPanel.parent.Find("Nothing").gameObject.SetActive(data.CanBuyItems.Count == 0 && !Buy.GetChild(0).gameObject.activeSelf);
        foreach (var itemName in data.CanBuyItems)
        {
            var item = BuyItems.GetItemByName(itemName);

            var itemData = Instantiate(BuyTemplate, Buy);
            itemData.gameObject.SetActive(true);

            itemData.Find("Name").GetComponent<Text>().text = itemName;

            var itemPrice = data.BuyItemPrice(itemName);

            itemData.Find("Price").GetComponent<Text>().text = Utilty.MoneyText(itemPrice) + "元";

            itemData.Find("ButtonDetails").GetComponent<Button>().onClick.AddListener(() =>
            {
                AlertDialog.Create().Show(itemName, item.Function + (item.IsConsumable ? "[一次性消耗]" : ""));
            });
            
            itemData.Find("ButtonBuy").GetComponent<Button>().onClick.AddListener(() =>
            {
                // Purchase requires Money at least equal to the price. Deducting it and the
                // effects of the purchase are left to BuyItem.
                if (GameData.Instance.Money < itemPrice)
                {
                    AlertDialog.Create().Show("钱不够！");
                }
                else
                {
                    GameData.Instance.BuyItem(itemName);
                    UpdateView();
                }
            });
        }
    }
}
