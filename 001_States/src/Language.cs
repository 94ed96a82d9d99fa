using System;
using System.Collections.Generic;
using UnityEngine;

// Translates keys through the localisation sheets. A sheet is a tab separated text file
// Resources/Localization/<Sheet>.txt: the first line names the columns ("Key" and then language codes,
// see LanguageCode), every other line is a key and its cells. "\n" in a cell is a line break.
// A key that no sheet row holds reads as "#!#key#!#": the code tests for that marker to find where
// numbered rows (Chat_X_1, Chat_X_2, ...) end. A chat without a key (a pause for a tap) has no text.
public static class Language
{
	public const string DefaultSheet = "Interface";
	public const string MissingMarker = "#!#";
	private const string SheetFolder = "Localization/";

	private class Sheet
	{
		public Dictionary<LanguageCode, int> columns = new Dictionary<LanguageCode, int>();
		public Dictionary<string, string[]> rows = new Dictionary<string, string[]>();
	}

	private static Dictionary<string, Sheet> sheets = new Dictionary<string, Sheet>();
	private static LanguageCode currentLanguage = LanguageCode.EN;
	private static bool preferenceRead;

	public static LanguageCode CurrentLanguage()
	{
		ReadPreference();
		return currentLanguage;
	}

	public static void SwitchLanguage(LanguageCode code)
	{
		preferenceRead = true;
		currentLanguage = code;
	}

	// The name SystemScreen keeps in the shared save (LanguagePreference) for each language.
	public static LanguageCode FromPreference(string name)
	{
		switch (name)
		{
			case "French": return LanguageCode.FR;
			case "Spanish": return LanguageCode.ES;
			case "Italian": return LanguageCode.IT;
			case "German": return LanguageCode.DE;
			case "Russian": return LanguageCode.RU;
			case "Portuguese_Brazil": return LanguageCode.PT_BR;
			default: return LanguageCode.EN;
		}
	}

	public static string Get(string key)
	{
		return Get(key, DefaultSheet);
	}

	public static string Get(string key, string sheetTitle)
	{
		if (key == null)
			return string.Empty;
		var row = FindRow(key, sheetTitle);
		if (row == null)
			return MissingMarker + key + MissingMarker;
		var sheet = GetSheet(sheetTitle);
		var text = Cell(sheet, row, CurrentLanguage());
		if (string.IsNullOrEmpty(text) && CurrentLanguage() != LanguageCode.EN)
			text = Cell(sheet, row, LanguageCode.EN);
		return text;
	}

	public static string GetWithParams(string key, params object[] args)
	{
		return Format(Get(key), args);
	}

	public static string GetWithParams(string key, string sheetTitle, params object[] args)
	{
		// A string that names no sheet is the first parameter (e.g. GetWithParams("X", itemName)).
		if (sheetTitle != null && !SheetExists(sheetTitle))
		{
			var all = new object[(args == null ? 0 : args.Length) + 1];
			all[0] = sheetTitle;
			if (args != null)
				args.CopyTo(all, 1);
			return Format(Get(key), all);
		}
		return Format(Get(key, sheetTitle ?? DefaultSheet), args);
	}

	// The cell of one column whatever the current language: the extra data columns (AA, AB, ...).
	public static string GetFromCache(LanguageCode code, string key, string sheetTitle, bool warnIfMissing = true)
	{
		var row = FindRow(key, sheetTitle);
		if (row == null)
		{
			if (warnIfMissing && SheetExists(sheetTitle))
				Debug.LogWarning("Localisation key not found: " + key + " (" + sheetTitle + ")");
			return MissingMarker + key + MissingMarker;
		}
		return Cell(GetSheet(sheetTitle), row, code);
	}

	public static bool SheetExists(string sheetTitle)
	{
		return GetSheet(sheetTitle).rows.Count > 0;
	}

	private static string Format(string text, object[] args)
	{
		if (args == null || args.Length == 0 || text.Contains(MissingMarker))
			return text;
		try
		{
			return string.Format(text, args);
		}
		catch (FormatException)
		{
			return text;
		}
	}

	private static void ReadPreference()
	{
		if (preferenceRead)
			return;
		preferenceRead = true;
		if (SaveManager.Instance != null && SaveManager.Instance.SharedSave != null)
			currentLanguage = FromPreference(SaveManager.Instance.SharedSave.LanguagePreference);
	}

	private static string[] FindRow(string key, string sheetTitle)
	{
		if (key == null)
			return null;
		string[] row;
		return GetSheet(sheetTitle).rows.TryGetValue(key, out row) ? row : null;
	}

	private static string Cell(Sheet sheet, string[] row, LanguageCode code)
	{
		int column;
		if (!sheet.columns.TryGetValue(code, out column) || column >= row.Length)
			return string.Empty;
		return row[column];
	}

	private static Sheet GetSheet(string sheetTitle)
	{
		if (string.IsNullOrEmpty(sheetTitle))
			sheetTitle = DefaultSheet;
		Sheet sheet;
		if (sheets.TryGetValue(sheetTitle, out sheet))
			return sheet;

		sheet = new Sheet();
		sheets.Add(sheetTitle, sheet);
		var asset = Resources.Load<TextAsset>(SheetFolder + sheetTitle);
		if (asset == null || string.IsNullOrEmpty(asset.text))
			return sheet;

		var lines = asset.text.Replace("\r", string.Empty).Split('\n');
		var header = lines[0].Split('\t');
		for (int i = 1; i < header.Length; i++)
		{
			LanguageCode code;
			if (Enum.TryParse(header[i].Trim(), true, out code) && !sheet.columns.ContainsKey(code))
				sheet.columns.Add(code, i);
		}
		for (int l = 1; l < lines.Length; l++)
		{
			if (lines[l].Length == 0)
				continue;
			var cells = lines[l].Split('\t');
			for (int c = 1; c < cells.Length; c++)
				cells[c] = cells[c].Replace("\\n", "\n");
			sheet.rows[cells[0]] = cells;
		}
		return sheet;
	}
}
