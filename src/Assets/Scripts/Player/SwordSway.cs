/*
 * Moves the attached transform each frame for weapon feel. Mouse deltas push it opposite to the
 * look direction, and movement input bobs it vertically and tilts it about Z. A final lerp then
 * pulls the position back toward the pose cached in Start. Because Update runs the four steps in a
 * fixed order, the return pull acts on the offsets added in the same frame.
 */
using UnityEngine;

public sealed class SwordSway : MonoBehaviour
{
    [Header("Sway Settings")]
    [SerializeField] private float _swayAmount = 0.02f;
    [SerializeField] private float _swaySpeed = 2f;
    [SerializeField] private float _returnSpeed = 5f;
    
    [SerializeField] private float _bobAmount = 0.01f;
    [SerializeField] private float _bobSpeed = 8f;
    
    [Header("Movement Tilt")]
    [SerializeField] private float _tiltAmount = 2f;
    [SerializeField] private float _tiltSpeed = 3f;
    
    private Vector3 _originalPosition;
    private Quaternion _originalRotation;
    /// <summary>
    /// A smoothed per-frame offset rather than a true velocity; it is added to the position every
    /// frame, and only ReturnToOrigin removes the accumulated drift.
    /// </summary>
    private Vector3 _velocity;
    private float _bobTimer;
    
    private void Start()
    {
        _originalPosition = transform.localPosition;
        _originalRotation = transform.localRotation;
    }
    
    private void Update()
    {
        HandleSway();
        HandleBob();
        HandleTilt();
        ReturnToOrigin();
    }
    
    private void HandleSway()
    {
        float mouseX = Input.GetAxisRaw("Mouse X");
        float mouseY = Input.GetAxisRaw("Mouse Y");
        
        Vector3 targetPosition = new Vector3(
            -mouseX * _swayAmount,
            -mouseY * _swayAmount,
            0f
        );
        
        _velocity = Vector3.Lerp(_velocity, targetPosition, Time.deltaTime * _swaySpeed);
        transform.localPosition += _velocity;
    }
    
    private void HandleBob()
    {
        // Both axes under 0.1 count as standing still; the timer resets so bobbing restarts at
        // phase zero.
        if (Mathf.Abs(Input.GetAxis("Horizontal")) < 0.1f && Mathf.Abs(Input.GetAxis("Vertical")) < 0.1f)
        {
            _bobTimer = 0f;
            return;
        }
        
        _bobTimer += Time.deltaTime * _bobSpeed;
        float bobOffset = Mathf.Sin(_bobTimer) * _bobAmount;
        
        Vector3 pos = transform.localPosition;
        // The offset is also scaled by deltaTime, so with bobAmount 0.01 at 60 fps the peak nudge
        // is about 0.00017 per frame.
        pos.y += bobOffset * Time.deltaTime;
        transform.localPosition = pos;
    }
    
    private void HandleTilt()
    {
        float horizontalInput = Input.GetAxis("Horizontal");
        // Example: full right input of 1 with tiltAmount 2 targets -2 degrees about Z, applied on
        // top of the cached rotation rather than the current one.
        float tiltZ = -horizontalInput * _tiltAmount;
        
        Quaternion targetRotation = _originalRotation * Quaternion.Euler(0f, 0f, tiltZ);
        transform.localRotation = Quaternion.Lerp(
            transform.localRotation, 
            targetRotation, 
            Time.deltaTime * _tiltSpeed
        );
    }
    
    private void ReturnToOrigin()
    {
        // Rotation is eased separately in HandleTilt; only position is pulled back here.
        transform.localPosition = Vector3.Lerp(
            transform.localPosition,
            _originalPosition,
            Time.deltaTime * _returnSpeed
        );
    }
    
    public void SetIntensity(float multiplier)
    {
        // Scales the current values, so ResetIntensity must be called with the same multiplier to
        // restore them. For example, 0.02 times 2 gives 0.04, and dividing by 2 gives 0.02 back.
        _swayAmount *= multiplier;
        _bobAmount *= multiplier;
    }
    
    public void ResetIntensity(float multiplier)
    {
        _swayAmount /= multiplier;
        _bobAmount /= multiplier;
    }
}
