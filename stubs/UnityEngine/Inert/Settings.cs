// Stand-in for the Unity engine (UnityEngine.SystemInfo, QualitySettings): fixed device facts and kept settings.
using System;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string graphicsDeviceName
		{
			get { return "Stand-in"; }
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		// In megabytes.
		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}
	}

	public static class QualitySettings
	{
		public static int antiAliasing { get; set; }
		public static int vSyncCount { get; set; } = 1;

		public static int GetQualityLevel()
		{
			return 0;
		}
	}
}
