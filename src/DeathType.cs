/// <summary>
/// Causes of death passed with onKill, onDie and PlayerMovement.selfKillRoutine.
/// </summary>
public enum DeathType
{
    Suicide,
    Drowning,
    Ram,
    Spike,
    Shot
}
