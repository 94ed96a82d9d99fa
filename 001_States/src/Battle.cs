/*
 * Serializable holder for a single list of characters named battle.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using BasicTools.ButtonInspector;
using BasicTools.JalririaDataReader;

[Serializable]
public class Battle
{
    public List<Character> battle;
}
