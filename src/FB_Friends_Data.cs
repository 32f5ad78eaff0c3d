/*
 * Holds one friend's id and display name, as ParseFriends fills them.
 */
using System;

[Serializable]
public class FB_Friends_Data
{
	public string id;
	public string name;
}
