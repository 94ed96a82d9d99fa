/*
 * Switches the cursor presentation whenever NGUI's control scheme changes. Under Controller, a
 * sprite cursor is shown that follows the mouse or snaps to the selected UI object. Under Mouse,
 * the sprite is hidden and the hardware cursor texture swaps on press and release. Update only
 * starts a coroutine on a scheme change, and each coroutine ends by itself once the scheme moves
 * away. The static MoveCursor lets other code request a jump, which the controller loop consumes.
 */
namespace KoPP
{
	using UnityEngine;
	using System.Collections;

	public class MouseCursor : MonoBehaviour
	{
		private UISprite cursor;
		private Vector3 lastMousePosition;
		/// <summary>
		/// These are static, so a requested move is shared by every instance and persists until a
		/// controller loop applies it.
		/// </summary>
		private static Vector3 moveDestination;
		private static bool wantsMove;

		[SerializeField] private Texture2D _cursorNormal;
		[SerializeField] private Texture2D _cursorPressed;

		/// <summary>
		/// Starts as Touch so the first switch to Controller or Mouse starts a coroutine. Touch
		/// itself starts none and leaves the state set in Start.
		/// </summary>
		UICamera.ControlScheme _controlType = UICamera.ControlScheme.Touch;

		public static void MoveCursor(Vector3 destination)
		{
			moveDestination = destination;
			wantsMove = true;
		}

		void Start()
		{
			lastMousePosition = Vector3.zero;

			cursor = GetComponentInChildren<UISprite>();
			cursor.spriteName = "cursor_icon_normal";
			cursor.MakePixelPerfect();
			Screen.showCursor = false;
		}

		void Update()
		{
			if(UICamera.currentScheme != _controlType)
			{
				_controlType = UICamera.currentScheme;

				if(_controlType == UICamera.ControlScheme.Controller)
				{
					StartCoroutine(UpdateSoftwareMouse());
				}
				else if(_controlType == UICamera.ControlScheme.Mouse)
				{
					StartCoroutine(UpdateHardwareMouse());
				}
			}
		}

		private void EnableFakeCursor(bool enabled)
		{
			Screen.showCursor = !enabled;
			cursor.enabled = enabled;
			NGUITools.SetActive(cursor.gameObject, enabled);
		}

		IEnumerator UpdateSoftwareMouse()
		{
			EnableFakeCursor(true);

			while(UICamera.currentScheme == UICamera.ControlScheme.Controller)
			{
				if(Input.mousePosition.Equals(lastMousePosition) == false)
				{
					lastMousePosition = Input.mousePosition;
					transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
					// The local z is pinned to -1100 after the world-space move from the screen
					// point.
					transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -1100);
				}

				// The snap target is picked in order: the sprite's worldCenter, then the collider
				// bounds center, then the transform position.
				if(UICamera.selectedObject != null)
				{
					UISprite sprite = UICamera.selectedObject.GetComponent<UISprite>();

					if(sprite != null)
					{
						moveDestination = sprite.worldCenter;
					}
					else
					{
						BoxCollider collider = UICamera.selectedObject.GetComponent<BoxCollider>();

						if(collider != null)
						{
							moveDestination = collider.bounds.center;
						}
						else
						{
							moveDestination = UICamera.selectedObject.transform.position;
						}
					}
				}

				// While something is selected, this snap overrides the mouse-follow above every
				// frame. A pending MoveCursor request is cleared here.
				if(wantsMove || UICamera.selectedObject)
				{
					wantsMove = false;
					transform.position = moveDestination;
				}

				if(Input.GetMouseButtonDown(0))
				{
					cursor.spriteName = "cursor_icon_pressed";
					cursor.MakePixelPerfect();
				}
				else if(Input.GetMouseButtonUp(0))
				{
					cursor.spriteName = "cursor_icon_normal";
					cursor.MakePixelPerfect();
				}

				yield return null;
			}
		}

		IEnumerator UpdateHardwareMouse()
		{
			EnableFakeCursor(false);

			while(UICamera.currentScheme == UICamera.ControlScheme.Mouse)
			{
				if(Input.GetMouseButtonDown(0))
				{
					Cursor.SetCursor(_cursorPressed, Vector2.zero, CursorMode.Auto);
				}
				else if(Input.GetMouseButtonUp(0))
				{
					Cursor.SetCursor(_cursorNormal, Vector2.zero, CursorMode.Auto);
				}

				yield return null;
			}
		}
	}
}
