// The start's scene: the objects that the Unity scene and its prefabs hold, built in code.
// Each field of an engine type is filled with a child object named after the field (arrays: name0, name1, ...).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Scene
{
    // Panels that the scene keeps hidden until the scripts show them.
    static readonly string[] Hidden =
    {
        "backbg", "ipadDateErrorText", "remoteView", "AddPage", "DelectPage", "m_printAlert", "scrollView", "m_camAlert",
        "nextPage", "alert", "selGb", "m_initText", "removebtn", "removetopbtn", "btnAllCancle1", "dragBtnArr1",
        "ShiftGb0", "ShiftGb1", "m_CamStateGb0", "m_CamStateGb1", "typeBtnSel1",
    };
    /// <summary>
    /// Engine-typed array fields get two elements each, unless their field name is listed here; for
    /// example, typeList gets four.
    /// </summary>
    static readonly Dictionary<string, int> Lengths = new Dictionary<string, int> { { "typeList", 4 } };

    /// <summary>
    /// Each inner array becomes one row object, keys0 to keys4, under the keyboard, in order.
    /// </summary>
    static readonly string[][] Keys =
    {
        new[] { "1!", "2@", "3#", "4$", "5%", "6^", "7&", "8*", "9(", "0)", "Backspace" },
        new[] { "Q", "W", "E", "R", "T", "Y", "U", "I", "O", "P" },
        new[] { "A", "S", "D", "F", "G", "H", "J", "K", "L", "Enter" },
        new[] { "Shift", "Z", "X", "C", "V", "B", "N", "M", "Space" },
        new[] { "Shift+ctrl", "Alt+F4", "Ctrl+Alt+Del" },
    };

    // The console's commands that the plug-in stand-ins bring, then the scene, awoken as a loaded scene is.
    public static void Open(bool touchTest)
    {
        UniWebView.Register();
        FingerGestures.Register();
        // The TestTouch argument selects the small touch-test rig instead of the full scene.
        Player.Load(touchTest ? (Action)BuildTestTouch : Build);
    }

    /// <summary>
    /// Order matters throughout. Fill skips fields that are already set, so everything wired by
    /// hand must be assigned before the Fill call that would otherwise make an empty child for it.
    /// </summary>
    static void Build()
    {
        var script = new GameObject("script");
        var main = script.AddComponent<Main>();
        var remote = script.AddComponent<Y_RemoteMain>();
        main.remoteMain = remote;
        // Index 1 is CameraPictureList, which the next lines rely on.
        main.pageFrefab = new[]
        {
            Prefab<CameraTake>(), Prefab<CameraPictureList>(), Prefab<CameraTakePicPage>(), Prefab<WelcomingPage>(),
            Prefab<CustomContentPage>(), Prefab<TimeContent>(t => t.addMovieId = MovieIdInput(t)), Prefab<PPTPage>(), Prefab<PicPage>(),
            Prefab<VideoPage>(), Prefab<WebPage>(),
        };
        // The picture list's copies label starts at one copy, as the prefab shows it.
        main.pageFrefab[1].GetComponent<CameraPictureList>().printNum.text = "1";
        var pptItem = Prefab<PPTItem>();
        // Seven entries; the last four are the same PPTItem asset.
        main.pageItemPrefabs = new[] { Prefab<CameraPictureItem>(), Prefab<WelcomingPageItem>(), Prefab<TimeContentItem>(), pptItem, pptItem, pptItem, pptItem };
        main.webviewrefab = Player.Asset(() =>
        {
            var g = new GameObject("webview");
            g.AddComponent<UniWebView>();
            return g;
        });
        main.settingPlanePrefab = Prefab<SettingPlane>();
        // It is made by hand so that the Image can be added and passed to the skin; Fill then
        // leaves backbg alone.
        main.backbg = Child(script.transform, "backbg", typeof(GameObject)) as GameObject;
        var bg = main.backbg.AddComponent<Image>();
        Fill(main, script.transform);

        // This comes after Fill, because main.info is only set by Fill. The skin's lists pair by
        // index: bg with "bg.png" and main.info with "info".
        var skin = main.backbg.AddComponent<SkinManager>();
        skin.type = "main";
        skin.imgList = new[] { bg };
        skin.imgNameList = new[] { "bg.png" };
        skin.imgRawList = new RawImage[0];
        skin.imgRawNameList = new string[0];
        skin.textList = new[] { main.info };
        skin.textNameList = new[] { "info" };

        // main.remoteView exists only after Fill(main) above. It is named in Hidden, so it starts
        // inactive.
        var keyboardView = (GameObject)Child(main.remoteView.transform, "KeyboardView", typeof(GameObject));
        remote.KeyboardView = keyboardView;
        remote.keyboardController = Keyboard(keyboardView.transform);
        // KeyboardView and keyboardController are set first, so this Fill keeps them.
        Fill(remote, main.remoteView.transform);
        // The remote view's panels are anchored at the screen's top left, where the canvas puts them.
        main.remoteView.transform.position = new Vector3(0, Screen.height, 0);
    }

    static void BuildTestTouch()
    {
        var rig = new GameObject("rig");
        // The rig stands at z = -10, with a camera child; the cube and text objects have no
        // parent.
        rig.transform.position = new Vector3(0, 0, -10);
        Child(rig.transform, "camera", typeof(Camera));
        var touch = rig.AddComponent<TestTouch>();
        touch.cube = new GameObject("cube").transform;
        touch.text = new GameObject("text").AddComponent<Text>();
    }

    /// <summary>
    /// set runs before Fill, so fields it assigns keep their values.
    /// </summary>
    static GameObject Prefab<T>(Action<T> set = null) where T : MonoBehaviour
    {
        return Player.Asset(() =>
        {
            var g = new GameObject(typeof(T).Name);
            var c = g.AddComponent<T>();
            if (set != null) set(c);
            Fill(c, g.transform);
            return g;
        });
    }

    // The movie-id input tells the page when it changes, as the prefab wires it.
    static InputField MovieIdInput(TimeContent page)
    {
        var input = (InputField)Child(page.transform, "addMovieId", typeof(InputField));
        input.onValueChanged.AddPersistentListener(page, "movieidchanged");
        return input;
    }

    // A keyboard: rows of keys, each a Button with two labels (the key, and its sign under Shift).
    static Y_KeyboardController Keyboard(Transform parent)
    {
        var keyboard = new GameObject("keyboard");
        keyboard.transform.SetParent(parent, false);
        var controller = keyboard.AddComponent<Y_KeyboardController>();
        controller.KeyItemParentArr = Keys.Select((row, i) =>
        {
            var r = new GameObject("keys" + i);
            r.transform.SetParent(keyboard.transform, false);
            foreach (var key in row)
            {
                // "1!" gives a key named and labelled "1" with "!" as its shifted sign.
                // "Backspace" or "Q" keeps its whole text, with an empty shifted label.
                bool signed = key.Length == 2 && char.IsDigit(key[0]);
                var k = new GameObject(signed ? key.Substring(0, 1) : key);
                k.transform.SetParent(r.transform, false);
                k.AddComponent<Button>();
                ((Text)Child(k.transform, "label", typeof(Text))).text = signed ? key.Substring(0, 1) : key;
                ((Text)Child(k.transform, "shifted", typeof(Text))).text = signed ? key.Substring(1) : "";
            }
            return r;
        }).ToArray();
        // Runs after KeyItemParentArr is set, so the row array is kept.
        Fill(controller, keyboard.transform);
        return controller;
    }

    static bool IsEngine(Type t)
    {
        // && binds tighter than ||, so this means: GameObject, or a Component type from the
        // engine's own assembly. Project scripts such as Main do not count, so fields of those
        // types get no child.
        return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) && t.Assembly == typeof(GameObject).Assembly;
    }

    static void Fill(Component c, Transform parent)
    {
        // Only public instance fields declared on the type itself; inherited and private fields
        // are left as they are.
        foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
        {
            if (f.GetValue(c) != null) continue;
            var t = f.FieldType;
            if (t == typeof(UnityEvent)) f.SetValue(c, new UnityEvent());
            else if (IsEngine(t)) f.SetValue(c, Child(parent, f.Name, t));
            else if (t.IsArray && IsEngine(t.GetElementType()))
            {
                int n;
                // Elements are named field name plus index; for example, typeList gives typeList0
                // to typeList3.
                var array = Array.CreateInstance(t.GetElementType(), Lengths.TryGetValue(f.Name, out n) ? n : 2);
                for (int i = 0; i < array.Length; i++)
                {
                    var e = Child(parent, f.Name + i, t.GetElementType());
                    // Transform elements are stacked 400 units apart downward; element 2 sits at y
                    // = -800.
                    if (e is Transform p) p.localPosition = new Vector3(0, -400 * i, 0);
                    array.SetValue(e, i);
                }
                f.SetValue(c, array);
            }
        }
    }

    /// <summary>
    /// Names found in Hidden, such as ShiftGb0 from an array, start inactive. Transform types
    /// return the new object's transform without adding a component.
    /// </summary>
    static object Child(Transform parent, string name, Type type)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent, false);
        if (Hidden.Contains(name)) g.SetActive(false);
        if (type == typeof(GameObject)) return g;
        if (typeof(Transform).IsAssignableFrom(type)) return g.transform;
        var c = g.AddComponent(type);
        // Raw images get a 400 × 300 size.
        if (c is RawImage raw) raw.rectTransform.sizeDelta = new Vector2(400, 300);
        return c;
    }
}
