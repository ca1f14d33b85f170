// Stand-in for Unity's immediate-mode GUILayout: records what a frame draws and takes the
// user's input from fields that the host sets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUILayoutOption { }

    public static class GUILayout
    {
        public static List<string> Drawn = new List<string>();
        // This frame's input: the text of the control clicked, and where the slider is dragged.
        public static string Clicked;
        public static float? Slider;

        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static void Label(string text) { Drawn.Add(text); }

        public static bool Button(string text)
        {
            Drawn.Add("[" + text + "]");
            return text == Clicked;
        }

        public static bool Toggle(bool value, string text)
        {
            Drawn.Add((value ? "[x] " : "[ ] ") + text);
            return text == Clicked ? !value : value;
        }

        public static float HorizontalSlider(float value, float left, float right, params GUILayoutOption[] options)
        {
            Drawn.Add("slider " + left + ".." + right);
            return Slider.HasValue ? Math.Clamp(Slider.Value, left, right) : value;
        }
    }
}
