/*
 * Each static reporter raises its matching event at once on the caller's thread and returns after
 * every subscriber has run. Each event starts with an empty anonymous delegate that no outside
 * code can remove, so raising needs no null check even with no listeners. Most reporters forward
 * their arguments unchanged; CharacterLeveled, CraftedItem and PartyGainedNewItem filter or route
 * first. Because the events are static, a subscriber stays referenced until it unsubscribes, so
 * listeners that live shorter than the game must remove their handlers.
 */
using System;

// The hub of the game's statistics: the game reports what happens through the static methods,
// and listeners (KoPP2Achievements, MonsterManual, DailyChallengeScreen, ...) subscribe to the events.
public static class StatsCenter
{
	/// <summary>
	/// Subscribing with += adds after the empty delegate, which stays in the list for good and
	/// costs one extra call per raise.
	/// </summary>
	public static event Action<MonsterCharacter> KilledMonsterEvent = delegate { };
	public static event Action<PlayerCharacter> CharacterLeveledEvent = delegate { };
	public static event Action<Character> SuddenDeathEvent = delegate { };
	/// <summary>
	/// Raised only by CraftedItem; both take the item, whether the recipe was known, and the cost.
	/// </summary>
	public static event Action<Item, bool, int> CraftItemSucceededEvent = delegate { };
	public static event Action<Item, bool, int> CraftItemFailedEvent = delegate { };
	public static event Action AllSearchCluesFoundEvent = delegate { };
	public static event Action<string> SearchedEvent = delegate { };
	/// <summary>
	/// Carries the item but not the amount passed to PartyGainedNewItem.
	/// </summary>
	public static event Action<Item> PartyGainedNewItemEvent = delegate { };
	public static event Action<PlayerCharacter> ModifiedCharacterEvent = delegate { };
	public static event Action<PlayerCharacter> AddedNewCharacterEvent = delegate { };
	public static event Action<Skill, PlayerCharacter> SkillUpgradedEvent = delegate { };
	public static event Action<Goodie> UnlockedGoodieEvent = delegate { };
	public static event Action<Item, Character> EquippedItemEvent = delegate { };
	public static event Action GameCompletedEvent = delegate { };
	public static event Action WonBossFightEvent = delegate { };
	public static event Action<int> FirstVisitToPlaceEvent = delegate { };
	public static event Action<int> SpentGoldEvent = delegate { };
	public static event Action<int> RolledDiceEvent = delegate { };
	public static event Action<Quest> StartedQuestEvent = delegate { };
	public static event Action<Quest> EndedQuestEvent = delegate { };
	public static event Action<MagazineInfo.Article> BoughtMagArticleEvent = delegate { };
	public static event Action StartedDungeonEvent = delegate { };
	public static event Action<bool> EndedDungeonEvent = delegate { };
	public static event Action DungeonCompletedEvent = delegate { };
	public static event Action ExploredDungeonRoomEvent = delegate { };
	public static event Action<Item> SoldItemEvent = delegate { };
	public static event Action<Item> BoughtItemEvent = delegate { };
	public static event Action TravelledRouteEvent = delegate { };
	public static event Action<Item> UsedConsumableEvent = delegate { };
	public static event Action<Skill> UsedSkillEvent = delegate { };
	public static event Action CreatedBattleEvent = delegate { };
	public static event Action BattleOverEvent = delegate { };
	public static event Action BestiaryAccessedEvent = delegate { };
	public static event Action MagazineAccessedEvent = delegate { };
	public static event Action OpenedPlayersHandbookEvent = delegate { };
	public static event Action<string> TwitterLinkOpenedEvent = delegate { };
	public static event Action VideoShareEvent = delegate { };

