// The music a battle plays (MediaLibrary.PlayBattleMusic).
public enum BattleMusic
{
	Easy,
	Hard,
	Boss,
}
