/*
 * A popup of link buttons for one tweet. Show rebuilds it: the template button opens the tweet,
 * then clones are stacked beneath for the retweeter if there is one, the original author and any
 * link in the text. The background is stretched to the last button and the popup panel state is
 * triggered. Close hides it and steps back if the popup state is still current; Update closes it
 * when the Action3 input is released. Every link is logged through StatsCenter before it opens.
 */
using UnityEngine;

public class DMM_TweetLinks : MonoBehaviour
{
    const string tweetUrlFormat = "twitter://status?id={0}";
    const string tweetUrlFormatWeb = "http://twitter.com/status/status/{0}";
    const string twitterUserUrlFormat = "twitter://user?screen_name={0}";
    const string twitterUserUrlFormatWeb = "http://twitter.com/{0}";
    public UISprite bg;
    public GameObject firstButton;
    public Transform buttonNest;
    TweetInfo tweet;
    public Vector3 offset = new Vector3(0, -28);
    public void Show(TweetInfo tweet)
    {
        this.tweet = tweet;
        // Clears clones left from the last Show and resets the template's listener, so buttons and
        // handlers don't pile up.
        buttonNest.DestroyAllChildren();
        UIEventListener.Get(firstButton).onClick = null;
        firstButton.transform.GetChild(0).GetComponent<UILabel>().text = Language.Get("Magazine_TweetLinks_Tweet", "Interface");
        var position = firstButton.transform.localPosition;
        // Example: template at y 0 with offset -28 puts the retweeter at -28 and the author at
        // -56, or the author at -28 when there is no retweeter.
        position += offset;
        UIEventListener.Get(firstButton).onClick = (GO) =>
        {
            OpenTweet();
        };
        if (!string.IsNullOrEmpty(tweet.retweeterName))
        {
            CreateButton(ref position, "@" + tweet.retweeterScreenName, OpenRetweeter);
        }
        var lastButton = CreateButton(ref position, "@" + tweet.tweeterScreenName, OpenOriginalTweeter);
        if (!string.IsNullOrEmpty(tweet.linkURL))
        {
            lastButton = CreateButton(ref position, tweet.linkURL, OpenLinkInText);
        }
        // The background's bottom sits 20 below the last button, so it grows with the button
        // count.
        bg.bottomAnchor.Set(lastButton.transform, 0, -20);
        bg.ResetAndUpdateAnchors();
        gameObject.SetActive(true);
        ScreenHelper.Instance.Trigger(PanelStates.Popup);
    }
    public void Close()
    {
        gameObject.SetActive(false);
        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Popup)
            ScreenHelper.Instance.Trigger(PanelStates.Back);
    }
    void Update()
    {
        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Popup && InControl.InputManager.ActiveDevice.Action3.WasReleased)
        {
            Close();
        }
    }
    /// <summary>
    /// Clones the template, places the clone at localPosition and then moves the ref position down
    /// one offset, so the next call lands beneath it. It replaces the listener the clone copied.
    /// </summary>
    GameObject CreateButton(ref Vector3 localPosition, string text, System.Action function)
    {
        var go = Instantiate(firstButton) as GameObject;
        go.transform.SetParentKeepingLocalScale(buttonNest);
        go.transform.localPosition = localPosition;
        localPosition += offset;
        go.transform.GetChild(0).GetComponent<UILabel>().text = text;
        UIEventListener.Get(go).onClick = (GO) => function();
        return go;
    }

    enum LinkType
    {
        Tweet, User
    }
    public void OpenTweet()
    {
        MediaLibrary.Instance.PlayTapSound();
        OpenUrl(GetLink(LinkType.Tweet, tweet.tweetId));
    }
    public void OpenRetweeter()
    {
        MediaLibrary.Instance.PlayTapSound();
        OpenUrl(GetLink(LinkType.User, tweet.retweeterScreenName));
    }
    public void OpenOriginalTweeter()
    {
        MediaLibrary.Instance.PlayTapSound();
        OpenUrl(GetLink(LinkType.User, tweet.tweeterScreenName));
    }
    public void OpenLinkInText()
    {
        MediaLibrary.Instance.PlayTapSound();
        OpenUrl(tweet.linkURL);
    }

    void OpenUrl(string url)
    {
        StatsCenter.TwitterLinkOpened(url);
        Application.OpenURL(url);
    }

    /// <summary>
    /// Both format getters return only the web formats.
    /// </summary>
    string GetTweetUrlFormat()
    {
        return tweetUrlFormatWeb;
    }
    string GetTwitterUserFormat()
    {
        return twitterUserUrlFormatWeb;
    }
    /// <summary>
    /// Fills {0} of the chosen format with param, a tweet id or a screen name; the default branch
    /// returns an empty string.
    /// </summary>
    string GetLink(LinkType type, string param)
    {
        string url;
        switch (type)
        {
            case LinkType.Tweet: url = GetTweetUrlFormat(); break;
            case LinkType.User: url = GetTwitterUserFormat(); break;
            default: return string.Empty;
        }
        return string.Format(url, param);
    }
}
