/// <summary>The "Ingame" scene.</summary>
public static class IngameScene
{
    public static void Build()
    {
        IngamePopups.Build();
    }
}
