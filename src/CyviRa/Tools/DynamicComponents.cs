namespace CyviRa.Tools
{
    // Target of a `using static` in MultiplayerUI; nothing of it is used there.
    public static class DynamicComponents
    {
    }
}
