using UnityEngine;

// One post of the community feed in the magazine: who wrote (or passed on) it, when, and its text.
public class DMM_MagContentTweet : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel textLabel;
	public UILabel createdLabel;
	public UILabel retweetLabel;

	private TweetInfo tweet;

	public void SetTweet(TweetInfo tweet)
	{
		this.tweet = tweet;
		Update();
	}

	public void Update()
	{
		if (tweet == null)
			return;
		nameLabel.text = tweet.tweeterName + " @" + tweet.tweeterScreenName;
		textLabel.text = tweet.tweetText;
		if (createdLabel != null)
			createdLabel.text = tweet.created;
		if (retweetLabel != null)
		{
			retweetLabel.gameObject.SetActive(!string.IsNullOrEmpty(tweet.retweeterName));
			retweetLabel.text = tweet.retweeterName;
		}
	}
}
