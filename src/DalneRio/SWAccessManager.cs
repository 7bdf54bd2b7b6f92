using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;

namespace DalneRio
{
    public sealed class SWUserInfo
    {
        public enum UserType : int
        {
            Anonymous = 0,
            Registered,
            Guest
        }

        public UserType userType = UserType.Anonymous;
        public string userId = string.Empty;
        public string accessToken = string.Empty;
        public string ingameUrl = string.Empty;

        public bool isLoggedIn()
        {
            return userType != UserType.Anonymous;
        }
    }

    public sealed class SWAccessManager : MonoBehaviour
    {
        public enum LanguageCode : int
        {
            ZH_TW = 0,
            EN_US,
            JA_JP
        }

        [NonSerialized]
        public static SWUserInfo userInfo;

        // Main
        private bool webviewOpened;
        private bool loginFlowDone = true;
        private Coroutine loginTimeoutCorout;

        // Inspector Properties
        [LabelOverride("Server Url [?]")]
        [Tooltip("The authentication server url. Make sure it is not using the test server in release build.")]
        [SerializeField]
        private string serverURL = "account-api.example/v1";
        [Tooltip("If enabled, the application will try to use Chrome Custom Tabs instead of webview in android if it is available.")]
        [LabelOverride("Use Chrome Custom Tabs [?]")]
        [SerializeField]
        private bool useChromeCustomTabs = true;
        [LabelOverride("Language Code [?]")]
        [Tooltip("The language used in authentication server.")]
        public LanguageCode languageCode = LanguageCode.EN_US;

        // Inspector Events
        public UnityEvent onLoginSuccess;
        public UnityEvent onLoginError;
        public UnityEvent onLoginCancelled;
        public UnityEvent onLogoutSuccess;
        public UnityEvent onWebviewStarted;
        public UnityEvent onWebviewClosed;

        // Singleton
        private static SWAccessManager _instance = null;
        public static SWAccessManager Instance
        {
            get { return _instance; }
        }

        private string[] languageCodeToString = { "zh-tw", "en-us", "ja-jp" };

