// placeholders, being replaced
public class UISprite {}
public class UILabel {}
public class UISpriteAnimation {}
public class UISlider {}
public class UIWidget { public enum Pivot{} }
public class UIAtlas {}
public class UIScrollView {}
public class UIPanel {}
public class UITexture {}
public class UIInput {}
public class UIDragScrollView {}
public class TweenPosition {}
public class UIProgressBar {}
public class UIPlaySound {}
public class UIGrid {}
public class UIDragDropItem { protected virtual void OnDragDropStart(){} protected virtual void OnDragDropRelease(UnityEngine.GameObject g){} protected virtual void OnDragDropMove(UnityEngine.Vector2 d){} }
public class UICenterOnChild {}
public class UIButtonColor {}
public class EventDelegate {}
public class BetterList<T> {}
