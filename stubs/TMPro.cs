// Stand-in for TextMeshPro (TMPro): a text component whose preferred height is estimated from its
// lines at its width and font size; not TextMeshPro's code.
using System;
using System.Linq;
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
}
