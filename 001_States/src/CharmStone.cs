/*
 * Exposes a localized modifier name, looked up by the object's own name.
 */
using UnityEngine;

public class CharmStone : MonoBehaviour
{
    [SerializeField]
    private Condition specialCondition;

    public string ModifierName
    {
        get { return Language.Get("Modifier_" + this.name, "Items"); }
    }
}
