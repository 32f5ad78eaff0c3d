using UnityEngine;

/// <summary>
/// The build's version and platform: the numeric version sent to the server and compared with
/// the forced-update version, the device text, and whether this is a dev or Amazon build.
/// </summary>
public class Version_TP : Singleton<Version_TP>
{
    public bool isDevVersion = false;
    public bool isAmazon = false;
    public int versionAndroid = 100;
    public string versionString = "1.0.0";

    public string Device_Text
    {
        get { return isAmazon ? "amazon" : "android"; }
    }

    protected Version_TP() { }
}
