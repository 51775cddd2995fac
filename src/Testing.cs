// Switches for test runs of the game.
public static class Testing
{
    public static bool playingReplay = false;
}
