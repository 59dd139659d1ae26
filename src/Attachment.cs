/*
 * Makes this object a child of a target transform, then places it there with the configured local
 * offset and Euler rotation, and optionally resets its local scale to one.
 */
using UnityEngine;

public class Attachment : MonoBehaviour
{
    public Vector3 offset;
    public Vector3 rotation;
    public bool matchTargetScale;

    public void AttachTo(Transform target)
    {
        transform.parent = target;
        transform.localRotation = Quaternion.Euler(rotation);
        transform.localPosition = offset;

        if(matchTargetScale)
        {
            transform.localScale = Vector3.one;
        }
    }

}
