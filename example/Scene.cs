// The scene the scripts expect, built in code as Unity's editor would have saved it (engine scenes
// are not written). The start and the tests load the same scene.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Scene
{
    /// <summary>
    /// Seconds per frame: the host's frames and the constructor's first frame each advance time by
    /// 1/60 s.
    /// </summary>
    public const float FRAME_TIME = 1f / 60f;
    /// <summary>
    /// Its length sets the number of tracks and of audio channels; track i plays on channel i.
    /// </summary>
    private static readonly string[] TRACK_NAMES = { "kick", "snare", "hat" };

    public readonly MusicManager musicManager;
    public readonly GridEditor gridEditor;
    public readonly GridTrack[] tracks = new GridTrack[TRACK_NAMES.Length];

    /// <summary>
    /// Builds the scene, loads it and runs its first frame.
    /// </summary>
    public Scene()
    {
        GameObject music = new GameObject("MusicManager");
        musicManager = music.AddComponent<MusicManager>();
        musicManager.m_audioSources = new AudioSource[TRACK_NAMES.Length];
        for (int channel = 0; channel < TRACK_NAMES.Length; channel++)
        {
            // Each channel is a child AudioSource named Channel 0, 1 or 2, the name the stub
            // prints with each sound.
            musicManager.m_audioSources[channel] = NewObject("Channel " + channel, music).AddComponent<AudioSource>();
        }

        GameObject grid = new GameObject("Grid");
        grid.AddComponent<LineRenderer>();
        gridEditor = grid.AddComponent<GridEditor>();
        gridEditor.musicManager = musicManager;
        // The three fields have no parent, so they are outside the roots given to Load.
        gridEditor.tempoDisplay = NewObject("Tempo", null).AddComponent<InputField>();
        gridEditor.beatCountDisplay = NewObject("Beat Count", null).AddComponent<InputField>();
        gridEditor.beatSubdivDisplay = NewObject("Beat Subdiv", null).AddComponent<InputField>();
        // Prefabs stay outside the hierarchy, so they are never loaded; only copies made by
        // Instantiate join the loop.
        gridEditor.gridHandlePrefab = NewPrefab<GridHandle>("Handle");
        gridEditor.gridTogglePrefab = NewPrefab<GridToggle>("Toggle");
        gridEditor.firstHandle = NewObject("First Handle", grid);
        // Both handle positions read gridWorldOffset and gridWorldWidth as initialised on the new
        // GridEditor, before Load calls any Awake.
        gridEditor.firstHandle.transform.localPosition = gridEditor.gridWorldOffset;
        gridEditor.lastHandle = NewObject("Last Handle", grid);
        gridEditor.lastHandle.transform.localPosition = gridEditor.gridWorldOffset + Vector3.right * gridEditor.gridWorldWidth;
        // Linear from 16 objects at scale 1 to 64 objects at scale 0.5, so 40 gives 0.75; below 16
        // it stays 1 and above 64 it stays 0.5.
        gridEditor.objectNumberToScale = AnimationCurve.Linear(16f, 1f, 64f, 0.5f);

        for (int trackId = 0; trackId < tracks.Length; trackId++)
        {
            GameObject trackObject = NewObject(TRACK_NAMES[trackId], grid);
            // kick, snare and hat sit at y 3, 2 and 1 under the grid.
            trackObject.transform.localPosition = new Vector3(0f, 3f - trackId, 0f);
            tracks[trackId] = trackObject.AddComponent<GridTrack>();
            tracks[trackId].clip = new AudioClip { name = TRACK_NAMES[trackId] };
            tracks[trackId].channel = trackId;
            // As Unity's serializer leaves a serialized field: an empty Pattern named "".
            tracks[trackId].pattern = new Pattern("", default(fract), new List<Note>());
        }

        // Behaviours under music awake before those under grid; within each root the order is the
        // root's own components, then its children in order.
        PlayerLoop.Load(music, grid);
        PlayerLoop.RunFrame(FRAME_TIME);
    }

    /// <summary>
    /// The grid's handles, in handleId order.
    /// </summary>
    public GridHandle[] Handles()
    {
        return gridEditor.GetComponentsInChildren<GridHandle>();
    }

    private static GameObject NewObject(string _name, GameObject _parent)
    {
        GameObject gameObject = new GameObject(_name);
        // A null parent makes the object a root.
        gameObject.transform.SetParent(_parent?.transform);
        return gameObject;
    }

    private static T NewPrefab<T>(string _name) where T : Component, new()
    {
        GameObject prefab = new GameObject(_name);
        prefab.AddComponent<SpriteRenderer>();
        return prefab.AddComponent<T>();
    }
}
