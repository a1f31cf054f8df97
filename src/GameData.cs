// 對局前由應用程式的其他部分填入
public static class GameData
{
    public static string user_id;
    /// <summary>
    /// Scene.Load sets it true; the tests set it false to get a Pawn.
    /// </summary>
    public static bool isMaster;
    public static BetData betData;
}

public class BetData
{
    public string owner_id;
}
