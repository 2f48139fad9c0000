// Stand-in for UnityEngine.UI.Dropdown: holds its options and selected index (no list is shown).
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public string text { get { return m_Text; } set { m_Text = value; } }
        }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;

        public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
        /// <summary>
        /// Stores any int, with no clamping and no change event, unlike Unity's Dropdown.
        /// </summary>
        public int value { get { return m_Value; } set { m_Value = value; } }

        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }
    }
}
