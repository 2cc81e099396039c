using System.Linq;
using UnityEngine;
using Xunit;

public class MainTests : Play
{
    [Fact]
    public void IntroTellsTheStoryRefusesBusinessPractisesBricksThenContinuesOrSkips()
    {
        Engine.Start("Splash");
        // On a first launch, 6.5 seconds take the game past Splash into the Start scene's story,
        // and no Skip button is offered.
        Wait(6.5f);
        Assert.DoesNotContain("Skip", Look());
        Click("Canvas/StartManager/ButtonBusiness");
        Assert.Contains("做生意你又不会做！", Look());
        Click("Canvas/StartManager/ButtonWork");
        var jobs = "Canvas/StartManager/DoOddJobs(Clone)/";
        Assert.Contains("DoWorkButton/Text \"搬砖\"", Look(jobs));
        Click(jobs + "WorkZone/DoWorkButton");
        // In the intro the brick job is offered, but a carry leaves money at 0.
        Assert.Equal(0, Data.Money);
        Click(jobs + "BackButton");
        // Clicking the manager itself advances the story. It must not reach Main yet; 2.5 more
        // seconds bring up Text6, and one more click loads Main.
        Click("Canvas/StartManager");
        Assert.DoesNotContain("[scene] Main", Output.ToString());
        Wait(2.5f);
        Assert.Contains("Text6", Look());
        Click("Canvas/StartManager");
        Assert.EndsWith("[scene] Main\n", Output.ToString());

        // After a relaunch the Start scene offers Skip, which goes straight to Main.
        Relaunch();
        Engine.Start("Start");
        Click("Canvas/StartManager/Skip");
        Assert.EndsWith("[scene] Main\n", Output.ToString());
    }

    [Fact]
    public void CarryingBricksPaysByAgeAndCostsStrength()
    {
        // At age 25 a carry pays ￥600 and costs 10 strength. Strength 15 allows one carry, and the
        // 5 that is left is refused without pay.
        StartMain(d => (d.Age, d.Strength) = (25, 15));
        Click("Canvas/MainManager/ButtonDoOddJobs");
        var work = "Canvas/MainManager/DoOddJobs(Clone)/WorkZone/DoWorkButton";
        Assert.Contains("搬砖\\n+￥600", Look(work));
        Click(work);
        Assert.Equal((600L, 5), (Data.Money, Data.Strength));
        // The button's local x is read right after the click, without waiting, so it must already
        // be off 0.
        Assert.NotEqual(Vector3.zero.x, Engine.Find(work).transform.localPosition.x);
        Click(work);
        Assert.Contains("体力过少，无法搬砖！", Look());
        Assert.Equal(600L, Data.Money);
    }

    [Fact]
    public void NextYearRunsTheDialogChainAndTheButtonDragsWithoutAdvancing()
    {
        StartMain(d =>
        {
            d.Money = 10_000;
            d.Inventory.Add(("面包", 1f));
            d.MyGirls.Add("小芳");
            d.SetGirlStatus("小芳", GirlStatus.MakeBabySucceed);
        });
        // From the default age of 20 the year gives 21, and the chain opens with a dialog naming a
        // 500 fine.
        Click(NextYear);
        Assert.Equal(21, Data.Age);
        Assert.Contains("同时你被处500元罚款。", Look());
        Click("Canvas/AlertDialog(Clone)/Background");
        Click(OK);
        Assert.Empty(Data.Inventory);
        Assert.Contains("你有1个孩子出生了", Look());
        Click("Canvas/AlertDialog(Clone)/Background");
        // Over the chain, money falls from 10,000 to 5,000, the fine included, and the new child
        // starts at age 1.
        Assert.Equal((5_000L, 1), (Data.Money, Data.MyChildren[0].Age));
        Assert.DoesNotContain("Dialog", Look());

        // A drag of (-200, 300) moves the button but must not count as a click, so the age stays
        // 21. Assert.Equal compares through Vector2.Equals, which the stub makes tolerant to a
        // distance of 1e-5.
        Engine.Drag(NextYear, -200, 300);
        Assert.Equal(21, Data.Age);
        Assert.Equal(new Vector2(400, 500), ((RectTransform)Engine.Find(NextYear).transform).anchoredPosition);
    }

