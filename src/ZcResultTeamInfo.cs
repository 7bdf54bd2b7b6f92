/// <summary>
/// Plain record of one team's score; self and win both default to true.
/// </summary>
public class ZcResultTeamInfo
{
    public int score;
    public bool self = true;
    public bool win = true;
}
