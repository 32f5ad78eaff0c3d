/*
 * Runs the game through Play with 1f, then asserts the active scene is Login.
 */
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void GameStartLoadsLogin()
    {
        // The using block disposes Play even when the assertion fails.
        using (var play = new Play())
        {
            play.Run(1f);
            Assert.Equal("Login", SceneManager.GetActiveScene().name);
        }
    }
}
