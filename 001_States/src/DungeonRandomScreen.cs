/*
 * Marks one of four dungeon outcomes on a small screen. Enabling it resets all four sprites to
 * "button" and hides the shine; Show then highlights one of them and moves the shine onto it.
 */
using UnityEngine;

public class DungeonRandomScreen : MonoBehaviour
{
  public UISprite trap;
  public UISprite monster;
  public UISprite empty;
  public UISprite treasure;
  public Transform shine;

  void OnEnable()
  {
    trap.spriteName = "button";
    monster.spriteName = "button";
    empty.spriteName = "button";
    treasure.spriteName = "button";
    shine.gameObject.SetActive(false);
  }
  /// <summary>
  /// Any value other than "trap", "monster" or "empty" highlights treasure. The shine is placed 0.1
  /// world units above the chosen sprite.
  /// </summary>
  void Show(string what)
  {
    shine.gameObject.SetActive(true);
    if (what == "trap")
    {
      trap.spriteName = "interface-text";
      shine.position = trap.transform.position + Vector3.up * 0.1f;
    }
    else if (what == "monster")
    {
      monster.spriteName = "interface-text";
      shine.position = monster.transform.position + Vector3.up * 0.1f;
    }
    else if (what == "empty")
    {
      empty.spriteName = "interface-text";
      shine.position = empty.transform.position + Vector3.up * 0.1f;
    }
    else
    {
      treasure.spriteName = "interface-text";
      shine.position = treasure.transform.position + Vector3.up * 0.1f;
    }
  }
}
