// Stands in for the Upsight SDK (analytics and push notifications): calls are accepted and dropped.
public static class Upsight
{
	public static void init(string appToken, string appSecret, string gcmProjectNumber) { }
	public static void registerForPushNotifications() { }
}
