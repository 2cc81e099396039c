using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One row of the BuyItems-1 table: a shop item with its price rules and description.
/// </summary>
public class BuyItem
{
    public string Name;
    public int Price;
    public int IncrementPrice;
    public float PricePercentage;
    public float AppearProba;
    public bool IsConsumable;
    public string Function;
}

public static class BuyItems
{
    private static List<BuyItem> allItems;
    public static List<BuyItem> AllItems => allItems;

    /// <summary>
    /// Columns: Name,Price,IncrementPrice,PricePercentage,AppearProba,IsConsumable,Function; the
    /// header line and rows with an empty name are skipped.
    /// </summary>
    static BuyItems()
    {
        allItems = new List<BuyItem>();

        var lines = Resources.Load<TextAsset>("GameData/BuyItems-1").text.Split(new[] { '\r', '\n' }).Skip(1).ToArray();
        foreach (var line in lines)
        {
            var values = line.Split(',');
            if (values[0] != "")
            {
                allItems.Add(new BuyItem
                {
                    Name = values[0],
                    Price = Utilty.ParseInt(values[1]),
                    IncrementPrice = Utilty.ParseInt(values[2]),
                    PricePercentage = Utilty.ParseFloat(values[3]),
                    AppearProba = Utilty.ParseFloat(values[4]),
                    IsConsumable = values[5] == "1",
                    Function = values[6],
                });
            }
        }
    }

    public static BuyItem GetItemByName(string Name)
    {
        return allItems.FirstOrDefault(i => i.Name == Name);
    }
}
