// Stand-in for the Unity engine (UnityEngine.Gradient): colour and alpha keys blended linearly.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Only alpha keys can be set here, so Evaluate always gives white with the blended alpha,
	/// whereas Unity also exposes colorKeys and a blend mode.
	/// </summary>
	public class Gradient
	{
		private GradientColorKey[] _colorKeys =
		{
			new GradientColorKey(Color.white, 0f),
			new GradientColorKey(Color.white, 1f),
		};
		private GradientAlphaKey[] _alphaKeys =
		{
			new GradientAlphaKey(1f, 0f),
			new GradientAlphaKey(1f, 1f),
		};

		// Copies; set the whole array to change keys.
		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])_alphaKeys.Clone(); }
			set
			{
				_alphaKeys = (GradientAlphaKey[])value.Clone();
				Array.Sort(_alphaKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public Color Evaluate(float time)
		{
			Color c = Color.white;
			int n = _colorKeys.Length;
			if (n > 0)
			{
				int i = 0;
				while (i < n && _colorKeys[i].time < time)
				{
					i++;
				}
				if (i == 0)
				{
					c = _colorKeys[0].color;
				}
				else if (i == n)
				{
					c = _colorKeys[n - 1].color;
				}
				else
				{
					GradientColorKey k0 = _colorKeys[i - 1];
					GradientColorKey k1 = _colorKeys[i];
					c = Color.Lerp(k0.color, k1.color, (time - k0.time) / (k1.time - k0.time));
				}
			}
			float alpha = 1f;
			int m = _alphaKeys.Length;
			if (m > 0)
			{
				int i = 0;
				while (i < m && _alphaKeys[i].time < time)
				{
					i++;
				}
				if (i == 0)
				{
					alpha = _alphaKeys[0].alpha;
				}
				else if (i == m)
				{
					alpha = _alphaKeys[m - 1].alpha;
				}
				else
				{
					GradientAlphaKey k0 = _alphaKeys[i - 1];
					GradientAlphaKey k1 = _alphaKeys[i];
					alpha = Mathf.Lerp(k0.alpha, k1.alpha, (time - k0.time) / (k1.time - k0.time));
				}
			}
			c.a = alpha;
			return c;
		}
	}
}
