/// <summary>The "Login" scene.</summary>
public static class LoginScene
{
    public static void Build()
    {
    }
}
