/*
 * Serializable record of an int name with a count, plus a list wrapper whose constructor starts
 * the list empty rather than null.
 */
using System.Collections.Generic;

[System.Serializable]
public class PopupViewCount
{
    public int name;
    public int count;
}

[System.Serializable]
public class PopupViewCountList
{
    public List<PopupViewCount> list;
    public PopupViewCountList()
    {
        list = new List<PopupViewCount>();
    }
}
