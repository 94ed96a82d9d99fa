/*
 * Drives the magazine screen: a scrollable row of magazine covers, a content view listing a
 * magazine's articles, lore text or downloaded feed items, and the purchase of locked articles.
 * Magazines are read from localisation once into a static dictionary, and each cover's click opens
 * ShowMagazine. Every content builder first calls clearOldContent, which removes whatever the
 * previous builder made. It then stacks new prefab rows with SetAnchors and stores its own
 * clearOldContent for the next switch. The feed is fetched each time the screen is enabled, and
 * the status-bar button's label and behaviour follow whichever view is active.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine;

public class MagazineScreen : MonoBehaviour, OnLanguageChange
{
	/// <summary>
	/// The base address comes from a setting, with a literal fallback, and the fixed feed path is
	/// always appended to it.
	/// </summary>
	static string tweets_url { get { return (ParadoxAccountManager.Setting("MAGAZINE_FEED_URL", "magazine_feed.txt") ?? "http://services.example") + "/head/feeds/KoPP2/content"; } }
	const string ads_url = "http://203.0.113.100/ads.json";

	public GameObject magazinesView;
	public GameObject magContentView;

	public GameObject magazinePrefab;
	public GameObject magContentItemPrefab;
	public GameObject magContentLoreTextPrefab;
	public GameObject magContentTweetPrefab;

	public UIGrid magazinesHolder;
	public UIScrollView magazinesScrollView;
	public UICenterOnChild magazinesScrollViewCentering;

	public Transform magContentItemHolder;
	public UIScrollView magContentItemScrollView;
	public DMM_Magazine magContentMagazine;
	public UIWidget magContentContentColumn;
	public UIWidget magContentCoverColumn;
	public UIWidget magContentAdsColumn;
	public UIWidget goToTweetViewButton;

	public GameObject tweetLoadingIndicator;

	public List<UISprite> backgrounds;

	public List<GameObject> tweetViewObjects;
	public List<UITexture> realAds;
	public DMM_TweetLinks tweetLinksPopup;

	/// <summary>
	/// Static, so parsed feed items survive between enablements and instances. It stays null until
	/// the first successful fetch, which ShowTweetsView checks for.
	/// </summary>
	private static List<TweetInfo> tweets;

	/// <summary>
	/// Undo action for whatever the content view currently shows. It starts empty so the first
	/// builder can call it unconditionally.
	/// </summary>
	private Action clearOldContent = delegate { };
	private bool showingLoreText = false;
	/// <summary>
	/// Stays -1 until a magazine is opened. ShowMagazine returns early for ids not in the
	/// dictionary, so passing -1 shows nothing.
	/// </summary>
	private int currentlyShowingMagazine = -1;

	private DateTime lastUpdatedFeeds;

	void Awake()
	{
		Initialize();
		// Orders grid children by their hierarchy position, which is the creation order from
		// CreateMagazines.
		magazinesHolder.onCustomSort = (x, y) => x.GetSiblingIndex() - y.GetSiblingIndex();
		magazinesHolder.sorting = UIGrid.Sorting.Custom;
	}

	private bool initialized;
	/// <summary>
	/// Guarded so magazines are created only once per instance, even when GetArticle runs before
	/// Awake.
	/// </summary>
	public void Initialize()
	{
		if (initialized)
		{
			return;
		}
		CreateMagazines();
		initialized = true;
	}

	void OnEnable()
	{
		StatsCenter.MagazineAccessed();
		StartCoroutine(UpdateFeeds());
		ShowMagazinesView();
		ScreenResolutionChanged();

		JalririaResolutionChange.ResolutionChanged.Listen(ScreenResolutionChanged);
	}

	void Start()
	{
		AdjustAnchors();
	}

	void OnDisable()
	{
		SetStatusBarButtonText("Magazine_Open");
		JalririaResolutionChange.ResolutionChanged.Unlisten(ScreenResolutionChanged);
	}

	/// <summary>
	/// Lowers each background's top edge by the status bar height, rounded up. It subtracts from
	/// the current offset, so every call shifts the edge again; Start calls it once.
	/// </summary>
	void AdjustAnchors()
	{
		StatusBar statusBar = ScreenHelper.Instance.GetScreen<StatusBar>("Panel-StatusBar");

		int height = Mathf.CeilToInt(statusBar.StatusBarHeight);

		foreach (UISprite background in backgrounds)
		{
			background.topAnchor.absolute -= height;
		}
	}

	public Vector3 magazineScrollStartingOffset = new Vector3(170.1f, 0);

	private IEnumerator UpdateFeeds()
	{
		HTTPRequest request = new HTTPRequest(new Uri(tweets_url));
		request.AddHeader("Accept-Language", "en");
		request.Send();
		tweetLoadingIndicator.SetActive(true);
		// Waits for the request to finish. Meanwhile the loading indicator is on, which makes
		// ShowTweetsView refuse to open.
		yield return StartCoroutine(request);

		HTTPResponse response = request.Response;

		try
		{
			// On a missing response, or a status of 400 or above, tweets keeps its previous value.
			if (response != null && response.StatusCode < 400)
			{
				string responseString = response.DataAsText;
				JsonSerializerSettings jsonSettings = new JsonSerializerSettings
				{
					NullValueHandling = NullValueHandling.Ignore,
					MissingMemberHandling = MissingMemberHandling.Ignore,
					DefaultValueHandling = DefaultValueHandling.Include,
					ConstructorHandling = ConstructorHandling.Default,
				};

				List<TweetInfo> parsedTweets = JsonConvert.DeserializeObject<List<TweetInfo>>(responseString, jsonSettings);
				foreach (TweetInfo tweet in parsedTweets)
				{
					// Overwrites the raw timestamp with a relative string, so created no longer
					// holds a date afterwards. A timestamp in any other format throws; the finally
					// block still hides the indicator, and tweets is not replaced.
					DateTime dateCreated = DateTime.ParseExact(tweet.created, "ddd MMM dd HH:mm:ss zzz yyyy", System.Globalization.CultureInfo.InvariantCulture);
					string howLongAgo = JalririaExtensions.GetHowLongAgo(dateCreated);
					tweet.created = howLongAgo;
				}
				tweets = parsedTweets;
			}
		}
		finally
		{
			tweetLoadingIndicator.SetActive(false);
		}
	}

	private class MagazineStuff
	{
		public MagazineInfo magInfo;
		public DMM_Magazine magUI;
		/// <summary>
		/// Content rows keyed by article id. It is filled only while this magazine is listed, so
		/// unlock events can refresh the visible row.
		/// </summary>
		public Dictionary<string, DMM_MagContentItem> magContentUI = new Dictionary<string, DMM_MagContentItem>();
	}

	/// <summary>
	/// Static and cleared by CreateMagazines, so a new instance rebuilds it. Keys are magazine
	/// numbers starting at 1.
	/// </summary>
	static Dictionary<int, MagazineStuff> magazines = new Dictionary<int, MagazineStuff>();
	void CreateMagazines()
	{
		magazines.Clear();
		int idx = 1;
		MagazineInfo magInfo;
		// Reads magazines 1, 2, 3 and so on, stopping at the first number with no localisation
		// entry; a gap ends the list.
		while ((magInfo = MagazineInfo.ReadFromLocalisation(idx)) != null)
		{
			MagazineStuff stuff = new MagazineStuff();
			stuff.magInfo = magInfo;

			GameObject magGO = Instantiate(magazinePrefab) as GameObject;
			magGO.transform.SetParentKeepingLocalScale(magazinesHolder.transform);
			stuff.magUI = magGO.GetComponent<DMM_Magazine>();
			foreach (MagazineInfo.Article article in magInfo.Articles)
			{
				article.unlockedEvent += ArticleUnlockedHandler;
			}
			stuff.magUI.SetMagInfo(magInfo);

			// Copied into a local because idx keeps changing; without the copy every click closure
			// would see its final value.
			int magazineIndex = idx;
			UIEventListener.Get(magGO).onClick += X =>
			{
				MediaLibrary.Instance.PlayTapSound();
				ShowMagazine(magazineIndex);
			};

			magazines.Add(idx, stuff);
			++idx;
		}
	}

	void ArticleUnlockedHandler(MagazineInfo.Article article)
	{
		// Unlocks that happen while the screen is inactive are not applied to the UI here.
		if (!gameObject.activeInHierarchy) return;

		MagazineStuff magStuff = magazines[article.magazine.id];
		MagazineInfo magInfo = magStuff.magInfo;
		magStuff.magUI.SetMagInfo(magInfo);
		magContentMagazine.SetMagInfo(magInfo, true);

		DMM_MagContentItem contentItem;
		// Rebuilds the row only when the article's magazine is the one currently listed.
		if (magStuff.magContentUI.TryGetValue(article.id, out contentItem))
		{
			contentItem.SetArticle(article, () => this.SelectArticle(article));
		}
	}

	public MagazineInfo.Article GetArticle(string id)
	{
		this.Initialize();

		foreach (MagazineStuff magazine in magazines.Values)
		{
			foreach (MagazineInfo.Article article in magazine.magInfo.Articles)
			{
				if (article.id == id)
				{
					return article;
				}
			}
		}

		return null;
	}



	static MagazineInfo GetMagazine(int id)
	{
		MagazineStuff stuff = null;
		if (magazines.TryGetValue(id, out stuff))
		{
			return stuff.magInfo;
		}
		else
		{
			return null;
		}
	}

	void ShowMagazinesView()
	{
		SetActiveView(magazinesView);
		this.DelayedAction(() => this.magazinesScrollView.CenterScrollViewOnLocalPos(magazineScrollStartingOffset));
	}

	void ShowMagazine(int id)
	{
		if (!magazines.ContainsKey(id))
		{
			return;
		}
		currentlyShowingMagazine = id;
		SetActiveView(magContentView);
		// Must run before magContentUI.Add below. When the previous content was a magazine list,
		// this empties that magazine's row map, so reopening the same magazine cannot hit a
		// duplicate-key exception.
		clearOldContent();
		ScreenResolutionChanged();

		MagazineStuff magStuff = magazines[id];
		MagazineInfo magInfo = magStuff.magInfo;
		magContentMagazine.SetMagInfo(magInfo, true);
		UIWidget previous = null;
		magContentItemScrollView.ResetPosition();
		foreach (MagazineInfo.Article article in magInfo.Articles)
		{
			GameObject contentItemGO = Instantiate(magContentItemPrefab) as GameObject;
			contentItemGO.transform.SetParentKeepingLocalScale(magContentItemHolder);
			UIWidget widget = contentItemGO.GetComponent<UIWidget>();

			DMM_MagContentItem contentItem = contentItemGO.GetComponent<DMM_MagContentItem>();
			MagazineInfo.Article articleParam = article;
			// articleParam gives each click closure its own article.
			contentItem.SetArticle(article, () => this.SelectArticle(articleParam));
			contentItem.Update();
			magStuff.magContentUI.Add(article.id, contentItem);

			contentItemGO.transform.localPosition = new Vector3(0, 0);

			SetAnchors(previous, widget);
			previous = widget;
		}
		magContentItemScrollView.ResetPosition();

		// Captures this magStuff, so the next switch destroys these rows and empties this
		// magazine's row map.
		clearOldContent = () =>
		{
			magContentItemHolder.DestroyAllChildren();
			magStuff.magContentUI.Clear();
		};
	}

	void ShowLoreText(List<string> chapters)
	{
		clearOldContent();
		ScreenResolutionChanged();

		UIWidget previous = null;
		magContentItemScrollView.ResetPosition();
		foreach (string chapter in chapters)
		{
			string text = Language.Get(chapter, "MagazineContent");

			GameObject contentItemGO = Instantiate(magContentLoreTextPrefab) as GameObject;
			contentItemGO.transform.SetParentKeepingLocalScale(magContentItemHolder);
			UIWidget widget = contentItemGO.GetComponent<UIWidget>();

			DMM_MagContentLoreText contentItem = contentItemGO.GetComponent<DMM_MagContentLoreText>();
			contentItem.SetText(text);
			contentItem.Update();

			contentItemGO.transform.localPosition = new Vector3(0, 0);

			SetAnchors(previous, widget);
			previous = widget;
		}
		// Marks lore mode, so the status-bar button returns to the article list rather than to the
		// cover row.
		showingLoreText = true;
		magContentItemScrollView.ResetPosition();
		// A second, deferred reset follows the immediate one.
		this.DelayedAction(() => magContentItemScrollView.ResetPosition());

		clearOldContent = () =>
		{
			showingLoreText = false;
			magContentItemHolder.DestroyAllChildren();
		};
	}

	/// <summary>
	/// Every row stretches to the panel's width. The first row keeps its own vertical anchors. Each
	/// later row's top is tied to the previous row's transform and its bottom sits its own height
	/// below that, so rows chain downward at their prefab heights. Toggling enabled makes the
	/// widget run its enable path again with the new anchors.
	/// </summary>
	void SetAnchors(UIWidget previous, UIWidget widget)
	{
		widget.leftAnchor = magContentItemScrollView.panel.leftAnchor;
		widget.rightAnchor = magContentItemScrollView.panel.rightAnchor;
		if (previous != null)
		{
			int height = widget.height;
			widget.topAnchor.Set(previous.transform, 0f, 0f);
			widget.bottomAnchor.Set(previous.transform, 0f, -height);
			widget.enabled = false;
			widget.enabled = true;
		}
	}

	void ShowTweetsView()
	{
		// Does nothing while the feed is still loading or before any fetch has succeeded.
		if (tweetLoadingIndicator.activeInHierarchy || tweets == null)
		{
			return;
		}
		SetActiveView(magContentView);
		PaperosDailyInfo paperosDailyInfo = new PaperosDailyInfo();
		magContentMagazine.SetMagInfo(paperosDailyInfo, true);
		clearOldContent();
		ScreenResolutionChanged();

		tweetViewObjects.ForEach(X => X.SetActive(true));
		UIWidget previous = null;
		magContentItemScrollView.ResetPosition();
		foreach (TweetInfo tweet in tweets)
		{
			GameObject contentChildGO = Instantiate(magContentTweetPrefab) as GameObject;
			contentChildGO.transform.SetParentKeepingLocalScale(magContentItemHolder);
			UIWidget widget = contentChildGO.GetComponent<UIWidget>();

			DMM_MagContentTweet contentChild = contentChildGO.GetComponent<DMM_MagContentTweet>();
			contentChild.SetTweet(tweet);
			contentChild.Update();

			contentChildGO.transform.localPosition = new Vector3(0, 0);

			SetAnchors(previous, widget);
			previous = widget;

			TweetInfo tweetParam = tweet;

			UIEventListener.Get(contentChildGO).onClick += X =>
			{
				MediaLibrary.Instance.PlayTapSound();
				TweetClicked(tweetParam);
			};
		}
		magContentItemScrollView.ResetPosition();

		clearOldContent = () =>
		{
			// The undo action also hides the feed-only objects that were shown at the start of
			// this method.
			tweetViewObjects.ForEach(X => X.SetActive(false));
			magContentItemHolder.DestroyAllChildren();
		};
	}

	private void ScreenResolutionChanged()
	{
		// For example, 1920x1080 gives 1.78: the cover and ads columns are shown and the content
		// is inset 154 on each side. 1024x768 gives 1.33: the columns are hidden and the content
		// spans the full width.
		float ratio = (float) Screen.width / (float) Screen.height;
		bool shouldShow = ratio > 1.4f;
		if (shouldShow)
		{
			magContentContentColumn.rightAnchor.absolute = -154;
			magContentContentColumn.leftAnchor.absolute = 154;
		}
		else
		{
			magContentContentColumn.rightAnchor.absolute = 0;
			magContentContentColumn.leftAnchor.absolute = 0;
		}
		magContentAdsColumn.gameObject.SetActive(shouldShow);
		magContentCoverColumn.gameObject.SetActive(shouldShow);
		this.DelayedAction(() => magContentItemScrollView.UpdateScrollbars(true));
	}

	void TweetClicked(TweetInfo tweet)
	{
		tweetLinksPopup.Show(tweet);
	}

	public void Update()
	{
		// Controller scrolling is vertical in the content view and horizontal on the cover row.
		if (this.magContentView.activeInHierarchy)
		{
			Helper.ControllerScroll(this.magContentItemScrollView, false, true);
		}
		else if (this.magazinesView.activeInHierarchy)
		{
			Helper.ControllerScroll(this.magazinesScrollView, true, false);

			bool leftBumper = InControl.InputManager.ActiveDevice.LeftBumper.WasReleased;
			bool rightBumper = InControl.InputManager.ActiveDevice.RightBumper.WasReleased;
			if (leftBumper || rightBumper)
			{
				GameObject centeredObject = this.magazinesScrollViewCentering.centeredObject;
				int currentIndex = centeredObject.transform.GetSiblingIndex();
				int newIndex = leftBumper ? currentIndex - 1 : currentIndex + 1;
				// Bumpers move the centred cover by one sibling, clamped to the ends. Pressing the
				// left bumper on the first cover computes -1, which clamps back to 0.
				newIndex = Mathf.Clamp(newIndex, 0, this.magazinesScrollViewCentering.transform.childCount - 1);
				this.magazinesScrollViewCentering.CenterOn(this.magazinesScrollViewCentering.transform.GetChild(newIndex));
			}
		}
	}

	void PopulateRealAds()
	{
		foreach (UITexture realAd in realAds)
		{
			realAd.mainTexture = null;
		}
	}

	void ClickedAd(string url)
	{
		Application.OpenURL(url);
	}


	void SetActiveView(GameObject view)
	{
		// Passing any view other than these two deactivates both.
		bool contentActive = magContentView == view;
		bool magazinesActive = magazinesView == view;
		magContentView.SetActive(contentActive);
		magazinesView.SetActive(magazinesActive);
		// The button reads back in the content view and close otherwise. OnDisable resets it to
		// the open label.
		string key = contentActive ? "Magazine_Back" : "Magazine_Close";
		SetStatusBarButtonText(key);
	}

	void SelectArticle(MagazineInfo.Article article)
	{
		// Error articles do nothing and Text articles show at once. Any other type is shown as
		// text once bought, and otherwise goes through purchase.
		switch (article.contentType)
		{
			case MagazineInfo.Article.ContentType.Error:
				break;
			case MagazineInfo.Article.ContentType.Text:
				ShowLoreText(article.content);
				break;
			default:
				if (DMM_PurchaseHandler.IsBought(article))
					goto case MagazineInfo.Article.ContentType.Text;
				StartCoroutine(PurchaseArticle(article));
				break;
		}
	}

	IEnumerator PurchaseArticle(MagazineInfo.Article article, bool skipConfirm = false)
	{
		// Affordability is checked before the confirmation popup, so a player short of gold never
		// sees the price prompt.
		if (!GameManager.Instance.CanAfford(article.price))
		{
			Helper.ShowGetMoreGoldQuestion(string.Empty);
			yield break;
		}

		bool confirmed = skipConfirm;
		if (!skipConfirm)
		{
			// Fills the [price] and [item] placeholders with the formatted price and the title,
			// each wrapped in markup tags.
			string message = Language.Get("Magazine_Buy_Message").Replace("[price]", "[000000]" + Helper.NumberToHuman(article.price) + "[-]").Replace("[item]", "[22AA22]" + article.Title + "[-]");
			Popup.QuestionOptions options = new Popup.QuestionOptions();
			PopupQuestion popup = PopupQuestion.Show(options.Title(Language.Get("Magazine_Buy_Title")).Message(message));
			yield return StartCoroutine(popup.Result.Wait);
			confirmed = popup.Result.Value.data.yes;
		}

		// The article is unlocked only after both confirmation and a successful purchase.
		if (confirmed && DMM_PurchaseHandler.Purchase(article))
		{
			article.Unlocked();
		}
	}


	public void OnLanguageChange()
	{
		// Null keeps the current key and only re-translates the label.
		SetStatusBarButtonText(null);
		foreach (MagazineStuff magazine in magazines.Values)
		{
			magazine.magUI.SetMagInfo(magazine.magInfo, true);
		}
	}

	private void SetStatusBarButtonText(string localisationKey)
	{
		StatusBar statusBar = ScreenHelper.Instance.GetScreen<StatusBar>("Panel-StatusBar");
		LabelLocalization localization = statusBar.magazineBtnLabel.GetComponent<LabelLocalization>();
		// A null or empty key keeps the existing one.
		if (!string.IsNullOrEmpty(localisationKey))
		{
			localization.key = localisationKey;
		}
		localization.OnLanguageChange();
	}

	public void StatusBarButtonClicked()
	{
		// From another panel the button opens the magazine. Inside it, the cover row backs out of
		// the panel, lore text returns to that magazine's article list, and an article list or the
		// feed returns to the cover row.
		if (ScreenHelper.Instance.CurrentPanelState != PanelStates.Magazine)
		{
			ScreenHelper.Instance.Trigger(PanelStates.Magazine);
		}
		else
		{
			if (magazinesView.activeInHierarchy)
			{
				ScreenHelper.Instance.Trigger(PanelStates.Back);
			}
			else if (magContentView.activeInHierarchy)
			{
				if (showingLoreText)
				{
					ShowMagazine(currentlyShowingMagazine);
				}
				else
				{
					SetActiveView(magazinesView);
				}
			}
		}
	}
}
