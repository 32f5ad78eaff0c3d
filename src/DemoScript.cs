/*
 * Draws a Start button that calls Initiate.Fade to fade to loadToColor and load scene.
 */
using UnityEngine;

public class DemoScript : MonoBehaviour
{
    public string scene;
    public Color loadToColor = Color.white;

    void OnGUI()
    {
        if( GUI.Button( new Rect( 0 , 0 , 100 , 30 ) , "Start" ) )
        {
            Initiate.Fade( scene , loadToColor , 0.5f );
        }
    }
}
