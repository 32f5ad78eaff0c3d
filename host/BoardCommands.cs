/// <summary>The board's typed commands.</summary>
public static class BoardCommands
{
    public static bool Run(string[] words)
    {
        return false;
    }
}
