/// <summary>
/// What is reported to the server when a level ends.
/// </summary>
public class LevelResultData
{
	public bool isSuccess;
	public int level;
	public int score;
	public int move;
	public int addMove;
	public int item1;
	public int item2;
	public int item3;
	public int item4;
	public int item5;
	public int resultReason;
	public int isQuestTest;
}
