/// <summary>
/// What MovementHandler asks of whoever drives it: the player or a ghost.
/// </summary>
public interface MovementInterface
{
    bool isCarryingOrb();
}
