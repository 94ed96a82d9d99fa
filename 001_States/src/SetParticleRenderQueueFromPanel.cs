/*
 * Sets the render queue on the materials of its particle systems each frame, so the particles draw
 * in the right order among NGUI widgets. The target queue is chosen in a fixed order of priority:
 * an explicit override, then the chosen widget's draw call plus an offset, then the highest queue
 * in the nearest parent panel. When none of these is available, the materials are left alone.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(ParticleSystem))]
public class SetParticleRenderQueueFromPanel : MonoBehaviour
{
    private List<ParticleSystem> pSystems;

    [SerializeField]
    private UIWidget _copyDepthFromWidget;
    [SerializeField]
    private int offset = 0;

    private UIPanel panel;

    [SerializeField]
    private int _overrideRenderQueue = -1;

    [SerializeField]
    private bool _findSystemsInChildrenToo = true;

    public void SetTargetWidget(UIWidget widget)
    {
        _copyDepthFromWidget = widget;
    }

    /// <summary>
    /// The -1 default means no override; any value of 0 or more is used as is.
    /// </summary>
    public bool UseOverrideRenderQueue { get { return _overrideRenderQueue > -1; } }

	void Awake ()
    {
        if (_findSystemsInChildrenToo)
        {
            // The list includes this object's own system as well as any found in its children.
            pSystems = new List<ParticleSystem>(GetComponentsInChildren<ParticleSystem>());
        }
        else
        {
            pSystems = new List<ParticleSystem> { GetComponent<ParticleSystem>() };
        }
	}
	
	void Start ()
    {
        // The search runs in Start, after every Awake, so the panel is found once its parents are
        // in place. It is never looked up again.
        panel = NGUITools.FindInParents<UIPanel>(gameObject);
	}
	
	void Update ()
    {
        int target = 0;

        if (UseOverrideRenderQueue)
        {
            target = _overrideRenderQueue;
        }
        else if (_copyDepthFromWidget != null)
        {
            target = TryGetWidgetRenderQueue();
            if (target == 0)
            {
                // No draw call to copy from yet, so the materials are left alone
                return;
            }
        }
        else if (panel != null)
        {
            target = TryGetPanelRenderQueue();
            if (target == 0)
            {
                // The panel has no draw calls yet, so the materials are left alone
                return;
            }
        }
        else
        {
            // Neither _copyDepthFromwidget nor panel are set
            return;
        }

        if(pSystems != null)
        {
            foreach(var ps in pSystems)
            {
                if(ps != null && ps.renderer != null)
                {
                    // Accessing renderer.material gives each renderer its own material instance,
                    // so changing one queue does not affect others sharing the asset.
                    Material mat = ps.renderer.material;
                    if (mat != null)
                    {
                        mat.renderQueue = target;
                    }
                }
            }
        }
	}

    /// <summary>
    /// If the widget has no draw call yet, a null reference falls back to the panel's value. In
    /// that case the offset is not added.
    /// </summary>
    private int TryGetWidgetRenderQueue()
    {
        try
        {
            return _copyDepthFromWidget.drawCall.finalRenderQueue + offset;
        }
        catch (System.NullReferenceException)
        {
            return TryGetPanelRenderQueue();
        }
    }

    /// <summary>
    /// Takes the highest finalRenderQueue among the panel's draw calls. For example, calls at 3000
    /// and 3002 give 3002. If the panel has no draw calls the result is 0, and a null reference
    /// also returns 0.
    /// </summary>
    private int TryGetPanelRenderQueue()
    {
        try
        {
            int depth = 0;

            foreach (UIDrawCall drawCall in panel.drawCalls)
            {
                depth = Mathf.Max(depth, drawCall.finalRenderQueue);
            }

            return depth;
        }
        catch (System.NullReferenceException)
        {
            return 0;
        }
    }
}
