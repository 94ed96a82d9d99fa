/*
 * Shows character portraits on a panel with left, right and centre sprites, choosing the NPC,
 * monster or tarrasque atlas and the sprite name for each call. ShowNpc and GetNpcOffset also
 * return a world point at the top of the drawn sprite, placed with the helper transform.
 * ActivateNPC only shows the sprite. Outside the tarrasque case, ShowNpc and ActivateNPC replace
 * names missing from the atlas with a placeholder. Awake stores the instance that Instance
 * returns.
 */
using UnityEngine;
using System.Linq;

public class NPCscreen : MonoBehaviour
{
	public UIAtlas		npcsAtlas;
	public UIAtlas		monsterAtlas;
	public UIAtlas		tarrasqueAtlas;
	public UISprite		left;
	public UISprite		right;
	public UISprite		center;
	public Transform	helper;

	/// <summary>
	/// Set in Awake; null until this object has awakened, and a later Awake replaces it.
	/// </summary>
	private static NPCscreen instance;
	public static NPCscreen Instance {
		get
		{
			return instance;
		}
	}
	void Awake()
	{
		instance = this;
	}

	void OnEnable()
	{
		// Panel depth is 55 in battle mode and 10 otherwise, so its draw order follows the mode.
		if(MasterManager.Instance.IsInBattleMode) {
			GetComponent<UIPanel>().depth = 55;
		} else {
			GetComponent<UIPanel>().depth = 10;
		}
	}


	/// <summary>
	/// Loads and sizes the left sprite without activating it, using the name with no atlas check.
	/// The helper goes to the sprite's horizontal centre and top edge (world corner 1), then down
	/// by the atlas top padding so the point sits on drawn pixels; empty sprite names skip that
	/// step.
	/// </summary>
	public Vector3 GetNpcOffset(string spritename, bool isEnemy = false)
	{
		if(isEnemy) {
			left.atlas = monsterAtlas;
			left.spriteName = spritename.ToLower() + "-idle-1";
		} else {
			left.atlas = npcsAtlas;
			left.spriteName = spritename.ToLower();
		}
		left.MakePixelPerfect();
		helper.position = new Vector3(left.worldCenter.x, left.worldCorners[1].y, 0);
		if(left.spriteName != Helper.EmptySprite && left.spriteName != Helper.EmptySprite + "-idle-1") {
			helper.localPosition -= new Vector3(0, left.GetAtlasSprite().paddingTop);
		}
		return helper.position;
	}

	public Vector3 ShowNpc(bool isLeft, string spritename, bool isEnemy = false)
	{
		gameObject.SetActive(true);

		// The centred tarrasque case needs an active quest other than Credits, and its match is
		// case-sensitive on the raw name. The sprite's origin is put at the top edge of the camera
		// view, then lowered by its own height.
		if(spritename.Contains("tarrasque")
			&& GameManager.Instance.CurrentQuest != null
			&& GameManager.Instance.CurrentQuest.QuestNameId() != "Credits") {

			if(isEnemy) {
				center.atlas = tarrasqueAtlas;
				center.spriteName = spritename.ToLower() + "-idle-1";
			} else {
				center.atlas = npcsAtlas;
				center.spriteName = spritename.ToLower();
			}
			center.transform.localPosition = Vector3.zero;
			center.transform.position = new Vector3(0, NGUITools.GetWorldCorners(UICamera.currentCamera)[1].y);
			center.transform.localPosition += new Vector3(0, -center.height);
			center.MakePixelPerfect();
			center.gameObject.SetActive(true);

			// The returned point is at the top of the view, lowered by a quarter of the sprite
			// height, rounded; a height of 300 gives 75 units.
			helper.position = new Vector3(center.worldCenter.x, NGUITools.GetWorldCorners(UICamera.currentCamera)[1].y);
			helper.localPosition -= new Vector3(0, Mathf.RoundToInt(center.height / 4f));
			return helper.position;
		}

		spritename = CheckIfSpriteExists(spritename, isEnemy);

		var sprite = isLeft ? left : right;
		if(isEnemy) {
			sprite.atlas = monsterAtlas;
			if(SaveManager.Instance.CampaignSave.PinkTroglodytes && spritename.Contains("Troglodyte")) {
				sprite.spriteName = "pink-troglodyte-idle-1";
			} else {
				sprite.spriteName = spritename.ToLower() + "-idle-1";
			}
		} else {
			sprite.atlas = npcsAtlas;
			sprite.spriteName = spritename.ToLower();
		}
		// Y is reset to zero because the tarrasque step below shifts the sprite down, and that
		// offset would otherwise remain on the next call.
		sprite.transform.SetLocalY(0);
		sprite.MakePixelPerfect();
		sprite.gameObject.SetActive(true);
		helper.position = new Vector3(sprite.worldCenter.x, sprite.worldCorners[1].y, 0);
		if(sprite.spriteName != Helper.EmptySprite && sprite.spriteName != Helper.EmptySprite + "-idle-1") {
			helper.localPosition -= new Vector3(0, sprite.GetAtlasSprite().paddingTop, 0);
		}
		// This lower-case check catches tarrasque names that skipped the centred case, such as
		// with no quest or during Credits. Sprite and anchor both drop a quarter of the atlas
		// sprite height, 50 units for a height of 200.
		if(spritename.ToLower().Contains("tarrasque")) {
			helper.localPosition -= new Vector3(0, sprite.GetAtlasSprite().height * 0.25f, 0);
			sprite.transform.localPosition -= new Vector3(0, sprite.GetAtlasSprite().height * 0.25f, 0);
		}
		return helper.position;
	}

