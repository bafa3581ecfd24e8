// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): sends nothing.
namespace GameAnalyticsSDK {
	public enum GAProgressionStatus { Start }

	public static class GameAnalytics {
		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01) { }
	}
}
