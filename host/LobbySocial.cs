/// <summary>Part of the "Lobby" scene: its Social popups' objects.</summary>
public static class LobbySocial
{
    public static void Build()
    {
    }
}
