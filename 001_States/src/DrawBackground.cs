using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Changing the background.
/// 
/// Does the animations when entering a new place.
/// </summary>
public class DrawBackground : MonoBehaviour {
    public static string lastPlace;

    // logo
    [SerializeField] private GameObject _logo;

    /// <summary>
    /// Current background.
    /// </summary>
    public GameObject currBackground;

    /// <summary>
    /// Square of the fade animation.
    /// </summary>
    public GameObject fadeSprite;

    /// <summary>
    /// Order of the fade animation.
    /// </summary>
    public Transform nest;

    private float timer;

    /// <summary>
    /// Occurs when the background is changed. Passes the new background image name.
    /// </summary>
    public static event Action<string> BackgroundChanged = (_) => { };

    private static DrawBackground instance;

    /// <summary>
    /// The current instance.
    /// </summary>
    public static DrawBackground Instance
    {
        get { return instance; }
    }

    void Awake()
    {
        instance = this;
    }

    void OnEnable()
    {
        GameManager.PlaceChanged += HandlePlaceChanged;
    }

    void OnDisable()
    {
        GameManager.PlaceChanged -= HandlePlaceChanged;
    }

    private Place queuedPlace;

    public static bool ChangingBackground
    {
        get;
        private set;
    }

    void Update()
    {
        // show the logo only in the main menu
        PanelStates state = ScreenHelper.Instance.CurrentPanelState;
        bool show = (state == PanelStates.MainMenu) && !ChangingBackground;
        _logo.SetActive(show);
    }

    private void HandlePlaceChanged(Place newPlace)
    {
        StartChangeBackground(newPlace);
    }

    /// <summary>
    /// Triggers a background reset and animation.
    /// </summary>
    public void ForceBackgroundRefresh()
    {
        StartChangeBackground(GameManager.Instance.placeGO);
    }

    private bool StateShowsPlaceBanner(PanelStates state)
    {
        switch (state)
        {
            case PanelStates.MainMenu:
            case PanelStates.Tavern:
            case PanelStates.Credits:
                return false;
            default:
                return true;
        }
    }

    private void StartChangeBackground(Place newPlace)
    {
        if (newPlace == null)
        {
            return;
        }

        if (ChangingBackground)
        {
            // store for when done
            this.queuedPlace = newPlace;
            return;
        }

        StartCoroutine(ChangeBackground(newPlace));
    }

    private IEnumerator ChangeBackground(Place newPlace)
    {
        // block input
        ChangingBackground = true;
    GameManager.EnableInput(false);

        // this stack stores the fade sprites to animate their destruction later
        Stack<GameObject> fadeSprites = new Stack<GameObject>();

        // only need anim transition if we already have a background
        bool skipTransitionAnim = (currBackground == null);
        if (!skipTransitionAnim)
        {
            // show anim
            yield return StartCoroutine(SquareAnimationVisible(fadeSprites));
        }

        // actually change stuff
        yield return StartCoroutine(DoBackgroundSwap(newPlace));

        // show location name
        if (newPlace != null)
        {
            string placeName = newPlace.placeName;

            if (StateShowsPlaceBanner(ScreenHelper.Instance.CurrentPanelState) &&
                !(newPlace is Dungeon))
            {
                LocationNameAnimation.ShowPlaceName(placeName);
            }
        }

        // reverse transition
        if (!skipTransitionAnim)
        {
            yield return StartCoroutine(SquareAnimationHide(fadeSprites));
        }

        // enable input
        GameManager.EnableInput(true);
        ChangingBackground = false;

        // start a new change if needed
        StartChangeBackground(queuedPlace);
        queuedPlace = null;
    }

