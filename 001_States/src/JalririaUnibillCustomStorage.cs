/*
 * Implements Uniject.IStorage on top of the UnibillStorage dictionary in the shared save. Ints are
 * kept as decimal strings, and the shared save is written to disk immediately after every set.
 */
using UnityEngine;

public class JalririaUnibillCustomStorage : Uniject.IStorage
{
	public int	GetInt(string key, int defaultValue)
	{
		var	dict = SaveManager.Instance.SharedSave.UnibillStorage;
		if (dict.ContainsKey(key))
		{
			// int.Parse throws a FormatException if the key holds text that is not an integer,
			// such as a value written by SetString.
			return int.Parse(dict[key]);
		}
		return defaultValue;
	}

	public void SetInt(string key, int value)
	{
		var dict = SaveManager.Instance.SharedSave.UnibillStorage;
		if (dict.ContainsKey(key))
		{
			dict[key] = value.ToString();
		}
		else
		{
			dict.Add(key, value.ToString());
		}
		SaveManager.Instance.SaveSharedToDisk(immediate : true);
	}

	public string GetString(string key, string defaultValue)
	{
		var	dict = SaveManager.Instance.SharedSave.UnibillStorage;
		if (dict.ContainsKey(key))
		{
			return dict[key];
		}
		return defaultValue;
	}

	public void SetString(string key, string value)
	{
		var dict = SaveManager.Instance.SharedSave.UnibillStorage;
		if (dict.ContainsKey(key))
		{
			dict[key] = value;
		}
		else
		{
			dict.Add(key, value);
		}
		SaveManager.Instance.SaveSharedToDisk(immediate : true);
	}
}
