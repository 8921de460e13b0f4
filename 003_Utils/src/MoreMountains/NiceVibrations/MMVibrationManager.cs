using UnityEngine;
using System;

#pragma warning disable 1591
#pragma warning disable 0067

namespace MoreMountains.NiceVibrations
{
	/// <summary>
	/// A simple serializable class that contains a vibration pattern and its amplitudes
	/// </summary>
    [Serializable]
	public class MMNVAndroidWaveForm
	{
		public long[] Pattern;
		public int[] Amplitudes;
    }
	
	/// <summary>
	/// A static class used to detect the platform
	/// </summary>
	public static class MMNVPlatform
    {
        /// <summary>
        /// Always reports Android, so callers never branch on platform.
        /// </summary>
        public static bool Android()
        {
            return true;
        }
    }
}
