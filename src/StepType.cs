/// <summary>
/// Two kinds of step: a plain step or a door.
/// </summary>
public enum StepType
{
    Step,
    Door
}