    [Fact]
    public void TracedGoodsOverAThousandMeanPrisonAndNearSeventyAnAdCanSpareIt()
    {
        // The year takes the age from 20 to 21. The 2-year-6-month sentence then adds 2 whole
        // years, reaching 23, and the 6 months are kept in PrisonMonths.
        StartMain(d => d.Inventory.Add(("名牌包", 1f)));
        Click(NextYear);
        Assert.Contains("处有期徒刑2年6个月", Look());
        Click(OK);
        Assert.Equal((23L, 6L, 2L), (Data.Age, Data.PrisonMonths, Data.JailYears));
        Assert.Empty(Data.Inventory);

        // At 66 a new sentence runs too long, so an ad is offered. Confirming it shows the ad and
        // spares the prison: the age only moves to 67, and the bag keeps its item.
        Data.Age = 66;
        Data.Inventory.Add(("名牌包", 1f));
        Click(NextYear);
        Click(OK);
        Assert.Contains("坐牢时间过长", Look());
        Click(Confirm);
        Assert.Contains("[ad]", Output.ToString());
        Assert.Equal((67L, 1), (Data.Age, Data.Inventory.Count));
    }

    [Fact]
    public void UnpaidGirlsLeaveAndUnpaidChildrenStarve()
    {
        // With no money set, neither the girl nor the child's 1,500 yearly expense is paid. The
        // year reports one runaway and one starved child, each dialog closed with OK.
        StartMain(d =>
        {
            d.MyGirls.Add("小芳");
            d.MyChildren.Add(new Child { Name = "孩子1", YearExpense = 1500, Level = 1 });
        });
        Click(NextYear);
        Assert.Contains("你的1个女仔跑了", Look());
        Click(OK);
        Assert.Contains("你的1个孩子饿死了", Look());
        Click(OK);
        Assert.Equal((0, 0, 1, 1), (Data.MyGirls.Count, Data.MyChildren.Count, Data.GirlRunawayCount, Data.ChildrenDiedCount));
    }

    [Fact]
    public void ChildrenPickThingsUpAndACaughtOneIsBailedOrJailed()
    {
        StartMain(d =>
        {
            d.Money = 100;
            d.MyChildren.Add(new Child { Name = "孩子1", Age = 20, Level = 1, WillSteal = true });
            d.MyChildren.Add(new Child { Name = "孩子2", Age = 20, Level = 1, WillSteal = true });
            // The seed is set inside setUp, after Play's seed 7 and before Main starts. With 478
            // the year's draws catch 孩子2 and not 孩子1.
            UnityEngine.Random.InitState(478);
        });
        Click(NextYear);
        Assert.Contains("孩子2在捡东西的时候被抓住了", Look());
        // Bail is confirmed with only 100 in hand and is refused. Cancelling the confirm dialog,
        // which is still open, leaves 孩子2 with a 1-year sentence, and nothing was picked up.
        Click(Confirm);
        Assert.Contains("钱不够", Look());
        Click(OK);
        Click("Canvas/ConfirmDialog(Clone)/ButtonCancel");
        Assert.Equal((0, 1), (Data.MyChildren[0].JailYears, Data.MyChildren[1].JailYears));
        Assert.Empty(Data.Inventory);

        // In the next year the free child's finds reach the inventory, and 孩子2's year is served,
        // so JailYears is back to 0.
        Click(NextYear);
        Assert.Contains("你的1个孩子捡到了", Look());
        Click(OK);
        Assert.NotEmpty(Data.Inventory);
        Assert.Equal(0, Data.MyChildren[1].JailYears);
    }

    [Fact]
    public void MedicalTreatmentHealsTenForItsPrice()
    {
        // At age 40 a treatment costs 21,000 and heals 10. Health goes 85 → 95 as money goes
        // 50,000 → 29,000, then 95 → 100, capped, as money goes 29,000 → 8,000. At 100 no
        // treatment is needed, and at health 50 the 8,000 left is too little, so health stays.
        StartMain(d => (d.Age, d.Money, d.Health) = (40, 50_000, 85));
        Click("Canvas/MainManager/MedicalButton");
        Assert.Contains("确定花费21,000元来治疗？", Look());
        Click(Confirm);
        Assert.Equal((95, 29_000L), (Data.Health, Data.Money));
        Click("Canvas/MainManager/MedicalButton");
        Click(Confirm);
        Assert.Equal((100, 8_000L), (Data.Health, Data.Money));
        Click("Canvas/MainManager/MedicalButton");
        Assert.Contains("无需治疗", Look());
        Click(OK);
        Data.Health = 50;
        Click("Canvas/MainManager/MedicalButton");
        Click(Confirm);
        Assert.Contains("钱不够", Look());
        Assert.Equal(50, Data.Health);
    }

    [Fact]
    public void RetiringEarlyOpensTheLifeSummary()
    {
        // Retiring at 45 ends the life early; after a click and 3 seconds the summary text names
        // that age.
        StartMain(d => d.Age = 45);
        Click("Canvas/MainManager/ButtonRetire");
        Click(Confirm);
        Click("Canvas/LifeSummary(Clone)");
        Wait(3);
        Assert.Contains("在45岁时你决定退休", Look("Canvas/LifeSummary(Clone)/Text"));
    }

