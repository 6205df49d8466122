/*
 * Builds a row of step handles and, for each track, a row of note toggles along a line in local
 * space, and keeps them in sync with the music manager's groove curve. The curve maps a step's
 * nominal time (handleId / gridLength) to the time it is played. Activating a handle adds a curve
 * key, and dragging it moves that key's value. After each change, RefreshTangents makes the
 * segments between keys straight, and RefreshHandlePositions places every handle and line vertex
 * where the curve puts it. Changing the beat count or subdivision destroys and rebuilds the whole
 * grid, and four stored grooves can be blended from a 2D coordinate.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GridEditor : MonoBehaviour
{
    [System.Serializable]
    public class Groove
    {
        // This doesn't use a Dictionary so it's serializable
        [System.Serializable]
        public struct GroovePoint
        {
            public bool active;
            public float value;
        }
        
        /// <summary>
        /// One point per handle, indexed by handle index (handleId - 1), so the length must match
        /// the current handle count for SignToGrooveValue to index it.
        /// </summary>
        public GroovePoint[] groovePoints;
    }

    [Header("General")]
    public int targetFrameRate = 120;
    
    [Header("Grid")]
    public int gridLength = 16;
    /// <summary>
    /// Step b sits at local x = b / gridLength * gridWorldWidth plus the offset, e.g. step 4 of 16
    /// is at 4.5.
    /// </summary>
    public float gridWorldWidth = 18f;
    public Vector3 gridWorldOffset = new Vector3(0f, 4.5f, -1f);

    [Header("Runtime")]
    public Groove[] grooves = new Groove[4];

    [Header("Refs")]
    public MusicManager musicManager;
    public InputField tempoDisplay;
    public InputField beatCountDisplay;
    public InputField beatSubdivDisplay;

    [Header("Prefabs")]
    public GridHandle gridHandlePrefab;
    public GridToggle gridTogglePrefab;
    public GameObject firstHandle;
    public GameObject lastHandle;

    private LineRenderer lineRenderer;
    private GridHandle[] gridHandles;
    private GridTrack[] gridTracks;
    /// <summary>
    /// gridLength + 1 vertices: index 0 stays at the origin, the last stays at the right end, and
    /// the ones between follow the handles relative to gridWorldOffset.
    /// </summary>
    private Vector3[] lineRendererPositions;

    public bool InterpolateMode = false;
    public AnimationCurve objectNumberToScale;
    public AnimationCurve GridCurve
    {
        get { return musicManager.grooveCurve; }
        set { musicManager.grooveCurve = value; }
    }
    private int beatSubdiv = 4;
    private int beatCount = 4;
    
    /// <summary>
    /// Shared by all toggles during a mouse sweep: the first toggle entered sets whether the sweep
    /// turns notes on or off, and Update releases the lock on mouse up.
    /// </summary>
    public static bool togglingTendancy = true;
    public static bool togglingTendancyLocked = false;
    /// <summary>
    /// Set in CreateGrid from objectNumberToScale at the step count; handles and toggles multiply
    /// their base scale by it.
    /// </summary>
    public static float s_generalScale = 1f;
    private const float CLEAN_THRESHOLD = 0.01f;

    /// <summary>
    /// Handle colours depend on InterpolateMode, so every handle is repainted, but only when the
    /// mode actually changes.
    /// </summary>
    public void SetInterpolateMode(bool _value)
    {
        if (InterpolateMode != _value)
        {
            InterpolateMode = _value;
            foreach (GridHandle gridHandle in gridHandles)
            {
                gridHandle.UpdateVisual();
            }
        }
    }

    void Awake()
    {
        Application.targetFrameRate = targetFrameRate;
        Application.SetStackTraceLogType(LogType.Error, StackTraceLogType.None);
        Shader.SetGlobalFloat("_BaseScale", 1f); // To avoid bugs when freshly switching scenes

        beatCount = musicManager.grooveGridLength;
        // Integer division, e.g. 16 steps over 4 beats gives 4; any remainder is dropped.
        beatSubdiv = gridLength / beatCount;

        CreateGrid();
    }

    private void CreateGrid()
    {
        s_generalScale = objectNumberToScale.Evaluate(beatCount * beatSubdiv);
        Shader.SetGlobalFloat("_BaseScale", 1f); // To avoid bugs when freshly switching scenes

        // ---------- Handles ----------
        gridHandles = new GridHandle[gridLength-1];
        // Ids run from 1 to gridLength - 1 and are stored at index id - 1, e.g. 16 steps give
        // handles 1..15. Step 0 and the end have no handle.
        for (int handleId = 1; handleId < gridLength; handleId++)
        {
            Vector3 position = GridToWorld(handleId);
            
            GridHandle gridHandle = Instantiate(gridHandlePrefab, transform);
            gridHandle.transform.localPosition = position;
            gridHandle.editor = this;
            gridHandle.handleId = handleId;
            gridHandles[handleId - 1] = gridHandle;
        }
        
        // Only the two end vertices are fixed here; RefreshHandlePositions fills the inner ones.
        lineRendererPositions = new Vector3[gridLength+1];
        lineRendererPositions[0] = Vector3.zero;
        lineRendererPositions[gridLength] = Vector3.right * gridWorldWidth;

        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.positionCount = gridLength + 1;

        // ---------- Rythm Tracks and Toggles ----------
        gridTracks = GetComponentsInChildren<GridTrack>();
        // Each track gets gridLength toggles: index 0 sits under firstHandle at beat 0, and index
        // k sits under handle k.
        for (int trackId = 0; trackId < gridTracks.Length; trackId++)
        {
            gridTracks[trackId].gridEditor = this;
            gridTracks[trackId].musicManager = musicManager;
            GridToggle[] trackToggles = new GridToggle[gridLength];
            
            // First beat
            GridToggle firstToggle = Instantiate(gridTogglePrefab, firstHandle.transform);
            firstToggle.transform.position = new Vector3(firstHandle.transform.position.x, 
                gridTracks[trackId].transform.position.y, gridWorldOffset.z);
            firstToggle.track = gridTracks[trackId];
            firstToggle.beatValue = (fract) 0;
            firstToggle.SetBaseScale(4f);
            firstToggle.SetTimeRatio(0f);
            trackToggles[0] = firstToggle;

            // Sub for each beat
            for (int toggleId = 0; toggleId < gridHandles.Length; toggleId++)
            {
                GridToggle gridToggle = Instantiate(gridTogglePrefab, gridHandles[toggleId].transform);
                gridToggle.transform.position = new Vector3(gridHandles[toggleId].transform.position.x,
                    gridTracks[trackId].transform.position.y, gridWorldOffset.z);
                gridToggle.track = gridTracks[trackId];
                // Converts a step id to beats as handleId * grooveGridLength / gridLength and
                // reduces it, e.g. handle 6 with 4 beats over 16 steps gives 3/2.
                gridToggle.beatValue = ((fract) gridHandles[toggleId].handleId * ((fract) musicManager.grooveGridLength / (fract) gridLength)).simplified;
                trackToggles[toggleId + 1] = gridToggle;
            }
            
            gridTracks[trackId].toggles = trackToggles;
        }

        // CollectToggles gathers child toggles, so it must run after all tracks have parented
        // their toggles to the handles.
        foreach (GridHandle gridHandle in gridHandles)
        {
            gridHandle.CollectToggles();
        }
        
        // ---------- Groove Utils ----------
        for (int grooveId = 0; grooveId < grooves.Length; grooveId++)
        {
            // Every slot is reset to the current curve sampled at each handle with every point
            // inactive, so grooves stored before a rebuild are discarded.
            grooves[grooveId] = new Groove();
            grooves[grooveId].groovePoints = new Groove.GroovePoint[gridHandles.Length];
            for (int pointId = 0; pointId < grooves[grooveId].groovePoints.Length; pointId++)
            {
                grooves[grooveId].groovePoints[pointId].value = GridCurve.Evaluate((float) gridHandles[pointId].handleId / gridLength);
            }
        }
    }

    /// <summary>
    /// GridTrack objects are kept, because CreateGrid finds them again among the children and gives
    /// them fresh toggles.
    /// </summary>
    private void DestroyGrid()
    {
        // ---------- Rythm Tracks and Toggles ----------
        foreach (GridTrack track in gridTracks)
        {
            for (int i = 0; i < track.toggles.Length; i++)
            {
                Destroy(track.toggles[i].gameObject);
            }
            track.toggles = null;
        }
        
        // ---------- Handles ----------
        for (int handleId = 0; handleId < gridHandles.Length; handleId++)
        {
            Destroy(gridHandles[handleId].gameObject);
        }
        gridHandles = null;
    }

    private void ResetCurve()
    {
        // Each active handle is turned off through the IsActive setter, which removes its key and
        // refreshes the curve one key at a time. The method then refreshes once more to cover a
        // grid with no active handles.
        foreach (GridHandle gridHandle in gridHandles)
        {
            if (gridHandle.isActive)
            {
                gridHandle.IsActive = false;
            }
        }
        RefreshTangents();
        RefreshHandlePositions();
    }

    void Start()
    {
        // Places the handles from the curve as it already stands and shows the starting values
        // without firing the fields' change events.
        RefreshHandlePositions();
        
        tempoDisplay.SetTextWithoutNotify(musicManager.m_tempo.ToString("N0"));
        beatCountDisplay.SetTextWithoutNotify(beatCount.ToString());
        beatSubdivDisplay.SetTextWithoutNotify(beatSubdiv.ToString());
    }

    /// <summary>
    /// Time is the step's nominal position, e.g. beat 4 of 16 gives 0.25. The value is the handle's
    /// current x divided by the width. Callers adding several keys pass _silent and refresh once
    /// themselves.
    /// </summary>
    public void AddKey(int _beatId, bool _silent=false)
    {
        float time = _beatId / (float) gridLength;
        float value = WorldToCurve(gridHandles[_beatId-1].transform.localPosition.x);
        
        Keyframe newKey = new Keyframe(time, value);
        GridCurve.AddKey(newKey);

        if (_silent) return;
        
        RefreshTangents();
        RefreshHandlePositions();
    }

    public void RemoveKey(int _beatId, bool _silent=false)
    {
        // FindKeyId returns -1 when no key exists at this time; InterpolateGrooves checks for that
        // before calling.
        int keyId = FindKeyId(_beatId);

        GridCurve.RemoveKey(keyId);

        if (_silent) return;
        
        RefreshTangents();
        RefreshHandlePositions();
    }

    public void DragKey(int _beatId, bool _silent=false)
    {
        GridHandle gridHandle = gridHandles[_beatId-1];
        
        // Converts the mouse x, taken in this object's local space, into step units, e.g. x 9 with
        // width 18 over 16 steps gives 8.
        float value = transform.InverseTransformPoint(
            Camera.main.ScreenToWorldPoint(Input.mousePosition)).x / gridWorldWidth * gridLength;
        
        // The target stays between the curve positions of the neighbouring steps, so a handle
        // cannot be dragged past where its neighbours sit.
        value = Mathf.Clamp(value, 
            GridCurve.Evaluate((_beatId - 1) / (float)gridLength) * gridLength, 
            GridCurve.Evaluate((_beatId + 1) / (float)gridLength) * gridLength);

        // Eases toward the target using the handle's own velocity and smooth time. The key then
        // takes the eased position, not the raw mouse position.
        gridHandle.transform.localPosition = Vector3.SmoothDamp(
            gridHandle.transform.localPosition, 
            GridToWorld(value), 
            ref gridHandle.currentVelocity, 
            gridHandle.smoothTime, 
            float.PositiveInfinity, Time.deltaTime);

        int keyId = FindKeyId(_beatId);
        
        Keyframe tmpKey = GridCurve.keys[keyId];
        tmpKey.value = WorldToCurve(gridHandle.transform.localPosition.x);
        GridCurve.MoveKey(keyId, tmpKey);
        
        if (_silent) return;
        
        RefreshTangents();
        RefreshHandlePositions();
    }

    /// <summary>
    /// Each interior key gets the slope to its previous key as its in-tangent and the slope to its
    /// next key as its out-tangent, and the neighbours get the matching tangents, so the segments
    /// are straight. For keys (0,0), (0.5,0.25) and (1,1), the middle key gets 0.5 in and 1.5 out.
    /// With exactly two keys, both tangents are set to 1. The edited copies are written back by
    /// index.
    /// </summary>
    private void RefreshTangents()
    {
        Keyframe[] keys = GridCurve.keys;
        
        for (int i = 1; i < keys.Length-1; i++)
        {
            float prevTangent = (keys[i].value - keys[i-1].value) / (keys[i].time - keys[i-1].time);
            float nextTangent = (keys[i+1].value - keys[i].value) / (keys[i+1].time - keys[i].time);

            keys[i].inTangent = prevTangent;
            keys[i].outTangent = nextTangent;
            keys[i - 1].outTangent = prevTangent;
            keys[i + 1].inTangent = nextTangent;
        }
        
        if (keys.Length == 2)
        {
            keys[0].outTangent = 1f;
            keys[1].inTangent = 1f;
        }

        for (int i = 0; i < keys.Length; i++)
        {
            GridCurve.MoveKey(i, keys[i]);
        }
    }

    /// <summary>
    /// Each handle moves to the curve's value at its nominal time, scaled to steps. With an
    /// identity curve, handle 4 of 16 gives 4, so x = 4.5. That value divided by gridLength becomes
    /// the time ratio passed to the handle and its toggles.
    /// </summary>
    private void RefreshHandlePositions()
    {
        for (int i = 0; i < gridHandles.Length; i++)
        {
            float evaluatedCurveValue = GridCurve.Evaluate(gridHandles[i].handleId / (float)gridLength) * gridLength;
            gridHandles[i].transform.localPosition = GridToWorld(evaluatedCurveValue);
            gridHandles[i].SetTimeRatio(evaluatedCurveValue / gridLength);
            
            lineRendererPositions[i + 1] = gridHandles[i].transform.localPosition - gridWorldOffset;
            
        }
        lineRenderer.SetPositions(lineRendererPositions);
    }

    /// <summary>
    /// Compares floats exactly; keys made by AddKey and InterpolateGrooves use the same _beatId /
    /// (float)gridLength expression, so these lookups match them.
    /// </summary>
    private int FindKeyId(int _beatId)
    {
        float time = _beatId / (float) gridLength;
        for (int i = 0; i < GridCurve.keys.Length; i++)
        {
            if (GridCurve.keys[i].time == time)
            {
                return i;
            }
        }

        return -1;
    }
    
    private Vector3 GridToWorld(float _beat)
    {
        return _beat / gridLength * gridWorldWidth * Vector3.right + gridWorldOffset;
    }
    
    /// <summary>
    /// Divides a local x by the width to get a 0–1 curve value. With an offset x of 0, as in the
    /// default, this inverts GridToWorld.
    /// </summary>
    private float WorldToCurve(float _x)
    {
        return _x / gridWorldWidth;
    }

    void Update()
    {
        // Feeds the play-head position to every shader through the _PlayHead global each frame.
        Shader.SetGlobalFloat("_PlayHead", Convert.ToSingle(musicManager.GetPlayHeadPosition()));

        if (Input.GetMouseButtonUp(0))
        {
            togglingTendancyLocked = false;
        }
    }

    // ---------- UI Inputs ----------
    public void ChangeTempo()
    {
        float input;
        if (float.TryParse(tempoDisplay.text, out input))
        {
            // Tempo is kept at 1 or more. The field is then rewritten from the manager's tempo, so
            // unparsable text reverts.
            musicManager.ChangeTempo(Mathf.Max(1f, input));
        }
        tempoDisplay.SetTextWithoutNotify(musicManager.m_tempo.ToString("N0"));
    }
    
    public void ChangeBeatCount()
    {
        int input;
        // Unparsable or non-positive input is ignored, and the grid is rebuilt only when the count
        // actually changes.
        if (int.TryParse(beatCountDisplay.text, out input) && input > 0)
        {
            if (beatCount != input)
            {
                beatCount = input;
                ReinitWholeGrid();
            }
        }
        beatCountDisplay.SetTextWithoutNotify(beatCount.ToString());
    }
    
    public void ChangeBeatSubdiv()
    {
        int input;
        if (int.TryParse(beatSubdivDisplay.text, out input) && input > 0)
        {
            if (beatSubdiv != input)
            {
                beatSubdiv = input;
                ReinitWholeGrid();
            }
        }
        beatSubdivDisplay.SetTextWithoutNotify(beatSubdiv.ToString());
    }

    private void ReinitWholeGrid()
    {
        // ResetCurve needs the old handles to remove their keys, so it must run before
        // DestroyGrid.
        ResetCurve();
        DestroyGrid();

        musicManager.grooveGridLength = beatCount;
        // E.g. 3 beats with 4 subdivisions gives 12 steps.
        gridLength = beatCount * beatSubdiv;

        CreateGrid();

        // AdaptPatterns maps the existing notes onto the new toggles while each pattern still
        // holds its old duration.
        foreach (GridTrack track in gridTracks)
        {
            track.AdaptPatterns();
        }

        musicManager.Restart();

        RefreshTangents();
        RefreshHandlePositions();
    }

    // ---------- Grooves ----------

    public void StoreGroove(int _storeId)
    {
        // Snapshots each handle's active flag and its curve value at its nominal time into slot
        // _storeId.
        Groove storedGroove = new Groove();
        storedGroove.groovePoints = new Groove.GroovePoint[gridHandles.Length];
        
        for (int innerId = 0; innerId < gridHandles.Length; innerId++)
        {
            Groove.GroovePoint storedPoint = default;
            storedPoint.active = gridHandles[innerId].IsActive;
            storedPoint.value = GridCurve.Evaluate(gridHandles[innerId].handleId / (float) gridLength);

            storedGroove.groovePoints[innerId] = storedPoint;
        }

        grooves[_storeId] = storedGroove;
    }

    /// <summary>
    /// Rebuilds the key at every handle by blending four stored grooves. The signs of _coordinates
    /// choose the grooves, and their sizes choose the weights. At (1,0), the horizontal weights
    /// become (1,0) and the vertical ones (0,0), so the result is exactly groove 1. At (0,0), all
    /// four weights are 0.5, and since -0 is not below 0, grooves 1 and 3 are averaged.
    /// </summary>
    public void InterpolateGrooves(Vector2 _coordinates)
    {
        for (int innerId = 0; innerId < gridHandles.Length; innerId++)
        {
            GridHandle gridHandle = gridHandles[innerId];

            if (FindKeyId(gridHandle.handleId) >= 0)
            {
                // The old key is removed silently, so the curve is refreshed only once, at the
                // end.
                RemoveKey(gridHandle.handleId, true);
            }
            
            float time = gridHandle.handleId / (float) gridLength;

            Vector2 horizontalInterpolationWeights = new Vector2();
            Vector2 verticalInterpolationWeights = new Vector2();

            float coordinatesMagnitude = Mathf.Abs(_coordinates.x) + Mathf.Abs(_coordinates.y);
            Vector2 interpolatedPointValues = SignToGrooveValue(_coordinates, innerId);
            Vector2 invertedInterpolatedPointValues = SignToGrooveValue(-_coordinates, innerId);
            Tuple<bool, bool> interpolatedPointActive = SignToGrooveActive(_coordinates, innerId);
            Tuple<bool, bool> invertedInterpolatedPointActive = SignToGrooveActive(-_coordinates, innerId);
            
            Vector2 normalizedCoordinates = new Vector2(Mathf.Abs(_coordinates.x), Mathf.Abs(_coordinates.y));
            
            horizontalInterpolationWeights.x += 0.5f * (1f + Mathf.Abs(_coordinates.x));
            horizontalInterpolationWeights.y += 0.5f * (1f + Mathf.Abs(_coordinates.y));
            
            verticalInterpolationWeights.x += 0.5f * (1f - Mathf.Abs(_coordinates.x));
            verticalInterpolationWeights.y += 0.5f * (1f - Mathf.Abs(_coordinates.y));

            // Each weight is lerped toward its final value by the coordinate's size |x| + |y|, and
            // weights near 0 or 1 are snapped.
            Vector2 horizontalInterpolationWeightsInherited = new Vector2(
                CleanWeight(Mathf.Lerp(horizontalInterpolationWeights.x, normalizedCoordinates.x, coordinatesMagnitude)),
                CleanWeight(Mathf.Lerp(horizontalInterpolationWeights.y, normalizedCoordinates.y, coordinatesMagnitude)));

            Vector2 verticalInterpolationWeightsInherited = new Vector2(
                CleanWeight(Mathf.Lerp(verticalInterpolationWeights.x, 0f, coordinatesMagnitude)),
                CleanWeight(Mathf.Lerp(verticalInterpolationWeights.y, 0f, coordinatesMagnitude)));
            
            float value = horizontalInterpolationWeightsInherited.x * interpolatedPointValues.x +
                                 horizontalInterpolationWeightsInherited.y * interpolatedPointValues.y +
                                 verticalInterpolationWeightsInherited.x * invertedInterpolatedPointValues.x +
                                 verticalInterpolationWeightsInherited.y * invertedInterpolatedPointValues.y;
            // Normalises by the weight sum, e.g. (0.5,0) gives 0.5·g1 + 0.4·g3 + 0.1·g0.
            value /= horizontalInterpolationWeightsInherited.x + horizontalInterpolationWeightsInherited.y +
                     verticalInterpolationWeightsInherited.x + verticalInterpolationWeightsInherited.y;

            // A point is on if any groove with positive weight has it on.
            bool pointActive =
                horizontalInterpolationWeightsInherited.x > 0 && interpolatedPointActive.Item1 ||
                horizontalInterpolationWeightsInherited.y > 0 && interpolatedPointActive.Item2 ||
                verticalInterpolationWeightsInherited.x > 0 && invertedInterpolatedPointActive.Item1 ||
                verticalInterpolationWeightsInherited.y > 0 && invertedInterpolatedPointActive.Item2;
            
            SetInterpolateMode(true);
            if (gridHandle.isActive != pointActive)
            {
                // Writes the field, not IsActive, so no per-handle key is added or removed and
                // interpolate mode stays on.
                gridHandle.isActive = pointActive;
                gridHandle.UpdateVisual();
            }
            if (pointActive)
            {
                GridCurve.AddKey(new Keyframe(time, value));
            }
        }
        
        RefreshTangents();
        RefreshHandlePositions();
    }

    private Vector2 SignToGrooveValue(Vector2 _coordinates, int _handleIndex)
    {
        // _handleIndex is an array index, not a handleId. Zero counts as positive.
        return new Vector2(
            grooves[_coordinates.x < 0 ? 0 : 1].groovePoints[_handleIndex].value,
            grooves[_coordinates.y < 0 ? 2 : 3].groovePoints[_handleIndex].value);
    }
    
    private Tuple<bool, bool> SignToGrooveActive(Vector2 _coordinates, int _handleIndex)
    {
        return new Tuple<bool, bool>(
            grooves[_coordinates.x < 0 ? 0 : 1].groovePoints[_handleIndex].active,
            grooves[_coordinates.y < 0 ? 2 : 3].groovePoints[_handleIndex].active);
    }

    /// <summary>
    /// E.g. 0.995 becomes 1 and 0.004 becomes 0. Values above 1 also become 1.
    /// </summary>
    private float CleanWeight(float _weight)
    {
        if (_weight > 1f - CLEAN_THRESHOLD)
        {
            _weight = 1f;
        }
        else if (_weight < CLEAN_THRESHOLD)
        {
            _weight = 0f;
        }

        return _weight;
    }
}
