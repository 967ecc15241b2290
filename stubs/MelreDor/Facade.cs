// Stand-in for the publisher SDK's native facade (MelreDor.Facade): no native GUI, movie or analytics service behind it.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace MelreDor
{
	public static class Facade
	{
		// No parental lock and no modal is ever shown.
		public static bool IsParentalLockVisible()
		{
			return false;
		}

		public static bool IsModalOpen()
		{
			return false;
		}

		// No movie player and no native GUI: each request is written to the log and returns at once.
		public static void PlayIntroMovie(string clipName)
		{
			Debug.Log("[SDK] PlayIntroMovie " + clipName);
		}

		public static void OnApplicationStart()
		{
			Debug.Log("[SDK] OnApplicationStart");
		}

		public static void ShowGUI(bool showCrossPromo, bool showParentArea)
		{
			Debug.Log("[SDK] ShowGUI crossPromo=" + showCrossPromo + " parentArea=" + showParentArea);
		}

		public static void HideGUI(bool hideCrossPromo)
		{
			Debug.Log("[SDK] HideGUI crossPromo=" + hideCrossPromo);
		}

		// Writes the event and its parameters to the log instead of sending them.
		public static void TrackEvent(string eventName, Dictionary<string, object> parameters, bool flush)
		{
			var text = new StringBuilder("[Analytics] ").Append(eventName);
			if (parameters != null)
			{
				foreach (var pair in parameters)
				{
					text.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
				}
			}
			Debug.Log(text.ToString());
		}
	}
}
