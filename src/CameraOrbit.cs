/*
 * Orbits a camera around a target. sourceOffset, the target-local offset from the pivot, is kept
 * as a unit direction offset, a roll-free rotation r built from pitch alpha and yaw beta, and a
 * clamped distance. Each Update applies mouse drags, or else turns r by the angular velocity w
 * left from a released drag, or runs a timed eased move. It then reapplies the limits, places and
 * aims the camera, pulls it back so the target is framed in screenArea, blends toward any MixWith
 * pose and keeps the camera at least 0.16 high.
 */
using UnityEngine;
using System;

using DALTETEC.Math;

public class CameraOrbit : MonoBehaviour
{
    /// <summary>
    /// Bit flags: LimitOnX bounds yaw (beta, via minAngle.x and maxAngle.x) while dragging, and
    /// LimitOnY bounds pitch (alpha, via the y components). LimitOnXY is both.
    /// </summary>
    [Flags]
    public enum Limits
    {
        None    = 0,
        LimitOnX= 1,
        LimitOnY= 2,
        LimitOnXY= 3
    }

    public Transform target = null;
    public Vector3 pivotOffset = Vector3.zero;
    public Vector3 targetOffset = Vector3.zero;
    /// <summary>
    /// Offset of the camera from pivotOffset in the target's local space; its length is the orbit
    /// distance.
    /// </summary>
    public Vector3 sourceOffset = Vector3.back;
    public Vector2 minAngle = Vector2.one * -180.0f;
    public Vector2 maxAngle = Vector2.one * 180.0f;
    public float minDistance = 1.0f;
    public float maxDistance = 10.0f;
    public float damping = 0.2f;
    public Limits limits;
    /// <summary>
    /// Screen rectangle, with its origin at the top left, in which the target should appear;
    /// AdjustPanning reframes the view into it.
    /// </summary>
    public Rect screenArea;

    /// <summary>
    /// Screen rectangle, with its origin at the top left, where a left-button press starts a drag.
    /// </summary>
    public Rect dragArea;
    public Vector2 dragScale = Vector2.one;
    public float angularVelocityMultiplier = 0.1f;
    public float maxAngularVelocity = 90.0f;

    protected bool isDragging = false;
    protected Vector2 dragStartPoint;
    protected Vector2 dragLastPoint;
    protected Vector2 dragStartAlphaBeta;
    protected Vector2 dragMinDelta;
    protected Vector2 dragMaxDelta;
    /// <summary>
    /// Angular velocity in radians per second, stored as axis times speed; it keeps the orbit
    /// turning after a drag is released and decays with damping.
    /// </summary>
    protected Vector3 w = Vector3.zero;
    protected bool inputEnabled;
    protected float distance;
    protected Vector3 offset;
    protected Quaternion r;
    protected float alpha;
    protected float beta;
    protected bool isInterpolating;
    protected float startTime;
    protected float endTime;
    protected float startDistance;
    protected float endDistance;
    protected float startAlpha;
    protected float endAlpha;
    protected float startBeta;
    protected float endBeta;
    protected Vector3 mixPosition;
    protected Quaternion mixRotation;
    protected float mixWeight;
    
    public bool IsDragging
    {
        get { return isDragging; }
    }
    public bool InputEnabled
    {
        get { return inputEnabled; }
        set
        {
            inputEnabled = value;
            // Turning input off mid-drag drops the drag without the final velocity update that
            // EndDragging would make.
            if (!inputEnabled && isDragging)
            {
                isDragging = false;
            }
        }
    }
    public float Distance
    {
        get { return distance; }
        set 
        {
            // Rescales along the current direction; for example, a value of 25 with maxDistance 10
            // sets the distance to 10.
            distance = Mathf.Clamp(value, minDistance, maxDistance);
            sourceOffset = offset * distance;
        }
    }
    public Vector3 AngularVelocity
    {
        get { return w; }
        set { w = value; }
    }
    public float Alpha
    {
        get { return alpha; }
    }
    public float Beta
    {
        get { return beta; }
    }
    
