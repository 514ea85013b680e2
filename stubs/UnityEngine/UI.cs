// Stand-in for UnityEngine.UI (Unity's uGUI; Unity can't run here, nothing is drawn): Graphic colour and
// material, Text, Image, Button.onClick, Slider (value kept within min..max), Shadow and Outline, plus
// EngineHost.Click for the host to press a button as a player would.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        // Its own material (none unless set).
        public Material material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }
    }

    public class Text : Graphic
    {
        [SerializeField] private string m_Text = string.Empty;

        // null is kept as "", as in Unity.
        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }
    }

    public class Button : Behaviour
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
        }
    }

    public class Slider : Behaviour
    {
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;

        // Changing the range clamps the value into it again.
        public float minValue
        {
            get { return m_MinValue; }
            set
            {
                m_MinValue = value;
                this.value = m_Value;
            }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                m_MaxValue = value;
                this.value = m_Value;
            }
        }

        public float value
        {
            get { return m_Value; }
            set { m_Value = Mathf.Clamp(value, m_MinValue, m_MaxValue); }
        }
    }

    public class Shadow : Behaviour
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        public Color effectColor
        {
            get { return m_EffectColor; }
            set { m_EffectColor = value; }
        }
    }

    public class Outline : Shadow
    {
    }
}

namespace UnityEngine
{
    public static partial class EngineHost
    {
        // A player's tap on a button: its onClick runs if the Button on go is enabled on an active live
        // object. Returns whether it ran.
        public static bool Click(GameObject go)
        {
            if (go == null)
            {
                return false;
            }
            UI.Button button = go.GetComponent<UI.Button>();
            if (button == null || !button.isActiveAndEnabled)
            {
                return false;
            }
            foreach (UI.Button live in Live<UI.Button>())
            {
                if (ReferenceEquals(live, button))
                {
                    button.onClick.Invoke();
                    return true;
                }
            }
            return false;
        }
    }
}
