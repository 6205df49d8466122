/*
 * Holds a groove AnimationCurve as a serialized field and has no behaviour of its own.
 */
using UnityEngine;

public class GrooveInterpolator : MonoBehaviour
{
    public AnimationCurve grooveCurve;
}