    [Fact]
    public void TabsShowOneAtATime()
    {
        StartMain();
        // Each button is zipped with the next tab in this list, rotated by one. ButtonMarket pairs
        // with TabMarket, and the last button, ButtonSteal, pairs with TabSteal. After each click
        // exactly that one tab must be found.
        var tabs = new[] { "TabSteal", "TabMarket", "Live", "Rank", "TabAchievement" };
        foreach (var (button, tab) in new[] { "ButtonMarket", "ButtonLive", "ButtonRank", "ButtonAchievement", "ButtonSteal" }.Zip(tabs.Skip(1).Append(tabs[0])))
        {
            Tab(button);
            Assert.Equal(new[] { tab }, tabs.Where(t => Engine.Find("Canvas/MainManager/" + t) != null));
        }
    }

    [Fact]
    public void MarketSellsAtThisYearsDemandDropsBuysAndPaysForAds()
    {
        // With 日用品 demand at 0.5 the first sell row shows 6元. Selling it raises money from 5,000
        // to 5,006, and the other item is then dropped from the inventory list.
        StartMain(d =>
        {
            (d.Money, d.BagWeightCapacity) = (5_000, 100);
            d.MarketNeeds.Clear();
            d.MarketNeeds[ItemCategory.日用品] = 0.5f;
            d.Inventory.AddRange(new[] { ("牙膏", 0.1f), ("面包", 0.1f) });
            d.CanBuyItems.Clear();
            d.CanBuyItems.AddRange(new[] { "1级背包", "扩充库存" });
        });
        Tab("ButtonMarket");
        var market = "Canvas/MainManager/TabMarket/";
        Assert.Contains("日用品: 很多人前来咨询", Look(market + "SellPanel/MarketNeed"));
        Assert.Contains("\"6元\"", Look(market + "SellPanel/Items"));
        Click(market + "SellPanel/Items/Items/Item(Clone)/ButtonSell");
        Assert.Equal((5_006L, 6L), (Data.Money, Data.SellItemMoney));
        Click(market + "Inventory/Items/Item(Clone)/ButtonDrop");
        Assert.Empty(Data.Inventory);

        // The assertions tie #1 to 1级背包, the first entry of CanBuyItems. 扩充库存 costs more than
        // 5,006. The bag costs 1,000, doubles capacity from 100 to 200 and doubles its own next
        // price to 2,000.
        Click(market + "Buy/Items/Item(Clone)#2/ButtonBuy");
        Assert.Contains("钱不够！", Look());
        Click(OK);
        Click(market + "Buy/Items/Item(Clone)#1/ButtonBuy");
        Assert.Equal((4_006L, 200, 2_000L), (Data.Money, Data.BagWeightCapacity, Data.BuyItemPrice("1级背包")));

        // The money ad adds 10,000 (4,006 → 14,006) behind an alert, and the pass ad grants 10
        // avoided punishments.
        Click(market + "Buy/Items/AdMoney/ButtonWatch");
        Click(OK);
        Click(market + "Buy/Items/AdPass/ButtonWatch");
        Assert.Equal((14_006L, 10), (Data.Money, Data.AvoidPunishmentTimes));
    }

    [Fact]
    public void EquipmentIsUsedShownDetailedAndDropped()
    {
        // There are two gloves but one equipment slot. The first use shows a 30% cut in pick-up
        // failure, and the second hits the slot limit. Dropping the equipped glove returns it, so
        // usable gloves are back to 2 and no failure modifier remains.
        StartMain(d => (d.CanUseItems, d.EquipmentCapacity) = (new() { "手套", "手套" }, 1));
        var steal = "Canvas/MainManager/TabSteal/";
        Assert.Contains("手套 ×2", Look(steal + "CanUseItemPanel"));
        Click(steal + "CanUseItemPanel/Items/Item(Clone)/ButtonUse");
        Assert.Contains("金钱：减少捡起失败概率30%", Look(steal + "PropertyPanel"));
        Click(steal + "CanUseItemPanel/Items/Item(Clone)/ButtonUse");
        Assert.Contains("已达到装备槽上限！", Look());
        Click(OK);
        Click(steal + "EquipmentPanel/Items/Item(Clone)/ButtonDetails");
        Assert.Contains(BuyItems.GetItemByName("手套").Function, Look());
        Click(OK);
        Click(steal + "EquipmentPanel/Items/Item(Clone)/ButtonDrop");
        Assert.Equal((0, 2, 0), (Data.Equipments.Count, Data.CanUseItems.Count, Data.FailProbas.Count));
    }

