/*
 * Holds string fields describing one tweet, its author, retweeter, creation time and URLs, with no
 * behaviour.
 */
using UnityEngine;

public class TweetInfo {
    public string tweetId;
    public string tweetText;
    public string tweeterName;
	public string tweeterScreenName;
    public string tweeterImageUrl;
	public string retweeterName;
	public string retweeterScreenName;
    public string created;
    public string linkURL;

    public TweetInfo( ) {
    }
}
