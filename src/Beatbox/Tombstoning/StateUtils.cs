using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Tombstoning
{
	/// <summary>
	/// Keeps control values in a page's State under the control's name, so they survive tombstoning.
	/// </summary>
	public static class StateUtils
	{
		public static void PreserveState(IDictionary<string, object> state, ToggleButton toggle)
		{
			state[toggle.Name] = toggle.IsChecked;
		}

		public static void RestoreState(IDictionary<string, object> state, ToggleButton toggle)
		{
			if (state.ContainsKey(toggle.Name))
				toggle.IsChecked = (bool?)state[toggle.Name];
		}

		public static void PreserveState(IDictionary<string, object> state, Slider slider)
		{
			state[slider.Name] = slider.Value;
		}

		// defaultValue is used when the State holds no value for the slider.
		public static void RestoreState(IDictionary<string, object> state, Slider slider, double defaultValue)
		{
			object value;
			slider.Value = state.TryGetValue(slider.Name, out value) ? (double)value : defaultValue;
		}
	}
}