    [Fact]
    public void HousesAreBoughtUpToTheLimitAndSoldForHalf()
    {
        // House #1 costs 20,000 (250,000 → 230,000) and sells for half, 10,000, giving 240,000.
        // House #3 costs more than that. The buy dialog stays open behind the refusal alert, so
        // with ten 出租屋 added the next buy in it hits the cap.
        StartMain(d => d.Money = 250_000);
        Tab("ButtonLive");
        var house = "Canvas/MainManager/Live/TabLive_House/";
        Click(house + "ButtonBuyHouse");
        Click("Canvas/BuyHouseDialog(Clone)/Content/Item(Clone)#1/ButtonBuy");
        Assert.Contains("购买成功", Look());
        Assert.DoesNotContain("BuyHouseDialog", Look());
        Assert.Contains("总共可住2人", Look(house));
        Assert.Equal(230_000L, Data.Money);
        Click(house + "ContentPanel/Items/Item(Clone)/ButtonSell");
        Assert.Contains("是否确定以10,000元的价格卖掉此住宅?", Look());
        Click(Confirm);
        Assert.Equal((240_000L, 0), (Data.Money, Data.MyHouses.Count));

        Click(house + "ButtonBuyHouse");
        Click("Canvas/BuyHouseDialog(Clone)/Content/Item(Clone)#3/ButtonBuy");
        Assert.Contains("钱不够", Look());
        Click(OK);
        Data.MyHouses.AddRange(Enumerable.Repeat("出租屋", 10));
        Click("Canvas/BuyHouseDialog(Clone)/Content/Item(Clone)#1/ButtonBuy");
        Assert.Contains("已达到购买上限", Look());
    }

    [Fact]
    public void DatingWinsAGirlWhoCanHaveABabyAndGrownChildrenCanBeSentOut()
    {
        // A date at 99% progress reaches 100% and wins 小芳 for 1,000 (100,000 → 99,000). Making a
        // baby costs 3 health (60 → 57), and the 18-year-old child's toggle sends him out to
        // steal.
        StartMain(d =>
        {
            (d.Money, d.Health) = (100_000, 60);
            d.MyHouses.Add("老公房");
            d.DatingGirls["小芳"] = 0.99f;
            d.MyChildren.Add(new Child { Name = "孩子1", Age = 18, YearExpense = 1500, Level = 1 });
        });
        Tab("ButtonLive");
        var family = "Canvas/MainManager/Live/TabLive_Family/";
        Click(family + "FindGril");
        Click("Canvas/LookForGirlDialog(Clone)/Content/Item(Clone)#1/ButtonDate");
        Assert.Contains("约会进度从99%提高到100%", Look());
        Click(Confirm);
        Assert.Contains("追求成功！", Look());
        Assert.Equal(("小芳", 99_000L), (Data.MyGirls.Single(), Data.Money));
        Click(OK);
        Click(family + "GirlPanel/Items/Item(Clone)/ButtonMakeBaby");
        Assert.Equal((GirlStatus.MakeBabySucceed, 57), (Data.GetGirlStatus("小芳"), Data.Health));
        Assert.Contains("已怀孕", Look(family));
        Click(OK);
        Click(family + "ChildrenPanel/Items/Item(Clone)/Toggle");
        Assert.True(Data.MyChildren[0].WillSteal);

        // One more child fills the house, so a further date is refused for lack of room.
        Data.MyChildren.Add(new Child());
        Click(family + "FindGril");
        Click("Canvas/LookForGirlDialog(Clone)/Content/Item(Clone)#1/ButtonDate");
        Assert.Contains("人数已达到住宅容纳上限", Look());
    }

    [Fact]
    public void AchievementsAreListedWithTheirBriefsAndStayReached()
    {
        // Money of 100,000 reaches 第一桶金 in the first run. After the relaunch it still shows as
        // reached, and exactly 14 other lines show 未达成.
        StartMain(d => d.Money = 100_000);
        Relaunch();
        StartMain();
        Tab("ButtonAchievement");
        var list = Look("Canvas/MainManager/TabAchievement");
        Assert.Contains("\"第一桶金\\n(已达成)\"", list);
        Assert.Contains("个人资产达到10万", list);
        Assert.Equal(14, list.Split('\n').Count(l => l.EndsWith("Disabled \"未达成\"")));
    }

    [Fact]
    public void AQuitAndRelaunchContinuesTheSameLife()
    {
        // Age 33 and money 1,234 survive the quit. Splash then leads to Main after 2.5 seconds,
        // and the status text puts a thousands comma in the money.
        StartMain(d => (d.Money, d.Age) = (1_234, 33));
        Relaunch();
        Engine.Start("Splash");
        Wait(2.5f);
        Assert.Equal((33L, 1_234L), (Data.Age, Data.Money));
        Assert.Contains("\"1,234\"", Look("Canvas/MainManager/Status/Money"));
    }
}
