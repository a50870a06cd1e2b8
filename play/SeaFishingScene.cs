using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// 0 SeaFishing, the prologue: the boat sails +Z from the origin toward Phase2Point. The scene
    /// has no distant coast (DistantCoastAnchor), so the prologue builds only a fallback lighthouse
    /// light at z 750 in its place, besides its own boundary walls, reef and UI.
    /// </summary>
    static void BuildSeaFishing()
    {
        var sunGo = new GameObject("Directional Light");
        sunGo.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
        var sun = AddLight(sunGo, LightType.Directional, new Color(1f, 0.94f, 0.82f), 1f, 10f);
        RenderSettings.sun = sun;

        var ocean = BuildOcean(1200f);
        var boat = BuildBoat(Vector3.zero, ocean, Mat("BoatWood", new Color(0.36f, 0.24f, 0.15f)));

        var camGo = new GameObject("Main Camera");
        camGo.transform.position = new Vector3(0f, 8f, -13f);
        var cam = AddMainCamera(camGo);
        cam.farClipPlane = 2000f;
        camGo.AddComponent<BoatFollowCamera>().target = boat.transform;

        var lighting = new GameObject("SeaLighting").AddComponent<SeaLighting>();
        lighting.sun = sun;
        lighting.sceneCamera = cam;

        new GameObject("Phase2Point").transform.position = new Vector3(0f, 0f, 420f);

        // A shortcut zone to the left of the route: sailing into it starts the timeskip.
        var shortcut = new GameObject("Phase2ShortcutZone");
        shortcut.transform.position = new Vector3(-45f, 0f, 200f);
        shortcut.AddComponent<BoxCollider>().size = new Vector3(40f, 20f, 120f);
        shortcut.AddComponent<SeaPhase2TeleportTrigger>();

        new GameObject("SeaFishingPrologue").AddComponent<SeaFishingPrologue>();

        AddMusicAndJournal("OpenSeaTheme");
    }
}
