/// <summary>
/// States for an attack, from Idle through Attacking and AttackFinished to Dead.
/// </summary>
public enum AttackState
{
    Idle,
    Alert,
    Attacking,
    AttackFinished,
    Dead
}
