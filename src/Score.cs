/// <summary>
/// Integer score fields, each starting at -1, alongside two float bonus constants for time and
/// mission.
/// </summary>
public class Score
{
    private const float timeBonus = 1000f;
    private const float missionBonus = 25f;

    public int data = -1;
    public int pilot = -1;
    public int ship = -1;
    public int primary = -1;
    public int secondary = -1;
    public int mission = -1;
    public int time = -1;
    public int killedByShip = -1;
    public int killedByPilot = -1;
}
