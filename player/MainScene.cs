// The host's part: the Main scene (status, tabs, next-year button) and its dialog prefabs, built in code.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Player.Ui;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>The main screen: status, job buttons, the five tabs with their selector, the next-year button.</summary>
        private static void BuildMain()
        {
            // Canvas() builds a fresh "Canvas" root on each call. This is the only call in
            // BuildMain, so everything below hangs under one canvas and its 720 x 1280 layout.
            var go = Node("MainManager", Canvas(), 720, 1280);
            // The component exists before any child is built, so each reference below is assigned
            // straight into its fields and never looked up by name.
            var m = go.Add<MainManager>();
            var mt = go.transform;
            var status = Node("Status", mt, 720, 100).transform;
            // Each Stat call makes a caption label named "<name>Label" and then an empty label
            // named name, and returns the empty one. For Money that is "MoneyLabel" then "Money",
            // and the manager keeps "Money".
            m.Money = Stat(status, "Money", "金钱");
            m.Strength = Stat(status, "Strength", "体力");
            m.Health = Stat(status, "Health", "健康");
            m.Age = Stat(status, "Age", "年龄");
            m.Prefab_DoOddJobs = Engine.Prefab(DoOddJobs);
            // Only this button is stored on the manager, and it gets no listener here. The three
            // buttons after it are wired to manager methods when built and are not stored.
            m.MedicalButton = Button("MedicalButton", mt, "治疗");
            Button("ButtonDoOddJobs", mt, "搬砖").onClick.AddListener(m.DoOddJobs);
            Button("ButtonDoBusiness", mt, "做生意").onClick.AddListener(m.DoBusiness);
            Button("ButtonRetire", mt, "提前退休").onClick.AddListener(m.Retire);

            // Tab<T> hides by default, and Live and Rank are hidden explicitly, so all five tab
            // roots start inactive.
            var steal = Tab<TabSteal>("TabSteal", mt);
            var market = Tab<TabMarket>("TabMarket", mt);
            var live = Node("Live", mt, 720, 1000).Hidden();
            // The house and family tabs pass hidden false because they sit under the inactive Live
            // node, whose state already keeps them out of view.
            var house = Tab<TabLive_House>("TabLive_House", live.transform, false);
            var family = Tab<TabLive_Family>("TabLive_Family", live.transform, false);
            var rank = Node("Rank", mt, 720, 1000).Hidden();
            var achievement = Tab<TabAchievement>("TabAchievement", mt);

            // This is the BuildSteal overload that fills the TabSteal built above, not the
            // parameterless Steal scene builder in StealScene.cs.
            BuildSteal(steal);
            BuildMarket(market);
            var ht = house.transform;
            house.ButtonBuyHouse = Button("ButtonBuyHouse", ht, "买房");
            house.ContentPanel = Panel("ContentPanel", ht);
            Label("Capacity", house.ContentPanel);
            // Worked spec: "ButtonSell" with its caption after the colon becomes a 120 x 50
            // button. "Name" and "Capacity" have no colon and become empty labels in the row
            // template.
            Rows(house.ContentPanel, "Name Capacity ButtonSell:卖掉");
            house.BuyHouseDialogPrefab = Engine.Prefab(BuyHouseDialog);
            var ft = family.transform;
            family.FindGril = Button("FindGril", ft, "找女仔");
            family.GirlPanel = Panel("GirlPanel", ft);
            // The rows are 120 high. The "Image" part makes an Image child named "Image", and the
            // two MakeBaby parts become labels carrying their captions.
            Rows(family.GirlPanel, "Name Image Price ButtonMakeBaby:生孩子 MakeBabyFail:生孩子失败 MakeBabySucceed:已怀孕", 120);
            family.ChildrenPanel = Panel("ChildrenPanel", ft);
            // GetChild(0) is the hidden template row, because List creates it as the list's first
            // child. The toggle is built into that template.
            var child = Rows(family.ChildrenPanel, "Name Age YearExpense Growing:成长中 Jail:坐牢中", 120).GetChild(0);
            var toggle = Node("Toggle", child, 200, 50);
            toggle.Add<Toggle>();
            Label("Label", toggle.transform, "去捡钱");
            family.LookForGirlDialogPrefab = Engine.Prefab(LookForGirlDialog);

            var rt = rank.transform;
            // The params tuples are evaluated before Selector runs. So the three RankTab calls put
            // their hidden tabs under Rank before the "RankButtons" row is added after them. Here
            // the TabSelector's host is Rank itself.
            Selector(rank, rt, "RankButtons",
                ("ButtonJail", "坐牢榜", RankTab<TabRank_Jail>("TabRank_Jail", rt)),
                ("ButtonChildren", "子女榜", RankTab<TabRank_Children>("TabRank_Children", rt)),
                ("ButtonMoney", "财富榜", RankTab<TabRank_Money>("TabRank_Money", rt)));
            // Rows returns the list itself. The achievement tab's ContentPanel is therefore a list
            // with a 100-high template of Title, Brief and Disabled labels, not a titled Panel.
            achievement.ContentPanel = Rows(achievement.transform, "Title Brief Disabled:未达成", 100, "ContentPanel");

            // The TabSelector sits on its own zero-size node, while its "TabButtons" row is a
            // sibling under mt. Five 140-wide buttons use 700 of the row's 720 units.
            Selector(Node("TabSelector", mt), mt, "TabButtons",
                ("ButtonSteal", "捡钱", steal.gameObject), ("ButtonMarket", "市场", market.gameObject), ("ButtonLive", "生活", live),
                ("ButtonRank", "排行榜", rank), ("ButtonAchievement", "成就", achievement.gameObject));

            var container = Node("NextYearContainer", mt, 720, 1280).transform;
            var next = Button("NextYearButton", container, "下一年", 160, 160).gameObject;
            // Node places every object at (0, 0), so the next-year button is moved to (600, 200)
            // afterwards.
            next.Rect().anchoredPosition = new Vector2(600, 200);
            next.Add<NextYearButton>();
            // Added after the next-year container, this image is a later sibling and draws over
            // everything built before it. It has no sprite and starts inactive.
            m.NextYearTransition = Image("NextYearTransition", mt, null, 720, 1280);
            m.NextYearTransition.gameObject.Hidden();
        }

        /// <summary>The steal tab: map buttons with their lock overlay, stats, equipment, usable items and properties.</summary>
        private static void BuildSteal(TabSteal s)
        {
            var st = s.transform;
            s.ButtonMap1 = Map("ButtonMap1", st, "小镇");
            s.ButtonMap2 = Map("ButtonMap2", st, "城市");
            s.ButtonMap3 = Map("ButtonMap3", st, "富人区");
            // This is the three-argument Stat from this file, not the positioned overload in
            // StealScene.cs, so these labels keep position (0, 0).
            s.StealExp = Stat(st, "StealExp", "捡钱技能");
            s.BagCapacity = Stat(st, "BagCapacity", "背包容量");
            s.EquipmentCount = Stat(st, "EquipmentCount", "装备");
            // The panel's children end up in the order "Title", the "Items" list from Rows, then
            // "Nothing".
            s.EquipmentPanel = Panel("EquipmentPanel", st, "装备");
            Rows(s.EquipmentPanel, "Name ButtonDetails:详情 ButtonDrop:丢弃");
            Label("Nothing", s.EquipmentPanel, "没有装备");
            s.CanUseItemPanel = Panel("CanUseItemPanel", st, "道具");
            Rows(s.CanUseItemPanel, "Name ButtonDetails:详情 ButtonUse:装备");
            Label("Nothing", s.CanUseItemPanel, "没有道具");
            s.PropertyPanel = Panel("PropertyPanel", st, "属性");
            // The spec is empty, so Split with RemoveEmptyEntries yields no parts and Fill adds
            // nothing. The 40-high template itself gets the Text component instead of child
            // labels.
            Rows(s.PropertyPanel, "", 40).GetChild(0).gameObject.Add<Text>();
        }

        /// <summary>The market tab: inventory, market demand and sell list, ad rows and buy list.</summary>
        private static void BuildMarket(TabMarket m)
        {
            var mt = m.transform;
            m.InventoryCapacity = Label("InventoryCapacity", mt);
            // The list gets its name "Items" from the Rows default and becomes InventoryPanel. Its
            // "Nothing" label is a sibling inside Inventory, not inside the list.
            var inventory = Node("Inventory", mt, 600, 300).transform;
            m.InventoryPanel = Rows(inventory, "Name FoundProba ButtonDrop:丢弃");
            Label("Nothing", inventory, "库存为空");
            m.SellCount = Label("SellCount", mt);
            // SellPanel is a plain node. The two panels added next are its children, each holding
            // a "Title", a list and a "Nothing" label.
            m.SellPanel = Node("SellPanel", mt, 600, 400).Rect();
            var need = Panel("MarketNeed", m.SellPanel, "市场需求");
            Rows(need, "", 40).GetChild(0).gameObject.Add<Text>();
            Label("Nothing", need, "暂无需求");
            var items = Panel("Items", m.SellPanel, "可卖物品");
            Rows(items, "Name Price ButtonSell:卖出");
            Label("Nothing", items, "没有可卖的物品");
            m.BuyCount = Label("BuyCount", mt);
            var buy = Node("Buy", mt, 600, 300).transform;
            // BuyPanel is a plain node, not a List, so it has no hidden template at child 0. Its
            // children are AdPass, AdMoney and Item, in that order.
            m.BuyPanel = Node("Items", buy, 600, 300).Rect();
            // Fill splits on spaces and then on ':', keeping only the piece after the first colon.
            // A caption in a spec can therefore hold neither a space nor a second colon.
            Row("AdPass", m.BuyPanel, "Name:看广告获得10次免除惩罚的机会 ButtonWatch:观看");
            Row("AdMoney", m.BuyPanel, "Name ButtonWatch:观看");
            // Only the Item row is hidden; AdPass and AdMoney are visible as built.
            Row("Item", m.BuyPanel, "Name Price ButtonDetails:详情 ButtonBuy:购买").Hidden();
            Label("Nothing", buy, "没有可买的物品");
        }

        /// <summary>A leaderboard tab: the list, the player's own rank, the loading text and the error panel.</summary>
        private static GameObject RankTab<T>(string name, Transform parent) where T : TabRank_Base
        {
            var r = Tab<T>(name, parent);
            var t = r.transform;
            // The hidden template of "RankList" holds "No", "Name" and "Value" labels, 60 high.
            // Loading and Error below are visible as built.
            r.RankList = Rows(t, "No Name Value", 60, "RankList");
            r.MyRank = Node("MyRank", t, 600, 60).transform;
            Label("Label", r.MyRank, "我的排名");
            Label("Number", r.MyRank);
            r.Loading = Label("Loading", t, "加载中");
            r.Error = Node("Error", t, 600, 100).transform;
            Label("Text", r.Error, "网络错误");
            return r.gameObject;
        }

        /// <summary>A TabSelector on host over the given tabs, with its buttons under a new node of parent.</summary>
        private static void Selector(GameObject host, Transform parent, string buttons, params (string Name, string Label, GameObject Tab)[] tabs)
        {
            var row = Node(buttons, parent, 720, 100).transform;
            // Select is lazy, and ToList runs it at once. The buttons are created under row in the
            // given tab order, with one TabData per tab.
            host.Add<TabSelector>().TabDatas = tabs.Select(t =>
            {
                var button = Button(t.Name, row, t.Label, 140);
                // Only the button's background Image is switched off; the "Text" caption child
                // stays.
                button.GetComponent<Image>().enabled = false;
                return new TabSelector.TabData { Button = button, Tab = t.Tab };
            }).ToList();
        }

        private static T Tab<T>(string name, Transform parent, bool hidden = true) where T : Component
        {
            var go = Node(name, parent, 720, 1000);
            // Hidden returns the same object, so both branches add the component to go and differ
            // only in its active state.
            return (hidden ? go.Hidden() : go).Add<T>();
        }

        /// <summary>A caption label followed by the value label the scripts fill.</summary>
        private static Text Stat(Transform parent, string name, string caption)
        {
            Label(name + "Label", parent, caption);
            return Label(name, parent);
        }

        private static Button Map(string name, Transform parent, string label)
        {
            var button = Button(name, parent, label);
            Label("Disabled", button.transform, "未解锁");
            return button;
        }

        /// <summary>A resizable panel (nonzero base height) with a "Title" label.</summary>
        private static RectTransform Panel(string name, Transform parent, string title = "")
        {
            // With the default empty title, the "Title" label still exists, just without text.
            var panel = Node(name, parent, 600, 100).Rect();
            Label("Title", panel, title);
            return panel;
        }

        /// <summary>A row of 600 x height filled by Fill.</summary>
        private static GameObject Row(string name, Transform parent, string spec, float height = 60) => Fill(Node(name, parent, 600, height), spec);

        /// <summary>Adds the parts "Name[:text]" to row: Button* makes a button, Image an image, others a label.</summary>
        private static GameObject Fill(GameObject row, string spec)
        {
            foreach (var part in spec.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = part.Split(':');
                // A part without ':' gets empty text. On buttons this still creates a "Text"
                // child, because Button skips the caption only for null.
                var text = kv.Length > 1 ? kv[1] : "";
                // Any name starting with "Button" becomes a 120 x 50 button. "Image" must match
                // exactly, and everything else becomes a 400-wide label.
                if (kv[0].StartsWith("Button"))
                    Button(kv[0], row.transform, text, 120, 50);
                else if (kv[0] == "Image")
                    Image("Image", row.transform);
                else
                    Label(kv[0], row.transform, text);
            }
            return row;
        }

        /// <summary>A list whose hidden child 0 is a row template filled by Fill.</summary>
        private static RectTransform Rows(Transform parent, string spec, float height = 60, string name = "Items")
        {
            // The cast below holds because Node gives every object a RectTransform.
            var list = List(name, parent, out var template, height);
            Fill(template.gameObject, spec);
            return (RectTransform)list;
        }

        private static GameObject BuyHouseDialog()
        {
            // Passing false skips Dialog's empty Title and Content labels. This dialog adds its
            // own titled "Title" and uses an 80-high list named "Content" in their place.
            var root = Dialog<BuyHouseDialog>("BuyHouseDialog", false);
            Label("Title", root.transform, "买房");
            root.GetComponent<BuyHouseDialog>().Content = Rows(root.transform, "Name Capacity Price ButtonBuy:购买", 80, "Content");
            Button("ButtonClose", root.transform, "关闭");
            return root;
        }

        private static GameObject LookForGirlDialog()
        {
            var root = Dialog<LookForGirlDialog>("LookForGirlDialog", false);
            Label("Title", root.transform, "找女仔");
            // The same pattern as the house dialog, with 120-high rows of Name, Brief, Image and a
            // ButtonDate button.
            root.GetComponent<LookForGirlDialog>().Content = Rows(root.transform, "Name Brief Image ButtonDate:约会", 120, "Content");
            Button("ButtonClose", root.transform, "关闭");
            return root;
        }
    }
}
