/*
 * Calls the game's rule classes directly, with no scene: map growth and linking, the shipped maps,
 * number and time texts, skill and prison bookkeeping, and bag weight.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Xunit;

/// <summary>The rules that the jobs rest on, called as the scripts call them.</summary>
public class RulesTests : Play
{
    [Fact]
    public void MapDataGrowsLinksBothEndsRemovesAndRoundTripsAsJson()
    {
        // The link set on (0,0)-(1,0) reads back from both ends, while (0,0)-(0,1) stays unlinked.
        var map = new MapData();
        map.AddNode(1, 0).NodeType = MapData.NodeType.便利店;
        map.SetLink(0, 0, 1, 0, true);
        Assert.True(map.IsLinked(1, 0, 0, 0));
        Assert.False(map.IsLinked(0, 0, 0, 1));

        // Adding x = -2 shifts every node right by 2, so x from -2 to 1 becomes 0 to 3. That gives
        // width 4, moves the start from (0,0) to (2,0) and the shop to (3,0), and adding onto the
        // taken cell (3,0) throws.
        map.AddNode(-2, 0);
        Assert.Equal((4, 1), (map.Width, map.Height));
        Assert.NotNull(map.Nodes[0, 0]);
        Assert.Equal((2, 0), map.StartPos);
        Assert.True(map.IsLinked(2, 0, 3, 0));
        Assert.Throws<Exception>(() => map.AddNode(3, 0));

        var copy = JsonConvert.DeserializeObject<MapData>(JsonConvert.SerializeObject(map));
        Assert.Equal(MapData.NodeType.便利店, copy.Nodes[3, 0].NodeType);
        Assert.True(copy.IsLinked(3, 0, 2, 0));

        // Removing the start cell keeps its node, while removing the shop clears the cell and its
        // link.
        map.Remove(2, 0);
        Assert.NotNull(map.Nodes[2, 0]);
        map.Remove(3, 0);
        Assert.Null(map.Nodes[3, 0]);
        Assert.False(map.IsLinked(2, 0, 3, 0));
    }

    [Fact]
    public void EveryMapIsReachableFromItsStartAndFillsItsShops()
    {
        // A breadth-first walk from StartPos over linked neighbours must reach every non-null
        // node. Each node type that is not common must be a place for at least one item.
        foreach (var name in new[] { "Map1", "Map2", "Map3" })
        {
            var map = JsonConvert.DeserializeObject<MapData>(UnityEngine.Resources.Load<UnityEngine.TextAsset>("Maps/" + name).text);
            var seen = new[] { map.StartPos }.ToHashSet();
            for (var queue = seen.ToList(); queue.Count > 0; queue.RemoveAt(0))
                foreach (var (dx, dy) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
                {
                    var (x, y) = (queue[0].Item1 + dx, queue[0].Item2 + dy);
                    if (map.IsLinked(queue[0].Item1, queue[0].Item2, x, y) && seen.Add((x, y)))
                        queue.Add((x, y));
                }
            Assert.Equal(map.Nodes.Cast<MapData.MapNodeData>().Count(n => n != null), seen.Count);
            Assert.All(map.Nodes.Cast<MapData.MapNodeData>().Where(n => n != null && !n.NodeType.IsCommonNode()),
                n => Assert.Contains(Items.AllItems, i => i.Places.ContainsKey(n.NodeType)));
        }
    }

    [Fact]
    public void NumberAndTimeTexts()
    {
        // 99,999 keeps commas. 12,345,678 shows 1234万, dropping the 5,678 below a 万. 234,560,000
        // shows 2亿 plus 3456万, and a whole 2亿 shows no 万 part.
        Assert.Equal(new[] { "99,999", "1234万", "2亿3456万", "2亿" },
            new[] { 99_999L, 12_345_678, 234_560_000, 200_000_000 }.Select(n => n.MoneyText()));
        Assert.Equal(new[] { "1年2个月", "1年", "0个月" }, new[] { 14L, 12, 0 }.Select(n => n.TimeText()));
    }

    [Fact]
    public void SkillLevelsAndPrisonTime()
    {
        var data = new GameData();
        data.Init();
        // 350 experience gives level 2, with 50 left over.
        data.AddSkillExp(350);
        Assert.Equal((2, 50), (data.SkillLevel, data.SkillExp));

        // Sentences of 5 and 20 months make 25: two whole years with 1 month over. The age goes
        // from 20 to 22, and two terms are counted.
        data.GotoPrison(5);
        data.GotoPrison(20);
        Assert.Equal((22L, 1L, 2L, 2), (data.Age, data.PrisonMonths, data.JailYears, data.GotoJailCount));
        Assert.False(data.StayAtJailForever);
    }

    [Fact]
    public void BagWeighsItemsButNotCash()
    {
        // Cash entries weigh nothing. The 保险柜 alone fills the capacity of 60, so bread no longer
        // fits, yet 100元 still does. The values 85,000 + 100 and the safe's 50,000 sum to 135,100,
        // and RemoveMoneyItem takes out the 85,100 in cash, leaving the safe.
        var bag = new Bag(60);
        bag.Add("85000元");
        Assert.True(bag.CanAdd("保险柜"));
        bag.Add("保险柜");
        Assert.False(bag.CanAdd("面包"));
        Assert.True(bag.CanAdd("100元"));
        bag.Add("100元");
        Assert.Equal((3, 60f, 135_100L), (bag.ItemCount, bag.Weight, bag.TotalValue));
        Assert.Equal(85_100, bag.RemoveMoneyItem());
        Assert.Equal(1, bag.ItemCount);
    }
}