        // Private Methods
        void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
                userInfo = new SWUserInfo();
                ClearUserInfo();
            }
            else if (_instance != this)
            {
                Debug.LogError("ERROR: Multiple SWAccessManager Found");
                Destroy(gameObject);
            }
        }

        private void UpdateUserInfo(string userId, string accessToken, string inGameUrl, bool isVerified)
        {
            PlayerPrefs.SetString("6wUserId", userId);
            PlayerPrefs.SetString("6wAccessToken", accessToken);
            PlayerPrefs.SetString("6wInGameUrl", inGameUrl);

            userInfo.userId = userId;
            userInfo.accessToken = accessToken;
            userInfo.ingameUrl = inGameUrl;
            userInfo.userType = isVerified ? SWUserInfo.UserType.Registered : SWUserInfo.UserType.Guest;

            SWRestApiHelper.LogAccess();
            SWNotificationManager.Instance.UpdateNotificationToken();
        }

        private void ClearUserInfo()
        {
            userInfo.userId = string.Empty;
            userInfo.accessToken = string.Empty;
            userInfo.ingameUrl = string.Empty;
            userInfo.userType = SWUserInfo.UserType.Anonymous;
            SWSDKCore.heartbeatTimer = 0;
        }

        public void StartEntrance()
        {
            if (loginFlowDone)
            {
                loginFlowDone = false;
                StartCoroutine(SendEntrance(PlayerPrefs.GetString("6wAccessToken")));
            }
            else
            {
                SWSDKDebug.LogError("SWAccessManager StartEntrance Error (loginFlowDone == false)");
            }
        }

        IEnumerator SendEntrance(string accessToken)
        {
            string language = languageCodeToString[(int)this.languageCode];
            string deviceIdentifier = SWSDKCore.GetGUDID();
            string deviceModel = SystemInfo.deviceModel;
            string deviceOperatingSystem = SystemInfo.operatingSystem;
            string platform = string.Empty;
#if UNITY_ANDROID
            platform = "gp";
#elif UNITY_IOS
            platform = "ios";
#endif
            string appVersion = string.Empty;
#if UNITY_ANDROID
            if (!string.IsNullOrEmpty(SWSDKData.Instance.androidVersionName) && SWSDKData.Instance.androidVersionCode >= 0)
            {
                appVersion = SWSDKData.Instance.androidVersionName + "(" + SWSDKData.Instance.androidVersionCode + ")";
            }
#elif UNITY_IOS
            if (!string.IsNullOrEmpty(Application.version) && !string.IsNullOrEmpty(SWSDKData.Instance.iOSBuildVersion))
            {
                appVersion = Application.version + "(" + SWSDKData.Instance.iOSBuildVersion + ")";
            }
#endif
            if (string.IsNullOrEmpty(appVersion))
            {
                appVersion = Application.version;
            }

            string matchPattern = "^(?:http(?:s?)://)?(.*?)(?:/)?$";
            Match match = Regex.Match(this.serverURL, matchPattern);
            string sURL = string.Empty;
            if (match.Success)
            {
                sURL = match.Groups[1].Value;
            }

            string entrance = string.Format(
                "https://" + sURL + "/{0}/entrance?lang={1}&access_token={2}&u={3}&d={4}&o={5}&pf={6}&v={7}",
                    SWSDKData.Instance.swAppKey,
                    Uri.EscapeDataString(language),
                    Uri.EscapeDataString(accessToken),
                    Uri.EscapeDataString(deviceIdentifier),
                    Uri.EscapeDataString(deviceModel),
                    Uri.EscapeDataString(deviceOperatingSystem),
                    Uri.EscapeDataString(platform),
                    Uri.EscapeDataString(appVersion));
            SWSDKDebug.Log("SWAccessManager SendEntrance Target Url: " + entrance.Split('?')[0]);
            WWW www = new WWW(entrance);
            yield return www;

            string error = www.error;
            if (!string.IsNullOrEmpty(error))
            {
                SWSDKDebug.LogError("SWAccessManager SendEntrance WWW Error: " + error);
                SWSDKDebug.Log("SWAccessManager Invoke onLoginError");
                this.onLoginError.Invoke();
                loginFlowDone = true;
                yield break;
            }

            JSONObject json = new JSONObject(www.text);
            if (!json || json.IsNull)
            {
                SWSDKDebug.LogError("SWAccessManager SendEntrance Create Json Error: " + www.text);
                this.onLoginError.Invoke();
                loginFlowDone = true;
                yield break;
            }
            else
            {
                SWSDKDebug.Log("SWAccessManager SendEntrance Response: " + www.text);
                HandleEntranceJson(json);
            }
            yield break;
        }

        void HandleEntranceJson(JSONObject json)
        {
            try
            {
                string result = SWSDKCore.JsonParseString(json, "result");
                string action = SWSDKCore.JsonParseString(json, "action");
                string redirectTarget = null;
                string accessToken    = null;
                string inGameUrl      = null;
                ulong userId          = 0;

                if (string.IsNullOrEmpty(result))
                {
                    SWSDKDebug.LogError("SWAccessManager HandleEntranceJson Error: missing result");
                    SWSDKDebug.Log("SWAccessManager Invoke onLoginError");
                    this.onLoginError.Invoke();
                    loginFlowDone = true;
                    return;
                }

                if (string.IsNullOrEmpty(action))
                {
                    SWSDKDebug.LogError("SWAccessManager HandleEntranceJson Error: missing action");
                    SWSDKDebug.Log("SWAccessManager Invoke onLoginError");
                    this.onLoginError.Invoke();
                    loginFlowDone = true;
                    return;
                }

                SWSDKDebug.Log("SWAccessManager HandleEntranceJson result: " + result + ", action: " + action);
                if (result.ToLower().Equals("empty"))
                {
                    redirectTarget = SWSDKCore.JsonParseString(json, "target", false);

                    if (action.ToLower().Equals("redirect") && redirectTarget != null)
                    {
                        redirectTarget = redirectTarget.Replace("\\", string.Empty);
                        LoadURL(redirectTarget);
                        SWSDKDebug.Log("SWAccessManager HandleEntranceJson Redirecting (new user): " + redirectTarget);
                    }
                    else
                    {
                        SWSDKDebug.LogError("SWAccessManager HandleEntranceJson Error: no redirect target");
                        SWSDKDebug.Log("SWAccessManager Invoke onLoginError");
                        this.onLoginError.Invoke();
                        loginFlowDone = true;
                        return;
                    }
                }
                else if (result.ToLower().Equals("verified"))
                {
                    userId = SWSDKCore.JsonParseUlong(json, "uid");
                    accessToken = SWSDKCore.JsonParseString(json, "access_token", false);
                    inGameUrl = SWSDKCore.JsonParseString(json, "ingameurl", false);
                    redirectTarget = SWSDKCore.JsonParseString(json, "target", false);
                    SWSDKDebug.Log("SWAccessManager HandleEntranceJson (verified user) userId: " + userId + ", inGameUrl: " + inGameUrl + ", target: " + redirectTarget);

                    if (action.ToLower().Equals("none") && accessToken != null && inGameUrl != null)
                    {
                        inGameUrl = WWW.UnEscapeURL(inGameUrl.Replace("\\", string.Empty));
                        UpdateUserInfo(userId.ToString(), accessToken, inGameUrl, true);
                        SWSDKDebug.Log("SWAccessManager Invoke onLoginSuccess");
                        this.onLoginSuccess.Invoke();
                        loginFlowDone = true;
                        return;
                    }
                    else if (action.ToLower().Equals("redirect") && redirectTarget != null)
                    {
                        redirectTarget = redirectTarget.Replace("\\", string.Empty);
                        SWSDKDebug.Log("SWAccessManager HandleEntranceJson Redirecting (verified user): " + redirectTarget);
                        LoadURL(redirectTarget);
                    }
                    else
                    {
                        SWSDKDebug.LogError("SWAccessManager HandleEntranceJson Error: invalid response (verified user)");
                        SWSDKDebug.Log("SWAccessManager Invoke onLoginError");
                        this.onLoginError.Invoke();
                        loginFlowDone = true;
                        return;
                    }
                }
                else if (result.ToLower().Equals("guest"))
                {
                    userId = SWSDKCore.JsonParseUlong(json, "uid", false);
                    accessToken = SWSDKCore.JsonParseString(json, "access_token", false);
                    inGameUrl = SWSDKCore.JsonParseString(json, "ingameurl", false);
                    redirectTarget = SWSDKCore.JsonParseString(json, "target", false);
                    SWSDKDebug.Log("SWAccessManager HandleEntranceJson (guest) userId: " + userId + ", inGameUrl: " + inGameUrl + ", target: " + redirectTarget);

                    if (action.ToLower().Equals("none") && accessToken != null && inGameUrl != null)
                    {
                        inGameUrl = WWW.UnEscapeURL(inGameUrl.Replace("\\", string.Empty));
                        UpdateUserInfo(userId.ToString(), accessToken, inGameUrl, false);
                        SWSDKDebug.Log("SWAccessManager Invoke onLoginSuccess");
                        this.onLoginSuccess.Invoke();
                        loginFlowDone = true;
                    }
                    else if (action.ToLower().Equals("redirect") && redirectTarget != null)
                    {
                        redirectTarget = redirectTarget.Replace("\\", string.Empty);
                        SWSDKDebug.Log("SWAccessManager HandleEntranceJson Redirecting (guest): " + redirectTarget);
                        LoadURL(redirectTarget);
                    }
                    else
                    {
                        SWSDKDebug.LogError("SWAccessManager HandleEntranceJson Error: invalid response (guest)");
                        SWSDKDebug.Log("SWAccessManager Invoke onLoginError");
                        this.onLoginError.Invoke();
                        loginFlowDone = true;
                        return;
                    }
                }
                else
                {
                    SWSDKDebug.LogError("SWAccessManager HandleEntranceJson Error: unknown result");
                    SWSDKDebug.Log("SWAccessManager Invoke onLoginError");
                    this.onLoginError.Invoke();
                    loginFlowDone = true;
                }
            }
            catch (Exception e)
            {
                SWSDKDebug.LogError(e.Message);
                SWSDKDebug.Log("SWAccessManager Invoke onLoginError");
                this.onLoginError.Invoke();
                loginFlowDone = true;
            }
        }

        void OnHandleWebview(string webviewResponse)
        {
            SWSDKDebug.Log("SWAccessManager OnHandleWebview response: " + webviewResponse);
            int hashIndex = webviewResponse.IndexOf('#');
            int responseMethodIndex = webviewResponse.IndexOf("://") + 3;
            string responseMethod = null;
            if (hashIndex >= 0)
            {
                if (responseMethodIndex >= 3)
                {
                    responseMethod = webviewResponse.Substring(responseMethodIndex, hashIndex - responseMethodIndex);
                }
                webviewResponse = webviewResponse.Substring(hashIndex + 1);
            }
            else if (responseMethodIndex >= 3)
            {
                responseMethod = webviewResponse.Substring(responseMethodIndex);
                webviewResponse = String.Empty;
            }
            string[] webviewResponseComponents = webviewResponse.Split('&');

            Dictionary<string, string> responseDictionary = new Dictionary<string, string>();
            foreach (string kvp in webviewResponseComponents)
            {
                string[] kv = kvp.Split('=');
                if (kv.Length == 2)
                {
                    responseDictionary.Add(kv[0], kv[1]);
                }
            }

            switch (responseMethod)
            {
                case "token":
                    if (!loginFlowDone)
                    {
                        string userId = null;
                        string accessToken = null;
                        string inGameUrl = null;
                        string type = null;

                        if (responseDictionary.TryGetValue("access_token", out accessToken))
                        {
                            SWSDKDebug.Log("SWAccessManager OnHandleWebview accessToken received");
                        }
                        else
                        {
                            SWSDKDebug.LogError("SWAccessManager OnHandleWebview Error: cannot get accessToken");
                        }

                        if (responseDictionary.TryGetValue("uid", out userId))
                        {
                            ulong userId_ulong = 0;
                            if (ulong.TryParse(userId, out userId_ulong))
                            {
                                SWSDKDebug.Log("SWAccessManager OnHandleWebview userId: " + userId);
                            }
                            else
                            {
                                SWSDKDebug.LogError("SWAccessManager OnHandleWebview Error: cannot get userId");
                                userId = null;
                            }
                        }
                        else
                        {
                            SWSDKDebug.LogError("SWAccessManager OnHandleWebview Error: cannot get userId");
                        }

                        if (responseDictionary.TryGetValue("ingameurl", out inGameUrl))
                        {
                            inGameUrl = WWW.UnEscapeURL(inGameUrl.Replace("\\", string.Empty));
                            SWSDKDebug.Log("SWAccessManager OnHandleWebview ingameUrl: " + inGameUrl);
                        }
                        else
                        {
                            SWSDKDebug.LogError("SWAccessManager OnHandleWebview Error: cannot get ingameurl");
                        }

                        if (responseDictionary.TryGetValue("type", out type))
                        {
                            SWSDKDebug.Log("SWAccessManager OnHandleWebview type: " + type);
                        }
                        else
                        {
                            SWSDKDebug.LogError("SWAccessManager OnHandleWebview Error: cannot get type");
                        }

                        if (!string.IsNullOrEmpty(userId) && !string.IsNullOrEmpty(accessToken) && !string.IsNullOrEmpty(inGameUrl))
                        {
                            UpdateUserInfo(userId, accessToken, inGameUrl, type != null ? type.ToLower().Equals("verified") : false);
                            SWSDKDebug.Log("SWAccessManager Invoke onLoginSuccess");
                            this.onLoginSuccess.Invoke();
                        }
                        else
                        {
                            SWSDKDebug.Log("SWAccessManager Invoke onLoginError");
                            this.onLoginError.Invoke();
                        }
                        loginFlowDone = true;
                    }
                    else
                    {
                        SWSDKDebug.LogError("SWAccessManager OnHandleWebview received token while not logging in");
                    }
                    break;
                case "close":
                    if (!loginFlowDone)
                    {
                        SWSDKDebug.Log("SWAccessManager Invoke onLoginError");
                        this.onLoginError.Invoke();
                        loginFlowDone = true;
                    }
                    else
                    {
                        SWSDKDebug.Log("SWAccessManager Invoke onWebviewClosed");
                        this.onWebviewClosed.Invoke();
                        loginFlowDone = true;
                    }
                    break;
                case "logout":
                    ClearPlayerPrefs();
                    SWSDKDebug.Log("SWAccessManager Invoke onLogoutSuccess");
                    this.onLogoutSuccess.Invoke();
                    loginFlowDone = true;
                    break;
                default:
                    SWSDKDebug.LogError("SWAccessManager OnHandleWebview invalid response");
                    break;
            }
        }

        void LoadWebView(string webViewUrl)
        {
            SWSDKDebug.Log("SWAccessManager LoadWebView: " + webViewUrl);
            if (!this.webviewOpened)
            {
                this.webviewOpened = true;
                DisplayChromeCustomTabs(webViewUrl);
                SWSDKDebug.Log("SWAccessManager Invoke onWebviewStarted");
                this.onWebviewStarted.Invoke();
            }
            else
            {
                SWSDKDebug.LogError("SWAccessManager LoadWebView error: webview already started");
            }
        }

        void OnWebViewFinished()
        {
            SWSDKDebug.Log("SWAccessManager OnWebViewFinished");
            if (!this.webviewOpened) return;
            if (!loginFlowDone)
            {
                if (loginTimeoutCorout == null)
                {
                    loginTimeoutCorout = StartCoroutine(WaitLoginTimeout());
                }
            }
            else
            {
                this.webviewOpened = false;
                SWSDKDebug.Log("SWAccessManager Invoke onWebviewClosed");
                this.onWebviewClosed.Invoke();
            }
        }

        IEnumerator WaitLoginTimeout()
        {
            float totalTime = 0f;
            float timeOut = 0.6f;
            SWSDKDebug.Log("SWAccessManager WaitLoginTimeout");

            // wait 0.6 sec for response in case user cancel but still receiving successful response
            while (totalTime < timeOut)
            {
                if (loginFlowDone)
                    break;
                yield return new WaitForEndOfFrame();
                totalTime += Time.deltaTime;
            }

            if (!loginFlowDone)
            {
                SWSDKDebug.Log("SWAccessManager WaitLoginTimeout no response, assume login cancelled");
                SWSDKDebug.Log("SWAccessManager Invoke onLoginCancelled");
                this.onLoginCancelled.Invoke();
                loginFlowDone = true;
            }

            if (this.webviewOpened)
            {
                this.webviewOpened = false;
                SWSDKDebug.Log("SWAccessManager Invoke onWebviewClosed");
                this.onWebviewClosed.Invoke();
            }

            loginTimeoutCorout = null;
            yield break;
        }

        private static AndroidJavaClass _customTabsActivity;
        private static AndroidJavaClass customTabsActivity
        {
            get
            {
                if (_customTabsActivity == null)
                {
                    _customTabsActivity = new AndroidJavaClass("com.dranonex.sdk.CustomTabsActivity");
                }
                return _customTabsActivity;
            }
        }
        void DisplayChromeCustomTabs(string url)
        {
#if UNITY_IOS
            Application.OpenURL(url);
#else
            SWSDKCore.currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(delegate ()
            {
                customTabsActivity.CallStatic("startActivityWithUrl", url, this.useChromeCustomTabs);
            }));
#endif
        }

        void DismissChromeCustomTabs()
        {
            SWSDKCore.currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(delegate ()
            {
                customTabsActivity.CallStatic("stopActivity");
            }));
        }

        // Public Methods
        public void ClearPlayerPrefs()
        {
            ClearUserInfo();
            PlayerPrefs.DeleteKey("6wUserId");
            PlayerPrefs.DeleteKey("6wAccessToken");
            PlayerPrefs.DeleteKey("6wInGameUrl");
            SWNotificationManager.Instance.UpdateNotificationToken();
        }

        public void DranoNexButtonCommand()
        {
            string inGameUrl = userInfo.ingameUrl;
            if (string.IsNullOrEmpty(inGameUrl))
            {
                SWSDKDebug.LogError("SWAccessManager DranoNexButtonCommand: swInGameUrl null");
                return;
            }
            SWSDKDebug.Log("SWAccessManager DranoNexButtonCommand: " + inGameUrl);
            LoadURL(inGameUrl);
        }

        public void LoadURL(string url)
        {
            if (String.IsNullOrEmpty(url))
            {
                return;
            }
            LoadWebView(url);
        }
    }
}
