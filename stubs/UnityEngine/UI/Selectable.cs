// Stand-in for the Unity engine (UnityEngine.UI selectables): a slider keeps its clamped value and raises its change event; no input is read.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField]
        private Graphic m_TargetGraphic;

        public Image image
        {
            get { return m_TargetGraphic as Image; }
        }
    }

    public class Button : Selectable
    {
    }

    public class Slider : Selectable
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private Direction m_Direction;
        [SerializeField]
        private float m_MinValue;
        [SerializeField]
        private float m_MaxValue = 1f;
        [SerializeField]
        private float m_Value;
        [SerializeField]
        private SliderEvent m_OnValueChanged = new SliderEvent();

        public Direction direction
        {
            get { return m_Direction; }
            set { m_Direction = value; }
        }

        public float minValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; Set(m_Value); }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; Set(m_Value); }
        }

        public float value
        {
            get { return m_Value; }
            set { Set(value); }
        }

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        /// <summary>
        /// Unity's Slider also rounds to whole numbers when wholeNumbers is set and updates its
        /// fill and handle visuals here; this stub only clamps, stores and invokes onValueChanged.
        /// </summary>
        private void Set(float input)
        {
            float clamped = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (clamped == m_Value)
            {
                return;
            }
            m_Value = clamped;
            if (m_OnValueChanged != null)
            {
                m_OnValueChanged.Invoke(clamped);
            }
        }
    }
}
