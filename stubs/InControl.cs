// Stands in for InControl (gamepad input): no gamepad is attached, so the active device is an idle one whose controls are never pressed.
namespace InControl
{
	public class InputControl
	{
		public float Value { get { return 0; } }
		public bool WasReleased { get { return false; } }
	}

	public class InputDevice
	{
		public static readonly InputDevice Null = new InputDevice();
		public readonly InputControl Action2 = new InputControl(), Action3 = new InputControl(), Action4 = new InputControl();
		public readonly InputControl LeftBumper = new InputControl(), RightBumper = new InputControl();
		public readonly InputControl RightStickX = new InputControl(), RightStickY = new InputControl();
		public bool MenuWasPressed { get { return false; } }
	}

	public static class InputManager
	{
		public static InputDevice ActiveDevice { get { return InputDevice.Null; } }
	}
}
