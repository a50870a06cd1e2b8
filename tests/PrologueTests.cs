using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PrologueTests : GameTest
{
    // The four opening captions, each cut short with Space or Enter, then the fade-in to the card.
    static readonly string[] Captions = { "wait 1", "press space", "wait 1.5", "press enter", "wait 1.5", "press space", "wait 1.5", "press space", "wait 3" };

    [Fact]
    public void PrologueRunsFromTheOpeningCaptionsOverTheSeaToTheKeepersHouse()
    {
        Boot();
        Image overlay = GameObject.Find("FadeOverlay").GetComponent<Image>();
        Assert.True(Shows("Мне предстоит стать новым смотрителем"));
        Assert.Equal(1f, overlay.color.a);

        Play("wait 1", "press space", "wait 1.5");
        Assert.True(Shows("странное и опасное место"));
        Play("press enter", "wait 1.5", "press space", "wait 1.5", "press space", "wait 3");
        Assert.Equal(0f, overlay.color.a);
        Assert.True(Shows("Управление судном"));
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Play("click ОК");
        Assert.False(Shows("Управление судном"));
        Assert.True(Shows("МАЯК"));
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        Transform boat = Find<BoatMovement>().transform;
        Light beacon = GameObject.Find("LighthouseBeamSpot").GetComponent<Light>();
        BoatLanternLight lantern = Find<BoatLanternLight>();
        Material sea = Find<OceanSurface>().oceanMaterial;
        float fog = RenderSettings.fogDensity;
        float sun = RenderSettings.sun.intensity;
        float waves = sea.GetFloat("_WaveHeight");

        // A fifth of the way out the skip is offered, and the day has begun to darken.
        Play("hold w 10");
        Assert.InRange(boat.position.z, 80f, 110f);
        Assert.True(Shows("Удерживайте [Enter], чтобы пропустить плавание"));
        Assert.True(RenderSettings.fogDensity > fog);
        Assert.True(RenderSettings.sun.intensity < sun);
        Assert.True(sea.GetFloat("_WaveHeight") > waves);
        Assert.False(beacon.enabled);
        // The distant lighthouse lights at 35% of the way, the boat's lantern at 50%.
        Play("hold w 5");
        Assert.True(beacon.enabled);
        Assert.False(lantern.enabled);
        Play("hold w 6");
        Assert.True(lantern.enabled && lantern.pointLight.enabled);

        // Holding Enter fades out and moves the boat on to the storm stage, where the reef rises.
        Assert.Null(GameObject.Find("CoastalReefObstacles"));
        Play("hold enter 1");
        Assert.True(Shows("Пропуск плавания... 50%"));
        Play("hold enter 1.2", "wait 1");
        Assert.True(Shows("Чуть позже..."));
        Play("wait 2");
        Assert.True(Vector2.Distance(new Vector2(0f, 420f), new Vector2(boat.position.x, boat.position.z)) < 1f);
        Assert.NotNull(GameObject.Find("CoastalReefObstacles"));
        Assert.True(Shows("МАЯК"));

        // On to the coast: its trigger fades out and loads the keeper's house.
        Play("hold w 17");
        Assert.True(Shows("Чуть ранее на маяке..."));
        Play("wait 4");
        Assert.Equal("KeeperLevel", ActiveScene);
        Assert.Equal("KeeperHouseTheme", GameMusicPlayer.Instance.GetComponent<AudioSource>().clip.name);
    }

    [Fact]
    public void BoatSteersWithArrowsRidesTheWavesLeavesAWakeAndCameraAndCompassFollow()
    {
        Boot();
        Play(Captions);
        Play("press space");
        BoatMovement movement = Find<BoatMovement>();
        Transform boat = movement.transform;
        Transform cam = Camera.main.transform;
        ParticleSystem wake = boat.Find("SternWake_Foam").GetComponent<ParticleSystem>();
        Transform needle = GameObject.Find("CompassNeedle").transform;
        Assert.Equal(0f, wake.emission.rateOverTime.constantMax);

        // The arrows sail as W/A/S/D do: ahead, bearing to the left.
        float lowest = float.MaxValue, highest = float.MinValue;
        Play("down upArrow", "hold leftArrow 3");
        for (int i = 0; i < 20; i++)
        {
            Play("wait 0.1");
            lowest = Mathf.Min(lowest, boat.position.y);
            highest = Mathf.Max(highest, boat.position.y);
        }
        Play("up upArrow");
        Assert.True(boat.position.z > 10f && boat.position.x < -1f);
        Assert.InRange(boat.eulerAngles.y, 270f, 355f);
        Assert.True(highest - lowest > 0.05f, "the boat rides the waves");
        Assert.True(wake.emission.rateOverTime.constantMax > 0f);
        // The camera trails astern; the lighthouse is now to the right, and so is the needle.
        Assert.True(Vector3.Dot(cam.position - boat.position, boat.forward) < 0f);
        Assert.InRange(needle.localEulerAngles.z, 270f, 359f);

        // Q looks out to port, E to starboard.
        Play("hold q 1.5");
        Assert.True(Vector3.Dot(cam.forward, -boat.right) > 0.7f);
        Play("hold e 1.5");
        Assert.True(Vector3.Dot(cam.forward, boat.right) > 0.7f);

        // S brakes, then backs.
        Play("hold s 6");
        Assert.True(movement.CurrentSpeed < 0f);
    }

    [Fact]
    public void ProgressNeverGoesBackWhenTheBoatFallsBehind()
    {
        Boot();
        Play(Captions);
        Play("click ОК", "hold w 15");
        Transform boat = Find<BoatMovement>().transform;
        Light beacon = GameObject.Find("LighthouseBeamSpot").GetComponent<Light>();
        float fog = RenderSettings.fogDensity;
        float sun = RenderSettings.sun.intensity;
        Assert.True(beacon.enabled);

        // Set back at the start, the boat keeps the evening it sailed into, and the skip stays offered.
        boat.position = new Vector3(0f, boat.position.y, 0f);
        Play("wait 1");
        Assert.Equal(fog, RenderSettings.fogDensity);
        Assert.Equal(sun, RenderSettings.sun.intensity);
        Assert.True(beacon.enabled);
        Assert.True(Shows("Удерживайте [Enter]"));

        // The storm stage's night only deepens too.
        Play("hold enter 2.2", "wait 3", "hold w 6");
        fog = RenderSettings.fogDensity;
        float beam = beacon.intensity;
        boat.position = new Vector3(0f, boat.position.y, 420f);
        Play("wait 1");
        Assert.Equal(fog, RenderSettings.fogDensity);
        Assert.Equal(beam, beacon.intensity);
    }

    [Fact]
    public void OnlyAnUnbrokenHoldOfEnterFromAFifthOfTheWaySkips()
    {
        Boot();
        Play(Captions);
        Play("press enter");
        Transform boat = Find<BoatMovement>().transform;

        // Before a fifth of the way a hold does nothing, and does not carry over.
        Play("hold enter 3", "wait 1");
        Assert.False(Shows("Удерживайте [Enter]"));
        Assert.False(Shows("Пропуск плавания"));
        Assert.True(boat.position.z < 5f);
        Play("hold w 10");

        // A released hold drains, three times as fast as it filled.
        Play("hold enter 1.5");
        Assert.True(Shows("Пропуск плавания... 75%"));
        Play("wait 0.6");
        Assert.True(Shows("Удерживайте [Enter], чтобы пропустить плавание"));
        Play("hold enter 1.9");
        Assert.True(Shows("Пропуск плавания... 95%"));
        Assert.True(boat.position.z < 200f);
    }

    [Fact]
    public void ShortcutZoneBesideTheRouteSkipsWithoutEnter()
    {
        Boot();
        Play(Captions);
        Play("press enter", "down w", "hold a 3", "wait 6", "hold d 2.5", "wait 10", "up w");
        Assert.True(Find<BoatMovement>().transform.position.z > 400f);
        Assert.NotNull(GameObject.Find("CoastalReefObstacles"));
    }

    [Fact]
    public void SailingOnToTheStormStageNeedsNoFadeAndTheNightDeepensTowardTheCoast()
    {
        Boot();
        Play(Captions);
        Play("click ОК");
        Transform boat = Find<BoatMovement>().transform;
        Image overlay = GameObject.Find("FadeOverlay").GetComponent<Image>();

        // Set down most of the way out, to spare the long sail, and sailing on into the storm
        // stage: no fade comes over on the way, the reef rises and the compass stays.
        boat.position = new Vector3(0f, boat.position.y, 330f);
        Play("hold w 1");
        Assert.Null(GameObject.Find("CoastalReefObstacles"));
        for (int i = 0; i < 12; i++)
        {
            Play("hold w 0.5");
            Assert.Equal(0f, overlay.color.a);
        }
        Assert.NotNull(GameObject.Find("CoastalReefObstacles"));
        Assert.True(Shows("МАЯК"));

        // Sailing on, the storm stage darkens toward the coast.
        float fog = RenderSettings.fogDensity;
        Play("hold w 6");
        Assert.True(RenderSettings.fogDensity > fog);
    }
}
