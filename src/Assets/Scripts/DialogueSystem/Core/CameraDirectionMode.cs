/// <summary>
/// Режим направления камеры во время диалога
/// </summary>
public enum CameraDirectionMode
{
    /// <summary>
    /// Values are explicit because Unity serializes enum fields as integers.
    /// </summary>
    None = 0,
    LookAtNPC = 1,
    LookAtCoordinates = 2,
}
