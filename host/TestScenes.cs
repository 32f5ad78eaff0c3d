using UnityEngine;
using UnityEngine.UI;

/// <summary>The scenes started from the editor to try things: "Test" (the board with its buttons), "TestIntro" (a level
/// number field) and "DemoScript" (a GUI Start button that fades into a scene).</summary>
public static class TestScenes
{
    public static void BuildTest()
    {
        IngameScene.Build();
        Test test = Wire.Make<Test>("Test");
        Wire.Button(test.gameObject, "CreateUFO", test.CreateUFO);
        Wire.Button(test.gameObject, "CreateRocket", test.CreateRocket);
        Wire.Button(test.gameObject, "CreateTNT", test.CreateTNT);
        Wire.Button(test.gameObject, "LevelStart", test.LevelStart);
    }

    public static void BuildTestIntro()
    {
        Wire.Make<TestIntro>("TestIntro");
    }

    public static void BuildDemoScript()
    {
        Wire.Make<DemoScript>("DemoScript").scene = Scenes.START;
    }
}
