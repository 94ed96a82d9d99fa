// placeholders, being replaced
using UnityEngine;
public interface ICustomAnimationEffect { System.Collections.IEnumerator DoCustomStuff(Character target, Effect effect); }
public class DungeonEvent {}
public class ItemAttributeType {}
public class SkillsEnum {}
public class ICraftRecipe {}
public class BackgroundDecorations { public class Settings{} }
public class AttributeRollType {}
public class ChatCategory {}
public class GenericIngType {}
public class ItemType {}
public class ItemStatsDisplay {}
public class Speaker {}
public class DropType {}
public class RecipeListItem {}
public class QuestPlaces {}
public class PartyInventory {}
public class TerrainEffect {}
public class SkillTriggerType {}
public class SecretEncounterTriggerType {}
public class PlayerSummon {}
public class MonsterManager { public class Place{} }
public class ListBoxButton {}
public class DungeonSubEvent {}
public class TerrainEffectHud {}
public class SkillTargetType {}
public class SecretEncounterType {}
public class QuestType {}
public class Penalty {}
public class DungeonSubEventType {}
public class DungeonRewardType {}
public class DungeonEventType {}
public class AdditionalDialogueTrigger {}
