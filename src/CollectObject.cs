using System;

/// <summary>
/// A level goal for analytics: what is collected and how many.
/// </summary>
[Serializable]
public class CollectObject
{
	public CollectObjectType collectObjectType = new CollectObjectType();
	public short collectCount;
}

[Serializable]
public class CollectObjectType
{
	public HexaObjectDefine.BlockType blockType;
	public HexaObjectDefine.ObstacleType obstacleType;
}
