// Stand-in for the Chartboost ad SDK, which can't be had here: it shows no ad, it writes out the one asked for.
using System;

namespace ChartboostSDK
{
	public enum CBLocation
	{
		HomeScreen
	}

	public static class Chartboost
	{
		public static void showInterstitial(CBLocation location)
		{
			Console.WriteLine("Chartboost interstitial: " + location);
		}
	}
}
