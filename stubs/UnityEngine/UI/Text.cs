// Stand-in for Unity's UI Text and TextAnchor (engine stand-in): holds its string, size and alignment; its preferred
// size is measured plainly, each character half the font size wide and each line 1.15 font sizes high, wrapping
// words at the width of its rect.
using System;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        MiddleLeft = 3,
        MiddleCenter = 4
    }
}

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        const float CharWidth = 0.5f;
        const float LineHeight = 1.15f;
        static readonly Regex RichTextTag = new Regex("</?(b|i|color|size|material|quad)(=[^>]*)?>");

        string m_Text = "";
        int m_FontSize = 14;
        TextAnchor m_Alignment = TextAnchor.UpperLeft;

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                if (value == null)
                    value = "";
                if (m_Text == value)
                    return;
                m_Text = value;
                SetVerticesDirty();
            }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set
            {
                if (m_FontSize == value)
                    return;
                m_FontSize = value;
                SetVerticesDirty();
            }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set
            {
                if (m_Alignment == value)
                    return;
                m_Alignment = value;
                SetVerticesDirty();
            }
        }

        string[] Paragraphs()
        {
            return RichTextTag.Replace(m_Text, "").Replace("\r", "").Split('\n');
        }

        // The height of the text wrapped at the width of the rect.
        public float preferredHeight
        {
            get
            {
                if (m_Text.Length == 0)
                    return 0;
                float width = rectTransform != null ? rectTransform.rect.width : 0;
                int perLine = width > 0 ? Math.Max(1, (int)Math.Floor(width / (CharWidth * m_FontSize))) : int.MaxValue;
                int lines = 0;
                foreach (var p in Paragraphs())
                    lines += WrappedLines(p, perLine);
                return lines * LineHeight * m_FontSize;
            }
        }

        static int WrappedLines(string paragraph, int perLine)
        {
            int lines = 1;
            int used = 0;
            foreach (var word in paragraph.Split(' '))
            {
                int len = word.Length;
                if (used > 0 && used + 1 + len <= perLine)
                {
                    used += 1 + len;
                    continue;
                }
                if (used > 0)
                    lines++;
                // A word longer than a line is broken over as many lines as it needs.
                while (len > perLine)
                {
                    lines++;
                    len -= perLine;
                }
                used = len;
            }
            return lines;
        }
    }
}
