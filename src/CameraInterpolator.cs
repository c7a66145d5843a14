/*
 * Smooths a camera cut. StartInterpolation stores the old pose, and each late update then blends
 * from it toward the pose other scripts set that frame, until the blend weight reaches 1.
 */
using UnityEngine;

public class CameraInterpolator : MonoBehaviour
{
    private Vector3 startPosition;
    private Quaternion startRotation;
    private float interpSpeed;
    /// <summary>
    /// Negative means idle; a value from 0 to 1 is the current blend weight.
    /// </summary>
    private float lerpTime = -1.0f;

    public void StartInterpolation(Vector3 _startPosition, Quaternion _startRotation, float _interpSpeed)
    {
        startPosition = _startPosition;
        startRotation = _startRotation;
        lerpTime = 0.0f;
        interpSpeed = _interpSpeed;
    }

    void ResetRace()
    {
        lerpTime = -1.0f;
    }
    void OnReset()
    {
        lerpTime = -1.0f;
    }
	void LateUpdate ()
    {
        if(lerpTime < 0.0f)
        {
            return;
        }

        float dt = TimeManager.Instance.MasterSource.DeltaTime;
        // The weight grows by interpSpeed per second, so an interpSpeed of 2 finishes in half a
        // second.
        lerpTime += dt * interpSpeed;

        lerpTime = Mathf.Clamp(lerpTime, 0.0f, 1.0f);
        // The target pose is the current transform, read after this frame's updates, so a moving
        // camera is still followed while blending.
        transform.rotation = Quaternion.Lerp(startRotation, transform.rotation, lerpTime);
        transform.position = Vector3.Lerp(startPosition, transform.position, lerpTime);
        if (lerpTime >= 1.0f)
        {
            lerpTime = -1.0f;
        }
	}
}
