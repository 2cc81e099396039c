// The host's part: small helpers that build UI objects in code the way the Unity editor would lay them out.
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class Ui
    {
        /// <summary>A UI object (with a RectTransform) under parent, of the given size and position.</summary>
        public static GameObject Node(string name, Transform parent, float width = 0, float height = 0, float x = 0, float y = 0)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rect = (RectTransform)go.transform;
            rect.sizeDelta = new Vector2(width, height);
            rect.anchoredPosition = new Vector2(x, y);
            if (parent != null)
                rect.SetParent(parent, false);
            return go;
        }

        public static T Add<T>(this GameObject go) where T : Component => go.AddComponent<T>();

        public static RectTransform Rect(this GameObject go) => (RectTransform)go.transform;

        public static GameObject Hidden(this GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        public static Text Label(string name, Transform parent, string text = "", float height = 40)
        {
            var label = Node(name, parent, 400, height).Add<Text>();
            label.text = text;
            return label;
        }

        /// <summary>An Image and a Button, with a child "Text" label when one is given.</summary>
        public static Button Button(string name, Transform parent, string label = null, float width = 200, float height = 80)
        {
            var go = Node(name, parent, width, height);
            go.Add<Image>();
            var button = go.Add<Button>();
            if (label != null)
                Label("Text", go.transform, label);
            return button;
        }

        public static Image Image(string name, Transform parent, string sprite = null, float width = 100, float height = 100)
        {
            var image = Node(name, parent, width, height).Add<Image>();
            if (sprite != null)
                image.sprite = Resources.Load<Sprite>(sprite);
            return image;
        }

        /// <summary>The scene's root Canvas.</summary>
        public static Transform Canvas()
        {
            var go = Node("Canvas", null, 720, 1280);
            go.Add<Canvas>();
            return go.transform;
        }

        /// <summary>A list whose child 0 is the hidden row template that the scripts clone.</summary>
        public static Transform List(string name, Transform parent, out Transform template, float rowHeight = 60)
        {
            var list = Node(name, parent, 600, 0).transform;
            template = Node("Item", list, 600, rowHeight).Hidden().transform;
            return list;
        }
    }
}
