/*
 * Answers an upstream call with a JSON snapshot of the current player: SDK account, oid, sid, uid,
 * name, level, vip, time, RMB balance and club name. It is sent back to the same id through
 * NativeBridge.UpstreamCallReturn.
 */
using Solroria;
using NbaLitJson;

/// <summary>
/// 游戏信息
/// </summary>
[UpstreamBridgeClass]
public class GameInfoBridge
{

    /// <summary>
    /// 获取
    /// </summary>
    /// <param name="id"></param>
    [UpstreamCall]
    public static void Get(string id)
    {
        JsonData jd = new JsonData();
        jd["sdkid"] = SDKManager.GetSDKAccount();
        jd["oid"] = GameCore.GameInfo.OID;

        // Numeric fields are converted with ToString, so every value in the reply is a string.
        jd["sid"] = GameCore.GameInfo.SID.ToString();
        jd["uid"] = GameCore.GameInfo.UID.ToString();
        jd["name"] = GameCore.GameInfo.UserInfo.Name.ToString();
        jd["level"] = GameCore.GameInfo.UserInfo.Level.ToString();
        jd["vip"] = GameCore.GameInfo.UserInfo.Vip.ToString();

        jd["time"] = GameCore.GameInfo.UserInfo.time.ToString();
        jd["rmb"] = GameCore.GameInfo.UserInfo.RMB_float.ToString();
        // An empty string when the player has no club, so the "club" key is always present.
        jd["club"] = GameCore.GameInfo.UserInfo.club != null ? GameCore.GameInfo.UserInfo.club.name : string.Empty;
        
        NativeBridge.UpstreamCallReturn(id, jd.ToJson());
    }


}
