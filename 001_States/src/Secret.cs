/*
 * Serializable description of a secret at a place: its kind, success rate, amount and a parameter.
 * Its localized name and description are looked up from the secret's name. Whether it is found is
 * asked of GameManager, using that name as the key. When the parameter is set, it names an item
 * fetched from GameLibrary.
 */
using UnityEngine;

[System.Serializable]
public class Secret
{
	public enum SecretType
	{
		ambush,
		rumor,
		treasure,
		hiddenPlace,
		specialItem,
		recipe,
		gold,
	}

	[SerializeField] SecretType _secretType = SecretType.treasure;
	[SerializeField] int _successRate = 1;

    public bool Found 
	{
		get 
		{
			return GameManager.Instance.IsSecretFound(SecretKey);
		}
	}

	public int SuccessRate {
		get { return _successRate; }
	}

	public string Icon {
		get {return GetIconName();}
	}

	[SerializeField] string _secretName=string.Empty;
	[SerializeField] string _parameter=string.Empty;

	[SerializeField] int _amount = 1;

	public SecretType Type 
	{
		get{return _secretType;}
	}

	public string Parameter 
	{
		get{return _parameter;}
	}

	public int Amount 
	{
		get{return _amount;}
	}

	public string SecretKey 
	{
		get 
		{
			return _secretName;
		}
	}

	public string SecretDescriptionKey
	{
		get
		{
			return "Secret_Description_" + _secretName;
		}
	}

	public string SecretName
	{
		get
		{
			return Language.Get("Secret_Name_" + _secretName, "Places");
		}
	}

	public string SecretDescription
	{
		get
		{
			return Language.Get("Secret_Description_" + _secretName, "Places");
		}
	}

    private string GetIconName()
    {
        // The icon name ends in the enum member's name, so a gold secret gives search_icon_gold.
        return "search_icon_" + _secretType.ToString();
    }

	public Item GetItem()
	{
		// An empty or null parameter gives no item.
		if(!string.IsNullOrEmpty(_parameter))
		{
			return GameLibrary.Instance.GetItem(_parameter, false);
		}
		return null;
	}
}
