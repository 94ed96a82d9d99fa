namespace UnityEngine {
public class SerializeFieldAttribute : System.Attribute { public SerializeFieldAttribute(params object[] a){} }
public class GameObject {}
public class MonoBehaviour {}
public struct Vector3 {}
public class Transform {}
public class HideInInspectorAttribute : System.Attribute { public HideInInspectorAttribute(params object[] a){} }
public struct Color {}
public struct Vector2 {}
public class RequireComponentAttribute : System.Attribute { public RequireComponentAttribute(params object[] a){} }
public class TooltipAttribute : System.Attribute { public TooltipAttribute(params object[] a){} }
public enum ScreenOrientation {}
public class ContextMenuAttribute : System.Attribute { public ContextMenuAttribute(params object[] a){} }
public class AudioClip {}
public class BoxCollider {}
public class Texture2D {}
public class Shader {}
public class ParticleSystem {}
public enum KeyCode {}
public class Coroutine {}
public class ScriptableObject {}
public struct Rect {}
public class PropertyAttribute : System.Attribute {}
public class DisallowMultipleComponentAttribute : System.Attribute { public DisallowMultipleComponentAttribute(params object[] a){} }
public class Component {}
public class AudioSource {}
public class Object {} public class UI_{}
}
namespace UnityEngine { public class Random{} }
namespace UnityEngine.UI {class _P{}}
