using UnityEngine;
using UnityEngine.SceneManagement;

public static class Initiate
{

    /// <summary>
    /// Fades a scene out
    /// </summary>
    /// <param name="scene">next scene</param>
    /// <param name="col">Color of fading</param>
    /// <param name="damp">Damp/Speed</param>
    public static void Fade( string scene , Color col , float damp )
    {
        GameObject init = new GameObject();
        init.name = "Fader";
        // The fader outlives the scene it loads, to fade that scene in and give time back.
        Object.DontDestroyOnLoad( init );

        init.AddComponent<Fader>();
        Fader scr = init.GetComponent<Fader>();

        scr.fadeDamp = damp;
        scr.fadeScene = scene;
        scr.fadeColor = col;
        scr.fadeTexture = Texture2D.whiteTexture;
        scr.start = true;
    }

}



class Fader : MonoBehaviour
{

    public float fadeDamp = 0.5f;
    public string fadeScene;
    public bool start = false;
    public Texture2D fadeTexture;

    public Color fadeColor = Color.black;
    Color fade;
    float alpha = 0f;
    bool work = true;
    int fade_dir = 1;

    /// <summary>
    /// After a scene load, the fade runs in reverse, starting fully opaque.
    /// </summary>
    void OnLevelWasLoaded()
    {
        fade_dir = -1;
        alpha = 1;
        fade = fadeColor;

        work = true;
    }

    void OnGUI()
    {
        if( start )
        {
            // Game time stays frozen for the whole fade and returns to 1 only when the fader
            // finishes.
            Time.timeScale = 0;
            if( work )
            {

                fade = fadeColor;
                fade.a = alpha;
                // alpha moves by fadeDamp per OnGUI call, not per second. With 0.5 it reaches 1
                // after two calls, and OnGUI can run more than once a frame.
                alpha += fade_dir * fadeDamp;
                alpha = Mathf.Clamp01( alpha );

                GUI.color = fade;
                GUI.depth = -1000;

                GUI.DrawTexture( new Rect( 0 , 0 , Screen.width , Screen.height ) , fadeTexture );

                // At full cover the next scene loads, or, with no scene, the fader removes itself.
                if( alpha == 1 )
                {
                    work = false;
                    if( fadeScene != null )
                        SceneManager.LoadScene( fadeScene );
                    else
                    {
                        Time.timeScale = 1;
                        Destroy( gameObject );
                    }
                }
                // Faded in: the next pass gives time back and removes the fader.
                else if( alpha == 0 )
                    work = false;
            }
            else
            {
                Time.timeScale = 1;
                Destroy( gameObject );
            }

        }
    }
}
