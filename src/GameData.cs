/*
 * Holds one player's whole save state and the rules that change it: money, age, stats, stolen
 * inventory, shop offers, market demand, equipment modifiers, relationships, children and houses.
 * GameData.Instance is the shared copy. Newtonsoft.Json saves the public fields and the private
 * fields marked JsonProperty, and Money is stored only through its private field. Init seeds a new
 * game and rolls the first shop and market. NextYear advances a year, rolls both again and raises
 * each stolen item's chance of being traced. Equipping and dropping rebuild FailProbas from
 * Equipments, and item lookups go through the static Items, BuyItems, Houses and Girls tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public class GameData
{
    [JsonProperty]
    private long age;
    /// <summary>
    /// Every assignment of 70 or more calls LifeSummary.Create, whether it comes from NextYear,
    /// GotoPrison or elsewhere; Init's value of 20 does not.
    /// </summary>
    public long Age
    {
        set
        {
            age = value;

            if (age >= 70)
                LifeSummary.Create();
        }
        get => age;
    }
    /// <summary>
    /// Leftover sentence months below a full year; GotoPrison folds whole years into Age and keeps
    /// only the remainder here.
    /// </summary>
    public long PrisonMonths = 0;
    [JsonProperty]
    private long money;

    /// <summary>
    /// Ignored by JSON so loading writes the money field directly and skips the HighMoney and
    /// achievement logic in the setter.
    /// </summary>
    [JsonIgnore]
    public long Money
    {
        get
        {
            return money;
        }
        set
        {
            money = value;
            // HighMoney only ever rises, so spending keeps the record of the peak balance.
            HighMoney = Math.Max(HighMoney, money);
            // Each threshold is checked on its own at every assignment, so one jump from 0 to
            // 150000000 reaches all four calls.
            if (money >= 100000)
                Achievements.Instance.MakeAchievement("第一桶金");
            if (money >= 1000000)
                Achievements.Instance.MakeAchievement("百万富翁");
            if (money >= 10000000)
                Achievements.Instance.MakeAchievement("千万富翁");
            if (money >= 100000000)
                Achievements.Instance.MakeAchievement("亿万富翁");
        }
    }
    public long HighMoney = 0;
    public int Strength;
    public int StrengthCapacity;
    public int Health;
    public int BagWeightCapacity;
    public int SkillLevel;
    public int SkillExp;
    public int EquipmentCapacity;
    public int InventoryCapacity;
    public int AvoidPunishmentTimes;
    public long GetMoneyByWatchAd;
    public int PlayFailGameCount = 0;
    public int StealItemCount = 0;
    public long StealItemValue = 0;
    public int GotoJailCount = 0;
    public long JailYears = 0;
    public long SellItemMoney = 0;
    public int GirlRunawayCount = 0;
    public int ChildrenHighCount = 0;
    public int ChildrenDiedCount = 0;
    public long StartStayAtJailAge = 0;
    public bool StayAtJailForever = false;
    public bool DiedInJail = false;

    public List<string> Equipments = new List<string>();
    /// <summary>
    /// One entry per stolen unit: the item name and its current chance of being traced, starting at
    /// half the item's CaughtProba and rising each NextYear up to 1.
    /// </summary>
    public List<(string, float)> Inventory = new List<(string, float)>();
    public List<string> CanUseItems = new List<string>();
    [JsonProperty]
    private Dictionary<string, GirlStatus> girlStatuses = new Dictionary<string, GirlStatus>();
    [JsonIgnore]
    public Bag Stealbag;
    public List<string> CanBuyItems = new List<string>();
    public Dictionary<ItemCategory, float> MarketNeeds = new Dictionary<ItemCategory, float>();
    /// <summary>
    /// Unlock flags for the three maps, indexed like MapPrices; UpdateMarketNeeds chooses its
    /// category pool from these flags.
    /// </summary>
    public bool[] Maps = new bool[3];
    public int[] MapPrices = new int[] { 0, 100000, 5000000 };
    /// <summary>
    /// Category name to the product of the failure multipliers of equipped tools; a category not in
    /// the map has no modifier.
    /// </summary>
    public Dictionary<string, float> FailProbas = new Dictionary<string, float>();
    public List<string> MyGirls = new List<string>();
    [JsonProperty]
    private int childIndex = 1;
    public List<Child> MyChildren = new List<Child>();
    public Dictionary<string, float> DatingGirls = new Dictionary<string, float>();
    public List<string> MyHouses = new List<string>();

    public HashSet<string> StolenItems = new HashSet<string>();
    public HashSet<string> GotGirls = new HashSet<string>();
    [JsonProperty]
    private Dictionary<string, long> NextPrices = new Dictionary<string, long>();

    [JsonIgnore]
    public static GameData Instance;

    /// <summary>
    /// Experience needed to leave the current level: 100 at level 0, 200 at level 1, and so on.
    /// </summary>
    [JsonIgnore]
    public int SkillLevelExp => 100 + SkillLevel * 100;

    /// <summary>
    /// Maps must be set before UpdateMarketNeeds runs, because it reads them to choose the category
    /// pool.
    /// </summary>
    public void Init()
    {
        Age = 20;
        Strength = 100;
        StrengthCapacity = 100;
        Health = 100;
        BagWeightCapacity = 999999;
        EquipmentCapacity = 4;
        InventoryCapacity = 15;

        Maps[0] = true;
        Maps[1] = false;
        Maps[2] = false;

        GenerateBuyItems();
        UpdateMarketNeeds();

        GetMoneyByWatchAd = 10000;
    }

    public void AddSkillExp(int exp)
    {
        SkillExp += exp;
        
        // Loops so one large grant can pass several levels: from level 0 with 0 exp, adding 350
        // spends 100 (level 1), then 200 (level 2), and leaves 50 of the 300 needed next.
        while (SkillExp >= SkillLevelExp)
        {
            SkillExp -= SkillLevelExp;
            SkillLevel += 1;
        }
    }

    /// <summary>
    /// Adds the sentence to the leftover months and turns whole years into age: with 5 months left
    /// over, a 20-month sentence gives 25, ages the player 2 years and leaves 1 month.
    /// </summary>
    public void GotoPrison(long months)
    {
        PrisonMonths += months;

        long years = PrisonMonths / 12;

        // Recorded before Age is increased, so it holds the age on entry.
        StartStayAtJailAge = Age;
        Age += years;
        PrisonMonths -= years * 12;
        GotoJailCount += 1;
        JailYears += years;

        // When Age reaches 70 here, its setter has already called LifeSummary.Create.
        if (Age >= 70)
            StayAtJailForever = true;
    }

    public void AddItemsIntoInventory(Bag bag)
    {
        // The money is taken out of the bag first, so the loop below sees only goods.
        int money = bag.RemoveMoneyItem();
        Money += money;
        StealItemValue += money;
        foreach (var kv in bag.BagItems)
        {
            var item = Items.GetItemByName(kv.Key);
            // One inventory entry per unit, so three of the same item give three entries, each
            // with its own trace chance.
            for (int i = 0; i < kv.Value; i++)
            {
                Inventory.Add((kv.Key, item.CaughtProba / 2));
                StealItemValue += item.Price;
                StealItemCount += 1;
            }
            StolenItems.Add(item.Name);

            if (item.Name == "法拉利" || item.Name == "兰博基尼")
                Achievements.Instance.MakeAchievement("捡到豪车");
            if (item.Category == ItemCategory.黄金)
                Achievements.Instance.MakeAchievement("捡到黄金");
            if (item.Category == ItemCategory.艺术品)
                Achievements.Instance.MakeAchievement("捡到艺术品");
            if (item.Name.EndsWith("导弹"))
                Achievements.Instance.MakeAchievement("捡到导弹");
            if (item.Category == ItemCategory.飞机)
                Achievements.Instance.MakeAchievement("捡到飞机");
        }
    }

    /// <summary>
    /// Selects entries whose trace chance has reached 1, the cap NextYear applies; the small
    /// tolerance also accepts values a hair below it.
    /// </summary>
    public List<string> GetTracedItems()
    {
        return Inventory.Where(kv => kv.Item2 >= 0.99999f).Select(kv => kv.Item1).ToList();
    }

    /// <summary>
    /// Keeps exactly the entries GetTracedItems leaves out, replacing the list with a new one.
    /// </summary>
    public void RemoveTracedItems()
    {
        Inventory = Inventory.Where(kv => kv.Item2 < 0.99999f).ToList();
    }

    public int GetPeopleCapacity()
    {
        // Each entry in MyHouses adds its house's capacity; with no houses the result is 0.
        return MyHouses.Sum(h => Houses.GetHouseByName(h).Capacity);
    }

    public void GetGirl(string girlName)
    {
        MyGirls.Add(girlName);
        GotGirls.Add(girlName);

        Achievements.Instance.MakeAchievement("结束单身");
        // Given when the number of girls held equals the number of girls in the table.
        if (MyGirls.Count == Girls.AllItems.Count)
            Achievements.Instance.MakeAchievement("左拥右抱");
    }

    public void NextYear()
    {
        Strength = StrengthCapacity;
        Age += 1;

        GenerateBuyItems();
        UpdateMarketNeeds();

        for (int i = 0; i < Inventory.Count; i++)
        {
            var (itemName, itemCaughtProba) = Inventory[i];

            Item item = Items.GetItemByName(itemName);
            // Adds a random amount below half the item's CaughtProba and caps at 1: an item with
            // CaughtProba 0.4 starts at 0.2 and gains under 0.2 a year, so it needs at least five
            // years to reach 1.
            Inventory[i] = (itemName, UnityEngine.Mathf.Min(1, UnityEngine.Random.Range(0, item.CaughtProba / 2) + itemCaughtProba));
        }

        // Reads the raw field, so the reward is 10000 plus a tenth of the balance: 50000 money
        // gives 15000.
        GetMoneyByWatchAd = 10000 + money / 10;
    }

    public void BuyItem(string itemName)
    {
        var buyItem = BuyItems.GetItemByName(itemName);
        // Charges the current price, which may come from NextPrices.
        Money -= BuyItemPrice(itemName);
        CanBuyItems.Remove(itemName);

        // Upgrades and consumables take effect at once; every other item goes to CanUseItems to be
        // equipped later.
        if (itemName == "1级背包")
            BagWeightCapacity += 100;
        else if (itemName == "2级背包")
            BagWeightCapacity += 500;
        else if (itemName == "3级背包")
            BagWeightCapacity += 2500;
        else if (itemName == "4级背包")
            BagWeightCapacity += 12500;
        else if (itemName == "5级背包")
            BagWeightCapacity += 62500;
        else if (itemName == "饮料")
            Strength = StrengthCapacity;
        else if (itemName == "肌肉强化剂")
            StrengthCapacity += 30;
        else if (itemName == "扩展装备槽")
            EquipmentCapacity++;
        else if (itemName == "扩充库存")
            InventoryCapacity += 10;
        else if (itemName == "药丸")
            Health = 100;
        else
            CanUseItems.Add(itemName);
        
        // Items with an increment get dearer after each purchase: price 1000 with increment 500
        // charges 1000 now and 1500 next time.
        if (buyItem.IncrementPrice > 0)
        {
            if (!NextPrices.ContainsKey(itemName))
                NextPrices[itemName] = (long)buyItem.Price;
            NextPrices[itemName] += buyItem.IncrementPrice;
        }
    }

    public long BuyItemPrice(string itemName)
    {
        var buyItem = BuyItems.GetItemByName(itemName);
        // Uses the table price until a purchase or a shop roll has stored an override.
        return NextPrices.ContainsKey(itemName) ? NextPrices[itemName] : buyItem.Price;
    }

    public void DropEquipment(string itemName)
    {
        // Remove deletes only the first matching entry, so duplicates are dropped one call at a
        // time.
        Equipments.Remove(itemName);
        CanUseItems.Add(itemName);
        UpdateFailProbas();
    }

    public bool EquipItem(string itemName)
    {
        // When all slots are full, both lists stay unchanged and false is returned.
        if (Equipments.Count >= EquipmentCapacity)
            return false;
        CanUseItems.Remove(itemName);
        Equipments.Add(itemName);
        UpdateFailProbas();
        return true;
    }

    private void UpdateFailProbas()
    {
        // Rebuilt from scratch so dropped items stop counting; each matching equipment multiplies
        // its category's factor, so two gloves give 0.7 × 0.7 = 0.49.
        FailProbas.Clear();
        Action<string, float> ApplyProba = (category, p) =>
        {
            if (!FailProbas.ContainsKey(category))
                FailProbas[category] = 1.0f;
            FailProbas[category] *= p;
        };
        foreach (var equip in Equipments)
        {
            // Equipment names not listed here add nothing.
            if (equip == "手套")
                ApplyProba("金钱", 0.7f);
            else if (equip == "跑鞋")
                ApplyProba("逃跑", 0.8f);
            else if (equip == "家具工具")
                ApplyProba("家具", 0.7f);
            else if (equip == "电器工具")
                ApplyProba("家电", 0.7f);
            else if (equip == "车锁工具")
                ApplyProba("非机动车", 0.7f);
            else if (equip == "数码工具")
                ApplyProba("数码", 0.7f);
            else if (equip == "办公工具")
                ApplyProba("办公", 0.7f);
            else if (equip == "工业品工具")
                ApplyProba("工业品", 0.7f);
            else if (equip == "黄金工具")
                ApplyProba("黄金", 0.7f);
            else if (equip == "医疗器械工具")
                ApplyProba("医疗", 0.7f);
            else if (equip == "珠宝工具")
                ApplyProba("奢侈品", 0.7f);
            else if (equip == "艺术品工具")
                ApplyProba("艺术品", 0.7f);
            else if (equip == "飞机工具")
                ApplyProba("飞机", 0.7f);
            else if (equip == "军工工具")
                ApplyProba("军工", 0.7f);
            else if (equip == "汽车信号复制器")
                ApplyProba("汽车", 0.7f);
            else if (equip == "保险柜工具")
                ApplyProba("保险柜", 0.7f);
        }
    }

    public int GetItemSellPrice(string itemName)
    {
        var item = Items.GetItemByName(itemName);
        // Categories without current demand sell for 0; otherwise the price is scaled by the
        // demand multiplier and truncated, so a 1000-price item at 0.45 sells for 450.
        if (MarketNeeds.ContainsKey(item.Category))
            return (int)(MarketNeeds[item.Category] * item.Price);
        else
            return 0;
    }

    public GirlStatus GetGirlStatus(string girlName)
    {
        if (girlStatuses.ContainsKey(girlName))
            return girlStatuses[girlName];
        // A girl never given a status counts as Idle.
        return GirlStatus.Idle;
    }

    public void SetGirlStatus(string girlName, GirlStatus status)
    {
        girlStatuses[girlName] = status;
    }

    public void AddNewChild(Girl mother)
    {
        // The child takes the mother's level and half her yearly expense.
        MyChildren.Add(new Child()
        {
            Name = $"孩子{childIndex++}",
            Age = 0,
            YearExpense = mother.YearExpense / 2,
            Level = mother.Level,
        });

        Achievements.Instance.MakeAchievement("后继有人");
        // Checked after adding, so the tenth child triggers it.
        if (MyChildren.Count >= 10)
            Achievements.Instance.MakeAchievement("儿孙满堂");
    }

    public void BuyHouse(string houseName)
    {
        var house = Houses.GetHouseByName(houseName);
        // Deducted through Money, so the setter's HighMoney and achievement checks run too.
        Money -= house.Price;
        MyHouses.Add(house.Name);

        Achievements.Instance.MakeAchievement("居者有屋");
        if (houseName == "北欧小岛")
            Achievements.Instance.MakeAchievement("豪门贵宅");
    }

    /// <summary>
    /// Rolls each shop item on its own against AppearProba. An offered item with a PricePercentage
    /// gets a price tied to wealth and age: 10% of 200000 money at age 25 gives max(20000, 6000) =
    /// 20000.
    /// </summary>
    private void GenerateBuyItems()
    {
        CanBuyItems.Clear();

        foreach (var item in BuyItems.AllItems)
            if (UnityEngine.Random.value < item.AppearProba)
            {
                CanBuyItems.Add(item.Name);
                if (item.PricePercentage > 0)
                    NextPrices[item.Name] = Math.Max((long)(Money * item.PricePercentage), 1000 * (Age - 19));
            }
    }

    /// <summary>
    /// Chooses how many categories are in demand and which ones, then gives each chosen category a
    /// multiplier between 0.1 and 1.0; all others sell for nothing until the next roll.
    /// </summary>
    private void UpdateMarketNeeds()
    {
        MarketNeeds.Clear();

        List<(ItemCategory, int)> categories = new List<(ItemCategory, int)>();
        // probas[n] is the chance that exactly n categories get demand; the map branches below
        // replace both the pool and these chances.
        float[] probas = new float[] { 0, 0.05f, 0.10f, 0.10f, 0.35f, 0.40f };

        // Later maps widen the pool and give the cheaper categories lower weights.
        if (!Maps[1])
        {
            categories.AddRange(new List<(ItemCategory, int)>
            {
                (ItemCategory.日用品, 10),
                (ItemCategory.食品, 10),
                (ItemCategory.图书, 10),
                (ItemCategory.服装, 10),
                (ItemCategory.蔬菜, 10),
                (ItemCategory.家电, 7),
                (ItemCategory.家具, 7),
                (ItemCategory.数码, 7),
                (ItemCategory.非机动车, 7),
            });
        }
        else if (!Maps[2])
        {
            categories.AddRange(new List<(ItemCategory, int)>
            {
                (ItemCategory.日用品, 2),
                (ItemCategory.食品, 2),
                (ItemCategory.图书, 2),
                (ItemCategory.服装, 2),
                (ItemCategory.蔬菜, 2),
                (ItemCategory.家电, 4),
                (ItemCategory.家具, 4),
                (ItemCategory.数码, 4),
                (ItemCategory.办公, 4),
                (ItemCategory.非机动车, 4),
                (ItemCategory.汽车, 6),
                (ItemCategory.工业品, 6),
                (ItemCategory.黄金, 6),
                (ItemCategory.医疗, 6),
                (ItemCategory.奢侈品, 6),
            });

            probas = new float[] { 0, 0, 0.05f, 0.15f, 0.2f, 0.3f, 0.3f };
        }
        else
        {
            categories.AddRange(new List<(ItemCategory, int)>
            {
                (ItemCategory.日用品, 1),
                (ItemCategory.食品, 1),
                (ItemCategory.图书, 1),
                (ItemCategory.服装, 1),
                (ItemCategory.蔬菜, 1),
                (ItemCategory.家电, 2),
                (ItemCategory.家具, 2),
                (ItemCategory.数码, 2),
                (ItemCategory.办公, 2),
                (ItemCategory.非机动车, 2),
                (ItemCategory.汽车, 4),
                (ItemCategory.工业品, 4),
                (ItemCategory.黄金, 4),
                (ItemCategory.医疗, 4),
                (ItemCategory.奢侈品, 4),
                (ItemCategory.飞机, 7),
                (ItemCategory.军工, 7),
                (ItemCategory.艺术品, 7),
            });

            probas = new float[] { 0, 0, 0, 0.10f, 0.15f, 0.2f, 0.25f, 0.3f };
        }

        // Working copy: each pick is removed from it, so the n categories are distinct.
        var copyCategories = new List<(ItemCategory, int)>(categories);
        var r = 1.0f;
        int n;
        // Stops at n with chance probas[n] divided by the mass still left, so the overall chance
        // of stopping at n is probas[n]: with the first table, n is 1 with chance 0.05 and 5 with
        // chance 0.40.
        for (n = 0; n < probas.Length; n++)
        {
            if (UnityEngine.Random.value < probas[n] / r)
                break;
            r -= probas[n];
        }
        
        for (var i = 0; i < n; i++)
        {
            var index = PickCategeory(copyCategories);
            MarketNeeds[copyCategories[index].Item1] = UnityEngine.Random.Range(0.1f, 1.0f);
            copyCategories.RemoveAt(index);
        }
    }

    /// <summary>
    /// Weighted pick by the same conditional method: with the first map's weights summing to 78,
    /// the first category is returned with chance 10/78.
    /// </summary>
    private static int PickCategeory(List<(ItemCategory, int)> probas)
    {
        var r = probas.Sum(kv => kv.Item2);
        var x = 1.0f;
        int i;
        for (i = 0; i < probas.Count; i++)
        {
            if (UnityEngine.Random.value < (float)probas[i].Item2 / r / x)
                break;
            x -= (float)probas[i].Item2 / r;
        }
        return i;
    }
}
