using System.Collections.Generic;
using System.Linq;

/// <summary>
/// What has been picked up during one trip to the map. Cash entries are named "N元" (e.g.
/// "85000元") and weigh nothing; other names are rows of the Items table.
/// </summary>
public class Bag
{
    public Dictionary<string, int> BagItems = new Dictionary<string, int>();
    public int WeightCapacity;

    public Bag(int weightCapacity)
    {
        WeightCapacity = weightCapacity;
    }

    /// <summary>
    /// Every entry counts, cash included.
    /// </summary>
    public int ItemCount => BagItems.Values.Sum();

    public float Weight => BagItems.Sum(kv => WeightOf(kv.Key) * kv.Value);

    public long TotalValue => BagItems.Sum(kv => (CashAmount(kv.Key) >= 0 ? CashAmount(kv.Key) : Items.GetItemByName(kv.Key).Price) * kv.Value);

    public bool CanAdd(string name)
    {
        return Weight + WeightOf(name) <= WeightCapacity;
    }

    public void Add(string name)
    {
        int count;
        BagItems.TryGetValue(name, out count);
        BagItems[name] = count + 1;
    }

    /// <summary>
    /// Takes the cash entries out of the bag and returns their sum.
    /// </summary>
    public int RemoveMoneyItem()
    {
        long sum = 0;
        foreach (var name in BagItems.Keys.Where(n => CashAmount(n) >= 0).ToList())
        {
            sum += CashAmount(name) * BagItems[name];
            BagItems.Remove(name);
        }
        return (int)sum;
    }

    public void Clear()
    {
        BagItems.Clear();
    }

    private static float WeightOf(string name)
    {
        return CashAmount(name) >= 0 ? 0 : Items.GetItemByName(name).Weight;
    }

    /// <summary>
    /// The amount of a cash entry such as "85000元"; -1 for an item name.
    /// </summary>
    private static long CashAmount(string name)
    {
        long amount;
        if (name.EndsWith("元") && long.TryParse(name.Substring(0, name.Length - 1), out amount))
            return amount;
        return -1;
    }
}
