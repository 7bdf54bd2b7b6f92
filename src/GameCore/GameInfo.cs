/*
 * Keeps the logged-in player as static state. Login copies the token's fields, starts a fresh
 * UserInfo with the token's uid and sid, and then merges the login's user data without a dialog.
 * Later updates go through SyncUserDataAndShow, which sets UserInfo's fields by key and can show
 * what changed.
 */
using System.Collections.Generic;
using System.Reflection;
using NetworkFrame;

namespace GameCore
{
    public class ClubInfo
    {
        public string name;
    }

    /// <summary>
    /// The logged-in player's data; the server's user data uses these field names as keys.
    /// </summary>
    public class UserInfo
    {
        public string UID;
        public int SID;
        public string Name;
        public int Level;
        public int Vip;
        public long time;
        public float RMB_float;
        public int Diamond;
        public ClubInfo club;
    }

    /// <summary>
    /// The logged-in player, filled from the ServerToken and the user data of a login.
    /// </summary>
    public class GameInfo
    {
        public static object Cookie;
        public static string OID;
        public static int SID;
        public static object UID;
        public static string Name;
        public static UserInfo UserInfo = new UserInfo();

        public static void Login(ServerToken token, JsonData user)
        {
            Cookie = token.cookie;
            OID = token.oid;
            SID = token.sid;
            UID = token.uid;
            Name = token.name;
            // A new UserInfo ensures that no field from an earlier login survives.
            UserInfo = new UserInfo();
            UserInfo.UID = token.uid;
            UserInfo.SID = token.sid;
            SyncUserDataAndShow(user, false);
        }

        /// <summary>
        /// Merges the changed user data into UserInfo; with show, a dialog lists what changed.
        /// </summary>
        public static void SyncUserDataAndShow(object cache, bool show = true, string message = "")
        {
            JsonData data = cache as JsonData;
            // Anything but a JSON object is ignored and leaves UserInfo unchanged.
            if (data == null || !data.IsObject)
            {
                return;
            }
            List<string> changes = new List<string>();
            foreach (string key in data.Keys)
            {
                // Keys must match a public field name exactly, case included, and other keys and
                // null values are skipped.
                FieldInfo field = typeof(UserInfo).GetField(key);
                if (field == null || data[key] == null)
                {
                    continue;
                }
                object before = field.GetValue(UserInfo);
                // Each value goes through its text form, so {"Level": 12} becomes the string "12"
                // and then the int 12, in the invariant culture.
                object after = System.Convert.ChangeType(data[key].ToString(), field.FieldType, System.Globalization.CultureInfo.InvariantCulture);
                field.SetValue(UserInfo, after);
                // A value equal to the old one still sets the field but is not listed, so the
                // dialog shows only real changes.
                if (!after.Equals(before))
                {
                    changes.Add(key + ": " + before + " -> " + after);
                }
            }
            UnityEngine.Debug.Log("[GameInfo] user data: " + string.Join(", ", changes));
            if (show && changes.Count > 0)
            {
                // A message heads the list, so "Reward" with Diamond going from 5 to 15 shows
                // "Reward\nDiamond: 5 -> 15".
                string text = string.IsNullOrEmpty(message) ? string.Join("\n", changes) : message + "\n" + string.Join("\n", changes);
                Single<UIHandler>.Instance.ShowDialog(DialogStyle.DS_ConfirmOnly, string.Empty, text, null, true, string.Empty);
            }
        }
    }
}
