/// <summary>The "Lobby" scene.</summary>
public static class LobbyScene
{
    public static void Build()
    {
        LobbyShops.Build();
        LobbySocial.Build();
    }
}
