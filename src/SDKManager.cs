/*
 * Routes game lifecycle events, login, payment, sharing and account queries to a platform SDK
 * chosen by the "flow" value in the game manifest. Flow parses that value once and caches it, and
 * most public methods switch on it to pick one of two paths. Native flows talk to a bridge class
 * named "SDKAdapter" through Solroria.NativeBridge. The others go through NotifyNativeSDKManager,
 * which sends a method name to a Java static class on Android, an Objective-C class on iOS, or a
 * .NET type found by reflection through EditorBase. Replies come back as JSON messages; polling
 * coroutines started in OnGameLogicAwake raise them as EventManager events named by their "@name"
 * field, and the coroutine tasks here wait on those events, usually behind a Blocker and Flower
 * spinner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using GameCore;
using NbaLitJson;
using NetworkFrame;
using UnityEngine;

public static class SDKManager
{
	/// <summary>
	/// Each value except Unkown and Normal pairs an SDK family with a target. Unkown also marks the
	/// cached _flow as not yet resolved. The EvnorioGames values are chosen by manifest strings
	/// that do not share their name.
	/// </summary>
	public enum FlowType
	{
		Unkown,
		Normal,
		EvnorioAndroid,
		EvnorioIOS,
		EvnorioEditor,
		WelleraAndroid,
		WelleraIOS,
		WelleraEditor,
		DranoNexAndroid,
		DranoNexIOS,
		DranoNexEditor,
		EvnorioGamesAndroid,
		EvnorioGamesIOS,
		EvnorioGamesEditor,
		DranoNexAndroidNative,
		DranoNexIOSNative,
		DranoNexEditorNative
	}

	/// <summary>
	/// Outcome handed to PayTask's callback. PayTask passes only Succes, Fail or Cancel, never
	/// Unkonw.
	/// </summary>
	public enum PayResult
	{
		Unkonw,
		Succes,
		Fail,
		Cancel
	}

	private delegate T Return<T>();

	/// <summary>
	/// Backing cache for Flow. Because it is public, assigning any value other than Unkown skips
	/// the manifest lookup entirely.
	/// </summary>
	public static FlowType _flow = FlowType.Unkown;

	/// <summary>
	/// Cache for EditorBase. It stays null for flows that have no .NET base, so for those flows the
	/// switch in EditorBase runs again on every access.
	/// </summary>
	private static Type _editorBase;

	/// <summary>
	/// Set by Task_LoginSDK after every login reply, successful or not. On native flows it holds
	/// the whole reply; on other flows it holds the reply's "userInfo" field, or null when that
	/// field is absent. OnSystemButton reads its "uid".
	/// </summary>
	public static JsonData lastLoginedSdkUserInfo;

	/// <summary>
	/// A missing key yields "false". bool.Parse accepts only "true" or "false" (case-insensitive,
	/// surrounding whitespace ignored) and throws FormatException on any other value.
	/// </summary>
	public static bool ForceNormalLogin
	{
		get
		{
			return bool.Parse(GameManifestFinal.Get("force-normal-login", "false"));
		}
	}

	public static bool IsAndroid
	{
		get
		{
			return Application.platform == RuntimePlatform.Android;
		}
	}

	public static bool IsIOS
	{
		get
		{
			return Application.platform == RuntimePlatform.IPhonePlayer;
		}
	}

	/// <summary>
	/// Only the Windows and macOS editors count here. On any other editor PayTask finds no branch
	/// that matches and leaves the SKU empty.
	/// </summary>
	public static bool IsEditor
	{
		get
		{
			return Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor;
		}
	}

	/// <summary>
	/// Lists the service types the current flow requires. DranoNex flows get "PurchaseService"
	/// resolved by name, and Type.GetType returns null when it cannot find a type by that plain
	/// name. All other flows get an empty list.
	/// </summary>
	public static List<Type> NeedService()
	{
		List<Type> list = new List<Type>();
		switch (Flow)
		{
		case FlowType.DranoNexAndroid:
		case FlowType.DranoNexEditor:
		case FlowType.DranoNexIOS:
		case FlowType.DranoNexAndroidNative:
		case FlowType.DranoNexIOSNative:
		case FlowType.DranoNexEditorNative:
			list.Add(Type.GetType("PurchaseService"));
			break;
		}
		return list;
	}

	public static FlowType Flow
	{
		get
		{
			// Resolved once from the manifest and cached; an unknown manifest value throws on
			// every access because _flow stays Unkown. No manifest value maps to DranoNexIOSNative,
			// so that flow is never selected here.
			if (_flow == FlowType.Unkown)
			{
				// When the manifest has no "flow" key, the value is "normal". For example,
				// "wellera-ios" stores WelleraIOS, and later reads return it without reaching this
				// switch.
				string flowName = GameManifestFinal.Get("flow", "normal");
				switch (flowName)
				{
				case "normal":
					_flow = FlowType.Normal;
					break;
				case "evnorio-android":
					_flow = FlowType.EvnorioAndroid;
					break;
				case "evnorio-ios":
					_flow = FlowType.EvnorioIOS;
					break;
				case "evnorio-editor":
					_flow = FlowType.EvnorioEditor;
					break;
				case "wellera-android":
					_flow = FlowType.WelleraAndroid;
					break;
				case "wellera-ios":
					_flow = FlowType.WelleraIOS;
					break;
				case "wellera-editor":
					_flow = FlowType.WelleraEditor;
					break;
				case "dranonex-android":
					_flow = FlowType.DranoNexAndroid;
					break;
				case "dranonex-ios":
					_flow = FlowType.DranoNexIOS;
					break;
				case "dranonex-editor":
					_flow = FlowType.DranoNexEditor;
					break;
				case "uzonegames-android":
					_flow = FlowType.EvnorioGamesAndroid;
					break;
				case "uzonegames-ios":
					_flow = FlowType.EvnorioGamesIOS;
					break;
				case "uzonegames-editor":
					_flow = FlowType.EvnorioGamesEditor;
					break;
				case "dranonex-android-native":
					_flow = FlowType.DranoNexAndroidNative;
					break;
				case "dranonex-editor-native":
					_flow = FlowType.DranoNexEditorNative;
					break;
				default:
					throw new Exception("unkown flow: " + flowName);
				}
			}
			return _flow;
		}
	}

	/// <summary>
	/// Type used for reflective calls and for the .NET message queue. Editor flows for Evnorio,
	/// Wellera and EvnorioGames use CommonBase. Every DranoNex flow except the iOS native one
	/// resolves "DranoNexBase" by name, including on device builds, because NotifyNativeSDKManager
	/// calls the .NET base alongside the native SDK for those flows. Any other flow gets null.
	/// </summary>
	public static Type EditorBase
	{
		get
		{
			if (_editorBase == null)
			{
				switch (Flow)
				{
				case FlowType.EvnorioEditor:
				case FlowType.WelleraEditor:
				case FlowType.EvnorioGamesEditor:
					_editorBase = typeof(CommonBase);
					break;
				case FlowType.DranoNexAndroid:
				case FlowType.DranoNexIOS:
				case FlowType.DranoNexEditor:
				case FlowType.DranoNexAndroidNative:
				case FlowType.DranoNexEditorNative:
					_editorBase = Type.GetType("DranoNexBase");
					break;
				}
			}
			return _editorBase;
		}
	}

	private static IEnumerator Task_ListenJavaMessageQueue()
	{
		if (Application.platform != RuntimePlatform.Android)
		{
			yield break;
		}
		UnityEngine.Debug.Log("[SDKManager] Java message reader loop started");
		// The first poll waits one frame after the start log.
		yield return null;
		while (true)
		{
			string message = JavaProxy.dequeueMessage();
			if (message != null)
			{
				JsonData json = JsonMapper.Instance.ToObject(message);
				string name = json["@name"].ToString();
				Single<EventManager>.Instance.SendEvent(name, json);
			}
			yield return null;
		}
	}

	/// <summary>
	/// Same polling loop as the Java reader, but it drains the Objective-C queue and returns at
	/// once unless running as an iPhone player.
	/// </summary>
	private static IEnumerator Task_ListenOCMessageQueue()
	{
		if (Application.platform != RuntimePlatform.IPhonePlayer)
		{
			yield break;
		}
		UnityEngine.Debug.Log("[SDKManager] OC message reader loop started");
		yield return null;
		while (true)
		{
			string message = OCProxy.proxyDequeueMessage();
			if (message != null)
			{
				JsonData json = JsonMapper.Instance.ToObject(message);
				string name = json["@name"].ToString();
				Single<EventManager>.Instance.SendEvent(name, json);
			}
			yield return null;
		}
	}

	private static IEnumerator Task_ListenEditorBaseMessageQueue()
	{
		UnityEngine.Debug.Log("[SDKManager] DotNet message reader loop started");
		yield return null;
		// The public static "DequeueMessage" is looked up once and then invoked each frame with no
		// arguments. Every flow that starts this reader has a non-null EditorBase.
		MethodInfo method = EditorBase.GetMethod("DequeueMessage");
		object[] param = new object[0];
		while (true)
		{
			// The "as string" cast turns a null or non-string return into null, and such results
			// are skipped.
			string message = method.Invoke(null, param) as string;
			if (message != null)
			{
				JsonData json = JsonMapper.Instance.ToObject(message);
				string name = json["@name"].ToString();
				Single<EventManager>.Instance.SendEvent(name, json);
			}
			yield return null;
		}
	}

	/// <summary>
	/// Sets up the channel that carries SDK replies for the current flow, then tells the SDK that
	/// game logic is awake. Each call starts new polling coroutines. DranoNexIOSNative has no case
	/// in the first switch, so it only logs the warning there.
	/// </summary>
	public static void OnGameLogicAwake()
	{
		switch (Flow)
		{
		case FlowType.EvnorioAndroid:
			CoroutineService.Start(Task_ListenJavaMessageQueue());
			break;
		case FlowType.EvnorioIOS:
			CoroutineService.Start(Task_ListenOCMessageQueue());
			break;
		case FlowType.EvnorioEditor:
			CoroutineService.Start(Task_ListenEditorBaseMessageQueue());
			break;
		case FlowType.WelleraAndroid:
			CoroutineService.Start(Task_ListenJavaMessageQueue());
			break;
		case FlowType.WelleraIOS:
			CoroutineService.Start(Task_ListenOCMessageQueue());
			break;
		case FlowType.WelleraEditor:
			CoroutineService.Start(Task_ListenEditorBaseMessageQueue());
			break;
		// DranoNex listens to both the platform queue and the .NET base queue, since both can raise
		// SDK events.
		case FlowType.DranoNexAndroid:
			CoroutineService.Start(Task_ListenJavaMessageQueue());
			CoroutineService.Start(Task_ListenEditorBaseMessageQueue());
			break;
		case FlowType.DranoNexIOS:
			CoroutineService.Start(Task_ListenOCMessageQueue());
			CoroutineService.Start(Task_ListenEditorBaseMessageQueue());
			break;
		case FlowType.DranoNexEditor:
			CoroutineService.Start(Task_ListenEditorBaseMessageQueue());
			break;
		case FlowType.DranoNexAndroidNative:
			// The bridge gets a DotNet gate plus an Android gate; the editor-native case below
			// passes None as the second gate. The bridge classes are registered straight after
			// initialisation, and SDKAdapter is resolved by name.
			Solroria.NativeBridge.Init(Solroria.GateType.DotNet, Solroria.GateType.Android);
			Solroria.NativeBridge.RegisterBrigeClass(typeof(FacadePage));
			Solroria.NativeBridge.RegisterBrigeClass(typeof(DialogBridge));
			Solroria.NativeBridge.RegisterBrigeClass(typeof(GameInfoBridge));
			Solroria.NativeBridge.RegisterBrigeClass(typeof(NetworkBridge));
			Solroria.NativeBridge.RegisterBrigeClass(typeof(UIBridge));
			Gate.RegisterBridgeClass(Type.GetType("SDKAdapter"));
			break;
		case FlowType.DranoNexEditorNative:
			Solroria.NativeBridge.Init(Solroria.GateType.DotNet, Solroria.GateType.None);
			Solroria.NativeBridge.RegisterBrigeClass(typeof(FacadePage));
			Solroria.NativeBridge.RegisterBrigeClass(typeof(DialogBridge));
			Solroria.NativeBridge.RegisterBrigeClass(typeof(GameInfoBridge));
			Solroria.NativeBridge.RegisterBrigeClass(typeof(NetworkBridge));
			Solroria.NativeBridge.RegisterBrigeClass(typeof(UIBridge));
			Gate.RegisterBridgeClass(Type.GetType("SDKAdapter"));
			break;
		case FlowType.EvnorioGamesAndroid:
			CoroutineService.Start(Task_ListenJavaMessageQueue());
			break;
		case FlowType.EvnorioGamesIOS:
			CoroutineService.Start(Task_ListenOCMessageQueue());
			break;
		case FlowType.EvnorioGamesEditor:
			CoroutineService.Start(Task_ListenEditorBaseMessageQueue());
			break;
		default:
			UnityEngine.Debug.LogWarning("[SDKManager]: OnGameLogicAwake: Unknown Flow: " + Flow);
			break;
		case FlowType.Normal:
		case FlowType.Unkown:
			break;
		}
		// Native flows send OnGameLogicAwake through the bridge. Every other flow passes it to
		// NotifyNativeSDKManager, which sends nothing when the flow is Normal.
		switch (Flow)
		{
		case FlowType.DranoNexAndroidNative:
		case FlowType.DranoNexEditorNative:
			Solroria.NativeBridge.SendNotify("SDKAdapter", "OnGameLogicAwake");
			break;
		default:
			NotifyNativeSDKManager("OnGameLogicAwake");
			break;
		}
	}

	/// <summary>
	/// The log lines read ForceNormalLogin, so a malformed manifest flag throws here before
	/// anything is sent. The notification goes through NotifyNativeSDKManager even on native flows,
	/// not through the bridge.
	/// </summary>
	public static void OnWillInitGame()
	{
		UnityEngine.Debug.Log("[SDKManager] local name: " + Config.curLocalName);
		UnityEngine.Debug.Log("[SDKManager] Flow: " + Flow);
		UnityEngine.Debug.Log("[SDKManager] ForceUseAccountPasswordLoginGame: " + ForceNormalLogin);
		NotifyNativeSDKManager("onWillInitGame");
	}

	/// <summary>
	/// Goes to the bridge whatever the flow is.
	/// </summary>
	public static void OnGameRoot()
	{
		Notify("OnGameRoot");
	}

	/// <summary>
	/// One-way message to the bridge class "SDKAdapter"; arg may be null.
	/// </summary>
	private static void Notify(string method, string arg = null)
	{
		Solroria.NativeBridge.SendNotify("SDKAdapter", method, arg);
	}

	private static void Call(string method, string arg = null, Action<string> callback = null)
	{
		Solroria.NativeBridge.InvokeCall("SDKAdapter", method, arg, callback);
	}

	/// <summary>
	/// Sends one method name with its string arguments to the targets for the current flow. Only
	/// the DranoNex cases keep a return value. Under WelleraEditor, for example, a value returned
	/// by the .NET base is dropped and the caller gets null.
	/// </summary>
	private static object NotifyNativeSDKManager(string method, params string[] args)
	{
		object result = null;
		switch (Flow)
		{
		case FlowType.EvnorioAndroid:
			CallAndroidSDKManager(method, args);
			break;
		case FlowType.EvnorioIOS:
			CallIOSSDKManager(method, args);
			break;
		case FlowType.EvnorioEditor:
			CallEditorBase(method, args);
			break;
		case FlowType.WelleraAndroid:
			CallAndroidSDKManager(method, args);
			break;
		case FlowType.WelleraIOS:
			CallIOSSDKManager(method, args);
			break;
		case FlowType.WelleraEditor:
			CallEditorBase(method, args);
			break;
		// DranoNex flows call the .NET base first and keep its return value; the native call that
		// follows returns nothing, so only the .NET result reaches callers.
		case FlowType.DranoNexAndroid:
			result = CallEditorBase(method, args);
			CallAndroidSDKManager(method, args);
			break;
		case FlowType.DranoNexIOS:
			result = CallEditorBase(method, args);
			CallIOSSDKManager(method, args);
			break;
		case FlowType.DranoNexEditor:
		case FlowType.DranoNexEditorNative:
			result = CallEditorBase(method, args);
			break;
		case FlowType.DranoNexAndroidNative:
			result = CallEditorBase(method, args);
			CallAndroidSDKManager(method, args);
			break;
		case FlowType.EvnorioGamesAndroid:
			CallAndroidSDKManager(method, args);
			break;
		case FlowType.EvnorioGamesIOS:
			CallIOSSDKManager(method, args);
			break;
		case FlowType.EvnorioGamesEditor:
			CallEditorBase(method, args);
			break;
		default:
			UnityEngine.Debug.LogWarning("[SDKManager]: NotifyNativeSDKManager: Unknown Flow: " + Flow);
			break;
		case FlowType.Normal:
		case FlowType.Unkown:
			break;
		}
		return result;
	}

	/// <summary>
	/// Passes arg only when it is non-null, so args stays empty instead of holding a single null.
	/// That keeps the iOS colon rule and the reflective parameter count correct. A null result
	/// becomes default(T), so HasCachedAccount yields false. A non-null result of another type
	/// makes the cast throw InvalidCastException.
	/// </summary>
	private static T NotifyNativeSDKManager<T>(string method, string arg = null)
	{
		object result = arg != null ? NotifyNativeSDKManager(method, arg) : NotifyNativeSDKManager(method);
		if (result == null)
		{
			return default(T);
		}
		return (T)result;
	}

	/// <summary>
	/// Does nothing unless running on Android, so on other platforms the .NET-base half of a
	/// DranoNex call still runs alone.
	/// </summary>
	private static void CallAndroidSDKManager(string method, params object[] args)
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			JavaProxyHelper.CallStatic("solroria.game.hos.AndroidSDKManager", method, args);
		}
	}

	private static void CallIOSSDKManager(string method, params string[] args)
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			// An Objective-C selector with one argument ends in a colon, so one is added when
			// exactly one argument comes with a bare name. For example, ("onGameEvent", ["tap"])
			// becomes "onGameEvent:". A four-argument selector is passed as written, and a call
			// with no arguments keeps its name unchanged.
			if (args.Length == 1 && !method.EndsWith(":"))
			{
				method += ":";
			}
			OCProxyHelper.CallStatic("IOSSDKManager", method, args);
		}
	}

	/// <summary>
	/// Returns the invoked method's result, or null when there is no base type or no matching
	/// method. The arguments are passed positionally as strings, so the target's parameter count
	/// must match, or Invoke throws TargetParameterCountException.
	/// </summary>
	private static object CallEditorBase(string method, string[] args)
	{
		Type editorBase = EditorBase;
		if (editorBase == null)
		{
			if (OneOffService.instance.ConsumeKey("SDKManager.CallEditorBase: No Editor Base"))
			{
				UnityEngine.Debug.Log("[SDKManager] No Editor Base Found.");
			}
			return null;
		}
		// Strips one trailing colon so iOS-style names resolve too. For example, "pay:" becomes
		// "pay".
		if (method.EndsWith(":"))
		{
			method = method.Substring(0, method.Length - 1);
		}
		MethodInfo methodInfo = editorBase.GetMethod(method, BindingFlags.Static | BindingFlags.Public);
		// Retries with the first letter upper-cased. For example, "onWillInitGame" is not found,
		// so "OnWillInitGame" is tried next.
		if (methodInfo == null)
		{
			char c = method[0];
			if (char.IsLower(c))
			{
				c = char.ToUpper(c);
				method = c + method.Substring(1, method.Length - 1);
				methodInfo = editorBase.GetMethod(method, BindingFlags.Static | BindingFlags.Public);
			}
		}
		if (methodInfo != null)
		{
			return methodInfo.Invoke(null, args);
		}
		UnityEngine.Debug.Log("[SDKManager] Method: " + method + " not found in DotNetSDKManager.");
		return null;
	}

	public static void OnWillCloseGame()
	{
		NotifyNativeSDKManager("onWillCloseGame");
	}

	/// <summary>
	/// Blocks input and shows the spinner for the whole wait. The Normal flow does nothing and
	/// never calls result. Native flows ask SDKAdapter directly and treat the entire reply as user
	/// info. Other flows send "loginSDK" and wait for "loginSDK.result". The status string is
	/// passed through unchanged.
	/// </summary>
	public static IEnumerator Task_LoginSDK(Action<string, JsonData> result)
	{
		Flower.Instance.Show();
		Blocker.Instance.Block = true;
		switch (Flow)
		{
		case FlowType.Normal:
			break;
		case FlowType.DranoNexAndroidNative:
		case FlowType.DranoNexEditorNative:
		{
			DownstreamCall call = new DownstreamCall("SDKAdapter", "LoginSDK");
			yield return call;
			JsonData jd = JsonMapper.Instance.ToObject(call.result);
			string status = jd["status"].ToString();
			JsonData userInfo = jd;
			lastLoginedSdkUserInfo = userInfo;
			result(status, userInfo);
			break;
		}
		default:
		{
			NotifyNativeSDKManager("loginSDK");
			WaitForGameEvent<JsonData> waitEvent = new WaitForGameEvent<JsonData>("loginSDK.result");
			yield return waitEvent;
			string status = waitEvent.arg["status"].ToString();
			JsonData userInfo = waitEvent.arg.TryGet("userInfo", (JsonData)null);
			lastLoginedSdkUserInfo = userInfo;
			result(status, userInfo);
			break;
		}
		}
		Flower.Instance.Hide();
		Blocker.Instance.Block = false;
	}

	/// <summary>
	/// Always goes through the bridge, whatever the flow. Success means a status of exactly
	/// "SUCCESS". The token is parsed whenever "serverTokenJson" is present and non-empty, even on
	/// failure, and stays null otherwise. The reason is empty when absent. The spinner is hidden
	/// before the callback runs.
	/// </summary>
	public static IEnumerator LoginTask(Action<bool, ServerToken, string> callback)
	{
		Flower.Instance.Show();
		Blocker.Instance.Block = true;
		DownstreamCall call = new DownstreamCall("SDKAdapter", "Login");
		yield return call;
		JsonData result = JsonMapper.Instance.ToObject(call.result);
		string status = result["status"].ToString();
		string serverTokenJson = result.TryGet("serverTokenJson", string.Empty);
		string reason = result.TryGet("reason", string.Empty);
		bool success = false;
		ServerToken serverTokenMsg = null;
		if (status == "SUCCESS")
		{
			success = true;
		}
		else
		{
			success = false;
		}
		if (!string.IsNullOrEmpty(serverTokenJson))
		{
			serverTokenMsg = JsonMapper.Instance.ToObject<ServerToken>(serverTokenJson);
		}
		Flower.Instance.Hide();
		Blocker.Instance.Block = false;
		callback(success, serverTokenMsg, reason);
	}

	/// <summary>
	/// Rounds by the remainder after dividing by 1. For example, 2.5 has remainder 0.5 and goes to
	/// Ceiling, giving 3; 2.4 has remainder 0.4 and goes to Floor, giving 2. Whole numbers have
	/// remainder 0 and come back unchanged.
	/// </summary>
	public static int Round(float num)
	{
		float fraction = num % 1f;
		if (fraction >= 0.5f)
		{
			return (int)Math.Ceiling(num);
		}
		return (int)Math.Floor(num);
	}

	/// <summary>
	/// Reads a value from the base table in StaticDatar.G, or returns _default when the key is
	/// absent, and turns every "#equal#" into "=". For example, "a#equal#b" becomes "a=b". Callers
	/// feed the result to bool.Parse or int.Parse, which throw on an unparseable stored value.
	/// </summary>
	private static string GetStatic(string key, string _default)
	{
		if (!StaticDatar.G.m_base_dic.ContainsKey(key))
		{
			return _default;
		}
		string val = StaticDatar.G.m_base_dic[key].val;
		return val.Replace("#equal#", "=");
	}

	/// <summary>
	/// True only for the three flows that talk to SDKAdapter through the bridge.
	/// </summary>
	public static bool IsNativeFlow
	{
		get
		{
			switch (Flow)
			{
			case FlowType.DranoNexAndroidNative:
			case FlowType.DranoNexIOSNative:
			case FlowType.DranoNexEditorNative:
				return true;
			default:
				return false;
			}
		}
	}

	/// <summary>
	/// Third-party payment is offered only on EvnorioGames flows when the "open-third-payment"
	/// switch is on and the user level is at least "third-pay-level". Closing the chooser with
	/// Cancel ends the task with Cancel before any blocker is shown.
	/// </summary>
	public static IEnumerator PayTask(int itemId, Action<PayResult> onResult)
	{
		// Sent as "type" in the SDK order. It changes to "third" only when the chooser page
		// returns Third.
		string paymentType = "offical";
		if (Flow == FlowType.EvnorioGamesAndroid || Flow == FlowType.EvnorioGamesIOS || Flow == FlowType.EvnorioGamesEditor)
		{
			bool open_third_payment = bool.Parse(GetStatic("open-third-payment", "false"));
			// When the switch is on but the level key is missing, the default "0" lets every user
			// level qualify.
			int thrid_pay_level = int.Parse(GetStatic("third-pay-level", "0"));
			bool finalUseThirdPay = false;
			if (open_third_payment && GameCore.GameInfo.UserInfo.Level >= thrid_pay_level)
			{
				finalUseThirdPay = true;
			}
			else
			{
				finalUseThirdPay = false;
			}
			if (finalUseThirdPay)
			{
				SelectPaywayPage page = Single<UIHandler>.Instance.ShowPage<SelectPaywayPage>();
				// Waits one frame at a time until the page deactivates its GameObject, then reads
				// page.result. Any result other than Third or Cancel keeps the official payment
				// type.
				while (page.gameObject.activeSelf)
				{
					yield return null;
				}
				UnityEngine.Debug.Log("[SDKManager] select payment way page closed");
				if (page.result == SelectPaywayPage.Result.Third)
				{
					paymentType = "third";
				}
				else if (page.result == SelectPaywayPage.Result.Cancel)
				{
					onResult(PayResult.Cancel);
					yield break;
				}
			}
		}
		string key = "open-pay-block";
		bool open_pay_block = bool.Parse(GetStatic(key, "false"));
		// The pay blocker is skipped on EvnorioGamesIOS, and the same condition is checked at the
		// end so show and hide stay paired.
		if (Flow != FlowType.EvnorioGamesIOS && open_pay_block)
		{
			Blocker.Instance.Block = true;
			Flower flower = Single<UIHandler>.Instance.GetControlInfo("Flower").view as Flower;
			flower.Show();
			Blocker.Instance.SetMaskAlpha(0.7f);
		}
		switch (Flow)
		{
		// Buys through a game server request. Any non-null response counts as success: it syncs
		// the cached user data and raises "UpdateBalance" before reporting Succes.
		case FlowType.Normal:
		{
			NetworkArgument args = new NetworkArgument();
			args.AddParam("item", itemId);
			args.AddParam("oid", GameCore.GameInfo.OID);
			args.AddParam("sid", GameCore.GameInfo.SID);
			args.AddParam("uid", (string)GameCore.GameInfo.UID);
			args.AddParam("orderid", string.Empty);
			GameRequest request = new GameRequest(NetworkCmd.NC_MSG_MARKET_MONTH, args);
			yield return request;
			if (request.response != null)
			{
				NetMsg response = request.response;
				GameCore.GameInfo.SyncUserDataAndShow(response.cache);
				Single<EventManager>.Instance.SendEvent("UpdateBalance");
				onResult(PayResult.Succes);
			}
			else
			{
				onResult(PayResult.Fail);
			}
			break;
		}
		default:
		{
			// Builds the SDK order from the payment table row for itemId, with currency taken from
			// the base table.
			JsonData payArgs = new JsonData();
			string currency = GetStatic("Currency", string.Empty);
			JDpayment paymentItem = StaticDatar.GetSingle().m_payment_dic[itemId];
			string productName = paymentItem.name;
			string sku = string.Empty;
			if (IsAndroid)
			{
				sku = paymentItem.android_sku;
			}
			else if (IsIOS)
			{
				sku = paymentItem.ios_sku;
			}
			else if (IsEditor)
			{
				sku = paymentItem.android_sku;
			}
			string price = paymentItem.rmb.ToString();
			// The order id joins the UID, the current UTC time as a Windows file time
			// (100-nanosecond ticks), and one random digit from 0 to 8, since the int upper bound
			// of Random.Range is exclusive. For example, UID 123 and digit 4 give "123", then the
			// tick count, then "4".
			string orderId = GameCore.GameInfo.UID.ToString() + DateTime.UtcNow.ToFileTimeUtc() + UnityEngine.Random.Range(0, 9);
			payArgs["oid"] = GameCore.GameInfo.OID.ToString();
			payArgs["uid"] = GameCore.GameInfo.UID.ToString();
			payArgs["sid"] = GameCore.GameInfo.SID.ToString();
			payArgs["itemId"] = itemId;
			payArgs["productId"] = sku;
			payArgs["productPrice"] = price;
			payArgs["currency"] = currency;
			payArgs["productName"] = productName;
			payArgs["serverId"] = GameCore.GameInfo.SID.ToString();
			payArgs["serverName"] = Single<SelectServerState>.Instance.CurServerName;
			payArgs["roleId"] = GameCore.GameInfo.UID.ToString();
			payArgs["roleName"] = GameCore.GameInfo.Name;
			payArgs["roleLevel"] = GameCore.GameInfo.UserInfo.Level.ToString();
			payArgs["price"] = paymentItem.rmb;
			payArgs["payNo"] = orderId;
			// Packs server id, user id, item id and local order id, separated by "|".
			payArgs["ext"] = GameCore.GameInfo.SID + "|" + GameCore.GameInfo.UID + "|" + itemId + "|" + orderId;
			payArgs["type"] = paymentType;
			string jsonString = JsonMapper.Instance.ToJson(payArgs);
			string status = null;
			string nativeOriderId = null;
			string reason = null;
			// A native reply carries status, orderId and reason. The non-native event path reads
			// no reason, so its failure dialog shows only the localized message.
			if (IsNativeFlow)
			{
				DownstreamCall call = new DownstreamCall("SDKAdapter", "Pay", jsonString);
				yield return call;
				JsonData result = JsonMapper.Instance.ToObject(call.result);
				status = result["status"].ToString();
				nativeOriderId = result.TryGet("orderId", (string)null);
				reason = result.TryGet("reason", (string)null);
			}
			else
			{
				if (IsIOS)
				{
					NotifyNativeSDKManager("pay:", jsonString);
				}
				else
				{
					NotifyNativeSDKManager("pay", jsonString);
				}
				WaitForGameEvent<JsonData> wait = new WaitForGameEvent<JsonData>("pay.result");
				yield return wait;
				status = wait.arg["status"].ToString();
				nativeOriderId = wait.arg.TryGet("orderId", (string)null);
			}
			// An order id returned by the SDK replaces the locally built one, so the order record
			// below uses the SDK's id.
			if (nativeOriderId != null)
			{
				orderId = nativeOriderId;
			}
			UnityEngine.Debug.Log("[SDKManager] native pay returns: " + status);
			// On success an order is created and fetched unless one with this id already exists,
			// and the task waits for the fetch before reporting.
			if (status == "SUCCESS" && !OrderManager.IsOrderExsists(orderId))
			{
				Order order = OrderManager.CreateOrder(orderId);
				yield return OrderManager.Fetch(order);
			}
			// A status other than SUCCESS, CANCEL or FAIL reaches no callback.
			if (status == "SUCCESS")
			{
				onResult(PayResult.Succes);
				break;
			}
			if (status == "CANCEL")
			{
				onResult(PayResult.Cancel);
				break;
			}
			if (status == "FAIL")
			{
				string msg = Localization.Get("pay_fail_msg");
				if (reason != null)
				{
					msg = msg + "\nresone: " + reason;
				}
				// The failure dialog must be confirmed before Fail is reported.
				yield return CoroutineHelper.Task_Dialog(DialogStyle.DS_ConfirmOnly, msg);
				onResult(PayResult.Fail);
			}
			break;
		}
		}
		if (Flow != FlowType.EvnorioGamesIOS && open_pay_block)
		{
			Blocker.Instance.SetMaskAlpha(0f);
			Blocker.Instance.Block = false;
			Flower flower = Single<UIHandler>.Instance.GetControlInfo("Flower").view as Flower;
			flower.Hide();
		}
	}

	public static IEnumerator FacebookShareTask()
	{
		// Blocking defaults to on when the key is missing, and every share field defaults to
		// "unknown". The result event is awaited on every flow; a FAIL status shows a localized
		// dialog before the spinner is hidden.
		bool block = bool.Parse(GetStatic("fb-share-block", "true"));
		if (block)
		{
			Blocker.Instance.Block = true;
			Flower flower = Single<UIHandler>.Instance.GetControlInfo("Flower").view as Flower;
			flower.Show();
			Blocker.Instance.SetMaskAlpha(0.5f);
		}
		string msg = GetStatic("fbshare-msg", "unknown");
		string name = GetStatic("fbshare-name", "unknown");
		string caption = GetStatic("fbshare-caption", "unknown");
		string description = GetStatic("fbshare-description", "unknown");
		string picture = GetStatic("fbshare-picture", "unknown");
		string link = GetStatic("fbshare-link", "unknown");
		JsonData jd = new JsonData();
		jd["msg"] = msg;
		jd["name"] = name;
		jd["caption"] = caption;
		jd["description"] = description;
		jd["picture"] = picture;
		jd["link"] = link;
		NotifyNativeSDKManager("facebookShare", jd.ToJson());
		WaitForGameEvent<JsonData> wait = new WaitForGameEvent<JsonData>("facebookShare.result");
		yield return wait;
		string status = wait.arg["status"].ToString();
		if (status == "FAIL")
		{
			yield return CoroutineHelper.Task_LocalizeDialog(DialogStyle.DS_ConfirmOnly, "FBShareFail");
		}
		if (block)
		{
			Blocker.Instance.Block = false;
			Blocker.Instance.SetMaskAlpha(0f);
			Flower flower = Single<UIHandler>.Instance.GetControlInfo("Flower").view as Flower;
			flower.Hide();
		}
	}

	public static IEnumerator FacebookInviteTask()
	{
		// Same flow as FacebookShareTask but with three invite fields, and it waits for the
		// "facebookInvite.result" event.
		bool block = bool.Parse(GetStatic("fb-invite-block", "true"));
		if (block)
		{
			Blocker.Instance.Block = true;
			Flower flower = Single<UIHandler>.Instance.GetControlInfo("Flower").view as Flower;
			flower.Show();
			Blocker.Instance.SetMaskAlpha(0.5f);
		}
		string picture = GetStatic("fbinvite-picture", "unknown");
		string link = GetStatic("fbinvite-link", "unknown");
		string msg = GetStatic("fbinvite-msg", "unknown");
		JsonData jd = new JsonData();
		jd["picture"] = picture;
		jd["link"] = link;
		jd["msg"] = msg;
		NotifyNativeSDKManager("facebookInvite", jd.ToJson());
		WaitForGameEvent<JsonData> wait = new WaitForGameEvent<JsonData>("facebookInvite.result");
		yield return wait;
		string status = wait.arg["status"].ToString();
		if (status == "FAIL")
		{
			yield return CoroutineHelper.Task_LocalizeDialog(DialogStyle.DS_ConfirmOnly, "FBInviteFail");
		}
		if (block)
		{
			Blocker.Instance.Block = false;
			Blocker.Instance.SetMaskAlpha(0f);
			Flower flower = Single<UIHandler>.Instance.GetControlInfo("Flower").view as Flower;
			flower.Hide();
		}
	}

	/// <summary>
	/// Passes straight through to the screenshot upload.
	/// </summary>
	public static IEnumerator EvnorioShareScreenshotTask()
	{
		yield return EvnorioUploadScrrenShot();
	}

	/// <summary>
	/// Captures a screenshot first. If that fails, it shows "captrue_fail" and returns before any
	/// blocker is raised. Only Evnorio Android and iOS send the share request, iOS with the
	/// selector colon. The result event is awaited on every flow.
	/// </summary>
	private static IEnumerator EvnorioUploadScrrenShot()
	{
		string path = null;
		yield return CaptureScreenshot("Screenshot.png", delegate(string _path)
		{
			path = _path;
		});
		if (path == null)
		{
			yield return CoroutineHelper.Task_LocalizeDialog(DialogStyle.DS_ConfirmOnly, "captrue_fail");
			yield break;
		}
		Blocker.Instance.Block = true;
		Flower flower = Single<UIHandler>.Instance.GetControlInfo("Flower").view as Flower;
		flower.Show();
		switch (Flow)
		{
		case FlowType.EvnorioAndroid:
			NotifyNativeSDKManager("sharePersistentPngToFacebook", path);
			break;
		case FlowType.EvnorioIOS:
			NotifyNativeSDKManager("sharePersistentPngToFacebook:", path);
			break;
		}
		WaitForGameEvent<JsonData> wait = new WaitForGameEvent<JsonData>("sharePersistentPngToFacebook.result");
		yield return wait;
		string status = wait.arg["status"].ToString();
		if (status == "FAIL")
		{
			string fail_msg_key = "share_fail";
			int code = wait.arg.TryGet("code", 0);
			// Failure code 2 selects a separate message key; any other code, or a missing one,
			// keeps "share_fail".
			if (code == 2)
			{
				fail_msg_key = "facebook_not_installed";
			}
			yield return CoroutineHelper.Task_LocalizeDialog(DialogStyle.DS_ConfirmOnly, fail_msg_key);
		}
		Blocker.Instance.Block = false;
		flower.Hide();
	}

	/// <summary>
	/// Deletes any earlier file first so the existence check cannot find a stale capture. The path
	/// it checks is fileName under persistentDataPath.
	/// </summary>
	private static IEnumerator CaptureScreenshot(string fileName, Action<string> result)
	{
		string path = Path.Combine(Application.persistentDataPath, fileName);
		if (File.Exists(path))
		{
			File.Delete(path);
			UnityEngine.Debug.Log("[SDKManager] delete old screenshot");
		}
		Application.CaptureScreenshot(fileName);
		Stopwatch sw = new Stopwatch();
		sw.Reset();
		sw.Start();
		// Polls once per frame. Elapsed time is checked before the file, so a run that reaches
		// 5000 ms reports null even if the file appears in that same frame.
		while (true)
		{
			yield return null;
			if (sw.ElapsedMilliseconds >= 5000)
			{
				UnityEngine.Debug.Log("[SDKManager] CaptureScreenshot FAIL");
				result(null);
				break;
			}
			if (File.Exists(path))
			{
				UnityEngine.Debug.Log("create file: " + path + " (in " + sw.ElapsedMilliseconds + "ms)");
				result(path);
				break;
			}
		}
		sw.Stop();
	}

	/// <summary>
	/// Only a dialog result of exactly "confirm" sends "logoutSDK". A cancel or any other string
	/// leaves the session untouched.
	/// </summary>
	public static IEnumerator Task_LogoutSDK()
	{
		string result = string.Empty;
		yield return CoroutineHelper.Task_LocalizeDialog(DialogStyle.DS_ConfirmCancel, "logout_confirm", delegate(string _result)
		{
			result = _result;
		});
		if (result == "confirm")
		{
			NotifyNativeSDKManager("logoutSDK");
		}
	}

	public static IEnumerator Task_SahreGame()
	{
		yield break;
	}

	/// <summary>
	/// The Normal flow shows a fixed dialog and exits without blocking input. Every other flow
	/// waits for "facebookInvite.result" even when its case sent nothing, and a FAIL status shows
	/// "invite_fail" before the spinner is hidden.
	/// </summary>
	public static IEnumerator EvnorioFacebookInviteTask()
	{
		if (Flow == FlowType.Normal)
		{
			yield return CoroutineHelper.Task_Dialog(DialogStyle.DS_ConfirmOnly, "NOT IMPLEMENT ON NORMAL FLOW");
			yield break;
		}
		Blocker.Instance.Block = true;
		Flower flower = Single<UIHandler>.Instance.GetControlInfo("Flower").view as Flower;
		flower.Show();
		Blocker.Instance.SetMaskAlpha(0.7f);
		switch (Flow)
		{
		case FlowType.EvnorioAndroid:
		{
			string msg = StaticDatar.GetSingle().m_base_dic.GetElement("FB_Android_InviteMsg").val;
			NotifyNativeSDKManager("facebookInvite", msg);
			break;
		}
		case FlowType.EvnorioIOS:
		{
			string title = StaticDatar.GetSingle().m_base_dic.GetElement("FB_IOS_InviteTitle").val;
			string describle = StaticDatar.GetSingle().m_base_dic.GetElement("FB_IOS_InvtieDescription").val;
			string link = StaticDatar.GetSingle().m_base_dic.GetElement("FB_IOS_InviteLink").val;
			string pictureUrl = StaticDatar.GetSingle().m_base_dic.GetElement("FB_IOS_InvitePictrueUrl").val;
			// Four arguments with a complete multi-part selector, so CallIOSSDKManager adds no
			// colon.
			NotifyNativeSDKManager("facebookInviteWithTitle:WithDescrible:WithLink:WithPictureURL:", title, describle, link, pictureUrl);
			break;
		}
		case FlowType.WelleraAndroid:
			NotifyNativeSDKManager("facebookInvite");
			break;
		case FlowType.WelleraIOS:
			NotifyNativeSDKManager("facebookInvite");
			break;
		}
		JsonData result = null;
		yield return CoroutineHelper.WaitEvent("facebookInvite.result", delegate(JsonData _result)
		{
			result = _result;
		});
		string status = result["status"].ToString();
		if (status == "FAIL")
		{
			yield return CoroutineHelper.Task_LocalizeDialog(DialogStyle.DS_ConfirmOnly, "invite_fail");
		}
		Blocker.Instance.Block = false;
		flower.Hide();
		Blocker.Instance.SetMaskAlpha(0f);
	}

	/// <summary>
	/// When notBlock is true, the blocker and spinner are skipped at both ends. onResult may be
	/// null.
	/// </summary>
	public static IEnumerator GetFacebookInviteCountTask(Action<int> onResult, bool notBlock = false)
	{
		if (!notBlock)
		{
			Blocker.Instance.Block = true;
			Flower flower = Single<UIHandler>.Instance.GetControlInfo("Flower").view as Flower;
			flower.Show();
			Blocker.Instance.SetMaskAlpha(0.7f);
		}
		// -1 means no count is known; flows other than Wellera return it unchanged.
		int count = -1;
		switch (Flow)
		{
		case FlowType.Normal:
			break;
		case FlowType.WelleraAndroid:
		{
			NotifyNativeSDKManager("getFacebookInviteCount");
			JsonData msg = null;
			yield return CoroutineHelper.WaitEvent("getFacebookInviteCount.result", delegate(JsonData _msg)
			{
				msg = _msg;
			});
			// A reply without "count" leaves the -1 default.
			count = msg.TryGet("count", -1);
			break;
		}
		case FlowType.WelleraIOS:
		{
			NotifyNativeSDKManager("getFacebookInviteCount");
			JsonData msg = null;
			yield return CoroutineHelper.WaitEvent("getFacebookInviteCount.result", delegate(JsonData _msg)
			{
				msg = _msg;
			});
			count = msg.TryGet("count", -1);
			break;
		}
		}
		if (onResult != null)
		{
			onResult(count);
		}
		if (!notBlock)
		{
			Blocker.Instance.Block = false;
			Flower flower = Single<UIHandler>.Instance.GetControlInfo("Flower").view as Flower;
			flower.Hide();
			Blocker.Instance.SetMaskAlpha(0f);
		}
	}

	/// <summary>
	/// Native flows read the account synchronously from the bridge. Other flows get the .NET base's
	/// return value, which only DranoNex flows keep, so the rest receive null.
	/// </summary>
	public static string GetCachedAccount()
	{
		switch (Flow)
		{
		case FlowType.DranoNexAndroidNative:
		case FlowType.DranoNexIOSNative:
		case FlowType.DranoNexEditorNative:
			return Solroria.NativeBridge.SyncCall("SDKAdapter", "GetCachedAccount");
		default:
			return NotifyNativeSDKManager<string>("getCachedAccount");
		}
	}

	public static void ClearChachedAccount()
	{
		switch (Flow)
		{
		case FlowType.DranoNexAndroidNative:
		case FlowType.DranoNexIOSNative:
		case FlowType.DranoNexEditorNative:
			// The bridge reply is ignored.
			Solroria.NativeBridge.SyncCall("SDKAdapter", "ClearChachedAccount");
			break;
		default:
			NotifyNativeSDKManager("clearChachedAccount");
			break;
		}
	}

	/// <summary>
	/// On native flows a null or empty reply means false; any other reply goes to bool.Parse, which
	/// throws unless it is "true" or "false". On non-native flows a missing return becomes false
	/// through default(bool).
	/// </summary>
	public static bool HasCachedAccount()
	{
		switch (Flow)
		{
		case FlowType.DranoNexAndroidNative:
		case FlowType.DranoNexIOSNative:
		case FlowType.DranoNexEditorNative:
		{
			string reply = Solroria.NativeBridge.SyncCall("SDKAdapter", "HasCachedAccount");
			if (string.IsNullOrEmpty(reply))
			{
				return false;
			}
			return bool.Parse(reply);
		}
		default:
			return NotifyNativeSDKManager<bool>("hasCachedAccount");
		}
	}

	public static void OnGuideComplete(JDguideStep subStep)
	{
		// Steps with sdkstep 0 are not reported to the SDK. Other steps send their number as a
		// decimal string.
		if (subStep.sdkstep == 0)
		{
			return;
		}
		switch (Flow)
		{
		case FlowType.DranoNexAndroidNative:
		case FlowType.DranoNexIOSNative:
		case FlowType.DranoNexEditorNative:
			Notify("OnGuideComplete", subStep.sdkstep.ToString());
			break;
		default:
			NotifyNativeSDKManager("onGuideComplete", subStep.sdkstep.ToString());
			break;
		}
	}

	public static void OnGameEvent(string name)
	{
		UnityEngine.Debug.Log("[SDKManager] onGameEvent: " + name);
		switch (Flow)
		{
		case FlowType.DranoNexAndroidNative:
		case FlowType.DranoNexIOSNative:
		case FlowType.DranoNexEditorNative:
			Notify("OnGameEvent", name);
			break;
		default:
			NotifyNativeSDKManager("onGameEvent", name);
			break;
		}
	}

	public static void OnSystemButton(SystemButton button)
	{
		switch (Flow)
		{
		case FlowType.DranoNexAndroidNative:
		case FlowType.DranoNexIOSNative:
		case FlowType.DranoNexEditorNative:
			Notify("OnSystemButton", button.ToString());
			break;
		default:
			switch (Flow)
			{
			case FlowType.DranoNexAndroid:
			case FlowType.DranoNexIOS:
			case FlowType.DranoNexEditor:
			{
				// Support metadata is built from current game info. user_guild_name is empty when
				// the user has no club.
				JsonData jd = new JsonData();
				// Empty when no SDK login has succeeded since the last one that failed or was
				// cancelled.
				jd["6w_account_id"] = lastLoginedSdkUserInfo.TryGet("uid", string.Empty);
				jd["server_id"] = GameCore.GameInfo.SID.ToString();
				jd["user_id"] = GameCore.GameInfo.UID.ToString();
				jd["user_name"] = GameCore.GameInfo.UserInfo.Name.ToString();
				jd["user_level"] = GameCore.GameInfo.UserInfo.Level.ToString();
				jd["user_vip_level"] = GameCore.GameInfo.UserInfo.Vip.ToString();
				jd["user_creation_date"] = GameCore.GameInfo.UserInfo.time.ToString();
				jd["user_spent"] = GameCore.GameInfo.UserInfo.RMB_float.ToString();
				jd["user_guild_name"] = GameCore.GameInfo.UserInfo.club != null ? GameCore.GameInfo.UserInfo.club.name : string.Empty;
				NotifyNativeSDKManager("setHelpshiftMetadata", jd.ToJson());
				break;
			}
			}
			// Sent for every non-native flow, after the metadata when the flow is DranoNex.
			NotifyNativeSDKManager("onSystemButton", button.ToString());
			break;
		}
	}

	/// <summary>
	/// DranoNex flows get three buttons, EvnorioGames flows get only SwitchAccount, and every other
	/// flow gets an empty list.
	/// </summary>
	public static List<SystemButton> GetSystemButtonList()
	{
		List<SystemButton> list = new List<SystemButton>();
		switch (Flow)
		{
		case FlowType.DranoNexAndroid:
		case FlowType.DranoNexEditor:
		case FlowType.DranoNexIOS:
		case FlowType.DranoNexAndroidNative:
		case FlowType.DranoNexIOSNative:
		case FlowType.DranoNexEditorNative:
			list.Add(SystemButton.AccountSettings);
			list.Add(SystemButton.FAQ);
			list.Add(SystemButton.Conversation);
			break;
		case FlowType.EvnorioGamesAndroid:
		case FlowType.EvnorioGamesEditor:
		case FlowType.EvnorioGamesIOS:
			list.Add(SystemButton.SwitchAccount);
			break;
		}
		return list;
	}

	/// <summary>
	/// Native flows send only the bridge notification. Other flows send "onUserCheckIn", then
	/// "setExtra" with the uid as a string and the sid as a number.
	/// </summary>
	public static void OnUserCheckIn()
	{
		UnityEngine.Debug.Log("[SDKManager] onUserCheckIn");
		if (IsNativeFlow)
		{
			Notify("OnUserCheckIn");
			return;
		}
		NotifyNativeSDKManager("onUserCheckIn");
		string uid = GameCore.GameInfo.UserInfo.UID;
		int sid = GameCore.GameInfo.UserInfo.SID;
		JsonData jd = new JsonData();
		jd["uid"] = uid;
		jd["sid"] = sid;
		NotifyNativeSDKManager("setExtra", jd.ToJson());
	}

	public static void OnApplicationResume()
	{
		UnityEngine.Debug.Log("[SDKManager] onApplicationResume");
		if (IsNativeFlow)
		{
			Notify("OnApplicationResume");
		}
		else
		{
			NotifyNativeSDKManager("onApplicationResume");
		}
	}

	/// <summary>
	/// SwitchID is offered only on DranoNex flows, and only when HasCachedAccount is true. That
	/// check runs a synchronous bridge call or a reflective .NET call each time the list is built.
	/// </summary>
	public static List<FacadeButton> GetFacadeButtonList()
	{
		List<FacadeButton> list = new List<FacadeButton>();
		switch (Flow)
		{
		case FlowType.DranoNexAndroid:
		case FlowType.DranoNexIOS:
		case FlowType.DranoNexEditor:
		case FlowType.DranoNexAndroidNative:
		case FlowType.DranoNexIOSNative:
		case FlowType.DranoNexEditorNative:
			if (HasCachedAccount())
			{
				list.Add(FacadeButton.SwitchID);
			}
			break;
		}
		return list;
	}

	public static void OnFacadeButton(FacadeButton button)
	{
		switch (Flow)
		{
		case FlowType.DranoNexAndroidNative:
		case FlowType.DranoNexIOSNative:
		case FlowType.DranoNexEditorNative:
			Notify("OnFacadeButton", button.ToString());
			break;
		default:
			NotifyNativeSDKManager("onFacadeButton", button.ToString());
			break;
		}
	}

	public static void OnRequestRecordPermission()
	{
		if (IsNativeFlow)
		{
			// Both paths send the same lower-case method name.
			Notify("onRequestRecrodPermission");
		}
		else
		{
			NotifyNativeSDKManager("onRequestRecrodPermission");
		}
	}

	/// <summary>
	/// Always a synchronous bridge call, whatever the flow.
	/// </summary>
	public static string GetSDKAccount()
	{
		return Solroria.NativeBridge.SyncCall("SDKAdapter", "GetSDKAccount");
	}
}
