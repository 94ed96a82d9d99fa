/*
 * Static gameplay switches for testing. The private setters leave the static constructor as the
 * only writer, so each one reads false.
 */
using System;
using UnityEngine;

public static class Cheats
{
    static Cheats()
    {
        DisableEnemyAI = false;
        IgnoreAllDamage = false;
        IgnoreAllManaCost = false;
        AlwaysCounter = false;
        AlwaysDealCriticals = false;
        PlayersAlwaysGoFirst = false;
    }

    public static Boolean AlwaysDealCriticals { get; private set; }

    public static Boolean IgnoreAllManaCost { get; private set; }

    public static Boolean AlwaysCounter { get; private set; }

    public static Boolean DisableEnemyAI { get; private set; }

    public static Boolean IgnoreAllDamage { get; private set; }

    public static Boolean PlayersAlwaysGoFirst { get; private set; }


}
