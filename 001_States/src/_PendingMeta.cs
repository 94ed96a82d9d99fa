// placeholders, being replaced
using UnityEngine;
public class PanelStates {}
public class TravelMethod {}
public class SaveManager { public class SaveFileCollection{} }
public class VictoryScreen { public class Bonus{} }
public class PlaceMusic {}
public interface OnLanguageChange {}
public interface DMM_Magazine {}
public class LocalisationKey {}
public class DMM_MagContentItem {}
public class DLC {}
public class BattleMusic {}
