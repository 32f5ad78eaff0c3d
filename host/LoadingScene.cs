/// <summary>The "Loading" scene: LoadingSceneManager, which goes on to the lobby or the level.</summary>
public static class LoadingScene
{
    public static void Build()
    {
        Wire.Make<LoadingSceneManager>("LoadingSceneManager");
    }
}
