// Stands in for Google Play Games (sign-in, achievements): the service is out of reach, so the player is never signed in.
namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		static PlayGamesPlatform instance;

		public static PlayGamesPlatform Activate()
		{
			if (instance == null) instance = new PlayGamesPlatform();
			return instance;
		}

		public void SignOut() { }
	}
}
