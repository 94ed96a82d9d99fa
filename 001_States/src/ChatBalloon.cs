/*
 * Shows one chat bubble. Create instantiates the panel under the screen root, and Init sizes the
 * bubble to its text, places it over options.target and can show the speaker's sprite.
 * UpdatePosition runs right away and again on each screen orientation change. The listener is
 * added in Init and removed in OnDisable. Empty text hides every child instead of laying anything
 * out. Start reads options, so Init has to run first, as it does in Create.
 */
using UnityEngine;

public class ChatBalloon : MonoBehaviour {
    [SerializeField]
    UILabel textLabel;
    [SerializeField]
    UILabel sizeCalcLabel;
    [SerializeField]
    UISprite balloonSprite;
    [SerializeField]
    UISprite balloonTail;
    [SerializeField]
    Transform background;
    [SerializeField]
    UISprite npcSprite;

    int maxWidth;
    /// <summary>
    /// Stored by Init for Start and the orientation callback.
    /// </summary>
    Options options;

    public UIAtlas npcsAtlas;
    public UIAtlas monsterAtlas;

    public UISprite GetBalloon() {
        return balloonSprite;
    }

    public UISprite GetTail() {
        return balloonTail;
    }

    public UISprite NPCSprite {
        get { return npcSprite; }
    }

    public static ChatBalloon Create(Options options) {
        var go = Instantiate(MediaLibrary.Instance.panelChatBalloon) as GameObject;
        var bubble = go.GetComponent<ChatBalloon>();
        go.transform.parent = ScreenHelper.Instance.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        bubble.Init(options);
        return bubble;
    }

    void Start() {
        // Shows or hides the shared next-chat panel for this bubble.
        ScreenHelper.Instance.GetScreen("Panel-GoToNextChat").SetActive(options.showNextButton);
    }

    void UpdatePosition(ScreenOrientation orientation) {
        transform.position = options.target;

        // Moves the bubble against the root's offset by two thirds, e.g. a root at local x 300
        // puts the bubble at -200. The result is then clamped to the screen.
        var infoPosition = new Vector3(-transform.localPosition.x * 2 / 3, balloonSprite.transform.localPosition.y);
        balloonSprite.SetPositionAndClampToScreen(infoPosition);

        // The tail keeps its height but takes the target's x, so it still points at the speaker
        // when the bubble was clamped.
        balloonTail.transform.position = new Vector3(
            options.target.x,
            balloonTail.transform.position.y,
            balloonTail.transform.position.z);
        balloonTail.transform.SetLocalY(2f);
    }

    public void Init(Options options) {
        this.options = options;

        if (!string.IsNullOrEmpty(options.text)) {
            transform.position = options.target;
            // sizeCalcLabel is used only to measure the printed height of the text.
            sizeCalcLabel.text = options.text;
            // Adding 10 to make room for the collider
            balloonSprite.height = (int)sizeCalcLabel.printedSize.y + 10;
            textLabel.text = options.text;
            UpdatePosition(ScreenOrientation.Unknown);

            // Only the first bubble shows the speaker. Enemies use the monster atlas and their
            // first idle frame, and others use the sprite name on the current atlas.
            if (options.initial) {
                var hasNpcSprite = options.npcSprite != null;
                if (hasNpcSprite) {
                    if (options.isEnemy) {
                        npcSprite.atlas = monsterAtlas;
                        npcSprite.spriteName = options.npcSprite.ToLower() + "-idle-1";
                    } else {
                        npcSprite.spriteName = options.npcSprite;
                    }
                    npcSprite.MakePixelPerfect();
                }
                // Placed at the NPC panel's left anchor even when no sprite name was given.
                npcSprite.transform.position = ScreenHelper.Instance.GetScreen("Panel-Npc").GetComponent<NPCscreen>().left.transform.position;
                npcSprite.gameObject.SetActive(true);
            } else {
                npcSprite.gameObject.SetActive(false);
            }
        } else {
            // hide the balloon
            for (int i = 0; i < transform.childCount; i++) {
                transform.GetChild(i).gameObject.SetActive(false);
            }
        }
		// Registered in both branches and removed again in OnDisable.
		JalririaResolutionChange.ScreenOrientationChanged.Listen(UpdatePosition);
    }

    public void Destroy() {
        Destroy(gameObject);
    }

    void OnDisable() {
		JalririaResolutionChange.ScreenOrientationChanged.Unlisten(UpdatePosition);
    }

    public class Options {
        public Vector3 target;
        public string text = string.Empty;
        public bool showNextButton;
        public string npcSprite;
        public bool isEnemy;
        public bool initial;
    }
}
