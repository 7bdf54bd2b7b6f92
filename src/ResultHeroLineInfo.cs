/// <summary>
/// Plain record holding one player's result row as public fields, with no behavior.
/// </summary>
public class ResultHeroLineInfo
{
    public bool self;
    public string uid;
    public string name;
    public string server;
    public float exp_pros_record;
    public int level_record;
    public int occ;
    public int head_frame;
}
