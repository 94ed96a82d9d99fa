/*
 * Base for NGUI drag-and-drop items. While dragged, the item lifts into its own panel and follows
 * the mouse; on release it snaps back to its start and passes the drop surface to a subclass.
 */
using UnityEngine;

public abstract class JalririaDraggableItem : UIDragDropItem
{
    protected Vector3 initialPos = new Vector3(0, 0, -1);
    protected UIPanel _dragPanel;
    protected bool _isDragging;

    private GameObject forcedSurface;

    protected abstract void DroppedOn(GameObject surface);

    protected override void OnDragDropRelease(GameObject surface)
    {
        Debug.Log("OnDragDropRelease");
        var droppedOn = surface != null;

        // Removes the temporary panel from OnDragDropStart, returns the item to its saved position
        // and restores its collider. DroppedOn runs only when a surface was hit.
        if (_dragPanel != null)
            Destroy(_dragPanel);

        base.OnDragDropRelease(surface);
        transform.localPosition = initialPos;

        collider.enabled = true;
        _isDragging = false;

        if (droppedOn)
        {
            Debug.Log("Surface != null! Surface name " + surface.name);
            DroppedOn(surface);
			MediaLibrary.Instance.PlayTapSound();
        }
    }

    protected override void OnDragDropMove(Vector2 delta)
    {
        if (!enabled) return;
        transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // Keeps the item at local z of -5 while it follows the pointer.
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -5f);
    }

    protected override void OnDragDropStart()
    {
        if (!enabled) return;
        // Saves the start position for the snap-back and turns the collider off so the surface
        // under the pointer receives the drop. A temporary panel at depth 92 draws the item over
        // others, and the child sprites are told to rebind to it.
        initialPos = transform.localPosition;
        base.OnDragDropStart();
		MediaLibrary.Instance.PlayTapSound();
        collider.enabled = false;
        _dragPanel = gameObject.AddComponent<UIPanel>();
        _dragPanel.depth = 92;
        foreach (UISprite sprite in gameObject.GetComponentsInChildren<UISprite>())
        {
            sprite.ParentHasChanged();
        }
    }

    protected void OnDragEnd()
    {
        // When forcedSurface is set, the drag ends through StopDragging with that surface instead
        // of the base handling.
        if (forcedSurface != null)
        {
            StopDragging(forcedSurface);
        }
        else
        {
            base.OnDragEnd();
        }
    }
}
