/*
 * A note cell in a track's row. A click flips it, repaints it and makes the track rebuild its
 * pattern. In a sweep with the button held, the first cell entered flips and fixes the shared
 * tendency, and later cells flip only if they differ from it, so the sweep leaves them all in one
 * state.
 */
using UnityEngine;

public class GridToggle : MonoBehaviour
{
    // The note
    public bool isToggled;
    private bool isOver;
    private SpriteRenderer spriteRenderer;
    
    public Color activeColor;
    public Color inactiveColor;
    public Color overActiveColor;
    public Color overInactiveColor;
    
    public float inactivePlayHeadScale;
    public float activePlayHeadScale;
    
    [Header("Runtime")]
    public GridTrack track;
    public GridHandle handle;
    /// <summary>
    /// The note's start in beats, set by GridEditor.CreateGrid.
    /// </summary>
    public fract beatValue;

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    void Start()
    {
        UpdateVisual();
    }
    
    void OnMouseDown()
    {
        Toggle();
    }

    public void SetTimeRatio(float _timeRatio)
    {
        spriteRenderer.material.SetFloat("_TimeRatio", _timeRatio);
    }

    public void SetBaseScale(float _pow2Level)
    {
        // Same formula as the handles; the first toggle gets 4, so its scale is 1.4 *
        // s_generalScale.
        spriteRenderer.material.SetFloat("_BaseScale", (0.6f + _pow2Level * 0.2f) * GridEditor.s_generalScale);
    }
    
    public void UpdateVisual()
    {
        if (isOver)
        {
            spriteRenderer.color = isToggled ? overActiveColor : overInactiveColor;
        }
        else
        {
            spriteRenderer.color = isToggled ? activeColor : inactiveColor;
        }
        
        spriteRenderer.material.SetFloat("_PlayHeadImpact", isToggled ? activePlayHeadScale : inactivePlayHeadScale);
    }

    void OnMouseEnter()
    {
        isOver = true;
        UpdateVisual();
        if (Input.GetMouseButton(0))
        {
            if (!GridEditor.togglingTendancyLocked)
            {
                Toggle();
                GridEditor.togglingTendancy = isToggled;
                GridEditor.togglingTendancyLocked = true;
            }
            else
            {
                if (GridEditor.togglingTendancy != isToggled)
                {
                    Toggle();
                }    
            }
        }
    }
    
    public void Toggle()
    {
        isToggled = !isToggled;
        UpdateVisual();
        track.OnToggleChanged(this);
    }

    void OnMouseExit()
    {
        isOver = false;
        UpdateVisual();
    }
}
