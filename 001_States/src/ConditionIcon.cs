/*
 * An icon whose condition type is parsed from its GameObject's name on Awake; the name must match
 * an enum member exactly or Enum.Parse throws. It then shows the matching condition sprite.
 */
using System;
using UnityEngine;

public class ConditionIcon : MonoBehaviour
{
    Condition.ConditionType _type = Condition.ConditionType.Burn;
    public Condition.ConditionType Type
    {
        get { return _type; }
    }
    void Awake()
    {
        _type = (Condition.ConditionType)Enum.Parse(typeof(Condition.ConditionType), this.name);
        GetComponent<UISprite>().spriteName = "condition_" + _type.ToString().ToLower();
    }
}
