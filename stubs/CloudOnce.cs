// Stand-in for CloudOnce cloud save (a sign-in service): the cloud variables live in memory and Save uploads nothing.
namespace CloudOnce {
	public static class CloudVariables {
		public static int hints, cloudLevel;
	}

	public static class Cloud {
		public static class Storage {
			public static void Save() { }
		}
	}
}
