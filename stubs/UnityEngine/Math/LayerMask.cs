// Stand-in for the Unity engine (UnityEngine.LayerMask): a bit mask of layers; layer names from a fixed table.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		private static readonly object _lock = new object();
		private static readonly Dictionary<string, int> _layers = new Dictionary<string, int>
		{
			{ "Default", 0 },
			{ "TransparentFX", 1 },
			{ "Ignore Raycast", 2 },
			{ "Water", 4 },
			{ "UI", 5 },
		};
		private static int _nextLayer = 8;

		private int _mask;

		public int value => _mask;

		// Names not built in get the next free layer from 8 up, kept for the rest of the process.
		public static int NameToLayer(string layerName)
		{
			lock (_lock)
			{
				int layer;
				if (!_layers.TryGetValue(layerName, out layer))
				{
					layer = _nextLayer++;
					_layers.Add(layerName, layer);
				}
				return layer;
			}
		}

		public static implicit operator int(LayerMask mask)
		{
			return mask._mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask;
			mask._mask = intVal;
			return mask;
		}
	}
}