	/// <summary>
	/// An exception thrown by one subscriber reaches the reporting caller, and the subscribers
	/// after it are not called.
	/// </summary>
	public static void KilledMonster(MonsterCharacter monster) { KilledMonsterEvent(monster); }
	/// <summary>
	/// The only one-line reporter that checks its argument: a null character raises nothing.
	/// </summary>
	public static void CharacterLeveled(PlayerCharacter character) { if (character != null) CharacterLeveledEvent(character); }
	public static void SuddenDeath(Character character) { SuddenDeathEvent(character); }
	public static void AllSearchCluesFound() { AllSearchCluesFoundEvent(); }
	public static void Searched(string secretKey) { SearchedEvent(secretKey); }
	public static void ModifiedCharacter(PlayerCharacter character) { ModifiedCharacterEvent(character); }
	public static void AddedNewCharacter(PlayerCharacter character) { AddedNewCharacterEvent(character); }
	public static void SkillUpgraded(Skill skill, PlayerCharacter character) { SkillUpgradedEvent(skill, character); }
	public static void UnlockedGoodie(Goodie goodie) { UnlockedGoodieEvent(goodie); }
	public static void EquippedItem(Item item, Character character) { EquippedItemEvent(item, character); }
	/// <summary>
	/// SaveManager.PrepareCurrentSaveForNGPlus reports this before checking for a loaded campaign.
	/// </summary>
	public static void GameCompleted() { GameCompletedEvent(); }
	public static void WonBossFight() { WonBossFightEvent(); }
	/// <summary>
	/// Passes the caller's count of visited places, not which place it was.
	/// </summary>
	public static void FirstVisitToPlace(int visitedCount) { FirstVisitToPlaceEvent(visitedCount); }
	public static void SpentGold(int amount) { SpentGoldEvent(amount); }
	public static void RolledDice(int number) { RolledDiceEvent(number); }
	public static void StartedQuest(Quest quest) { StartedQuestEvent(quest); }
	public static void EndedQuest(Quest quest) { EndedQuestEvent(quest); }
	public static void BoughtMagArticle(MagazineInfo.Article article) { BoughtMagArticleEvent(article); }
	public static void StartedDungeon() { StartedDungeonEvent(); }
	public static void EndedDungeon(bool succeeded) { EndedDungeonEvent(succeeded); }
	public static void DungeonCompleted() { DungeonCompletedEvent(); }
	public static void ExploredDungeonRoom() { ExploredDungeonRoomEvent(); }
	public static void SoldItem(Item item) { SoldItemEvent(item); }
	public static void BoughtItem(Item item) { BoughtItemEvent(item); }
	public static void TravelledRoute() { TravelledRouteEvent(); }
	public static void UsedConsumable(Item item) { UsedConsumableEvent(item); }
	public static void UsedSkill(Skill skill) { UsedSkillEvent(skill); }
	public static void CreatedBattle() { CreatedBattleEvent(); }
	public static void BattleOver() { BattleOverEvent(); }
	public static void BestiaryAccessed() { BestiaryAccessedEvent(); }
	public static void MagazineAccessed() { MagazineAccessedEvent(); }
	public static void OpenedPlayersHandbook() { OpenedPlayersHandbookEvent(); }
	public static void TwitterLinkOpened(string url) { TwitterLinkOpenedEvent(url); }
	public static void VideoShare() { VideoShareEvent(); }

	// A craft with no resulting item failed.
	public static void CraftedItem(Item item, bool knownRecipe, int cost)
	{
		// Routes on the item alone: CraftedItem(null, true, 50) raises CraftItemFailedEvent(null,
		// true, 50), so failure listeners always get a null item.
		if (item != null)
			CraftItemSucceededEvent(item, knownRecipe, cost);
		else
			CraftItemFailedEvent(item, knownRecipe, cost);
	}

	public static void PartyGainedNewItem(Item item, int amount = 1)
	{
		// A null item or an amount of 0 or less raises nothing; an amount of 3 raises the event
		// once, and listeners never see the 3.
		if (item != null && amount > 0)
			PartyGainedNewItemEvent(item);
	}
}
