// The host's part: the Splash and Start scenes and the shared prefabs, built in code as the Unity editor would
// hold them, and registered with the engine stand-in. Main and Steal are in MainScene.cs and StealScene.cs.
using UnityEngine;
using UnityEngine.UI;
using static Player.Ui;

namespace Player
{
    public static partial class Scenes
    {
        public static void Register()
        {
            Engine.RegisterScene("Splash", BuildSplash);
            Engine.RegisterScene("Start", BuildStart);
            Engine.RegisterScene("Main", BuildMain);
            // BuildSteal names two overloads here: the parameterless Steal scene builder and
            // BuildSteal(TabSteal). The delegate type that RegisterScene takes decides which one
            // is registered.
            Engine.RegisterScene("Steal", BuildSteal);
            // The key must equal the path AlertDialog.Create passes to Resources.Load,
            // "Prefabs/AlertDialog".
            Engine.RegisterPrefab("Prefabs/AlertDialog", AlertDialog);
            Engine.RegisterPrefab("Prefabs/ConfirmDialog", ConfirmDialog);
            Engine.RegisterPrefab("Prefabs/InputUsernameDialog", InputUsernameDialog);
            Engine.RegisterPrefab("Prefabs/LifeSummary", LifeSummary);
        }

        private static void BuildSplash()
        {
            var splash = Node("Splash", Canvas(), 720, 1280);
            splash.Add<SplashManager>();
            var image = Image("Image", splash.transform, null, 720, 1280);
            Label("Text", image.transform, "从20岁到70岁，捡起你的人生");
        }

        private static void BuildStart()
        {
            var start = Node("StartManager", Canvas(), 720, 1280);
            var manager = start.Add<StartManager>();
            // The same DoOddJobs builder supplies the main screen's manager field.
            manager.Prefab_DoOddJobs = Engine.Prefab(DoOddJobs);
            var lines = new[]
            {
                "这一年你20岁，刚从学校出来，兜里只剩几十块钱。",
                "没有手艺，也没有门路，日子总得过下去。",
                "摆在你面前的路有两条：",
                "搬了一天砖，你腰酸背痛，只挣到一点辛苦钱。",
                "回家的路上，你看见路边躺着一个没人要的钱包……",
                "从此你发现，弯腰捡东西比搬砖来钱快多了。点击屏幕继续",
            };
            // Names count from 1, so the six lines become Text1 to Text6.
            for (int i = 0; i < lines.Length; i++)
                Label("Text" + (i + 1), start.transform, lines[i]);
            Button("Skip", start.transform, "跳过");
            Button("ButtonBusiness", start.transform, "做生意");
            Button("ButtonWork", start.transform, "打零工");
        }

        /// <summary>The brick-carrying screen: a work button inside its zone, and a back button.</summary>
        internal static GameObject DoOddJobs()
        {
            // Prefab roots get a null parent, unlike the scene roots, which hang under Canvas().
            var root = Node("DoOddJobs", null, 720, 1280);
            var jobs = root.Add<DoOddJobs>();
            jobs.WorkZone = Node("WorkZone", root.transform, 600, 900).Rect();
            jobs.DoWorkButton = Button("DoWorkButton", jobs.WorkZone, "搬砖");
            jobs.BackButton = Button("BackButton", root.transform, "返回", 160, 80);
            return root;
        }

        /// <summary>The dismissing background, the title and the content that every dialog prefab starts with.</summary>
        private static GameObject Dialog<T>(string name, bool texts = true) where T : Component
        {
            var root = Node(name, null, 720, 1280);
            // The full-screen "Background" is built first with a null caption. It has no "Text"
            // child and sits beneath every later child.
            Button("Background", root.transform, null, 720, 1280);
            root.Add<T>();
            if (texts)
            {
                Label("Title", root.transform);
                // AlertDialog.Create finds "Title", "Content" and "ButtonOK" with Transform.Find,
                // which searches direct children only, so these must stay on the root.
                Label("Content", root.transform, "", 200);
            }
            return root;
        }

        private static GameObject AlertDialog()
        {
            var root = Dialog<AlertDialog>("AlertDialog");
            Button("ButtonOK", root.transform, "确定");
            return root;
        }

        private static GameObject ConfirmDialog()
        {
            var root = Dialog<ConfirmDialog>("ConfirmDialog");
            Button("ButtonConfirm", root.transform, "确定");
            Button("ButtonCancel", root.transform, "取消");
            return root;
        }

        private static GameObject InputUsernameDialog()
        {
            // Passing false drops the empty Content label, since this dialog has a fixed title, an
            // InputField and a confirm button instead.
            var root = Dialog<InputUsernameDialog>("InputUsernameDialog", false);
            var dialog = root.GetComponent<InputUsernameDialog>();
            Label("Title", root.transform, "给自己起个昵称，登上排行榜");
            dialog.InputField = Node("InputField", root.transform, 400, 60).Add<InputField>();
            dialog.ButtonConfirm = Button("ButtonConfirm", root.transform, "确定");
            return root;
        }

        private static GameObject LifeSummary()
        {
            // This prefab is built without Dialog, so there is no dismissing Background button;
            // the root's own Image fills the screen.
            var root = Node("LifeSummary", null, 720, 1280);
            root.Add<Image>();
            root.Add<LifeSummary>();
            Label("Text", root.transform, "", 1000);
            Button("ButtonReplay", root.transform, "重新开始");
            return root;
        }
    }
}
