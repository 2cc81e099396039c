/*
 * Builds one purchase row per entry in Houses.AllItems by cloning the first child of Content,
 * which acts as the template. Each row's buy button checks the player's money first and then the
 * house limit before it calls GameData.BuyHouse. After a purchase it refreshes the TabLive_House
 * view and closes the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyHouseDialog : Dialog
{
    public Transform Content;
    void Start()
    {
        UpdateView();
    }

    void UpdateView()
    {
        Transform template = Content.GetChild(0);
        var data = GameData.Instance;
        foreach (var house in Houses.AllItems)
        {
            // Each clone is set active, so the template itself can stay inactive; rows are
            // appended after it under Content.
            var diaolog = Instantiate(template, Content);
            diaolog.gameObject.SetActive(true);
            diaolog.Find("Name").GetComponent<Text>().text = house.Name;
            diaolog.Find("Capacity").GetComponent<Text>().text = $"可住{house.Capacity}人";
            diaolog.Find("Price").GetComponent<Text>().text = "价格:" + Utilty.MoneyText(house.Price) + "元";
            diaolog.Find("ButtonBuy").GetComponent<Button>().onClick.AddListener(() =>
            {
                // Money is checked before the 10-house cap, so a player who is short of money and
                // also at the cap sees only the money alert.
                if (data.Money < house.Price)
                    AlertDialog.Create().Show("钱不够");
                else if (data.MyHouses.Count >= 10)
                    AlertDialog.Create().Show("已达到购买上限");
                else
                {
                    data.BuyHouse(house.Name);
                    AlertDialog.Create().Show("购买成功");
                    // The house tab is refreshed before Close so it already lists the new house
                    // when this dialog disappears.
                    FindObjectOfType<TabLive_House>().UpdateView();
                    Close();
                }
            });
        }

        // Removing the click sound before adding it means each button plays it once, even if the
        // same button is registered again.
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
