// placeholders, being replaced
using UnityEngine;
public interface ICustomAnimationEffect { System.Collections.IEnumerator DoCustomStuff(Character target, Effect effect); }
public class DungeonEvent {}
public class ICraftRecipe {}
public class BackgroundDecorations { public class Settings{} }
public class ItemStatsDisplay {}
public class RecipeListItem {}
public class PartyInventory {}
public class TerrainEffect {}
public class PlayerSummon {}
public class MonsterManager { public class Place{} }
public class ListBoxButton {}
public class DungeonSubEvent {}
public class TerrainEffectHud {}
