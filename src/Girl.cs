/*
 * Loads the girl table once, on first use of Girls, from the GameData/Girls-1 text resource: it
 * skips the header line, splits each row on commas into name, brief, date price, yearly expense,
 * baby chance and level, and loads a sprite named after the girl from Girls/.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Girl
{
    public string Name;
    public string Brief;
    public int DatePrice;
    public int YearExpense;
    public float MakeBabyProba;
    public Sprite Image;
    public int Level;
}

public static class Girls
{
    private static List<Girl> allItems;
    public static List<Girl> AllItems => allItems;

    static Girls()
    {
        allItems = new List<Girl>();

        // Splitting on both \r and \n leaves empty lines for CRLF text, and the check below skips
        // them.
        var lines = Resources.Load<TextAsset>("GameData/Girls-1").text.Split(new[] { '\r', '\n' }).Skip(1).ToArray();
        foreach (var line in lines)
        {
            var values = line.Split(',');
            if (values[0] != "")
            {
                Girl item = new Girl
                {
                    Name = values[0],
                    Brief = values[1],
                    DatePrice = Utilty.ParseInt(values[2]),
                    YearExpense = Utilty.ParseInt(values[3]),
                    MakeBabyProba = Utilty.ParseFloat(values[4]),
                    Level = Utilty.ParseInt(values[5]),
                    Image = Resources.Load<Sprite>("Girls/" + values[0]),
                };
                allItems.Add(item);
            }
        }
    }

    public static Girl GetGirlByName(string girlName)
    {
        // Returns null when no girl has that name.
        return AllItems.FirstOrDefault(g => g.Name == girlName);
    }
}