    /// <summary>
    /// Two coroutines for Animation the transition between backgrounds using squares
    /// coming in from both sides.
    /// </summary>
    private IEnumerator SquareAnimationVisible(Stack<GameObject> fadeSprites)
    {
        // Get the screen coordinates
        Vector3[] camWorldCorners = NGUITools.GetWorldCorners(Camera.main, 0f);
        Vector3 screenTopLeft = nest.InverseTransformPoint(camWorldCorners[1]);
        Vector3 screenBottomRight = nest.InverseTransformPoint(camWorldCorners[3]);
        Vector3 screenMiddle = Vector3.Lerp(screenTopLeft, screenBottomRight, 0.5f);

        UISprite sprite = fadeSprite.GetComponent<UISprite>();

        // calculate number of rows and columns needed to fill screen evenly
        int rows = Mathf.CeilToInt((screenTopLeft.y - screenBottomRight.y) / sprite.height);
        int columns = Mathf.CeilToInt((screenBottomRight.x - screenTopLeft.x) / sprite.width);

        // if either are even, round them up to nearest odd to evenly fill the screen
        columns += (1 - columns % 2); // + 1 if even
        rows += (1 - rows % 2); // + 1 if even

        // we start with adding a square to the top left
        Vector3 tlPos = screenMiddle + new Vector3(-(columns - 1) * sprite.width / 2f, (rows - 1) * sprite.height / 2f);
        tlPos.y -= ScreenHelper.Instance.GetScreen<StatusBar>("Panel-StatusBar").StatusBarHeight / 2f;
        // and then itterate inwards toward the bottom right
        Vector3 brPos = tlPos + new Vector3((columns - 1) * sprite.width, -(rows - 1) * sprite.height);

        int x = 0;
        int y = 0;

        while ((x + y * columns) < (rows * columns) / 2)
        {
            GameObject go = NGUITools.AddChild(nest.gameObject, fadeSprite);
            UISprite goSprite = go.GetComponent<UISprite>();
            goSprite.width += 2;
            goSprite.height += 2;
            go.transform.localPosition = (tlPos + new Vector3(x * sprite.width, -y * sprite.height));
            fadeSprites.Push(go);

            go = NGUITools.AddChild(nest.gameObject, fadeSprite);
            goSprite = go.GetComponent<UISprite>();
            goSprite.width += 2;
            goSprite.height += 2;
            go.transform.localPosition = (brPos + new Vector3(-x * sprite.width, y * sprite.height));
            fadeSprites.Push(go);

            x++;

            if (x >= columns)
            {
                y++;
                x = 0;
            }

            yield return new WaitForSeconds(0.009f);
        }
    }

    private IEnumerator DoBackgroundSwap(Place newPlace)
    {
        var gameManager = GameManager.Instance;
        var saveManager = SaveManager.Instance;

        // ...remove the old background
        if (currBackground != null) Destroy(currBackground);

        // These prefabs have a UI panel for the picture
        while (!ScreenHelper.Initialized)
        {
            yield return null;
        }

        string background = newPlace == null ? "Background_ThroneRoom" : newPlace.backgroundImage;

        GameObject prefab = Resources.Load("Backgrounds/" + background, typeof(GameObject)) as GameObject;
        currBackground = Instantiate(prefab) as GameObject;
        currBackground.transform.parent = ScreenHelper.Instance.GetScreen("Panel-Background").transform;
        currBackground.transform.localScale = prefab.transform.localScale;
        currBackground.transform.localPosition = Vector3.zero;

        if (BackgroundChanged != null)
        {
            BackgroundChanged(background);
        }

        // turn on any variations
        var variation = currBackground.GetComponentInChildren<LocationVariationContainer>();
        if (variation != null)
        {
            int visitCount = 0;
            if (saveManager.CampaignSave != null && saveManager.CampaignSave.PlacesVisited.TryGetValue(newPlace.name, out visitCount))
            {
                variation.ShowRandomVariation(visitCount > gameManager.PlaceVariationVisitRequirement);
            }
        }

        // turn on any required backgrounds
        if (newPlace != null)
        {
            if (newPlace.questRequiredBackgroundEffect.questName != string.Empty &&
                newPlace.questRequiredBackgroundEffect.bgEffectName != string.Empty)
            {
                bool questCompleted = saveManager.CampaignSave != null &&
                    saveManager.CampaignSave.CompletedQuests.Contains(newPlace.questRequiredBackgroundEffect.questName);
                GameObject backgroundEffect =
                  currBackground.transform.FindChild(newPlace.questRequiredBackgroundEffect.bgEffectName).gameObject;
                backgroundEffect.SetActive(questCompleted);
            }
        }

        // Release assets no longer referenced by the previous background
        Resources.UnloadUnusedAssets();
    }

    private IEnumerator SquareAnimationHide(Stack<GameObject> fadeSprites)
    {
        while (fadeSprites.Count > 0)
        {
            Destroy(fadeSprites.Pop());

            yield return new WaitForSeconds(0.009f);
        }
    }
}
