/*
 * Shows the target prompt for a skill, an item or a plain attack. Each setup positions the panel,
 * sets the prompt and damage lines, and shows the cancel button only for attacks. Cancel restores
 * the battle bar and sends a player choice of -1, which PlayerBattleScreen treats as no selection.
 */
using UnityEngine;

public class PlayerChooseTarget : MonoBehaviour
{
    public UILabel label;
    public UILabel labelDmg;
    [SerializeField] private GameObject _button;
    /// <summary>
    /// When the damage line is empty, the prompt label drops to y -5 so it sits alone; otherwise it
    /// goes back to y 0.
    /// </summary>
    public string DamageText
    {
        set
        {
            labelDmg.text              = value;
            bool                empty  = string.IsNullOrEmpty(labelDmg.text);
            Vector3             pos    = label.transform.localPosition;
            pos.y                      = empty ? -5 : 0;
            label.transform.localPosition = pos;
        }
    }
    public void Cancel(){
        ScreenHelper.Instance.GetScreen<PlayerBattleScreen>("Panel-PlayerBattle").CancelAttack();
        new MessageChoosePlayer (-1);
        gameObject.SetActive(false);
    }

    public void SetupForSkill(Skill skill){
        // Skills without an individual target get no prompt.
        if (!skill.IsTargetable){return;}
        string key              = string.Format("NewBattle_Target_{0}", skill.TargetsParty ? "Friendly" : "Enemy");
        label.text              = Language.Get(key, "Interface");
        // Anchors the prompt to the skill confirm window's world position, then lifts it 60 units
        // locally.
        transform.position      = ScreenHelper.Instance.GetScreen<PlayerBattleScreen>("Panel-PlayerBattle").skillConfirmWindow.transform.position;
        transform.localPosition += new Vector3(0f, 60f);

        label.text          = Language.Get(skill.TargetsParty ? "ChooseTarget_Ally": "ChooseTarget_Enemy", "Interface");
        // Party skills show no damage line, which moves the label down.
        DamageText          = skill.TargetsParty ? string.Empty : skill.DescriptionDamage;
        EnableCancelButton(false);
        gameObject.SetActive(true);
    }
    public void SetupForItem(Item item)
    {
        string key              = string.Format("NewBattle_Target_{0}", "Friendly");
        label.text              = Language.Get(key, "Interface");
        transform.position      = ScreenHelper.Instance.GetScreen<PlayerBattleScreen>("Panel-PlayerBattle").skillConfirmWindow.transform.position;
        transform.localPosition += new Vector3(0f, 60f);

        label.text          = Language.Get("ChooseTarget_Ally", "Interface");
        DamageText          = item.UseDescription;
        EnableCancelButton(false);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Attacks use a fixed position below centre and hide the bar. With min 3 and max 7, the range
    /// text passed in is "3 - 7".
    /// </summary>
    public void SetupForAttack(int min, int max){
        ScreenHelper.Instance.GetScreen<PlayerBattleScreen>("Panel-PlayerBattle").bar.SetActive(false);
        transform.localPosition = new Vector3(0,-130);
        label.text              = Language.Get("ChooseTarget_Enemy", "Interface");
        string minMax           = min+" - "+max;
        DamageText              = Language.GetWithParams("ChooseTarget_Damage", "Interface", new object[]{minMax});
		EnableCancelButton(true);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// When the cancel button shows, both labels shift right by 15 to make room; otherwise they
    /// return to x 0.
    /// </summary>
    private void EnableCancelButton(bool enable){
        gameObject.SetActive(true);
		NGUITools.SetActive (_button, enable);

		Vector3 pos = label.transform.localPosition;
		pos.x = enable ? 15 : 0;
		label.transform.localPosition = pos;

		pos = labelDmg.transform.localPosition;
		pos.x = enable ? 15 : 0;
		labelDmg.transform.localPosition = pos;
	}
}
