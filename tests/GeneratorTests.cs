using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class GeneratorTests : GameTest
{
    // The highest point of the collider under (x, z), or null where it has nothing.
    static float? HeightOf(Collider collider, Vector3 at)
    {
        var hits = new RaycastHit[16];
        int n = Physics.RaycastNonAlloc(new Vector3(at.x, 200f, at.z), Vector3.down, hits, 400f);
        var mine = hits.Take(n).Where(h => h.collider == collider).ToList();
        return mine.Count > 0 ? mine.Max(h => h.point.y) : null;
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"expected {expected}, got {actual}");
    }

    [Fact]
    public void GeneratorsAndEffectsAnswerTheirPublicCallsInTheScenes()
    {
        Boot("StormSplitLevel");

        // The coast, generated again with its lighthouse further along, rises to its plateau there.
        var coast = Find<CoastTerrainGenerator>();
        coast.lighthouseAlongZ = 0.7f;
        coast.Generate();
        Vector3 mount = coast.GetLighthouseMountWorldPosition();
        Near(new Vector3(-142f, 24f, 204f), mount);
        Assert.InRange(HeightOf(coast.GetComponent<MeshCollider>(), mount).Value, 23.5f, 24.01f);

        // The ocean mesh follows its size, and the border rocks ring the new one.
        var ocean = Find<OceanSurface>();
        ocean.size = 600f;
        ocean.subdivisions = 60;
        ocean.Rebuild();
        Assert.Equal(61 * 61, ocean.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        var border = Find<OceanBorderRocksGenerator>();
        border.Generate();
        Assert.InRange(border.GetComponent<MeshCollider>().bounds.max.z, 290f, 340f);

        // The course: cleared, then laid again from another seed with the boat brought back to its
        // start; moved, the lighthouse and the boat are set at its new start on call.
        var map = Find<SeaMapGenerator>();
        Transform boat = Find<BoatMovement>().transform;
        Transform rig = GameObject.Find("LighthouseRig").transform;
        map.ClearGenerated();
        Play("wait 0");
        Assert.Null(map.transform.Find("Generated Sea Map"));
        int seed = map.seed;
        boat.position += new Vector3(30f, 0f, 40f);
        map.RegenerateRandom();
        Assert.NotEqual(seed, map.seed);
        Assert.NotNull(map.transform.Find("Generated Sea Map/CourseRocks"));
        Near(map.StartPosition, new Vector3(boat.position.x, 0f, boat.position.z));
        map.alignLighthouseToStart = false;
        map.transform.position = new Vector3(0f, 0f, 50f);
        map.Generate();
        Assert.NotEqual(map.StartPosition.z, rig.position.z);
        map.AlignLighthouseToStart();
        map.MoveBoatToStart();
        Assert.Equal(map.StartPosition.z, rig.position.z);
        Assert.Equal(map.StartPosition.z, boat.position.z);

        // Under way, the wake foams; the lantern burns as the difficulty sets it.
        Play("press enter", "click Начать дежурство");
        ParticleSystem wake = boat.Find("SternWake_Foam").GetComponent<ParticleSystem>();
        Assert.Equal(0f, wake.emission.rateOverTime.constantMax);
        Play("hold w 2");
        Assert.True(wake.emission.rateOverTime.constantMax > 0f);
        var lantern = Find<BoatLanternLight>();
        GameManager.Instance.SetDifficulty(GameDifficulty.Easy);
        Play("wait 0");
        Assert.Equal(lantern.easyRange, lantern.pointLight.range);

        // Rain falls from an emitter of each camera, which goes with its camera.
        var rain = Find<StormRain>();
        var deck = new GameObject("DeckCamera").AddComponent<Camera>();
        Play("wait 0");
        Assert.True(rain.transform.Find("RainEmitter_DeckCamera").GetComponent<ParticleSystem>().isPlaying);
        Object.Destroy(deck.gameObject);
        Play("wait 0.1");
        Assert.Null(rain.transform.Find("RainEmitter_DeckCamera"));

        // Lightning lights the scene for a moment and leaves it on its night sky.
        var lightning = Find<StormLightning>();
        Light moon = lightning.directionalLight;
        float dark = moon.intensity;
        // Switched off, it strikes no more; once its object is back on, it strikes again.
        lightning.enabled = false;
        for (int frame = 0; frame < 16 * 60; frame++)
        {
            EngineHost.Frame();
            Assert.Equal(0f, lightning.FlashStrength);
        }
        lightning.enabled = true;
        lightning.gameObject.SetActive(false);
        lightning.gameObject.SetActive(true);
        for (int frame = 0; frame < 16 * 60 && lightning.FlashStrength < 1f; frame++)
        {
            EngineHost.Frame();
        }
        Assert.Equal(lightning.peakLightIntensity, moon.intensity);
        Play("wait 2");
        Assert.Equal(dark, moon.intensity);
        Assert.Equal(Find<SeaLighting>().darkNight.skyColor, Camera.main.backgroundColor);

        // Weather and lighting go over to a preset in their transition time, or blend between two at once.
        var weather = Find<OceanWeather>();
        Material sea = ocean.oceanMaterial;
        weather.transitionSeconds = 0.5f;
        weather.SetCalm();
        Play("wait 0.25");
        Assert.InRange(sea.GetFloat("_WaveHeight"), weather.calm.waveHeight + 0.5f, weather.superStorm.waveHeight - 0.5f);
        Play("wait 0.3");
        Assert.Equal(weather.calm.waveHeight, sea.GetFloat("_WaveHeight"), 4);
        weather.SetStormBlend(0.25f);
        Assert.Equal((weather.calm.waveHeight + weather.rough.waveHeight) / 2f, sea.GetFloat("_WaveHeight"), 4);
        var lighting = Find<SeaLighting>();
        lighting.transitionSeconds = 0.5f;
        lighting.SetDay();
        Play("wait 0.55");
        Assert.Equal(lighting.day.sunIntensity, moon.intensity, 4);
        Assert.Equal(lighting.day.skyColor.b, Camera.main.backgroundColor.b, 4);
        lighting.SetDayToNightBlend(0.5f);
        Assert.Equal((lighting.day.sunIntensity + lighting.night.sunIntensity) / 2f, moon.intensity, 4);

        // The prologue's shortcut zone tells whether the boat's hull, with its margin, touches it.
        Boot("SeaFishing");
        var zone = Find<SeaPhase2TeleportTrigger>();
        Assert.True(zone.ContainsBoat(new Vector3(-23.5f, 0f, 200f), 2f));
        Assert.False(zone.ContainsBoat(new Vector3(-22f, 0f, 200f), 2f));
        Assert.False(zone.ContainsBoat(Find<BoatMovement>().transform.position));
    }

    [Fact]
    public void SeaMapFollowsItsSeedAndKeepsAChannelOpenFromStartToGoal()
    {
        Boot("StormSplitLevel");
        var map = Find<SeaMapGenerator>();
        MeshCollider Rocks(int seed)
        {
            map.seed = seed;
            map.Generate();
            Play("wait 0");
            return map.transform.Find("Generated Sea Map/CourseRocks").GetComponent<MeshCollider>();
        }

        // The same seed lays the same rocks; another seed, others.
        Vector3[] first = Rocks(2024).sharedMesh.vertices;
        Assert.Equal(first, Rocks(2024).sharedMesh.vertices);
        Assert.NotEqual(first, Rocks(2025).sharedMesh.vertices);

        // Cell by cell, a boat finds a way with no rock above the water from the start to the goal.
        MeshCollider rocks = Rocks(777);
        int steps = map.stepsAlongCourse, lanes = map.lanesAcross;
        Vector3 Cell(int step, int lane) => map.StartPosition + new Vector3((lane - lanes / 2) * map.cellSize, 0f, step * map.cellSize);
        // A rock in a cell covers its centre, whatever its jitter.
        bool Open(int step, int lane)
        {
            var hits = new RaycastHit[16];
            int n = Physics.RaycastNonAlloc(Cell(step, lane) + Vector3.up * 40f, Vector3.down, hits, 39.7f);
            return !hits.Take(n).Any(h => h.collider == rocks);
        }

        int goalLane = lanes / 2 + Mathf.RoundToInt((map.GoalPosition.x - map.StartPosition.x) / map.cellSize);
        Assert.Equal(map.GoalPosition, Cell(steps - 1, goalLane));
        var tried = new HashSet<(int, int)> { (0, lanes / 2) };
        var open = new Stack<(int, int)>(tried);
        bool reached = false;
        while (open.Count > 0 && !reached)
        {
            (int step, int lane) = open.Pop();
            reached = step == steps - 1 && lane == goalLane;
            // Ahead is pushed last, so the search runs down the channel first.
            foreach ((int s, int l) in new[] { (step - 1, lane), (step, lane - 1), (step, lane + 1), (step + 1, lane) })
            {
                if (s >= 0 && s < steps && l >= 0 && l < lanes && tried.Add((s, l)) && Open(s, l))
                {
                    open.Push((s, l));
                }
            }
        }
        Assert.True(reached);
    }

    [Fact]
    public void LighthouseLightReachesOnlyInsideItsConeAndRange()
    {
        Boot("StormSplitLevel");
        Light spot = Find<OceanLighthouseLight>().GetComponent<Light>();
        Transform lamp = spot.transform;
        Vector3 At(float degreesOff, float distance) => lamp.position + Quaternion.AngleAxis(degreesOff, lamp.up) * lamp.forward * distance;
        float Strength(Vector3 p) => OceanLighthouseLight.GetIlluminationStrength(p);

        // Strongest near the lamp, fading to 0.35 at its range, nothing past it or behind it.
        Assert.Equal(1f - 0.65f * 100f / spot.range, Strength(At(0f, 100f)), 4);
        Assert.Equal(0.35f, Strength(At(0f, spot.range - 0.01f)), 3);
        Assert.Equal(0f, Strength(At(0f, spot.range + 1f)));
        Assert.Equal(0f, Strength(At(180f, 100f)));

        // The cone is half the spot angle wide, plus a margin of 2.5° unless asked otherwise.
        Assert.True(OceanLighthouseLight.IsPointIlluminated(At(17f, 100f)));
        Assert.False(OceanLighthouseLight.IsPointIlluminated(At(18f, 100f)));
        Assert.False(OceanLighthouseLight.IsPointIlluminated(At(16f, 100f), 0f));

        // A narrow beam burns brighter; a wide one spreads thin, too thin to count far out.
        spot.spotAngle = 10f;
        Assert.Equal(2.2f * (1f - 0.65f * 100f / spot.range), Strength(At(0f, 100f)), 4);
        spot.spotAngle = 120f;
        Assert.True(Strength(At(0f, 400f)) > 0f);
        Assert.False(OceanLighthouseLight.IsPointIlluminated(At(0f, 400f)));

        // Switched off, the lamp lights nothing.
        spot.enabled = false;
        Assert.Equal(0f, Strength(At(0f, 100f)));
    }
}
