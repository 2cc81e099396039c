/*
 * Loads the house table once from the GameData/Houses-1 resource, skipping the header and blank
 * lines, and reads each comma-separated row as name, price and resident capacity.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class House
{
    public string Name;
    public int Price;
    public int Capacity;
}

public static class Houses
{
    private static List<House> allItems;
    public static List<House> AllItems => allItems;

    static Houses()
    {
        allItems = new List<House>();

        var lines = Resources.Load<TextAsset>("GameData/Houses-1").text.Split(new[] { '\r', '\n' }).Skip(1).ToArray();
        foreach (var line in lines)
        {
            var values = line.Split(',');
            if (values[0] != "")
            {
                House item = new House
                {
                    Name = values[0],
                    Price = Utilty.ParseInt(values[1]),
                    Capacity = Utilty.ParseInt(values[2]),
                };
                allItems.Add(item);
            }
        }
    }

    public static House GetHouseByName(string houseName)
    {
        // Linear search in which the first match wins; an unknown name gives null.
        return allItems.FirstOrDefault(h => h.Name == houseName);
    }
}
