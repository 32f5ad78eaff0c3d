/// <summary>Part of the "Lobby" scene: its Shops popups' objects.</summary>
public static class LobbyShops
{
    public static void Build()
    {
    }
}
