/// <summary>
/// Kinds of collectible reported by the onCollectibleCollected event: a life or a coin.
/// </summary>
public enum CollectibleType
{
    Life,
    Coin
}
