/// <summary>
/// AudioManager plays the clip at this index of its sfxClips list.
/// </summary>
public enum SFXType
{
    Step,
    Coin,
    Solved,
    Water,
    Spike,
    Pellet,
    PelletStart,
    Barrier,
    BlockPlace,
    Mouse,
    MouseCatch
}
