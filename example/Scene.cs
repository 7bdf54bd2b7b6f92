// The host's part: builds the scene that Unity would load from the scene and prefab files
// (not written here). Each GameObject is named after its class; the widgets and objects that
// the components' fields point at are set before the components wake, as Unity's serializer does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reflection;
using DalneRio;
using GameCore;
using UnityEngine;
using UnityEngine.Events;

public static class Scene
{
    /// <summary>
    /// A fresh launch: the engine and the game's static state reset, the manifest values given as
    /// key=value applied, and the scene built and started (one frame).
    /// </summary>
    public static void Load(params string[] manifest)
    {
        UnityHost.Reset();
        ReloadGame();
        foreach (string entry in manifest)
        {
            string[] kv = entry.Split('=', 2);
            GameManifestFinal.Set(kv[0], kv[1]);
        }
        Build();
        UnityHost.RunFrame();
    }

    private static Dictionary<FieldInfo, object> initialStatics;

    /// <summary>
    /// Puts every static field of the game's assembly back to its initial value, as a new process
    /// (Unity's domain reload) would: the values its static initializers gave at the first load,
    /// with a new object of the same class in place of an object.
    /// </summary>
    private static void ReloadGame()
    {
        if (initialStatics == null)
        {
            initialStatics = new Dictionary<FieldInfo, object>();
            foreach (Type type in typeof(GameRoot).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Readonly statics stay: the runtime may have compiled their values in.
                    if (!field.IsLiteral && !field.IsInitOnly)
                    {
                        initialStatics[field] = field.GetValue(null);
                    }
                }
                if (type.IsClass && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    initialStatics[typeof(Single<>).MakeGenericType(type).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic)] = null;
                }
            }
        }
        foreach (KeyValuePair<FieldInfo, object> entry in initialStatics)
        {
            object value = entry.Value;
            Type type = value == null ? null : value.GetType();
            if (type != null && type.IsClass && type != typeof(string) && !type.IsArray && !typeof(Delegate).IsAssignableFrom(type)
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                value = Activator.CreateInstance(type, true);
            }
            entry.Key.SetValue(null, value);
        }
    }

    private static void Build()
    {
        Add<GameRoot>();
        Add<Flower>().gameObject.SetActive(false);
        Add<Blocker>().gameObject.SetActive(false);

        DialogView dialog = Add<DialogView>(false);
        dialog.title = Widget<UILabel>("DialogView.title");
        dialog.content = Widget<UILabel>("DialogView.content");
        dialog.cancelButton = new GameObject("DialogView.cancel");

        LoginPage login = Add<LoginPage>(false);
        login.account = Widget<UIInput>("LoginPage.account");
        login.password = Widget<UIInput>("LoginPage.password");
        Add<SelectPaywayPage>(false);
        Add<FacadePage>(false);

        BindCodePage bindCode = Add<BindCodePage>(false);
        bindCode.uiInput = Widget<UIInput>("BindCodePage.uiInput");
        bindCode.tweenPosition = Widget<TweenPosition>("BindCodePage.tweenPosition");
        bindCode.tweenPosition.from = new TweenPosition.Point(-640f, 0f);
        bindCode.diamond = Widget<UILabel>("BindCodePage.diamond");

        ZcResultUnit unit = Add<ZcResultUnit>(false);
        unit.name_label = Widget<UILabel>("ZcResultUnit.name_label");
        unit.win_label = Widget<UILabel>("ZcResultUnit.win_label");
        unit.lose_label = Widget<UILabel>("ZcResultUnit.lose_label");
        unit.score_labe = Widget<UILabel>("ZcResultUnit.score_labe");
        unit.gameObject.SetActive(true);

        ZhanChangOverPage over = Add<ZhanChangOverPage>(false);
        over.LeftScore = Widget<UILabel>("ZhanChangOverPage.LeftScore");
        over.RightScore = Widget<UILabel>("ZhanChangOverPage.RightScore");
        over.gameObject.SetActive(true);

        AlphaTest alpha = Add<AlphaTest>(false);
        alpha.gos = new GameObject[] { Model("AlphaTest.glass", 3000, 2000), Model("AlphaTest.water", 2450, 3100) };
        alpha.gameObject.SetActive(true);

        Cha02Test cha02 = Add<Cha02Test>(false);
        cha02.m_effect = new GameObject("Cha02Test.effect");
        cha02.m_high = new GameObject("Cha02Test.high");
        cha02.m_other = new GameObject("Cha02Test.other");
        cha02.m_terrain = new GameObject("Cha02Test.terrain");
        cha02.gameObject.SetActive(true);

        Add<SWSDK>();
        Add<SWAccessManager>();
        Add<SWNotificationManager>();
        Add<SWXSellManager>();
        Add<AppsFlyer>();

        Single<UIHandler>.Instance.ShowPage<FacadePage>();
    }

    private static T Add<T>(bool active = true) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        T component = go.AddComponent<T>();
        Serialize(component);
        go.SetActive(active);
        return component;
    }

    private static T Widget<T>(string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        T component = go.AddComponent<T>();
        go.SetActive(true);
        return component;
    }

    /// <summary>
    /// An object with a renderer whose material's render queue differs from its shader's.
    /// </summary>
    private static GameObject Model(string name, int shaderQueue, int materialQueue)
    {
        GameObject go = new GameObject(name);
        Material material = new Material(new Shader { renderQueue = shaderQueue });
        material.renderQueue = materialQueue;
        go.AddComponent<Renderer>().sharedMaterial = material;
        return go;
    }

    /// <summary>
    /// Unity's serializer gives every serialized UnityEvent field an instance.
    /// </summary>
    private static void Serialize(Component component)
    {
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (field.GetValue(component) == null && (typeof(UnityEvent).IsAssignableFrom(field.FieldType) || IsGenericEvent(field.FieldType)))
            {
                field.SetValue(component, Activator.CreateInstance(field.FieldType));
            }
        }
    }

    private static bool IsGenericEvent(Type type)
    {
        for (Type t = type; t != null; t = t.BaseType)
        {
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(UnityEvent<>))
            {
                return true;
            }
        }
        return false;
    }
}
