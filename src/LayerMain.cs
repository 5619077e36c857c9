/// <summary>
/// Layer numbers of the scene's objects, read by the colliders' scripts. User layers start at 8.
/// </summary>
public static class LayerMain
{
    public const int Player = 8;
    public const int Animal = 9;
    public const int Wall = 10;
    public const int Ground = 11;
    public const int Spikes = 12;
    public const int Hole = 13;
    public const int Burrow = 14;
    public const int LeftDirWarning = 15;
    public const int RightDirWarning = 16;
}
