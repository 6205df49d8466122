/*
 * A single step point on the grid. A press on an inactive handle activates it, which adds a curve
 * key. Holding and moving past a pixel threshold for a short time drags the key through the
 * editor. A quick click on an already active handle turns it off. Its colour shows hover, active
 * state and interpolate mode, and its size grows with how many of 2, 4 and 8 divide its id.
 */
using System;
using UnityEngine;

public class GridHandle : MonoBehaviour
{
    [NonSerialized]
    public GridEditor editor;
    /// <summary>
    /// 1-based step index; the editor stores the handle at index handleId - 1.
    /// </summary>
    public int handleId;
    /// <summary>
    /// The raw flag; writing it directly skips the curve updates that IsActive performs.
    /// </summary>
    public bool isActive;

    /// <summary>
    /// Seconds of movement before a drag moves the key; the longer first value applies when the
    /// press has just activated the handle.
    /// </summary>
    public float dragTimerDuration = 0.1f;
    public float firstDragTimerDuration = 0.3f;
    public float dragPixelThreshold = 1f;
    
    public float smoothTime = 0.1f;
    public Vector3 currentVelocity = Vector3.zero;
    /// <summary>
    /// Does nothing when unchanged. Otherwise it leaves interpolate mode, repaints, and adds or
    /// removes this step's key, which refreshes the whole curve.
    /// </summary>
    public bool IsActive
    {
        get { return isActive; }
        set
        {
            if (value != isActive)
            {
                editor.SetInterpolateMode(false);
                isActive = value;
                UpdateVisual();
                if (value)
                {
                    editor.AddKey(handleId);
                }
                else
                {
                    editor.RemoveKey(handleId);
                }
            }
        }
    }

    private bool isOver;
    private SpriteRenderer spriteRenderer;
    private GridToggle[] childToggles;
    
    public Color inactiveColor;
    public Color activeColor;
    public Color overActiveColor;
    public Color overInactiveColor;
    public Color interpolateColor;
    public Color overInterpolateColor;

    public float inactivePlayHeadScale;
    public float activePlayHeadScale;
    
    private float timeRatio = 0f;
    private float pow2Level = 0f;

    private Vector3 lastClickPosition = Vector3.zero;
    private bool firstDrag = false;
    private float dragTimer = 0f;
    
    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }
    
    void Start()
    {
        // Clears the flag without touching the curve.
        isActive = false;
        UpdateVisual();
        
        pow2Level = 0;
        // Counts which of 2, 4 and 8 divide handleId, e.g. 12 gives 2, so the scale is (0.6 + 0.4)
        // * s_generalScale.
        for (int i = 1; i < 4; i++)
        {
            if (handleId % Mathf.Pow(2, i) == 0)
            {
                pow2Level++;
            }
        }
        
        spriteRenderer.material.SetFloat("_BaseScale", (0.6f + pow2Level * 0.2f) * GridEditor.s_generalScale);
        // GridEditor.CreateGrid calls CollectToggles right after instantiation, so childToggles is
        // filled by the time this runs.
        foreach (GridToggle childToggle in childToggles)
        {
            childToggle.SetBaseScale(pow2Level);
        }
    }

    public void CollectToggles()
    {
        childToggles = GetComponentsInChildren<GridToggle>();
        foreach (GridToggle childToggle in childToggles)
        {
            childToggle.handle = this;
        }
    }
    
    public void UpdateVisual()
    {
        Color color = Color.black;

        if (isOver)
        {
            if (isActive)
            {
                if (editor.InterpolateMode)
                {
                    color = overInterpolateColor;
                }
                else
                {
                    color = overActiveColor;    
                }
                
            }
            else
            {
                color = overInactiveColor;
            }
        }
        else if (isActive)
        {
            if (editor.InterpolateMode)
            {
                color = interpolateColor;
            }
            else
            {
                color = activeColor;    
            }
        }
        else
        {
            color = inactiveColor;
        }
        
        spriteRenderer.color = color;
        spriteRenderer.material.SetFloat("_PlayHeadImpact", isActive ? activePlayHeadScale : inactivePlayHeadScale);
    }

    public void SetTimeRatio(float _timeRatio)
    {
        timeRatio = _timeRatio;
        spriteRenderer.material.SetFloat("_TimeRatio", _timeRatio);
        foreach (GridToggle childToggle in childToggles)
        {
            childToggle.SetTimeRatio(_timeRatio);
        }
    }

    void OnMouseUpAsButton()
    {
        // Turns the handle off only when the release comes before the drag timer ran out and the
        // press did not just activate it. A click without movement leaves the timer untouched.
        if (dragTimer > 0f && !firstDrag && IsActive)
        {
            IsActive = !IsActive;
        }
    }

    void OnMouseDown()
    {
        if (!isActive)
        {
            IsActive = true;
            
            dragTimer = firstDragTimerDuration;
            firstDrag = true;
        }
        else
        {
            dragTimer = dragTimerDuration;
            firstDrag = false;
        }

        lastClickPosition = Input.mousePosition;
    }

    void OnMouseDrag()
    {
        // The timer counts down only while the pointer is at least dragPixelThreshold pixels from
        // the press point; squared lengths are compared.
        if (Vector3.SqrMagnitude(lastClickPosition - Input.mousePosition) < dragPixelThreshold * dragPixelThreshold)
        {
            return;
        }
        
        dragTimer -= Time.deltaTime;
        if (dragTimer <= 0f)
        {
            if (isActive)
            {
                editor.SetInterpolateMode(false);
                editor.DragKey(handleId);
            }
        }
    }

    void OnMouseEnter()
    {
        isOver = true;
        UpdateVisual();
    }

    void OnMouseExit()
    {
        isOver = false;
        UpdateVisual();
    }
}
