/*
 * Holds the scene registry and the small factories that every scene builder in this partial class
 * uses. Register pairs each scene name with its builder in EngineHost. The builders then compose
 * scenes from Prim and Obj for placed objects, Mat and Clip for assets, and AddLight and
 * AddMainCamera. The boat and ocean builders serve the sea scenes, and the Ui helpers build
 * screen-space menus. Each factory returns what it made, so the caller can wire it into behaviour
 * fields.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

/// <summary>
/// The build's scenes, in build order, each built in code as the editor's scene file would hold
/// it. Missing art (clips, textures, fonts) is a blank placeholder.
/// </summary>
public static partial class Scenes
{
    public static void Register()
    {
        // Each name is paired with the method that builds that scene. KeeperLevel is also the
        // scene name handed to the chair in the keeper's house.
        EngineHost.RegisterScene("SeaFishing", BuildSeaFishing);
        EngineHost.RegisterScene("KeeperLevel", BuildKeeperLevel);
        EngineHost.RegisterScene("StormSplitLevel", BuildStormSplitLevel);
    }

    // Every scene carries its music player, with its own track, and the pause journal.
    static void AddMusicAndJournal(string track)
    {
        var music = new GameObject("GameMusicPlayer");
        var player = music.AddComponent<GameMusicPlayer>();
        // Reads an AudioSource that must already be there once GameMusicPlayer is added; none is
        // added here, so without one the next line throws.
        var source = music.GetComponent<AudioSource>();
        source.clip = Clip(track);
        // The scene track starts when the object wakes.
        source.playOnAwake = true;
        player.openSeaDarkClip = Clip("OpenSeaDark");

        new GameObject("JournalMenuUI").AddComponent<JournalMenuUI>();
    }

    /// <summary>
    /// 44100 samples at 44100 Hz make a one-second mono clip under the given name; stream is false
    /// and no sample data is written.
    /// </summary>
    static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

    static Material Mat(string name, Color color)
    {
        // Uses URP's Lit shader, whose colour property is _BaseColor.
        var m = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = name };
        m.SetColor("_BaseColor", color);
        return m;
    }

    static GameObject Obj(string name, Transform parent, Vector3 localPos)
    {
        var go = new GameObject(name);
        // worldPositionStays is false and the local position is set after parenting. With a null
        // parent the object stays at the root, so localPos is its world position.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPos;
        return go;
    }

    static GameObject Prim(PrimitiveType type, string name, Transform parent, Vector3 localPos, Vector3 scale)
    {
        // CreatePrimitive adds a renderer with the default material and a collider of the matching
        // shape. Callers replace the material and destroy the collider where a part must not
        // collide.
        var go = GameObject.CreatePrimitive(type);
        go.name = name;
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPos;
        // The scale is local. Every root these helpers are parented to is unscaled, so sizes read
        // as world sizes.
        go.transform.localScale = scale;
        return go;
    }

    static Light AddLight(GameObject go, LightType type, Color color, float intensity, float range)
    {
        var l = go.AddComponent<Light>();
        l.type = type;
        l.color = color;
        l.intensity = intensity;
        // Range has no effect on directional lights.
        l.range = range;
        return l;
    }

    static Camera AddMainCamera(GameObject go)
    {
        // The tag makes this camera Camera.main. Because an AudioListener comes with it, each
        // scene calls this once.
        go.tag = "MainCamera";
        var cam = go.AddComponent<Camera>();
        go.AddComponent<AudioListener>();
        return cam;
    }

    /// <summary>
    /// The boat of the sea scenes: hull collider, movement, wave float on four points, a lantern.
    /// </summary>
    static GameObject BuildBoat(Vector3 pos, OceanSurface ocean, Material wood)
    {
        var boat = new GameObject("Boat");
        boat.transform.position = pos;

        // The hull is 2.4 wide, 1.2 tall and 7 long, reaching from y -0.3 to 0.9 about the boat
        // root.
        var hull = Prim(PrimitiveType.Cube, "Hull", boat.transform, new Vector3(0f, 0.3f, 0f), new Vector3(2.4f, 1.2f, 7f));
        hull.GetComponent<Renderer>().sharedMaterial = wood;
        var sails = Prim(PrimitiveType.Cube, "Boat_Sails", boat.transform, new Vector3(0f, 3.4f, 0.4f), new Vector3(0.1f, 4f, 3f));
        // The sails are visual only, so only the hull collides.
        Object.DestroyImmediate(sails.GetComponent<Collider>());

        var movement = boat.AddComponent<BoatMovement>();
        movement.sailsObject = sails;

        var f = boat.AddComponent<OceanBoatFloat>();
        f.ocean = ocean;
        // The float points sit inside the hull outline: ±3.2 of the 3.5 half-length along Z and
        // ±1.1 of the 1.2 half-width along X, all at the root's height.
        f.frontPoint = Obj("FloatFront", boat.transform, new Vector3(0f, 0f, 3.2f)).transform;
        f.backPoint = Obj("FloatBack", boat.transform, new Vector3(0f, 0f, -3.2f)).transform;
        f.leftPoint = Obj("FloatLeft", boat.transform, new Vector3(-1.1f, 0f, 0f)).transform;
        f.rightPoint = Obj("FloatRight", boat.transform, new Vector3(1.1f, 0f, 0f)).transform;

        var lantern = Obj("BoatLantern", boat.transform, new Vector3(0f, 3.2f, 1.5f));
        var lamp = lantern.AddComponent<BoatLanternLight>();
        // The colour is read from the BoatLanternLight's warmColor field as it stands right after
        // AddComponent. The light uses intensity 36 and range 19.
        lamp.pointLight = AddLight(lantern, LightType.Point, lamp.warmColor, 36f, 19f);
        return boat;
    }

    /// <summary>
    /// The ocean plane with its material; the wave values are the ones OceanBoatFloat samples.
    /// </summary>
    static OceanSurface BuildOcean(float size)
    {
        var mat = new Material(Shader.Find("Custom/StylizedOcean")) { name = "Ocean" };
        mat.SetFloat("_WaveHeight", 0.62f);
        mat.SetFloat("_WaveLength", 24f);
        mat.SetFloat("_WaveSpeed", 0.48f);
        mat.SetFloat("_Irregularity", 0.65f);
        mat.SetFloat("_FoamThreshold", 0.84f);
        // The wave direction is carried in the vector's first two components, (1, 0.35).
        mat.SetVector("_Direction", new Vector4(1f, 0.35f, 0f, 0f));
        mat.SetColor("_DeepColor", new Color(0.035f, 0.16f, 0.20f));
        mat.SetColor("_LightColor", new Color(0.12f, 0.37f, 0.38f));
        mat.SetColor("_FoamColor", new Color(0.55f, 0.72f, 0.68f));

        var go = new GameObject("Ocean");
        var ocean = go.AddComponent<OceanSurface>();
        ocean.oceanMaterial = mat;
        ocean.size = size;
        // The weather behaviour is given the ocean it acts on.
        go.AddComponent<OceanWeather>().ocean = ocean;
        return ocean;
    }

    // ---- UI (the storm start menu's canvases) ----

    static Font UiFont => Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

    static GameObject UiCanvas(string name, int order)
    {
        // RectTransform is passed to the constructor so the object is a UI object from the start.
        var go = new GameObject(name, typeof(RectTransform));
        var canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = order;
        var scaler = go.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        // Scales against 1920×1080, weighting width and height equally (0.5). The menu's positions
        // and sizes are in these reference pixels.
        scaler.matchWidthOrHeight = 0.5f;
        // GraphicRaycaster, together with the EventSystem from AddEventSystem, lets this canvas's
        // buttons and sliders take pointer input.
        go.AddComponent<GraphicRaycaster>();
        return go;
    }

    static RectTransform UiRect(string name, Transform parent, Vector2 pos, Vector2 size)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var rt = go.GetComponent<RectTransform>();
        // A new RectTransform is anchored at its parent's centre, so pos is an offset from that
        // centre and size is the rect's width and height.
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        return rt;
    }

    static Image UiPanel(string name, Transform parent, Vector2 pos, Vector2 size, Color color)
    {
        var img = UiRect(name, parent, pos, size).gameObject.AddComponent<Image>();
        img.color = color;
        return img;
    }

    static Text UiText(string name, Transform parent, string text, int fontSize, Vector2 pos, Vector2 size)
    {
        var t = UiRect(name, parent, pos, size).gameObject.AddComponent<Text>();
        t.font = UiFont;
        t.text = text;
        t.fontSize = fontSize;
        // Dark brown, the default for text on the paper-coloured panels.
        t.color = new Color(0.20f, 0.15f, 0.10f, 1f);
        t.alignment = TextAnchor.MiddleLeft;
        // Rich text lets headers use <b> tags.
        t.supportRichText = true;
        return t;
    }

    static Button UiButton(string name, Transform parent, string label, Vector2 pos, Vector2 size)
    {
        var img = UiPanel(name, parent, pos, size, new Color(0.79f, 0.72f, 0.59f, 1f));
        var btn = img.gameObject.AddComponent<Button>();
        btn.targetGraphic = img;
        // The label is a child named Text that fills the button. ToggleRow later finds it with
        // GetComponentInChildren.
        var text = UiText("Text", img.transform, label, 22, Vector2.zero, size);
        text.alignment = TextAnchor.MiddleCenter;
        return btn;
    }

    static Slider UiSlider(string name, Transform parent, float min, float max, bool whole, Vector2 pos)
    {
        // The track is 260×20 and the fill matches it. The 20×28 handle stands taller than the
        // track.
        var bg = UiPanel(name, parent, pos, new Vector2(260f, 20f), new Color(0.55f, 0.47f, 0.36f, 1f));
        var fill = UiPanel("Fill", bg.transform, Vector2.zero, new Vector2(260f, 20f), new Color(0.56f, 0.38f, 0.18f, 1f));
        var handle = UiPanel("Handle", bg.transform, Vector2.zero, new Vector2(20f, 28f), new Color(0.2f, 0.14f, 0.1f, 1f));
        var slider = bg.gameObject.AddComponent<Slider>();
        slider.targetGraphic = handle;
        slider.fillRect = fill.rectTransform;
        slider.handleRect = handle.rectTransform;
        slider.maxValue = max;
        slider.minValue = min;
        // When whole is true, the slider rounds to integers.
        slider.wholeNumbers = whole;
        return slider;
    }

    static void AddEventSystem()
    {
        var es = new GameObject("EventSystem");
        es.AddComponent<EventSystem>();
        // UI input comes through the Input System package's module.
        es.AddComponent<InputSystemUIInputModule>();
    }
}
