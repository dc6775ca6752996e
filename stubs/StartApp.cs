// Stand-in for the StartApp ad SDK, which can't be had here: it shows no ad, it writes out each one asked
// for and keeps whether an interstitial is open, so that the back key can close it.
using System;

namespace StartApp
{
	public static class StartAppWrapper
	{
		private static bool _showing;

		public static void init()
		{
			Console.WriteLine("StartApp: initialised");
		}
		public static void loadAd()
		{
			Console.WriteLine("StartApp: interstitial loaded");
		}
		public static void showAd()
		{
			_showing = true;
			Console.WriteLine("StartApp: interstitial shows");
		}
		// Closes an open interstitial and answers true; answers false when none is open.
		public static bool onBackPressed(string gameObjectName)
		{
			if (!_showing) {
				return false;
			}
			_showing = false;
			Console.WriteLine("StartApp: interstitial closed");
			return true;
		}
	}
}
