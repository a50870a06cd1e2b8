using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StormRunTests : GameTest
{
    // Briefing, difficulty, start: the run begins with the boat at the start of a fresh course.
    void StartRun(string difficulty)
    {
        Boot("StormSplitLevel");
        Play("click ОК", "click " + difficulty, "click Начать дежурство");
    }

    // One mouse move turns the beam at most maxMouseAngularSpeed × dt (1.25°), so it takes many.
    static void TurnBeamLeft(int frames)
    {
        Play(Enumerable.Repeat("mouse -300 0", frames).ToArray());
    }

    [Fact]
    public void TheBoatSailsFromTheStartAndTheHarbourWinsTheRun()
    {
        StartRun("Средний");
        var boat = Find<BoatMovement>();
        var map = Find<SeaMapGenerator>();
        float startZ = boat.transform.position.z;

        Play("hold w 3");
        Assert.True(boat.transform.position.z > startZ + 5f);
        Assert.False(GameManager.Instance.IsVictory);

        // Sailing the whole course is long: the boat is put on the open last stretch before the harbour.
        Vector3 p = map.GoalPosition - map.CourseForward * 24f;
        p.y = boat.transform.position.y;
        boat.transform.SetPositionAndRotation(p, Quaternion.LookRotation(map.CourseForward));
        Play("hold w 4");

        Assert.True(GameManager.Instance.IsVictory);
        Assert.Equal(1, PlayerPrefs.GetInt("LH_FreePlayUnlocked"));
        Assert.Equal(1, PlayerPrefs.GetInt(GameManager.PrefYoungKeeperKey));
        Assert.Contains(GameManager.PrefYoungKeeperKey, File.ReadAllText(prefsPath));
    }

    [Fact]
    public void AtFullExposureTheBoatSinksTheRingRisesTheBeamLocksOnAndRRestarts()
    {
        StartRun("Средний");
        var exposure = Find<BoatShadowExposure>();
        var boat = exposure.GetComponent<BoatMovement>();
        // A fast fill so the dark takes the boat in about a second.
        exposure.fillRateInDarkness = 1f;
        Assert.True(exposure.IsInLight);
        Assert.False(Shows("Тьма поглотила лодку"));

        TurnBeamLeft(24);
        Assert.False(exposure.IsInLight);
        Play("wait 2");

        Assert.True(exposure.IsConsumed);
        Assert.False(boat.enabled);
        Assert.Equal(6, EngineHost.All<AbyssalTentacle>().Count(t => t.name.StartsWith("AbyssalDeathTentacle_")));
        Assert.True(Shows("Тьма поглотила лодку"));

        // The beam swings back onto the sinking boat and the mouse no longer turns it away.
        TurnBeamLeft(24);
        Play("wait 2");
        Assert.True(OceanLighthouseLight.IsPointIlluminated(boat.transform.position, 0f));
        Assert.True(boat.transform.position.y < -4f);

        Play("press r");
        Assert.Equal("StormSplitLevel", ActiveScene);
        var fresh = Find<BoatShadowExposure>();
        Assert.NotSame(exposure, fresh);
        Assert.False(fresh.IsConsumed);
        Assert.True(Shows("ШТОРМОВОЕ ДЕЖУРСТВО"));
    }

    [Fact]
    public void ExposureRisesByTentacleCountFillsInTheDarkAndDrainsInTheBeam()
    {
        StartRun("Средний");
        // Full rates, and no spawned tentacles to add their own counts.
        GameManager.Instance.ApplyCustomConfig(new StormRunConfig
        {
            shadowFillRateMultiplier = 1f,
            tentacleDrainMultiplier = 1f,
            tentaclesEnabled = false,
            mortarsEnabled = false
        });
        var exposure = Find<BoatShadowExposure>();
        Assert.True(exposure.IsInLight);

        // Per second by tentacles near: 1, 2, 3, then 0.1 at four and 0.04 for each beyond; the beam gives no recovery meanwhile.
        var rates = new Dictionary<int, float> { [1] = 0.025f, [2] = 0.0333f, [3] = 0.05f, [6] = 0.18f };
        foreach (var rate in rates)
        {
            float before = exposure.Exposure01;
            for (int i = 0; i < rate.Key; i++) exposure.RegisterNearbyTentacle();
            EngineHost.Frame();
            Assert.Equal(rate.Value, (exposure.Exposure01 - before) / Time.deltaTime, 0.001f);
        }

        // With none near, the beam clears the bar.
        for (int f = 0; f < 60; f++)
        {
            for (int i = 0; i < 6; i++) exposure.RegisterNearbyTentacle();
            EngineHost.Frame();
        }
        Assert.True(exposure.Exposure01 > 0.15f);
        Play("wait 1");
        Assert.Equal(0f, exposure.Exposure01);

        // Out of the beam it fills at fillRateInDarkness.
        TurnBeamLeft(24);
        Assert.False(exposure.IsInLight);
        float dark = exposure.Exposure01;
        Play("wait 1");
        Assert.Equal(exposure.fillRateInDarkness, exposure.Exposure01 - dark, 0.002f);
    }

    [Fact]
    public void SpawnersRaiseNoEnemiesOnEasyAndOnMediumNoMoreAtOnceThanItsPresetAllows()
    {
        StartRun("Лёгкий");
        Play("wait 30");
        Assert.Empty(EngineHost.All<AbyssalTentacle>());
        Assert.Empty(EngineHost.All<AbyssalMortar>());

        StartRun("Средний");
        int tentacles = 0, mortars = 0;
        for (int frame = 0; frame < 30 * 60; frame++)
        {
            EngineHost.Frame();
            tentacles = System.Math.Max(tentacles, EngineHost.All<AbyssalTentacle>().Count());
            mortars = System.Math.Max(mortars, EngineHost.All<AbyssalMortar>().Count());
        }
        StormRunConfig medium = StormRunConfig.CreatePreset(GameDifficulty.Medium);
        Assert.Equal(medium.maxActiveTentacles, tentacles);
        Assert.Equal(medium.maxActiveMortars, mortars);
    }

    [Fact]
    public void TentacleBurnsOnlyUnderANarrowBeamAndAmbushesOnce()
    {
        StartRun("Средний");
        GameManager.Instance.ApplyCustomConfig(new StormRunConfig
        {
            tentacleAmbushEnabled = true,
            maxActiveTentacles = 0,
            mortarsEnabled = false,
            shadowDebuffEnabled = false,
            lensOverheatMultiplier = 0f
        });
        var boat = Find<BoatMovement>();

        // A tentacle whose burn point (45% of its height) sits on the beam's axis; it does not creep off it.
        Transform spot = Find<StormLighthouseBeam>().pitchPivot;
        Vector3 burnPoint = spot.position + spot.forward * ((spot.position.y - 4.9f) / -spot.forward.y);
        Vector3 inBeam = burnPoint - Vector3.up * 5.4f;
        var go = new GameObject("AbyssalTentacle");
        go.transform.position = inBeam;
        var tentacle = go.AddComponent<AbyssalTentacle>();
        tentacle.creepSpeed = 0f;
        tentacle.Initialize(boat.transform, boat.GetComponent<BoatShadowExposure>());
        int banished = 0;
        tentacle.OnBanished += () => banished++;
        Renderer body = tentacle.GetComponentInChildren<Renderer>();

        // Bright enough to burn, but the open beam is too wide.
        Assert.True(OceanLighthouseLight.GetIlluminationStrength(burnPoint, tentacle.extraBeamAngle) >= 0.6f);
        Assert.True(OceanLighthouseLight.CurrentSpotAngle > tentacle.maxBurnSpotAngle);
        Play("wait 3");
        Assert.True(body.enabled);
        Assert.Equal(1f, tentacle.transform.localScale.y);

        // Narrowed, it burns below the ambush threshold, dives and comes up beside the boat.
        Play("hold leftButton 1", "wait 1");
        Assert.False(body.enabled);
        Play("wait 5");
        Assert.True(body.enabled);
        Vector3 offset = tentacle.transform.position - boat.transform.position;
        offset.y = 0f;
        Assert.InRange(offset.magnitude, 7.5f, 12.5f);

        // Back in the narrow beam it is banished; it does not dive a second time.
        tentacle.transform.position = inBeam;
        Play("wait 1.5");
        Assert.Equal(1, banished);
        Assert.True(tentacle == null);
    }

    [Fact]
    public void MortarFiresAtItsIntervalAndInkVeilsOnlyWithinTheSplashRadius()
    {
        StartRun("Средний");
        GameManager.Instance.ApplyCustomConfig(new StormRunConfig
        {
            maxActiveTentacles = 0,
            maxActiveMortars = 0,
            shadowDebuffEnabled = false
        });
        var boat = Find<BoatMovement>();
        var exposure = boat.GetComponent<BoatShadowExposure>();
        // The boat stays where the test puts it.
        boat.enabled = false;

        var go = new GameObject("AbyssalMortar");
        go.transform.position = boat.transform.position + new Vector3(30f, -0.5f, 30f);
        var mortar = go.AddComponent<AbyssalMortar>();
        mortar.Initialize(boat.transform, exposure);
        // 6.2 s over a fire rate of 10 is floored at 1.5 s.
        mortar.ApplyConfig(1f, 10f);

        var seen = new HashSet<AbyssalInkShell>();
        float NextShot()
        {
            for (int f = 0; f < 600; f++)
            {
                EngineHost.Frame();
                var shell = EngineHost.All<AbyssalInkShell>().FirstOrDefault(s => !seen.Contains(s));
                if (shell != null)
                {
                    seen.Add(shell);
                    return Time.time;
                }
            }
            return float.NaN;
        }
        void MoveBoat(float dx)
        {
            boat.transform.position += new Vector3(dx, 0f, 0f);
        }

        // The first shell aims where the boat was; the boat is 11 away (radius 10.5) when it lands 2.8 s later.
        float first = NextShot();
        MoveBoat(11f);
        float second = NextShot();
        Assert.Equal(1.5f, second - first, 0.02f);
        Play("wait 1.4");
        Assert.Equal(0f, exposure.InkVeilTimer);

        // The second aimed at the boat's new place; landing 10 away it veils the boat.
        MoveBoat(10f);
        Play("wait 1.5");
        Assert.True(exposure.InkVeilTimer > 5f);
    }

    [Theory]
    [InlineData("Средний", true)]
    [InlineData("Лёгкий", false)]
    public void NarrowBeamOverheatsTheLensExceptOnEasy(string difficulty, bool overheats)
    {
        StartRun(difficulty);
        var beam = Find<StormLighthouseBeam>();
        var spot = beam.pitchPivot.GetComponent<Light>();
        // Heat builds in about a second instead of 7.4.
        beam.heatBuildRate = 1f;

        Play("hold leftButton 2");
        Assert.Equal(overheats, beam.IsOverheated);
        if (!overheats)
        {
            Assert.Equal(0f, beam.LensHeat01);
            Assert.Equal(beam.minSpotAngle, spot.spotAngle);
            return;
        }

        // Overheated, the lens is forced open, too wide to burn, until the cooldown ends.
        Assert.True(spot.spotAngle > 30f);
        Assert.True(Shows("Линза: ПЕРЕГРЕВ"));
        Play("wait 2.6");
        Assert.False(beam.IsOverheated);
    }

    [Fact]
    public void BoatIsHeldOffTheRocks()
    {
        StartRun("Средний");
        var boat = Find<BoatMovement>();
        var map = Find<SeaMapGenerator>();
        // The perimeter rocks behind the start; the boat faces them 22 units away.
        float wallZ = map.StartPosition.z - map.startBackWallMarginCells * map.cellSize;
        Vector3 p = boat.transform.position;
        p.z = wallZ + 22f;
        boat.transform.SetPositionAndRotation(p, Quaternion.Euler(0f, 180f, 0f));

        // Unhindered it would be some 15 units past the wall.
        Play("hold w 6");
        Assert.InRange(boat.transform.position.z, wallZ, wallZ + 14f);
    }
}
