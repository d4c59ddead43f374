/// <summary>
/// Kinds of recorded move; PlayerMovement records Leap and Attack moves with MoveRecorder.
/// </summary>
public enum MoveType
{
    Move,
    Idle,
    Attack,
    Leap,
    Blink
}
