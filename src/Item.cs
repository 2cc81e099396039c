/*
 * Loads the stealable item table once from the GameData/Items-1 resource and serves lookups and
 * random spawns by map node type. Each row gives name, weight, price, spawn node types, spawn
 * chances, caught chance and category, and the node types and chances are paired by position into
 * Places. RandomItemsByPlace rolls each item listed for a node type to build one location's loot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Item
{
    public string Name;
    public float Weight;
    public long Price;
    public Dictionary<MapData.NodeType, (float, int)> Places;
    public int PickLockLevel;
    public float CaughtProba;
    public ItemCategory Category;
}

public static class Items
{
    private static List<Item> allItems;
    public static List<Item> AllItems => allItems;

    static Items()
    {
        allItems = new List<Item>();

        var lines = Resources.Load<TextAsset>("GameData/Items-1").text.Split(new[] { '\r', '\n' }).Skip(1).ToArray();
        foreach (var line in lines) {
            var values = line.Split(',');
            if (values[0] != "")
            {
                Item item = new Item
                {
                    Name = values[0],
                    Weight = Utilty.ParseFloat(values[1]),
                    Price = Utilty.ParseLong(values[2]),
                    CaughtProba = Utilty.ParseFloat(values[5]),
                    Category = (ItemCategory)Enum.Parse(typeof(ItemCategory), values[6]),
                };
                // One lock level per power of ten above 100: price 500 gives 0, and 50000 gives
                // floor(4.69) - 2 = 2.
                item.PickLockLevel = Math.Max((int)Math.Log10(item.Price) - 2, 0);

                MapData.NodeType[] nodeTypes = values[3].Split(' ').SkipWhile(s => s == "").Select(p => {
                    MapData.NodeType nodeType;
                    // A name that fails to parse yields the enum's default value.
                    Enum.TryParse(p, out nodeType);
                    return nodeType;
                }).ToArray();
                (float, int)[] probasAndNums = values[4].Split(' ').SkipWhile(s => s == "").Select(s => {
                    var substrings = s.Split('*');
                    if (substrings.Length == 1)
                        return (Utilty.ParseFloat(substrings[0]), 1);
                    else
                        return (Utilty.ParseFloat(substrings[0]), Utilty.ParseInt(substrings[1]));
                }).ToArray();

                item.Places = new Dictionary<MapData.NodeType, (float, int)>();
                // The i-th node type gets the i-th chance entry; a repeated node type keeps the
                // last one.
                for (var i = 0; i < nodeTypes.Length; i++)
                    item.Places[nodeTypes[i]] = probasAndNums[i];
                allItems.Add(item);
            }
        }
    }

    public static Item GetItemByName(string Name) {
        return allItems.FirstOrDefault(i => i.Name == Name);
    }

    public static List<Item> RandomItemsByPlace(MapData.NodeType nodeType)
    {
        var items = new List<Item>();
        foreach(var item in allItems.Where(i => i.Places.ContainsKey(nodeType)))
        {
            var proba_num = item.Places[nodeType];
            var proba = proba_num.Item1;
            var num = proba_num.Item2;
            // Each success adds the same Item again, so the result can hold duplicates.
            for (var i = 0; i < num; i++)
                if (UnityEngine.Random.value < proba)
                    items.Add(item);
        }
        return items;
    }
}
