// Stand-in for TextMeshPro (TMPro): keeps the text and font size; lays out and draws nothing.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_text = "";
        [SerializeField]
        protected float m_fontSize = 36f;

        public string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public void SetText(string text)
        {
            this.text = text;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
