/// <summary>
/// Named factors for TimescaleController tickets, from a full stop up to five times speed.
/// </summary>
public static class TimescaleVelocity
{
    public const float STOP = 0;
    public const float SLOWEST = 0.0001f;
    public const float SLOW = 0.2f;
    public const float NORMAL = 1;
    public const float FAST = 5;
}
