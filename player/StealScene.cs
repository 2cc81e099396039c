// The host's part: the Steal scene (the town map) and its prefabs: the escape game, the jail screen and the dialogs.
using UnityEngine;
using UnityEngine.UI;
using static Player.Ui;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>The town map, the steal buttons under it, the player's stats and the bag, equipment and back buttons.</summary>
        private static void BuildSteal()
        {
            var root = Node("StealManager", Canvas(), 720, 1280);
            var t = root.transform;
            var m = root.Add<StealManager>();
            // Each row step moves 50 down from y 600. Strength (row 0) sits at 600 and
            // PeopleVolume (row 4) at 400, with captions at x -200 and values at x 100.
            m.Strength = Stat(t, "Strength", "体力", 0);
            m.Skill = Stat(t, "Skill", "技术", 1);
            m.Health = Stat(t, "Health", "健康", 2);
            m.InventoryLeftCapacity = Stat(t, "InventoryLeftCapacity", "库存空位", 3);
            m.PeopleVolume = Stat(t, "PeopleVolume", "面前人数", 4);
            // The map area is 720 x 600, placed 50 above centre, with its own Image and Map
            // components.
            var map = Node("Map", t, 720, 600, 0, 50);
            map.Add<Image>();
            map.Add<Map>();
            m.MapContainer = Node("MapContainer", map.transform).Rect();
            // This inactive node template starts with the same sprite that MapNode keeps as
            // NormalSprite, so a fresh node shows the normal look.
            var node = Node("ButtonNode", map.transform, 100, 60).Hidden();
            node.Add<Image>().sprite = Resources.Load<Sprite>("Sprites/NodeNormal");
            node.Add<Button>();
            var mapNode = node.Add<MapNode>();
            mapNode.NormalSprite = Resources.Load<Sprite>("Sprites/NodeNormal");
            mapNode.SelectedSprite = Resources.Load<Sprite>("Sprites/NodeSelected");
            Label("Text", node.transform);
            // The 10 x 10 "Person" image is hidden, while its 100 x 20 "People" strip stays
            // active.
            Image("Person", Node("People", node.transform, 100, 20).transform, null, 10, 10).gameObject.Hidden();
            m.ButtonNode = node;
            m.VLine = Image("VLine", map.transform, null, 6, 40).gameObject.Hidden();
            m.HLine = Image("HLine", map.transform, null, 50, 6).gameObject.Hidden();
            // Label returns a Text, so the chain goes to its gameObject to hide it and back to its
            // transform for the field.
            m.NotReachable = Label("NotReachable", t, "无法到达").gameObject.Hidden().transform;
            m.StealSuccess = Label("StealSuccess", t, "捡起成功").gameObject.Hidden().transform;
            m.StealItems = Node("StealItems", t, 600, 300, 0, -400).transform;
            // The steal button template is hidden with an empty caption, and its "Disabled" child
            // is hidden too.
            var steal = Button("StealButton", m.StealItems, "", 280, 80).gameObject.Hidden();
            Label("Disabled", steal.transform, "技术不够").gameObject.Hidden();
            // Three 200-wide buttons at x -240, 0 and 240 on y -590 leave 40 units between
            // neighbours (240 - 200).
            m.BagButton = At(Button("BagButton", t), -240, -590);
            // BagButton gets no caption from Button. The empty "Label" and "Weight" texts are
            // added instead.
            Label("Label", m.BagButton.transform);
            Label("Weight", m.BagButton.transform);
            m.ShowEquipmentsDialogButton = At(Button("ShowEquipmentsDialogButton", t, "装备"), 0, -590);
            m.ButtonBack = At(Button("ButtonBack", t, "返回"), 240, -590);
            (m.Map1, m.Map2, m.Map3) = (Resources.Load<TextAsset>("Maps/Map1"), Resources.Load<TextAsset>("Maps/Map2"), Resources.Load<TextAsset>("Maps/Map3"));
            m.StealFailPrefab = Engine.Prefab(StealFail);
            m.GotoJailPrefab = Engine.Prefab(GotoJail);
            m.BagDetailsDialogPrefab = Engine.Prefab(BagDetailsDialog);
            m.EquipmentsDialogPrefab = Engine.Prefab(EquipmentsDialog);
            m.OptionsDialogPrefab = Engine.Prefab(OptionsDialog);
        }

        /// <summary>A value Text at the top of the map screen, with its title label on the left.</summary>
        private static Text Stat(Transform parent, string name, string title, int row)
        {
            // The cast in At holds for every label because Node creates objects with a
            // RectTransform.
            At(Label(name + "Label", parent, title), -200, 600 - row * 50);
            return At(Label(name, parent), 100, 600 - row * 50);
        }

        /// <summary>Moves a UI component's object to (x, y).</summary>
        private static T At<T>(T c, float x, float y) where T : Component
        {
            ((RectTransform)c.transform).anchoredPosition = new Vector2(x, y);
            return c;
        }

        /// <summary>A plain Image block of the escape game, with a child "Text" when one is given.</summary>
        private static RectTransform Block(string name, Transform parent, string text, float width, float height, float x = 0, float y = 0)
        {
            var go = Node(name, parent, width, height, x, y);
            go.Add<Image>();
            // A null text skips the child, while an empty string still adds an empty "Text".
            if (text != null)
                Label("Text", go.transform, text);
            return go.Rect();
        }

        /// <summary>The escape game after a failed pick-up: three lanes, obstacles coming down, police at the bottom.</summary>
        private static GameObject StealFail()
        {
            var root = Node("StealFail", null, 720, 1280);
            var t = root.transform;
            root.Add<Image>();
            var f = root.Add<StealFailGame>();
            f.Panel = Block("Panel", t, null, 720, 1280);
            // The chained assignment sets offsetMax and then offsetMin to the same (0, -1280), so
            // both corners of the panel's rect land at that point from its anchors.
            f.Panel.offsetMin = f.Panel.offsetMax = new Vector2(0, -1280);
            Label("Text", t, "你被发现了，快跑！");
            Label("Label", t, "躲开障碍，别让警察追上！");
            // Countdown is a child of the "Time" label, reached through the returned Text's
            // transform.
            f.Countdown = Label("Countdown", Label("Time", t, "坚持到倒计时结束").transform);
            Label("Tip", t, "(跑鞋加成)");
            f.GamePanel = Node("GamePanel", Node("Game", t, 600, 1000).transform, 600, 1000).Rect();
            f.MapNode = Node("MapNode", f.GamePanel, 600, 1000).transform;
            f.Division = Block("Division", f.GamePanel, null, 10, 100);
            f.Obstacle = Block("Obstacle", f.GamePanel, "障碍", 200, 100);
            f.Police = Block("Police", f.GamePanel, "警察", 200, 80);
            // Division, Obstacle and Police are hidden templates. Thief is added afterwards and
            // stays visible at (300, 150).
            foreach (var r in new[] { f.Division, f.Obstacle, f.Police })
                r.gameObject.Hidden();
            f.Thief = Block("Thief", f.GamePanel, "小偷", 80, 80, 300, 150);
            f.ButtonLeft = Button("ButtonLeft", t, "←", 160, 120);
            f.ButtonRight = Button("ButtonRight", t, "→", 160, 120);
            Label("Lose", t, "被抓住了");
            Label("Win", t, "逃脱成功");
            // The root's children are Panel, Text, Label, Time, Tip, Game, ButtonLeft,
            // ButtonRight, Lose and Win. Starting at index 2 hides all but Panel and "Text", and
            // hiding leaves childCount unchanged.
            for (int i = 2; i < t.childCount; i++)
                t.GetChild(i).gameObject.Hidden();
            return root;
        }

        /// <summary>The sentence after being caught, typed out; a click on the screen speeds the typing up.</summary>
        private static GameObject GotoJail()
        {
            var root = Node("GotoJail", null, 720, 1280);
            root.Add<Image>();
            root.Add<GotoJail>();
            // Both 400-high sentences start hidden. Text2 keeps $1 to $4 literally, because
            // nothing here fills them in.
            Label("Text1", root.transform, "你被失主当场抓住，扭送到了派出所。东西不值几个钱，罚款500元了事，可挨的那顿揍让你健康值-5。", 400).gameObject.Hidden();
            Label("Text2", root.transform, "你被警察抓住了！身上搜出赃物$1元，没捡成的东西值$2元。法院判你入狱$3，并处罚款$4元。", 400).gameObject.Hidden();
            Button("Button", root.transform, "接受惩罚");
            Button("ButtonAd", root.transform, "看广告免除惩罚");
            return root;
        }

        /// <summary>A dialog with a title, a "ButtonClose" and a list whose hidden child 0 has a "Text".</summary>
        private static GameObject BagDetailsDialog()
        {
            var root = Dialog<BagDetailsDialog>("BagDetailsDialog", false);
            var d = root.GetComponent<BagDetailsDialog>();
            Label("Title", root.transform, "背包");
            d.WeightCapacity = Label("WeightCapacity", root.transform);
            // The template row has the default height of 60 and holds a single empty "Text".
            d.ItemList = List("ItemList", root.transform, out var row);
            Label("Text", row);
            Button("ButtonClose", root.transform, "关闭");
            return root;
        }

        private static GameObject EquipmentsDialog()
        {
            var root = Dialog<EquipmentsDialog>("EquipmentsDialog", false);
            var d = root.GetComponent<EquipmentsDialog>();
            Label("Title", root.transform, "装备");
            d.EquipmentCount = Label("EquipmentCount", root.transform);
            d.ItemList = List("ItemList", root.transform, out var row);
            Label("Name", row);
            // Each template row gets a "Name" label and a 120 x 60 details button.
            Button("ButtonDetails", row, "详情", 120, 60);
            Button("ButtonClose", root.transform, "关闭");
            return root;
        }

        private static GameObject OptionsDialog()
        {
            var root = Dialog<OptionsDialog>("OptionsDialog", false);
            var d = root.GetComponent<OptionsDialog>();
            d.Title = Label("Title", root.transform);
            // OptionList is a plain zero-height node, not a List, but its first child is the
            // hidden "Option" button, 600 x 80 with an empty caption.
            d.OptionList = Node("OptionList", root.transform, 600, 0).transform;
            Button("Option", d.OptionList, "", 600, 80).gameObject.Hidden();
            Button("ButtonClose", root.transform, "关闭");
            return root;
        }
    }
}
