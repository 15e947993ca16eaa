/*
 * Builds rich-text strings for the stats overlay: bold tags, a count of lines, and colour tags
 * written as #RRGGBBAA, where each channel is clamped to 0..1, scaled to 255, rounded and written
 * as two uppercase hex digits.
 */
using System;
using UnityEngine;

namespace evmevo
{
    /// <summary>The engine's rich text for the stats overlay.</summary>
    internal static class TextUtils
    {
        internal static int GetLineCount(string text) { return text.Split('\n').Length; }

        internal static string SetColor(string text, Color color)
        {
            return "<color=#" + Hex(color.r) + Hex(color.g) + Hex(color.b) + Hex(color.a) + ">" + text + "</color>";
        }

        internal static string MakeBold(string text) { return "<b>" + text + "</b>"; }

        /// <summary>
        /// A channel of 0.5 gives 127.5, which Math.Round rounds to the even number 128, written as
        /// 80.
        /// </summary>
        private static string Hex(float channel) { return ((int)Math.Round(Mathf.Clamp01(channel) * 255)).ToString("X2"); }
    }
}
