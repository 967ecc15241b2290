// Stand-in for the Unity engine (UnityEngine.UI.Button, Toggle, Slider, Dropdown): values and events are kept; there is no pointer input.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Button : MonoBehaviour
	{
		private Owned<UnityEvent> _onClick;

		// Listeners are this button's own: a copy made by Instantiate starts with none.
		public UnityEvent onClick
		{
			get { return Owned<UnityEvent>.Get(ref _onClick, this, original => new UnityEvent()); }
		}
	}

	public class Toggle : MonoBehaviour
	{
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		private bool _isOn;
		private Owned<ToggleEvent> _onValueChanged;

		public ToggleEvent onValueChanged
		{
			get { return Owned<ToggleEvent>.Get(ref _onValueChanged, this, original => new ToggleEvent()); }
		}

		public bool isOn
		{
			get { return _isOn; }
			set
			{
				if (_isOn == value)
				{
					return;
				}
				_isOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Slider : MonoBehaviour
	{
		public class SliderEvent : UnityEvent<float>
		{
		}

		private float _value;
		private Owned<SliderEvent> _onValueChanged;

		public SliderEvent onValueChanged
		{
			get { return Owned<SliderEvent>.Get(ref _onValueChanged, this, original => new SliderEvent()); }
		}
		/// <summary>
		/// Changing minValue or maxValue does not re-clamp value here; Unity's Slider clamps the
		/// current value to the new range.
		/// </summary>
		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;

		public float value
		{
			get { return _value; }
			set
			{
				float clamped = Mathf.Clamp(value, minValue, maxValue);
				if (_value == clamped)
				{
					return;
				}
				_value = clamped;
				onValueChanged.Invoke(clamped);
			}
		}
	}

	public class Dropdown : MonoBehaviour
	{
		public class DropdownEvent : UnityEvent<int>
		{
		}

		private readonly List<string> _options = new List<string>();
		private int _value;
		private Owned<DropdownEvent> _onValueChanged;

		public DropdownEvent onValueChanged
		{
			get { return Owned<DropdownEvent>.Get(ref _onValueChanged, this, original => new DropdownEvent()); }
		}

		public int value
		{
			get { return _value; }
			set
			{
				int clamped = Mathf.Clamp(value, 0, Mathf.Max(0, _options.Count - 1));
				if (_value == clamped)
				{
					return;
				}
				_value = clamped;
				onValueChanged.Invoke(clamped);
			}
		}

		public void AddOptions(List<string> options)
		{
			_options.AddRange(options);
		}
	}
}
