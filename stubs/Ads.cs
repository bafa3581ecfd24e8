// Stand-in for the game's hook into the rewarded-ad service: no rewarded ad is ever ready.
public static class newAds {
	public static void checkRewarded() { }
}
