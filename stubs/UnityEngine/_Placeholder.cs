namespace UnityEngine.UI {class _P{}}
