using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class StealTests : Play
{
    private const string Sm = "Canvas/StealManager", Fail = Sm + "/StealFail(Clone)", Jail = Sm + "/GotoJail(Clone)";
    private const string Ask = "Canvas/ConfirmDialog(Clone)", Alert = "Canvas/AlertDialog(Clone)", MapButton = "Canvas/MainManager/TabSteal/ButtonMap";

    private static StealManager Manager => Engine.Find(Sm).GetComponent<StealManager>();

    private static MapData Map => (MapData)typeof(StealManager).GetField("mapData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Manager);

    /// Unlocks and enters the map with a fixed seed, so its crowds and items don't hang on what the new life drew.
    private static void Enter(int map, Action<GameData> setUp = null)
    {
        StartMain(d => { d.Maps[map - 1] = true; setUp?.Invoke(d); });
        UnityEngine.Random.InitState(13925);
        Click(MapButton + map);
    }

    private static void Go(int x, int y) =>
        Click(Sm + "/Map/MapContainer/ButtonNode(Clone)#" + Map.Nodes.Cast<MapData.MapNodeData>().Take(x * Map.Height + y + 1).Count(n => n != null));

    private static void Said(string text)
    {
        Assert.Contains(text, Look(Alert));
        Click(OK);
    }

    private static void Steal(string item, int seed)
    {
        UnityEngine.Random.InitState(seed);
        ClickText(item);
    }

    private static float ThiefX => ((RectTransform)Engine.Find(Fail + "/Game/GamePanel/Thief").transform).anchoredPosition.x;

    /// A new life has only the first map; a locked map asks its price, refuses when money is short, and once paid its button enters the Steal scene.
    [Fact]
    public void LockedMapUnlocksForItsPrice()
    {
        StartMain(d => d.Money = 50_000);
        Assert.Contains("未解锁", Look(MapButton + 2));
        Assert.Contains("未解锁", Look(MapButton + 3));
        Click(MapButton + 2);
        Assert.Contains("解锁该地图需花费10万元", Look(Ask));
        Click(Confirm);
        Said("钱不够");
        Data.Money = 150_000;
        Click(Confirm);
        Assert.Null(Engine.Find(Ask));
        Assert.Equal(50_000, Data.Money);
        Assert.DoesNotContain("[scene] Steal", Output.ToString());
        Click(MapButton + 2);
        Assert.Contains("[scene] Steal", Output.ToString());
        Assert.Equal(2, StealManager.SelectMapIndex);
    }

    /// A linked move costs 3 strength and moves the crowds, an unlinked one shows 无法到达, too little strength refuses, a dragged map springs back.
    [Fact]
    public void WalkingTheMap()
    {
        Enter(1, d => d.Strength = 3);
        Go(1, 1);
        Assert.Contains("无法到达", Look(Sm + "/NotReachable"));
        Assert.Contains("\"3/100\"", Look(Sm + "/Strength"));
        var before = Map.Nodes.Cast<MapData.MapNodeData>().Where(n => n != null).Select(n => n.PeopleCount).ToArray();
        Go(1, 0);
        Assert.EndsWith("[sound] Walk\n", Output.ToString());
        Assert.Contains("\"0/100\"", Look(Sm + "/Strength"));
        var after = Map.Nodes.Cast<MapData.MapNodeData>().Where(n => n != null).Select(n => n.PeopleCount).ToArray();
        Assert.NotEqual(before, after);
        Assert.Equal(before.Sum(), after.Sum());
        Assert.Contains($"\"{Map.Nodes[1, 0].PeopleCount}\"", Look(Sm + "/PeopleVolume"));
        Go(2, 0);
        Said("体力过少，无法移动！");
        Assert.Contains("\"0/100\"", Look(Sm + "/Strength"));

        var container = (RectTransform)Engine.Find(Sm + "/Map/MapContainer").transform;
        Wait(0.5f);
        Engine.Drag(Sm + "/Map", 1000, 0);
        Assert.True(container.anchoredPosition.x > Manager.GetMapCenterPos().x + 500);
        Wait(0.5f);
        Assert.True(container.anchoredPosition == Manager.GetMapCenterPos());
    }

    /// 隐身衣 picks always succeed and are used up; a safe turns into cash; each adds exp and costs health; the dialogs list it all and Main stores the haul.
    [Fact]
    public void PickingUpFillsTheBagAndMainStoresIt()
    {
        Enter(3, d => { d.Equipments.AddRange(new[] { "门锁工具", "隐身衣", "隐身衣", "隐身衣" }); d.SkillLevel = 2; d.Health = 100; d.Money = 0; });
        Go(0, 1);
        ClickText("保险柜*");
        Assert.Contains("捡起保险柜", Look(Sm + "/OptionsDialog(Clone)"));
        ClickText("使用隐身衣[消耗品](100%)");
        var cash = long.Parse(Regex.Match(Look(Alert), "撬开保险柜，发现里面有(\\d+)元").Groups[1].Value);
        Assert.Contains("\"Lv2(9/300)\"", Look(Sm + "/Skill"));
        ClickText("电视机*");
        ClickText("使用隐身衣");
        Assert.Contains("\"Lv2(14/300)\"", Look(Sm + "/Skill"));
        ClickText("500元*");
        ClickText("使用隐身衣");
        Assert.Contains("\"Lv2(18/300)\"", Look(Sm + "/Skill"));
        Assert.Contains("\"97/100\"", Look(Sm + "/Health"));
        Assert.Contains("\"背包(3)\"", Look(Sm + "/BagButton"));
        Assert.Equal(new[] { "门锁工具" }, Data.Equipments);

        Click(Sm + "/BagButton");
        var bag = Look(Sm + "/BagDetailsDialog(Clone)");
        Assert.All(new[] { $"\"{cash}元\"", "\"500元\"", "\"1电视机(20kg)\"" }, t => Assert.Contains(t, bag));
        Click(Sm + "/ShowEquipmentsDialogButton");
        Assert.Contains("\"门锁工具 ×1\"", Look(Sm + "/EquipmentsDialog(Clone)"));
        Click(Sm + "/ButtonBack");
        Assert.Equal(cash + 500, Data.Money);
        Assert.Equal("电视机", Data.Inventory.Single().Item1);
    }

    /// A house needs 门锁工具; too little skill, health, bag room or stock each refuse and nothing is taken.
    [Fact]
    public void PickingUpRefusals()
    {
        Enter(3, d => { d.SkillLevel = 1; d.Health = 1; d.BagWeightCapacity = 10; d.InventoryCapacity = 0; });
        Go(0, 1);
        ClickText("[门锁]");
        Said("需要装备：门锁工具");
        Data.Equipments.Add("门锁工具");
        Go(0, 0);
        Go(0, 1);
        ClickText("10000元(");
        Said("捡钱技术要达到Lv2,才能捡起该物品！");
        ClickText("500元(");
        Said("健康值过低！");
        Data.Health = 100;
        ClickText("电视机(");
        Said("背包容量不够！");
        ClickText("500元(");
        Said("库存已满！");
        Assert.Contains("\"背包(0)\"", Look(Sm + "/BagButton"));
        Assert.Equal(100, Data.Health);
    }

    /// A failed pick-up starts the escape game; a free pass ends it, and on every other play an ad gives 10 passes.
    [Fact]
    public void FailedPickUpOffersFreePassThenAd()
    {
        Enter(1, d => { d.AvoidPunishmentTimes = 1; d.PlayFailGameCount = 1; });
        Go(1, 0);
        Go(1, 1);
        Steal("牙膏(", 8);
        Assert.NotNull(Engine.Find(Fail));
        Wait(0.5f);
        Assert.Contains("是否免除失败惩罚（还有1次机会）?", Look(Ask));
        Click(Confirm);
        Assert.Null(Engine.Find(Fail));
        Assert.Equal(0, Data.AvoidPunishmentTimes);

        Steal("牙膏(", 8);
        Wait(0.5f);
        Assert.Contains("观看广告即可获得10次免除失败惩罚的机会", Look(Ask));
        Click(Confirm);
        Assert.Contains("[ad]", Output.ToString());
        Assert.Equal(10, Data.AvoidPunishmentTimes);
        Assert.Null(Engine.Find(Fail));
        Said("获得10次免除失败惩罚的机会！");
    }

    /// Buttons and swipes move the thief one lane, kept inside the three lanes; outlasting the countdown wins and returns to the map.
    [Fact]
    public void EscapeLanesAndWin()
    {
        Enter(1);
        Go(1, 0);
        Go(1, 1);
        Steal("牙膏(", 56);
        Wait(4.5f);
        Assert.Null(Engine.Find(Ask));
        Assert.Equal(1, Data.PlayFailGameCount);
        Assert.Equal(300, ThiefX);
        Click(Fail + "/ButtonRight");
        Click(Fail + "/ButtonRight");
        Assert.Equal(500, ThiefX);
        Click(Fail + "/ButtonLeft");
        Assert.Equal(300, ThiefX);
        Engine.Drag(Fail, 100, 0);
        Engine.Drag(Fail, 100, 0);
        Assert.Equal(500, ThiefX);
        Engine.Drag(Fail, -100, 0);
        Assert.Equal(300, ThiefX);

        Wait(4.5f);
        Assert.Contains("逃脱成功", Look(Fail + "/Win"));
        Wait(1);
        Assert.Null(Engine.Find(Fail));
        Assert.Null(Engine.Find(Jail));
        Assert.False((bool)typeof(StealManager).GetField("isPlayingFailGame", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Manager));
    }

    /// Losing the escape shows Lose then the sentence; a small theft types Text1 (a click speeds it up), fines 500, costs 5 health and returns to Main.
    [Fact]
    public void LosingTheEscapeFinesASmallTheft()
    {
        Enter(1, d => { d.Money = 1000; d.Health = 100; });
        Go(1, 0);
        Go(1, 1);
        Steal("牙膏(", 8);
        Wait(6.8f);
        Assert.Contains("被抓住了", Look(Fail + "/Lose"));
        Wait(1);
        Assert.Null(Engine.Find(Fail));
        Assert.Contains("Text1", Look(Jail));
        Assert.DoesNotContain("Button", Look(Jail));
        Click(Jail);
        Wait(0.7f);
        Assert.Contains("罚款500元了事", Look(Jail + "/Text1"));
        Assert.Contains("接受惩罚(健康值-5)", Look(Jail + "/Button"));
        Click(Jail + "/Button");
        Engine.Frame();
        Assert.Equal((500L, 95, 1), (Data.Money, Data.Health, Data.GotoJailCount));
        Assert.NotNull(Engine.Find("Canvas/MainManager"));
    }

    /// A bigger haul fills Text2 and sentences value/1000 months, a fine of the picked-up value and (int)log10(value)*2 health; warnings guard a life sentence and a fatal drop, and accepting a fatal drop ends the life in the summary.
    [Fact]
    public void BigTheftSentenceAndItsWarnings()
    {
        Enter(3, d => { d.Equipments.AddRange(new[] { "门锁工具", "隐身衣" }); d.SkillLevel = 2; d.Health = 100; d.Money = 1_000_000; d.Age = 66; });
        Go(0, 1);
        ClickText("保险柜*");
        ClickText("使用隐身衣");
        Assert.Contains("47700元", Look(Alert));
        Steal("电视机(", 2);
        Wait(7.8f);
        Click(Jail);
        Wait(0.8f);
        Assert.Contains("身上搜出赃物47,700元，没捡成的东西值4,000元。法院判你入狱4年1个月，并处罚款47,700元。", Look(Jail + "/Text2"));
        Click(Jail + "/Button");
        Assert.Contains("坐牢时间过长", Look(Ask));
        Click(Ask + "/ButtonCancel");
        Assert.Equal((952_300L, 91, 70L, 4L, true), (Data.Money, Data.Health, Data.Age, Data.JailYears, Data.StayAtJailForever));
        Assert.NotNull(Engine.Find(Sm));

        (Data.Health, Data.Age, Data.StayAtJailForever) = (6, 60, false);
        Manager.Jail();
        Click(Jail + "#2");
        Wait(0.8f);
        Assert.Contains("赃物0元，没捡成的东西值4,000元。法院判你入狱2个月", Look(Jail + "#2/Text2"));
        Click(Jail + "#2/Button");
        Assert.Contains("健康值过低", Look(Ask));
        Click(Ask + "/ButtonCancel");
        Click("Canvas/LifeSummary(Clone)#2");
        Wait(3);
        Assert.Contains("你在60岁时因犯盗窃罪被判入狱，最后病死在监狱里", Look("Canvas/LifeSummary(Clone)#2/Text"));
        Assert.Null(Engine.Find("Canvas/MainManager"));

        Manager.Jail();
        Click(Jail + "#3");
        Wait(0.8f);
        Click(Jail + "#3/Button");
        Click(Confirm);
        Assert.Contains("[ad]", Output.ToString());
        Assert.Equal((0, 60L), (Data.Health, Data.Age));
        Assert.NotNull(Engine.Find("Canvas/MainManager"));
    }

    /// The odds on the buttons are (1-caught)^m * (1-people*0.05*m): gloves make m 0.7 for cash, the safe tool makes it 0.49 for the safe.
    [Fact]
    public void OddsOnTheButtons()
    {
        Enter(3, d => Array.ForEach(new[] { "门锁工具", "手套", "保险柜工具" }, e => d.EquipItem(e)));
        Go(0, 1);
        Assert.Equal(new[] { "500元(86%)", "10000元(75%)", "保险柜(78%)", "电视机(80%)" }, Odds(1));
        Assert.Equal(new[] { "500元(70%)", "10000元(61%)", "保险柜(69%)", "电视机(59%)" }, Odds(6));
    }

    private static string[] Odds(int people)
    {
        Map.Nodes[0, 1].PeopleCount = people;
        typeof(StealManager).GetMethod("UpdateView", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Manager, null);
        Engine.Frame();
        return Regex.Matches(Look(Sm + "/StealItems"), "Text \"(.*)\"").Select(m => m.Groups[1].Value).ToArray();
    }
}
