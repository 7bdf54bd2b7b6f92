/// <summary>
/// 游戏中发生的关键事件
/// </summary>
public static class GameEvent
{
    /// <summary>
    /// 进入新手引导
    /// </summary>
    public static string CLAUSES_START = "CLAUSES_START";

    /// <summary>
    /// 新手引导结束
    /// </summary>
    public static string CLAUSES_END = "CLAUSES_END";

    /// <summary>
    /// 剧情跳过
    /// </summary>
    public static string CLAUSE_SKIP = "CLAUSES_SKIP";

    /// <summary>
    /// 选梯队
    /// </summary>
    public static string SELECT_CAREER = "SELECT_CAREER";

    /// <summary>
    /// 选名字
    /// </summary>
    public static string NAMING = "NAMING";

    /// <summary>
    /// 创建角色
    /// </summary>
    public static string CREATE_ROLE = "CREATE_ROLE";

    /// <summary>
    /// 跳过引导成功
    /// </summary>
    public static string JUMP_GUIDE = "JUMP_GUIDE";

    /// <summary>
    /// 升级
    /// </summary>
    public static string LEVEL_UP= "LEVEL_UP";
}
