// placeholders, being replaced
namespace BasicTools.JalririaDataReader {class _P{}} namespace BasicTools.ButtonInspector {class _P{}} namespace PowerUnityUI.UGUI {class _P{}} namespace I2.Loc {class _P{}} namespace Uniject { public interface IStorage{} } namespace Jalriria { public enum Platform { GooglePlay, Steam } }
namespace InControl { public class _P{} }
namespace BasicTools { public class _P{} }
namespace Steamworks { public class _P{} }
namespace JalririaGames { public class _P{} }
namespace JalririaTools { public class _P{} }
namespace TextTable { public class _P{} }
namespace PowerUnityUI { public class _P{} }
namespace KyyGames { public class _P{} }
namespace I2 { public class _P{} }
namespace GooglePlayGames { public class _P{} }
namespace FullInspector { public class _P{} }
namespace BestHTTP { public class _P{} }
namespace Jalriria { public class _P{} }
namespace Uniject { public class _P{} }
public class JalririaSimpleButton {}
public class JalririaSimpleTab {}
public class iTween { public enum EaseType{linear} }
namespace Steamworks { public class AppId_t {} }
public class KyySimpleButton {}
public class JalririaTabHelper {}
namespace Steamworks { public class GamepadTextInputDismissed_t {} }
namespace Steamworks { public class GameOverlayActivated_t {} }
public class Callback<T> {}
namespace Steamworks { public class SteamAPIWarningMessageHook_t {} }
public class PurchaseEvent {}
public class PurchasableItem {}
public class PrilalioTelemetry { protected virtual void Init(){} }
public class JalririaBehaviour {}
public class BillingListener {}