    /// <summary>
    /// Wraps the angle once into -180..180 before clamping, because euler angles come back as
    /// 0..360; for example, 350 becomes -10 and survives a -30..60 range instead of clamping to 60.
    /// </summary>
    protected float ClampAngle(float angle, float min, float max)
    {
        if (angle < -180.0f)
            angle += 360.0f;

        if (angle > 180.0f)
            angle -= 360.0f;

        return Mathf.Clamp(angle, min, max);
    }
    protected void UpdateDragging()
    {
        Vector3 prevOffset = offset;
        float dt = TimeManager.Instance.MasterSource.DeltaTime;
        // Vertical mouse travel drives pitch and horizontal travel drives yaw, each measured from
        // the press point and held within the deltas set in StartDragging, so the whole drag stays
        // inside the limits.
        float dragAlpha = Mathf.Clamp((dragLastPoint.y - dragStartPoint.y) * dragScale.y, dragMinDelta.x, dragMaxDelta.x);
        float dragBeta = Mathf.Clamp((dragLastPoint.x - dragStartPoint.x) * dragScale.x, dragMinDelta.y, dragMaxDelta.y);
        // Angles are set absolutely from the drag start rather than accumulated per frame, so the
        // result depends only on total mouse travel.
        offset = Quaternion.Euler(dragStartAlphaBeta.x + dragAlpha, dragStartAlphaBeta.y + dragBeta, 0.0f) * Vector3.forward;
        w = Vector3.Cross(prevOffset, offset).normalized;
        // The frame's turn is scaled to radians per second; for example, a 2 degree turn in a 0.02
        // s frame with multiplier 0.1 gives 2 × 0.1 × 0.01745 / 0.02 ≈ 0.175 rad/s. An unchanged
        // offset gives zero.
        w *= Vector3.Angle(prevOffset, offset) * angularVelocityMultiplier * Mathf.Deg2Rad / dt;
        sourceOffset = offset * distance;
    }
    protected void ClampSourceOffsetAndDistance()
    {
        // Distance is the offset length clamped to the range; for example, a length of 20 with
        // maxDistance 10 becomes 10.
        distance = Mathf.Clamp(sourceOffset.magnitude, minDistance, maxDistance);
        offset = sourceOffset / distance;
        r = Quaternion.FromToRotation(Vector3.forward, offset);
        Vector3 angles = r.eulerAngles;
        alpha = ClampAngle(angles.x, minAngle.y, maxAngle.y);
        beta = ClampAngle(angles.y, minAngle.x, maxAngle.x);
        // Rebuilding r from pitch and yaw alone drops any roll, which keeps the camera upright,
        // and the clamped angles are then written back into offset and sourceOffset.
        r = Quaternion.Euler(alpha, beta, 0.0f);
        offset = r * Vector3.forward;
        sourceOffset = offset * distance;
    }
    protected void StartDragging(Vector2 point)
    {
        isDragging = true;
        dragStartPoint = point;
        dragLastPoint = point;
        dragStartAlphaBeta = new Vector2(alpha, beta);
        // Limits are stored as the allowed change from the start angles. With alpha 10, minAngle.y
        // -30 and maxAngle.y 60, the pitch delta runs from -40 to 50. Without the flag the delta
        // is unbounded and only the final clamp applies.
        dragMinDelta = new Vector2((limits & Limits.LimitOnY) == Limits.LimitOnY ? minAngle.y - alpha : float.MinValue,
                                   (limits & Limits.LimitOnX) == Limits.LimitOnX ? minAngle.x - beta : float.MinValue);
        dragMaxDelta = new Vector2((limits & Limits.LimitOnY) == Limits.LimitOnY ? maxAngle.y - alpha : float.MaxValue,
                                   (limits & Limits.LimitOnX) == Limits.LimitOnX ? maxAngle.x - beta : float.MaxValue);
        // Stops any inertia left over from an earlier release.
        w = Vector3.zero;
    }
    protected void ContinueDragging(Vector2 point)
    {
        dragLastPoint = point;
    }
    protected void EndDragging(Vector2 point)
    {
        dragLastPoint = point;
        // A last update with the release point leaves w set from the final movement, and Update
        // keeps turning with it.
        UpdateDragging();
        isDragging = false; 
    }
    protected void UpdateInputs()
    {
        if (!isDragging && Input.GetMouseButtonDown(0))
        {
            // The area is tested with y flipped to top-down coordinates, while the drag points
            // stay in bottom-up mouse coordinates.
            if (dragArea.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
            {
                StartDragging((Vector2)Input.mousePosition);
            }
        }
        if (isDragging)
        {
            if (Input.GetMouseButtonUp(0))
            {
                EndDragging((Vector2)Input.mousePosition);
            }
            else
            {
                ContinueDragging((Vector2)Input.mousePosition);
            }
        }
    }
    /// <summary>
    /// Moves the camera so that the framing it would have at the current distance fills screenArea
    /// instead of the full view. It pulls back along forward by the larger of the vertical and
    /// horizontal needs, then shifts sideways and vertically by how far the area sits off centre.
    /// </summary>
    protected void AdjustPanning()
    {
        float rfov = camera.fieldOfView * 0.5f * Mathf.Deg2Rad;
        float tanfov = Mathf.Tan(rfov);
        float targetTanHFov = camera.aspect * tanfov;
        
        float targetHeight = tanfov * distance;
        float targetWidth = camera.aspect * targetHeight;

        // Half-height needed for screenArea to cover the original half-height. With pixelHeight
        // 1000 and an area 500 high it doubles, and the pull-back below then equals the distance
        // itself.
        float projectedHeight = targetHeight * camera.pixelHeight / screenArea.height;
        float projectedWidth = targetWidth * camera.pixelWidth / screenArea.width;
        
        float targetToProjectedHeight = (projectedHeight - targetHeight) / tanfov;
        float targetToProjectedWidth = (projectedWidth - targetWidth) / targetTanHFov;

        if (targetToProjectedHeight >= targetToProjectedWidth)
        {
            projectedWidth = camera.aspect * projectedHeight;
            transform.position -= transform.forward * targetToProjectedHeight;
        }
        else
        {
            projectedHeight = projectedWidth / camera.aspect;
            transform.position -= transform.forward * targetToProjectedWidth;
        }

        // dh and dv are the negated margins of a centred area, so 1 + x / dh is 0 when the area is
        // centred and 1 when it touches the left or top edge. A full-screen area skips the
        // division.
        float dh = -(Screen.width - screenArea.width) * 0.5f;
        float dv = -(Screen.height - screenArea.height) * 0.5f;
            
        transform.position += transform.right * (projectedWidth - targetWidth) * (1.0f + (Mathf.Abs(dh) > float.Epsilon ? screenArea.x / dh : 0.0f));
        transform.position -= transform.up * (projectedHeight - targetHeight) * (1.0f + (Mathf.Abs(dv) > float.Epsilon ? screenArea.y / dv : 0.0f));
    }
    protected void UpdateInterpolation()
    {
        float t = TimeManager.Instance.MasterSource.TotalTime;
        // Elapsed time is held between 0 and the duration before easing, so frames past endTime
        // land on the end values.
        float u = Mathf.Max(0.0f, Mathf.Min(endTime, t) - startTime);
        u = DALTETEC.Math.DALTETECEasing.EaseInOutQuad(u, 0.0f, 1.0f, endTime - startTime);
        // While the user drags, the drag controls the angles and only the distance keeps
        // animating.
        if (!isDragging)
        {
            alpha = Mathf.Lerp(startAlpha, endAlpha, u);
            beta = Mathf.Lerp(startBeta, endBeta, u);
            r = Quaternion.Euler(alpha, beta, 0.0f);
            offset = r * Vector3.forward;
        }
        distance = Mathf.Lerp(startDistance, endDistance, u);
        sourceOffset = offset * distance;   
        if (t >= endTime)
        {
            isInterpolating = false;
        }
    }

    public void ResetDragging()
    {
        isDragging = false;
        w = Vector3.zero;
    }
    public void ResetSourceOffset(Vector3 newSourceOffset)
    {
        sourceOffset = newSourceOffset;
        ClampSourceOffsetAndDistance();
    }
    public void InterpolateTo(float newDistance, float newAlpha, float newBeta, float duration)
    {
        isInterpolating = true;
        startTime = TimeManager.Instance.MasterSource.TotalTime;
        endTime = startTime + duration;   
        startAlpha = alpha;
        // Targets are clamped to the same limits as dragging, and w is cleared so inertia does not
        // fight the move.
        endAlpha = Mathf.Clamp(newAlpha, minAngle.y, maxAngle.y);
        startBeta = beta;
        endBeta = Mathf.Clamp(newBeta, minAngle.x, maxAngle.x);
        startDistance = distance;
        endDistance = Mathf.Clamp(newDistance, minDistance, maxDistance);
        w = Vector3.zero;
    }
    /// <summary>
    /// Jumps straight to the clamped pose without starting a timed move.
    /// </summary>
    public void InterpolateImmediateTo(float newDistance, float newAlpha, float newBeta, float duration)
    {
        endAlpha = Mathf.Clamp(newAlpha, minAngle.y, maxAngle.y);
        endBeta = Mathf.Clamp(newBeta, minAngle.x, maxAngle.x);
        endDistance = Mathf.Clamp(newDistance, minDistance, maxDistance);
        alpha = endAlpha;
        beta = endBeta;
        distance = endDistance;
        r = Quaternion.Euler(alpha, beta, 0.0f);
        offset = r * Vector3.forward;
        sourceOffset = offset * distance;
        w = Vector3.zero;
    }
    public void MixWith(Vector3 position, Quaternion rotation, float weight)
    {
        mixPosition = position;
        mixRotation = rotation;
        // A weight of 0 leaves the orbit pose and 1 replaces it; the blend is applied after
        // panning.
        mixWeight = Mathf.Clamp01(weight);
    }
    public void UndoMix()
    {
        mixWeight = 0.0f;
    }
    
    public void Awake()
    {
        inputEnabled = true;
        // Derives distance and angles from the inspector's sourceOffset.
        ClampSourceOffsetAndDistance();
    }
    void Update()
    {
        if (null == target)
        {
            return;
        }
        if (inputEnabled)
        {
            UpdateInputs();
        }
        float dt = TimeManager.Instance.MasterSource.DeltaTime;
        if (isDragging)
        {
            UpdateDragging();
        }
        else if (!isInterpolating)
        {
            // One explicit step of dq/dt = ½ ω q, with ω as a pure quaternion, followed by
            // renormalising so r stays a unit rotation.
            Quaternion d_r = new Quaternion(w.x, w.y, w.z, 0.0f) * r;
            float halfdt = dt * 0.5f;
            r.x += d_r.x * halfdt;
            r.y += d_r.y * halfdt;
            r.z += d_r.z * halfdt;
            r.w += d_r.w * halfdt;
            float mag = r.x * r.x + r.y * r.y + r.z * r.z + r.w * r.w;
            if (mag > float.Epsilon)
            {
                mag = 1.0f / Mathf.Sqrt(mag);
                r.x *= mag;
                r.y *= mag;
                r.z *= mag;
                r.w *= mag;
            }
            offset = r * Vector3.forward;
            sourceOffset = offset * distance;
            // The velocity keeps (1 - damping) of itself per second regardless of frame rate; for
            // example, damping 0.2 leaves 80% after one second. Tiny values snap to zero.
            w *= Mathf.Pow(1.0f - Mathf.Clamp01(damping), dt);
            if (Vector3.Dot(w, w) < float.Epsilon)
            {
                w = Vector3.zero;
            }
        }
        if (isInterpolating)
        {
            UpdateInterpolation();
        }
        // Runs on every path, so drag, inertia and interpolation results all pass the distance and
        // angle limits.
        ClampSourceOffsetAndDistance();
        transform.position = target.TransformPoint(pivotOffset + sourceOffset);
        transform.LookAt(target.TransformPoint(targetOffset), Vector3.up);
        AdjustPanning();
        if (mixWeight > float.Epsilon)
        {
            transform.position = Vector3.Lerp(transform.position, mixPosition, mixWeight);
            transform.rotation = Quaternion.Slerp(transform.rotation, mixRotation, mixWeight);
        }
        Vector3 clampedPosition = transform.position;
        // A floor of 0.16 in world height, applied after mixing so no blend can drop below it.
        clampedPosition.y = Mathf.Max(clampedPosition.y, 0.16f);
        transform.position = clampedPosition;
    }
}
