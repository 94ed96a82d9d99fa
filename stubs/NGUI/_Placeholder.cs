// placeholders, being replaced
public class UICamera { public enum ControlScheme{} public static UnityEngine.GameObject hoveredObject; }
