// Stand-in for UnityEngine.UI controls (Button, Toggle, InputField, Slider, Dropdown, ScrollRect, LayoutElement): state plus working events.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Button : UIBehaviour
	{
		public UnityEvent onClick = new UnityEvent();
	}

	public class Toggle : UIBehaviour
	{
		public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
		private bool m_IsOn = true;

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value)
				{
					return;
				}
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Slider : UIBehaviour
	{
		public UnityEvent<float> onValueChanged = new UnityEvent<float>();
		private float m_Value;

		public float value
		{
			get { return m_Value; }
			set
			{
				if (m_Value == value)
				{
					return;
				}
				// No clamping here: Unity's Slider keeps its value within minValue and maxValue, 0
				// to 1 by default, and rounds it when whole numbers are set.
				m_Value = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Dropdown : UIBehaviour
	{
		public int value;
	}

	public class InputField : UIBehaviour
	{
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		public OnValidateInput onValidateInput;
		public UnityEvent<string> onValueChanged = new UnityEvent<string>();
		public UnityEvent<string> onEndEdit = new UnityEvent<string>();
		private string m_Text = string.Empty;

		public string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? string.Empty;
				if (m_Text == value)
				{
					return;
				}
				m_Text = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public float horizontalNormalizedPosition;
		public float verticalNormalizedPosition;
		public Vector2 velocity;
	}

	public class LayoutElement : UIBehaviour
	{
		public float minWidth = -1f;
	}
}