	/// <summary>
	/// Returns the name to draw: "emptysprite" maps to Helper.EmptySprite, and a name missing from
	/// the matching atlas becomes "bandit" for enemies or "npc_ms_bling" for NPCs. Enemy lookups
	/// test the lower-case name plus "-idle-1"; the returned name keeps its case, so callers
	/// lowercase it.
	/// </summary>
	private string CheckIfSpriteExists(string spritename, bool isEnemy)
	{
		if(spritename == "emptysprite") {
			return Helper.EmptySprite;
		}
		if(isEnemy) {
			string realspritename = spritename.ToLower() + "-idle-1";
			if(monsterAtlas.spriteList.FindIndex((X) => { return (X.name == realspritename); }) < 0) {
				Debug.Log("Monster atlas doesn't contain sprite: " + spritename);
				Debug.Log("Using place holder sprite");
				spritename = "bandit";
			}
		} else {
			if(npcsAtlas.spriteList.FindIndex((X) => { return (X.name == spritename.ToLower()); }) < 0) {
				Debug.Log("Npc atlas doesn't contain sprite: " + spritename);
				Debug.Log("Using place holder sprite");
				spritename = "npc_ms_bling";
			}
		}
		return spritename;
	}

	/// <summary>
	/// Picks the same sprite as ShowNpc but returns nothing, leaves the sprite position as it is
	/// and skips the tarrasque drop.
	/// </summary>
	public void ActivateNPC(bool isLeft, string spritename, bool isEnemy)
	{
		gameObject.SetActive(true);

		if(spritename.Contains("tarrasque")
			&& GameManager.Instance.CurrentQuest != null
			&& GameManager.Instance.CurrentQuest.QuestNameId() != "Credits") {

			if(isEnemy) {
				center.atlas = tarrasqueAtlas;
				center.spriteName = spritename.ToLower() + "-idle-1";
			} else {
				center.atlas = npcsAtlas;
				center.spriteName = spritename.ToLower();
			}
			center.transform.localPosition = Vector3.zero;
			center.transform.position = new Vector3(0, NGUITools.GetWorldCorners(UICamera.currentCamera)[1].y);
			center.transform.localPosition += new Vector3(0, -center.height);
			center.MakePixelPerfect();
			center.gameObject.SetActive(true);
			return;
		}
		spritename = CheckIfSpriteExists(spritename, isEnemy);
		if(isLeft) {
			if(isEnemy) {
				left.atlas = monsterAtlas;
				if(SaveManager.Instance.CampaignSave.PinkTroglodytes && spritename.Contains("Troglodyte")) {
					left.spriteName = "pink-troglodyte-idle-1";
				} else {
					left.spriteName = spritename.ToLower() + "-idle-1";
				}
			} else {
				left.atlas = npcsAtlas;
				left.spriteName = spritename.ToLower();
			}
			left.MakePixelPerfect();
			left.gameObject.SetActive(true);
		} else {
			if(isEnemy) {
				right.atlas = monsterAtlas;
				if(SaveManager.Instance.CampaignSave.PinkTroglodytes && spritename.Contains("Troglodyte")) {
					right.spriteName = "pink-troglodyte-idle-1";
				} else {
					right.spriteName = spritename.ToLower() + "-idle-1";
				}
			} else {
				right.atlas = npcsAtlas;
				right.spriteName = spritename.ToLower();
			}
			right.MakePixelPerfect();
			right.gameObject.SetActive(true);
		}
	}

	public void HideNpc(bool isLeft)
	{
		if(isLeft) {
			left.gameObject.SetActive(false);
		} else {
			right.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Hides the panel and all three sprites, so the next call starts with none visible.
	/// </summary>
	public void Close()
	{
		gameObject.SetActive(false);
		left.gameObject.SetActive(false);
		right.gameObject.SetActive(false);
		center.gameObject.SetActive(false);
	}
}
