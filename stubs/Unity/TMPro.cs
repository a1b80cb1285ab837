// Stand-in for the text package: texts, input fields and dropdowns.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text = "";
        public int maxVisibleCharacters = 99999;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        [SerializeField] private string m_Text = "";
        public TMP_Text textComponent;
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
        public UnityEvent<string> onSubmit = new UnityEvent<string>();
        public UnityEvent<string> onDeselect = new UnityEvent<string>();

        /// <summary>Also shown on textComponent.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                m_Text = value ?? "";
                if (textComponent != null)
                    textComponent.text = m_Text;
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public int value;
    }
}
