// Helpers with which the scene builders make what the engine's scenes would hold; art is blank.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Evrotra.Sonanoka.Player
{
    static class Build
    {
        /// <summary>
        /// Adds the given component types when the object is made. With a null parent the object
        /// stays a root of its scene. Otherwise SetParent with false keeps the new object's local
        /// values rather than shifting them to hold its world placement.
        /// </summary>
        public static GameObject Go(string name, Transform parent, params Type[] types)
        {
            var g = new GameObject(name, types);
            if (parent != null) g.transform.SetParent(parent, false);
            return g;
        }

        /// <summary>Puts a UI object at (x, y) of its parent, w by h, with its bottom left corner there.</summary>
        public static RectTransform Place(GameObject g, float x, float y, float w, float h)
        {
            // The object must already hold a RectTransform, which Ui makes sure of by creating it
            // first among the components.
            var r = g.GetComponent<RectTransform>();
            r.pivot = new Vector2(0, 0);
            r.localPosition = new Vector3(x, y, 0);
            r.sizeDelta = new Vector2(w, h);
            return r;
        }

        /// <summary>
        /// Returns the T, not the object. With the defaults, Ui&lt;Image&gt;("A", p) is a 100 by 30
        /// box at (0, 0) of p.
        /// </summary>
        public static T Ui<T>(string name, Transform parent, float x = 0, float y = 0, float w = 100, float h = 30) where T : Component
        {
            return Place(Go(name, parent, typeof(RectTransform), typeof(T)), x, y, w, h).GetComponent<T>();
        }

        /// <summary>
        /// Twice Ui's default width: 200 by 30.
        /// </summary>
        public static Text Text(string name, Transform parent, string text = "", float x = 0, float y = 0, float w = 200, float h = 30)
        {
            var t = Ui<Text>(name, parent, x, y, w, h);
            t.text = text;
            return t;
        }

        public static Button Button(string name, Transform parent, UnityAction action, float x = 0, float y = 0)
        {
            var b = Ui<Button>(name, parent, x, y);
            // A null action leaves a button with no listener, which is how the selector's
            // difficulty buttons are made.
            if (action != null) b.onClick.AddListener(action);
            return b;
        }

        public static InputField Field(string name, Transform parent, string text = "", UnityAction<InputField> endEdit = null)
        {
            var f = Ui<InputField>(name, parent);
            f.text = text;
            // The listener drops the typed string and hands the field itself to the callback,
            // which then reads the field's text.
            if (endEdit != null) f.onEndEdit.AddListener(_ => endEdit(f));
            return f;
        }

        /// <summary>
        /// Hands back the same object so calls can chain, as in
        /// Inactive(Ui&lt;Image&gt;(...).gameObject).
        /// </summary>
        public static GameObject Inactive(GameObject g)
        {
            g.SetActive(false);
            return g;
        }

        /// <summary>The camera tagged "MainCamera", holding the scene's AudioSource.</summary>
        public static Camera MainCamera()
        {
            // The AudioSource sits on the camera's own object. The Camera component, not the
            // object, is returned.
            var camera = Go("Main Camera", null);
            camera.tag = "MainCamera";
            camera.AddComponent<AudioSource>();
            return camera.AddComponent<Camera>();
        }

        public static AudioClip Clip(string name)
        {
            // Only the name is set, so the clip keeps its default length.
            return new AudioClip { name = name };
        }
    }
}
