// Stand-in for TextMeshPro (TMPro): a text component whose preferred height is estimated from its
// lines at its width and font size, and whose <link="id"> tags share its rect in equal slots from
// left to right; not TextMeshPro's code.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.Object
    {
        public TMP_FontAsset(string name) { this.name = name; }
    }

    public class TMP_Text : Graphic
    {
        public string text = string.Empty;
        public float fontSize = 36;
        public TMP_FontAsset font;
        public Vector4 margin;

        public void SetText(string sourceText) { text = sourceText; }

        public TMP_TextInfo textInfo
        {
            get
            {
                var links = Regex.Matches(text ?? string.Empty, "<link=\"([^\"]*)\">").Cast<Match>()
                    .Select(m => new TMP_LinkInfo { id = m.Groups[1].Value }).ToArray();
                return new TMP_TextInfo { linkInfo = links, linkCount = links.Length };
            }
        }

        // Each line of the text, without its tags, wraps at an average glyph width of half the
        // font size; a line is 1.2 font sizes high.
        public float preferredHeight
        {
            get
            {
                float width = rectTransform.sizeDelta.x - margin.x - margin.z;
                float glyphsPerLine = Math.Max(1f, width / (fontSize * 0.5f));
                int lines = (text ?? string.Empty).Split('\n')
                    .Sum(line => Math.Max(1, (int)Math.Ceiling(HtmlRemoval.StripTags(line).Length / glyphsPerLine)));
                return string.IsNullOrEmpty(text) ? 0 : lines * fontSize * 1.2f + margin.y + margin.w;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public struct TMP_LinkInfo
    {
        internal string id;
        public string GetLinkID() { return id; }
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo;
        public int linkCount;
    }

    public static class TMP_TextUtilities
    {
        // The index of the link whose slot of the text's rect holds the position, or -1.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            int count = text.textInfo.linkCount;
            var rect = text.rectTransform;
            float left = rect.position.x - rect.sizeDelta.x / 2, slot = rect.sizeDelta.x / Math.Max(1, count);
            if (count == 0 || !RectTransformUtility.RectangleContainsScreenPoint(rect, position)) return -1;
            return Math.Min(count - 1, (int)((position.x - left) / slot));
        }

        /// <summary>Stand-in only: the centre of a link's slot, where the player taps it.</summary>
        public static Vector3 LinkPosition(TMP_Text text, int linkIndex)
        {
            var rect = text.rectTransform;
            float slot = rect.sizeDelta.x / text.textInfo.linkCount;
            return new Vector3(rect.position.x - rect.sizeDelta.x / 2 + slot * (linkIndex + 0.5f), rect.position.y);
        }
    }
}
