// The game's scene built in code: what Unity would load from the scene file (objects, their
// components, the references between them, prefabs and the scene's button bindings).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class SceneBuilder
{
    /// <summary>Inactive holder of the prefabs, so they never run themselves.</summary>
    static GameObject assets;
    static readonly List<GameObject> roots = new List<GameObject>();
    static readonly Dictionary<string, GameObject> models = new Dictionary<string, GameObject>();

    /// <summary>The menu canvas walked by path in UIGameManager and SevenSignManager ("-" = starts inactive).</summary>
    const string Menu = @"Menu/bg:Image Menu/Text:Text Menu/SetBtn/Image:Button Menu/ShopBtn:Button Menu/SignButton:Button
        Menu/ConversionBtn:Button Menu/SkipLevelPay Menu/SoundsSetting:SoundsSetting Menu/SetBtn/SetPanel/Panel/SFX:Button
        Menu/SetBtn/SetPanel/Panel/SFX/On -Menu/SetBtn/SetPanel/Panel/SFX/Off Menu/SetBtn/SetPanel/Panel/SoundSet:Button
        Menu/SetBtn/SetPanel/Panel/SoundSet/On -Menu/SetBtn/SetPanel/Panel/SoundSet/Off -GameOver/PlayerWon
        GameOver/PlayerWon/Image/PointsText:Text GameOver/PlayerWon/TopImage:Image GameOver/PlayerWon/TopImage/TextNum:Text
        GameOver/PlayerWon/TopImage/TextGo:Text GameOver/PlayerWon/Get5xBtn:Button GameOver/PlayerWon/Get5xBtn/Image/WinImage:Image
        GameOver/PlayerWon/Get5xBtn/Image/Text:Text GameOver/PlayerWon/CollectBtn:Button GameOver/PlayerWon/CollectBtn/Text:Text
        -Shop/Panel Shop/Panel/BackBtn:Button Shop/Panel/AddMoneyBtn:Button -SettingsPanel ShowTipPanel/GuidPointer:Image
        ShowTipPanel/Text:Text -ShowTipPanel/GoodGuidPanel -ShowTipPanel/SkipPanel:SkipPanel -ShowTipPanel/TextTips:Text
        -Game/RestartBtn:Button -SevenSignIn:SevenSignManager -SevenSignIn/Image/Content/DayItem:Image+Button
        SevenSignIn/Image/Content/DayItem/Image:Image SevenSignIn/Image/Content/DayItem/Image/DayImage/DayText:Text
        SevenSignIn/Image/Content/DayItem/Image/Text:Text SevenSignIn/Image/Content/DayItem/DayDown SevenSignIn/Image/DoubleSignBtn:Button
        SevenSignIn/Image/SginBtn:Button SevenSignIn/Image/BackBtn:Button -ConversionPanel:Image+Button ConversionPanel/Panel
        ConversionPanel/Panel/RedeemBtn:Button ConversionPanel/Panel/ConversionBack:Button ConversionPanel/Panel/InputField:InputField
        -SurePanel SurePanel/Image/YesButton:Button SurePanel/Image/NoBtn:Button SurePanel/Image/Text:Text";

    /// <summary>The other UI objects under "Canvas".</summary>
    const string Ui = @"SlotPanel:SlotPanel SlotPanel/spriteAnim:Animation SlotPanel/spriteAnim/Left:Image SlotPanel/spriteAnim/Right:Image
        SlotPanel/trashObj:Image+CanvasGroup -GuidePanel:GuidePanel GuideCompos:GuideCompos NamePanel:NamePanel nativeTest:nativeTest
        FirstStart:FirstStart TipManager:TipManager -GamePanel/continuePanel GamePanel/continuePanel/ContinueBtn:Image+Button+ContinueBtnPanel
        MainPanel/timePropObj/TimePropBtn:Image -GuideCompos/composHand -GuideCompos/quickBuy -CritPanel/panelBg:Image CritPanel/panelBg/panel CritPanel/panelBg/panel/nowImg:Image
        CritPanel/panelBg/panel/targetImg:Image CritPanel/panelBg/panel/nowTxt:Text CritPanel/panelBg/panel/targetTxt:Text
        CritPanel/panelBg/panel/GetBtn:Image -CritMechinePanel/panelBg:Image CritMechinePanel/panelBg/panel
        CritMechinePanel/panelBg/panel/diamondTxt:Text CritMechinePanel/panelBg/panel/videoBtn:Image+Button CritMechinePanel/panelBg/panel/BuyBtn:Image";

    /// <summary>Builds and starts the scene; registers itself for scene reloads and the car models for Resources.</summary>
    public static void Build()
    {
        SceneManager.SceneBuilder = () => Build();
        Resources.PrefabProvider = CarModel;
        roots.Clear();
        models.Clear();
        assets = Root("Prefabs");

        var scripts = Root("Scripts", typeof(GameData), typeof(GameController), typeof(UIManager), typeof(SlotManager), typeof(BuyCarManager),
            typeof(ColorHelper), typeof(InsertAbtControl), typeof(SoundControl), typeof(MrAdManager), typeof(HuaWeiVipController),
            typeof(NameCreater), typeof(SoundManager), typeof(AdManager));
        var cam = Root("Main Camera", typeof(Camera), typeof(AudioListener), typeof(GameCameraFllow), typeof(CarChallengeControl));
        cam.tag = "MainCamera";
        Root("UICamera", typeof(Camera));
        Root("Directional Light", typeof(Light));
        Root("EventSystem", typeof(EventSystem));
        var map = Root("Map", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider), typeof(MapCreater));
        Make(map, "MusicEff:MusicEff");
        Make(map, "BuildCreater:BuildCreater");
        var endless = Root("EndLessMapCreater", typeof(EndLessMapCreater));
        var car = Root("CarParent", typeof(Rigidbody), typeof(CarController));
        var plane = Root("PlaneEnd", typeof(BoxCollider), typeof(PlaneEnd), typeof(PlaneFollowCam));

        // The UI: one child of "Canvas" per panel, laid out as an overlay canvas on the screen.
        var canvas = Root("Canvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        var canvasRect = (RectTransform)canvas.transform;
        canvasRect.sizeDelta = new Vector2(Screen.width, Screen.height);
        canvasRect.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        // Every panel wakes with the scene (callers fill some before opening them); all but the main one are then hidden.
        var hidden = typeof(BasePanel).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BasePanel)) && t != typeof(MainPanel))
            .OrderBy(t => t.Name).Select(t => Make(canvas, t.Name + ":" + t.Name)).ToList();
        Make(canvas, "MainPanel:MainPanel");
        foreach (var spec in Specs(Ui)) Make(canvas, spec);
        var menuCanvas = Root("MenuCanvas", typeof(RectTransform), typeof(Canvas), typeof(UIGameManager));
        foreach (var spec in Specs(Menu)) Make(menuCanvas, spec);

        // What the scene file's inspector holds: prefabs, settings and references the filling below cannot guess.
        var carCtl = car.GetComponent<CarController>();
        carCtl.IsDriftOnRoadFace = true;
        var model = UnityEngine.Object.Instantiate(CarModel("Cars/car/car"), car.transform);
        carCtl.carFBXRoot = model.transform;
        carCtl.carBox = model.GetComponentInChildren<MeshRenderer>(true).transform;
        carCtl.DriftTrailRoot = Make(model, "DriftTrailRoot");
        cam.GetComponent<GameCameraFllow>().followTarget = car.transform;
        plane.GetComponent<PlaneFollowCam>().cam = cam.transform;
        // The weather effects (rain, snow, wind), off until a weather turns one on.
        cam.GetComponent<CarChallengeControl>().weatherObjs = Specs("-Rain:Lightning -Snow -Wind").Select(s => Make(cam, s)).ToArray();
        var storm = cam.GetComponentInChildren<Lightning>(true);
        (storm.startValue, storm.endValue, storm.singletime) = (1, 3, 0.3f);
        storm.curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
        plane.GetComponent<BoxCollider>().size = new Vector3(5000, 1, 5000);
        plane.GetComponent<BoxCollider>().center = new Vector3(0, -0.5f, 0);
        plane.transform.position = new Vector3(0, -3, 0);

        var pieces = Table<gridresData>.values.Select(r => Piece(r.name, r.length, r.width)).ToList();
        pieces.Add(Piece("Connect", 16, 14, "IN", "OUT"));
        pieces.Add(Piece("Connect_r", 16, 14, "IN", "OUT"));
        var end = Piece("EndPoint", 12, 12);
        end.AddComponent<EndPoint>();
        pieces.Add(end);
        var step = Prefab("StepEndPoint:EndPoint+BoxCollider");
        step.GetComponent<BoxCollider>().isTrigger = true;
        Box(step, new Vector3(6, 1.5f, -6), new Vector3(12, 3, 12));
        Piece("Floor", 12, 12).transform.SetParent(step.transform, false);
        pieces.Add(step);

        var mapCtl = map.GetComponent<MapCreater>();
        mapCtl.objs = pieces;
        mapCtl.carRoot = car;
        mapCtl.aiCarPrefab = Prefab("AICar:Rigidbody+CarControllerAI");
        mapCtl.speedCubePerfab = Pad("SS_SpeedCube");
        mapCtl.speedCubePerfabLeft = Pad("SS_SpeedCubeLeft");
        mapCtl.speedCubePerfabMid = Pad("SS_SpeedCubeMid");
        var music = map.GetComponentInChildren<MusicEff>(true);
        (music.carTransform, music.radius) = (car.transform, 4);
        (music.musicPrefabLeft, music.musicPrefabRight) = (Prefab("MusicLeft:MeshFilter+MeshRenderer"), Prefab("MusicRight:MeshFilter+MeshRenderer"));
        var builds = map.GetComponentInChildren<BuildCreater>(true);
        builds.treedis = 10;
        builds.Trees = new List<GameObject> { Prefab("Tree1"), Prefab("Tree2") };

        // The tutorial triggers laid on the level 1 and level 2 tracks: before each corner, hold ("R") or release.
        var guidePanel = canvas.GetComponentInChildren<GuidePanel>(true);
        // Its play button belongs to the first guide animation; the start button, 4th of the second, shows 2.5 s after play.
        guidePanel.anim1Objs = new[] { Make(guidePanel.gameObject, "playBtn:Image+Button") };
        guidePanel.anim2Objs = Enumerable.Range(0, 4).Select(i => Make(guidePanel.gameObject, i < 3 ? "anim2Objs" + i : "-GamePlayBtn:Image+Button")).ToArray();
        var guides = Root("Guides");
        var stops = new[] { (true, 50f, -7.4f), (false, 60.4f, -39.4f), (true, 95f, -47.3f), (false, 105f, -79f), (true, 139.3f, -86.9f) };
        GameObject Guide(int i, bool level2)
        {
            var (right, x, z) = stops[i];
            var g = Make(guides, "-Guide" + (level2 ? "2_" : "1_") + i + ":GuideTrigger");
            Box(g, new Vector3(0, 1, 0), right ? new Vector3(2, 4, 16) : new Vector3(16, 4, 2));
            g.GetComponent<BoxCollider>().isTrigger = true;
            g.transform.position = new Vector3(x, 0, z);
            var trigger = g.GetComponent<GuideTrigger>();
            (trigger.ChangeRight, trigger.isGamePanelGuide, trigger.guidePanel) = (right, level2, guidePanel);
            return g;
        }
        guidePanel.guideTriggers = Enumerable.Range(0, 3).Select(i => Guide(i, false)).ToArray();
        mapCtl.levelGuides = Enumerable.Range(0, 5).Select(i => Guide(i, true)).ToArray();

        var endCtl = endless.GetComponent<EndLessMapCreater>();
        endCtl.prefab = Prefab("MapUnit:MeshFilter+MeshRenderer+MeshCollider");
        endCtl.objs = pieces;
        endCtl.carRoot = car;
        var coins = Prefab("Coins");
        for (int i = 0; i < 4; i++)
        {
            var c = Make(coins, (i < 3 ? "Coin:CoinInScene" : "Diamond:DiamondInScene") + "+RotateSelf+BoxCollider");
            c.GetComponent<BoxCollider>().isTrigger = true;
            Box(c, new Vector3(0, 0.5f, 0), new Vector3(1.5f, 1.5f, 1.5f));
            c.transform.localPosition = new Vector3(i * 4, 0, 0);
        }
        endCtl.coins = new List<GameObject> { coins };

        var helper = scripts.GetComponent<ColorHelper>();
        helper.camColor = new List<Color> { new Color(0.5f, 0.7f, 0.9f), new Color(0.9f, 0.7f, 0.5f) };
        helper.roadColor = new List<Color> { Color.white, new Color(0.6f, 0.6f, 0.6f) };
        helper.m_roadMat = new Material();
        helper.m_boxMat = new Material();
        var names = scripts.GetComponent<NameCreater>();
        names.nameText = Resources.Load<TextAsset>("Data/AINames");
        names.sensitiveText = Resources.Load<TextAsset>("Data/SensitiveWords");

        var slotPanel = canvas.GetComponentInChildren<SlotPanel>(true);
        var slot = Prefab("Slot:RectTransform+Image+Slot");
        ((RectTransform)slot.transform).sizeDelta = new Vector2(180, 180);
        slot.GetComponent<Slot>().carItemPrefab = Prefab("CarItem:RectTransform+Image+CarItemUI");
        slot.GetComponent<Slot>().boxPrefab = Prefab("Box:RectTransform+Image+Button");
        slotPanel.slotPrefab = slot;
        slotPanel.trashObj = slotPanel.transform.Find("trashObj").GetComponent<CanvasGroup>();
        slotPanel.spriteAnim = slotPanel.GetComponentInChildren<Animation>(true);
        var selectCar = canvas.GetComponentInChildren<SelectCarPanel>(true);
        selectCar.itemCopy = Prefab("SelectItem:RectTransform+Image+SelectItem");
        // The carousel of cars: a horizontal ScrollRect drags the content.
        selectCar.content = (RectTransform)Make(selectCar.gameObject, "content").transform;
        var scroll = selectCar.gameObject.AddComponent<ScrollRect>();
        (scroll.content, scroll.vertical) = (selectCar.content, false);
        var newCar = canvas.GetComponentInChildren<NewCarPanel>(true);
        newCar.diamondReward = Make(newCar.gameObject, "diamondReward:Text");
        newCar.freeDiamondReward = Make(newCar.gameObject, "freeDiamondReward:Text");
        var gamePanel = canvas.GetComponentInChildren<GamePanel>(true);
        gamePanel.continuePanel = canvas.transform.Find("GamePanel/continuePanel").gameObject;
        gamePanel.continueBtn = gamePanel.continuePanel.GetComponentInChildren<Button>(true);
        // The arrow toward an opponent: its image, then the distance text SyncPos writes (child 1).
        var arrow = Prefab("Arrow:RectTransform+Image");
        Make(arrow, "Image:Image");
        Make(arrow, "Distance:Text");
        gamePanel.ArrayArrow = new[] { (RectTransform)arrow.transform };
        canvas.GetComponentInChildren<MultiResultPanel>(true).rankItems = Enumerable.Range(0, 11)
            .Select(i => Make(canvas.transform.Find("MultiResultPanel").gameObject, "rankItems" + i + ":RankItem").GetComponent<RankItem>()).ToArray();

        // The remaining references: each component's unset fields, then the scene's button bindings.
        var queue = new Queue<Component>(roots.SelectMany(r => r.GetComponentsInChildren<Component>(true)));
        var scene = queue.Where(c => c.transform.root.gameObject != assets).ToList();
        laid = new HashSet<Transform>(roots.SelectMany(r => r.GetComponentsInChildren<Transform>(true)));
        while (queue.Count > 0) Fill(queue.Dequeue(), scene, queue);
        foreach (var c in canvas.GetComponentsInChildren<MonoBehaviour>(true)) Bind(c);
        // The coin and diamond icons fly to the main panel's counters and refresh them on landing.
        var main = canvas.GetComponentInChildren<MainPanel>(true);
        foreach (var (fx, counter) in new[] { (main.coinCurrencyEffect, main.coinTxt), (main.diamondCurrencyEffect, main.diamondTxt) })
        {
            UnityEngine.Object.DestroyImmediate(fx.coinText.gameObject);
            (fx.coinText, fx.targetPos) = (counter, counter.transform);
        }

        // Activation runs Awake/OnEnable now and Start before the first frame, as a scene load does.
        foreach (var r in roots.ToArray()) if (r != assets && r != car) r.SetActive(true);
        // The crit panels stay active: their OnEnter/OnExit show and hide panelBg, which holds the panel.
        foreach (var h in hidden) if (!h.name.StartsWith("Crit")) h.SetActive(false);
    }

    /// <summary>The car models that Resources.Load&lt;GameObject&gt;("Cars/...") gives: a blank model with the
    /// parts the car scripts look for (collider box with its mesh, lights, wheels, smoke, trail).</summary>
    public static GameObject CarModel(string path)
    {
        if (models.TryGetValue(path, out var old) && old != null) return old;
        var m = Prefab(Path.GetFileName(path));
        Box(Make(m, "Body:BoxCollider"), new Vector3(0, 0.4f, 0), new Vector3(1.5f, 1f, 3f));
        foreach (var spec in Specs("Body/Mesh:MeshFilter+MeshRenderer CarLight/Front1 CarLight/Front2 Wheel0:CarWheel Wheel1:CarWheel "
                     + "Wheel2:CarWheel Wheel3:CarWheel Smoke:ParticleSystem Trail:TrailRenderer"))
            Make(m, spec);
        return models[path] = m;
    }

    static GameObject Assets() => assets == null ? assets = Root("Prefabs") : assets;

    static GameObject Root(string name, params Type[] types)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (var t in types) go.AddComponent(t);
        roots.Add(go);
        return go;
    }

    static string[] Specs(string list) => list.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

    /// <summary>A prefab under the holder, from "name[:Type+Type]".</summary>
    static GameObject Prefab(string spec) => Make(Assets(), spec);

    /// <summary>Finds or creates the object at "[-]path[:Type+Type]" under parent ("-": starts inactive), with those components.</summary>
    static GameObject Make(GameObject parent, string spec)
    {
        var parts = spec.TrimStart('-').Split(':');
        var t = parent.transform;
        foreach (var name in parts[0].Split('/'))
        {
            var next = t.Find(name);
            if (next == null)
            {
                var go = new GameObject(name);
                if (t is RectTransform) go.AddComponent<RectTransform>();
                go.transform.SetParent(t, false);
                next = go.transform;
            }
            t = next;
        }
        if (parts.Length > 1)
            foreach (var n in parts[1].Split('+'))
                if (t.GetComponent(TypeOf(n)) == null) t.gameObject.AddComponent(TypeOf(n));
        if (spec.StartsWith("-")) t.gameObject.SetActive(false);
        return t.gameObject;
    }

    static readonly Dictionary<string, Type> types = new[] { typeof(GameObject).Assembly, typeof(GameController).Assembly }
        .SelectMany(a => a.GetTypes()).Where(t => typeof(Component).IsAssignableFrom(t)).GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());

    static Type TypeOf(string name) => types[name];

    static void Box(GameObject go, Vector3 center, Vector3 size)
    {
        var box = go.GetComponent<BoxCollider>() ?? go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
    }

    /// <summary>A road piece: a box of length x width (along x and -z from its corner) on the "Road" layer, with children.</summary>
    static GameObject Piece(string name, float length, float width, params string[] children)
    {
        var go = Prefab(name);
        go.layer = LayerMask.NameToLayer("Road");
        Box(go, new Vector3(length / 2, -0.5f, -width / 2), new Vector3(length, 1, width));
        foreach (var c in children) Make(go, c);
        return go;
    }

    /// <summary>A speed pad: a trigger whose name holds "SS".</summary>
    static GameObject Pad(string name)
    {
        var go = Prefab(name + ":BoxCollider");
        go.GetComponent<BoxCollider>().isTrigger = true;
        Box(go, new Vector3(0, 0.5f, 0), new Vector3(4, 1, 4));
        return go;
    }

    static readonly Type[] blankable = { typeof(Transform), typeof(Graphic), typeof(Selectable), typeof(CanvasGroup),
        typeof(ParticleSystem), typeof(Animation), typeof(Renderer), typeof(Collider), typeof(AudioSource) };

    /// <summary>Sets each unset serialized field of c: references to a scene object of that type (on the same
    /// object, else the only one), else the object of that name laid out under c or a blank child, carrying the
    /// component; arrays get 6 of them.</summary>
    static void Fill(Component c, List<Component> scene, Queue<Component> queue)
    {
        if (c.GetType().Assembly != typeof(GameController).Assembly) return;
        for (var type = c.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsNotSerialized || f.IsInitOnly) continue;
                if (f.GetValue(c) != null) continue;
                var ft = f.FieldType;
                var et = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
                if (et == null) f.SetValue(c, Value(c, f.Name, ft, scene, queue));
                else
                {
                    var items = Fillable(et) ? Enumerable.Range(0, 6).Select(i => Value(c, f.Name + i, et, scene, queue)).ToArray() : new object[0];
                    IList list = ft.IsArray ? Array.CreateInstance(et, items.Length) : (IList)Activator.CreateInstance(ft);
                    for (int i = 0; i < items.Length; i++) if (ft.IsArray) list[i] = items[i]; else list.Add(items[i]);
                    f.SetValue(c, list);
                }
            }
    }

    static bool Fillable(Type t) => t == typeof(GameObject) || t == typeof(Sprite) || t == typeof(Transform) || t == typeof(RectTransform)
        || typeof(Graphic).IsAssignableFrom(t) || typeof(Selectable).IsAssignableFrom(t) || t == typeof(CanvasGroup);

    static object Value(Component owner, string name, Type t, List<Component> scene, Queue<Component> queue)
    {
        if (t == typeof(Sprite) || t == typeof(Material) || t == typeof(Texture2D) || t == typeof(AudioClip)) return Resources.Load(name, t);
        if (t == typeof(Camera)) return scene.FirstOrDefault(s => s.name == "Main Camera" && s is Camera);
        if (t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t)) return null;
        if (t != typeof(GameObject) && !blankable.Any(b => b.IsAssignableFrom(t)))
        {
            var found = owner.GetComponent(t) ?? (scene.Count(t.IsInstanceOfType) == 1 ? scene.First(t.IsInstanceOfType) : null);
            if (found != null || t.IsAbstract || t.Assembly != typeof(GameController).Assembly
                || assets.GetComponentsInChildren<Component>(true).Any(t.IsInstanceOfType)) return found; // made by the game from its prefab
        }
        var parent = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 ? Assets() : owner.gameObject;
        var go = Laid(owner, name);
        if (go == null)
        {
            go = new GameObject(name);
            if (owner.transform is RectTransform || typeof(Graphic).IsAssignableFrom(t) || typeof(Selectable).IsAssignableFrom(t)) go.AddComponent<RectTransform>();
            go.transform.SetParent(parent.transform, false);
        }
        if (t == typeof(GameObject)) return go;
        var comp = go.GetComponent(t) ?? go.AddComponent(t);
        if (typeof(Selectable).IsAssignableFrom(t) && go.GetComponent<Image>() == null) go.AddComponent<Image>();
        queue.Enqueue(comp);
        return comp;
    }

    /// <summary>The objects laid out above (specs and code) before the filling.</summary>
    static HashSet<Transform> laid;

    /// <summary>The object of that name laid out under owner, if any.</summary>
    static GameObject Laid(Component owner, string name) =>
        owner.GetComponentsInChildren<Transform>(true).FirstOrDefault(x => x != owner.transform && x.name == name && laid.Contains(x))?.gameObject;

    /// <summary>The scene's button bindings: each public "XxxClick()" of a UI script is called by the Button of
    /// its field "xxx" (unless its Awake already listens), else by the laid-out or a new child Button "Xxx".</summary>
    static void Bind(MonoBehaviour c)
    {
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase;
        foreach (var m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
        {
            if (!m.Name.EndsWith("Click") || m.GetParameters().Length > 0 || m.ReturnType != typeof(void)) continue;
            var name = m.Name.Substring(0, m.Name.Length - 5);
            var target = c.GetType().GetField(name, all)?.GetValue(c);
            var go = target is GameObject g ? g : target is Component comp ? comp.gameObject : Laid(c, name) ?? Make(c.gameObject, name + ":Image");
            if (target != null && Listens(c.GetType().GetMethod("Awake", all), m)) continue;
            (go.GetComponent<Button>() ?? go.AddComponent<Button>()).onClick.AddListener(() => m.Invoke(c, null));
        }
    }

    /// <summary>Whether the method's code takes a delegate of target (ldftn / ldvirtftn).</summary>
    static bool Listens(MethodInfo method, MethodInfo target)
    {
        var il = method?.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
        var token = BitConverter.GetBytes(target.MetadataToken);
        for (int i = 0; i + 5 < il.Length; i++)
            if (il[i] == 0xFE && (il[i + 1] == 6 || il[i + 1] == 7) && il.Skip(i + 2).Take(4).SequenceEqual(token)) return true;
        return false;
    }
}
