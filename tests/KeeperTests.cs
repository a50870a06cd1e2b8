using System.Linq;
using UnityEngine;
using Xunit;

public class KeeperTests : GameTest
{
    // From the middle of the room to the furnace (z = 1), looking down at it.
    static readonly string[] ToFurnace = { "wait 0.5", "hold w 1.23", "wait 0.5", "mouse 0 -200" };

    // From the furnace: turn left to the woodpile, take a log (F), turn back and put it in (E).
    static readonly string[] LoadLog = { "mouse -900 -125", "press f", "wait 0.5", "mouse 900 125", "wait 1", "press e", "wait 0.3" };

    static Interactable Log(int n)
    {
        return GameObject.Find("Firewood_" + n).GetComponent<Interactable>();
    }

    // Three logs in and the fire lit through the furnace's own calls, where the chore itself is not
    // under test (the chores test does it by hand).
    static void LightFurnace()
    {
        KeeperInteraction keeper = Find<KeeperInteraction>();
        HearthFurnace furnace = Find<HearthFurnace>();
        for (int n = 1; n <= 3; n++)
        {
            keeper.TryPickup(Log(n));
            furnace.TryAddHeldFirewood(keeper);
        }
        furnace.ProcessHoldIgnite(keeper, furnace.igniteHoldSeconds);
    }

    // A won run saves the unlock; the game started again opens on the young keeper's evening.
    void WinRunAndRestart()
    {
        Boot("KeeperLevel");
        GameManager.Instance.CompleteRun();
        Boot("KeeperLevel");
    }

    [Fact]
    public void OldKeepersChoresLeadThroughTheStormDoorToTheStorm()
    {
        Boot("KeeperLevel");
        Assert.True(Shows("УТРО СМОТРИТЕЛЯ"));
        Assert.True(Shows("Положите дрова в печь (0/3)"));

        Play(ToFurnace);
        Play("mouse -900 -125");
        Assert.Contains("Полено  [F] — взять", Screen());
        Play("press f", "wait 0.5", "mouse 900 125", "wait 1");
        Assert.Contains("Печь — положить полено [E] (0/3)", Screen());
        Play("press e", "wait 0.3");
        Assert.True(Shows("Положите дрова в печь (1/3)"));
        Play(LoadLog);
        Assert.True(Shows("Положите дрова в печь (2/3)"));
        Play(LoadLog);
        Assert.True(Shows("Разведите огонь в печи (удерживайте [E])"));

        Play("hold e 1.6");
        Assert.True(Shows("Дождитесь, пока закипит чайник"));
        Play("wait 15");
        Assert.True(Shows("Попейте горячего чая"));
        // Up to the kettle on the furnace.
        Play("mouse 73 200");
        Assert.Contains("Чайник вскипел — выпить чаю  [E]", Screen());
        Play("press e");
        Assert.True(Shows("Соберите керосин (0/2)"));
        // The two oil cans on the table to the right.
        Play("wait 0.5", "mouse 827 -156", "press e");
        Assert.True(Shows("Соберите керосин (1/2)"));
        Play("wait 0.2", "press e");
        Assert.True(Shows("Идите на маяк"));

        // Across to the storm door in the right wall; holding E there plays the interlude, then the storm.
        Play("wait 0.5", "mouse 900 0", "hold w 1.23", "mouse -900 0", "hold w 0.65", "wait 0.3");
        Assert.Contains("Выйти в шторм (удерживать [E])", Screen());
        Play("hold e 1.5", "wait 2");
        Assert.True(Shows("В эту ночь на остров опустился шторм"));
        Play("wait 13");
        Assert.Equal("StormSplitLevel", ActiveScene);
    }

    [Fact]
    public void HouseBedDoorsLampAndTheFireBurningOutToCharredLogs()
    {
        Boot("KeeperLevel");
        Transform keeper = Find<KeeperController>().transform;

        // The bed on the left: E lies down and the note steps aside, E gets up.
        Play("wait 0.5", "mouse -900 -240", "wait 0.2");
        Assert.Contains("Прилечь на кровать  [E]", Screen());
        Play("press e", "wait 1");
        Assert.True(Find<BedRestInteractable>().IsResting);
        Assert.False(Shows("УТРО СМОТРИТЕЛЯ"));
        Play("press e", "wait 0.5");
        Assert.False(Find<BedRestInteractable>().IsResting);
        Assert.True(Shows("УТРО СМОТРИТЕЛЯ"));

        // The porch door behind: E fades and puts the keeper outside, the door there brings him back.
        Play("mouse -900 240", "wait 0.3");
        Assert.Contains("Дверь  [E]", Screen());
        Play("press e", "wait 1.2");
        Assert.True(Vector3.Distance(new Vector3(0f, 0f, -6f), keeper.position) < 0.05f);
        Play("mouse 1800 0", "wait 0.2", "press e", "wait 1.2");
        Assert.True(Vector3.Distance(new Vector3(0f, 0f, -3f), keeper.position) < 0.05f);

        // The oil lamp on the table: E puts it out, E lights it again.
        OilLampToggle lamp = Find<OilLampToggle>();
        Play("hold w 1.2", "mouse 900 -156", "wait 0.3");
        Assert.Contains("Керосиновая лампа  [E]", Screen());
        Play("press e");
        Assert.False(lamp.lampLight.enabled);
        Assert.False(lamp.flameObjects[0].activeSelf);
        Play("press e");
        Assert.True(lamp.lampLight.enabled);
        Assert.True(lamp.flameObjects[0].activeSelf);

        // The fire, made short, burns and goes out, leaving the logs charred.
        HearthFurnace furnace = Find<HearthFurnace>();
        furnace.burnDuration = 3f;
        LightFurnace();
        Play("wait 1");
        Assert.True(furnace.fireVisual.activeSelf);
        Assert.True(furnace.fireLight.enabled);
        Play("wait 2.5");
        Assert.False(furnace.IsBurning);
        Assert.False(furnace.fireVisual.activeSelf);
        Assert.False(furnace.fireLight.enabled);
        Assert.False(furnace.loopFireAudio.isPlaying);
        Assert.All(furnace.placedLogSlots, slot => Assert.Same(furnace.charredWoodMaterial, slot.GetComponent<Renderer>().sharedMaterial));
    }

    [Fact]
    public void MirrorSpeaksTheKeepersLinesNeverTwiceRunningAndDucksTheMusic()
    {
        Boot("KeeperLevel");
        MirrorEasterEgg mirror = Find<MirrorEasterEgg>();
        AudioSource music = GameMusicPlayer.Instance.GetComponent<AudioSource>();
        float volume = music.volume;

        Play("mouse -900 0", "hold w 0.65", "wait 0.3");
        Assert.Contains("Зеркало  [E]", Screen());
        Play("press e", "wait 1");
        Assert.True(mirror.mirrorCamera.enabled);
        Assert.Equal(volume * mirror.mirrorMusicDuckVolume, music.volume, 3);

        string last = null;
        for (int i = 0; i < 10; i++)
        {
            Play("click Сказать что-то");
            string line = Assert.Single(Screen().Intersect(mirror.oldKeeperLines));
            Assert.NotEqual(last, line);
            last = line;
        }

        Play("click Назад", "wait 1");
        Assert.False(Shows("Сказать что-то"));
        Assert.False(mirror.mirrorCamera.enabled);
        Assert.Contains("Зеркало  [E]", Screen());
        Assert.Equal(volume, music.volume, 3);
    }

    [Fact]
    public void YoungKeepersEveningEndsInTheChairAndStartsANewStory()
    {
        WinRunAndRestart();
        KeeperTasksManager evening = KeeperTasksManager.Instance;
        ChairRestInteractable chair = Find<ChairRestInteractable>();
        Assert.True(Shows("ТИХИЙ ВЕЧЕР"));
        Assert.True(Shows("Положите дрова в печь (0/3)"));
        Assert.True(chair.gameObject.activeInHierarchy);
        Assert.False(chair.oldChairToDisable.activeSelf);
        Assert.True(evening.sleepingKeeperObject.activeSelf);
        Assert.Null(Find<KettleInteractable>());

        Play(ToFurnace);
        Play(LoadLog);
        Play(LoadLog);
        Play(LoadLog);
        Play("hold e 1.6");
        Assert.True(Shows("Сядьте на стул у огня"));

        // The new chair by the fire: E glides the view to the seat, then the thank-you screen.
        Play("mouse 473 -130", "wait 0.3");
        Assert.Contains("Сесть у очага  [E]", Screen());
        Play("press e", "wait 2.3");
        Vector3 seat = GameObject.Find("PointPechkaSit").transform.position;
        Assert.True(Vector3.Distance(seat, Find<KeeperController>().playerCamera.transform.position) < 0.01f);
        Play("wait 2");
        Assert.True(Shows("Спасибо за игру!"));

        // A new story: the unlock is given back and the house opens on the old keeper's morning.
        Play("wait 8");
        Assert.False(GameManager.Instance.IsYoungKeeperUnlocked);
        Assert.Equal(0, PlayerPrefs.GetInt(GameManager.PrefYoungKeeperKey, 1));
        Assert.NotSame(evening, KeeperTasksManager.Instance);
        Assert.Equal("KeeperLevel", ActiveScene);
        Assert.True(Shows("УТРО СМОТРИТЕЛЯ"));
    }

    [Fact]
    public void NoteAndStormDoorNameTheNextChoreAndTheDoorOpensOnlyWhileAllIsDone()
    {
        Boot("KeeperLevel");
        KeeperTasksManager tasks = KeeperTasksManager.Instance;
        KeeperInteraction keeper = Find<KeeperInteraction>();
        HearthFurnace furnace = Find<HearthFurnace>();
        tasks.kettleBoilSeconds = 0.5f;
        furnace.burnDuration = 3f;

        // The keeper stands at the storm door, so its prompt is on screen beside the note.
        keeper.TeleportPlayer(new Vector3(2f, 0f, -2f), Quaternion.Euler(0f, 90f, 0f));
        void Stage(string note, string door)
        {
            Play("wait 0.1");
            Assert.True(Shows("• " + note));
            Assert.Contains(door, Screen());
        }

        Stage("Положите дрова в печь (0/3)", "Сначала положите дрова в печь (0/3)");
        // A locked door ignores the hold.
        Play("hold e 1.5", "wait 1");
        Assert.Null(GameObject.Find("StormDoorTransitionCanvas"));

        keeper.TryPickup(Log(1));
        furnace.TryAddHeldFirewood(keeper);
        Stage("Положите дрова в печь (1/3)", "Сначала положите дрова в печь (1/3)");
        for (int n = 2; n <= 3; n++)
        {
            keeper.TryPickup(Log(n));
            furnace.TryAddHeldFirewood(keeper);
        }
        Stage("Разведите огонь в печи (удерживайте [E])", "Сначала разведите огонь в печи");
        furnace.ProcessHoldIgnite(keeper, furnace.igniteHoldSeconds);
        Stage("Дождитесь, пока закипит чайник", "Дождитесь, пока закипит чайник");
        Play("wait 0.5");
        Stage("Попейте горячего чая (подойдите к чайнику)", "Сначала попейте горячего чая");
        keeper.ActivateItem(Find<KettleInteractable>().GetComponent<Interactable>());
        Stage("Соберите керосин (0/2)", "Сначала соберите керосин (0/2)");
        keeper.ActivateItem(GameObject.Find("OilCan_1").GetComponent<Interactable>());
        Stage("Соберите керосин (1/2)", "Сначала соберите керосин (1/2)");
        keeper.ActivateItem(GameObject.Find("OilCan_2").GetComponent<Interactable>());
        Stage("Идите на маяк (выйдите через дверь)", "Выйти в шторм (удерживать [E])");

        // The fire burning out locks the door again; relit, the kettle has no new wait.
        Play("wait 2.5");
        Stage("Разведите огонь в печи (удерживайте [E])", "Сначала разведите огонь в печи");
        furnace.ProcessHoldIgnite(keeper, furnace.igniteHoldSeconds);
        Stage("Идите на маяк (выйдите через дверь)", "Выйти в шторм (удерживать [E])");
        Play("hold e 1.5");
        Assert.NotNull(GameObject.Find("StormDoorTransitionCanvas"));
    }

    [Fact]
    public void FurnaceLightsOnlyWithThreeLogsEmptyHandsAndOneUnbrokenHold()
    {
        Boot("KeeperLevel");
        KeeperInteraction keeper = Find<KeeperInteraction>();
        HearthFurnace furnace = Find<HearthFurnace>();
        Interactable extra = Log(1);
        Play(ToFurnace);
        Play(LoadLog);
        Play(LoadLog);
        Play("hold e 2");
        Assert.False(furnace.IsBurning);
        Assert.Contains("Печь — нужны дрова (2/3)", Screen());

        Play(LoadLog);
        // A fourth log (one of the loaded, back in hand) is refused and stays held; with it the hold does nothing.
        extra.gameObject.SetActive(true);
        keeper.TryPickup(extra);
        Play("press e", "hold e 2");
        Assert.Equal(3, furnace.LoadedLogs);
        Assert.Same(extra, keeper.HeldItem);
        Assert.False(furnace.IsBurning);

        // Empty-handed, two short holds do not add up; one long enough lights it.
        Play("press f", "wait 0.5");
        Assert.Contains("Печь — зажмите [E], чтобы разжечь", Screen());
        Play("hold e 1", "wait 0.2", "hold e 1");
        Assert.False(furnace.IsBurning);
        Play("hold e 1.5");
        Assert.True(furnace.IsBurning);
        Assert.Contains("Печь (горит)", Screen());
    }

    [Fact]
    public void CarriedLogIsDroppedOrThrownAndAThrownLogStaysInTheRoom()
    {
        Boot("KeeperLevel");
        KeeperInteraction keeper = Find<KeeperInteraction>();
        Play(ToFurnace);
        Play("mouse -900 -125");

        Play("press f");
        Interactable log = keeper.HeldItem;
        Assert.NotNull(log);
        Assert.False(log.Body.useGravity);
        Play("wait 0.5", "press f", "wait 1");
        Assert.Null(keeper.HeldItem);
        Assert.True(log.Body.useGravity);

        // The right button takes a log again; looking level, the left button throws it along the view,
        // at the left wall, which stops it; it falls to the floor inside the room.
        Play("press rightButton", "mouse 0 325", "wait 0.5");
        Interactable thrown = keeper.HeldItem;
        Assert.NotNull(thrown);
        Vector3 start = thrown.transform.position;
        Vector3 forward = keeper.viewCamera.transform.forward;
        Play("press leftButton", "wait 0.1");
        Assert.Null(keeper.HeldItem);
        Assert.True(Vector3.Dot(thrown.transform.position - start, forward) > 0.3f);
        Play("wait 3");
        Vector3 end = thrown.transform.position;
        Assert.InRange(end.x, -4f, -3.5f);
        Assert.InRange(end.y, 0f, 0.4f);
        Assert.Equal(0f, thrown.Body.linearVelocity.magnitude, 2);
    }

    [Fact]
    public void KettleGivesTeaOnlyWhileBoiledAndTheTeaStaysDrunk()
    {
        Boot("KeeperLevel");
        KeeperTasksManager tasks = KeeperTasksManager.Instance;
        KettleInteractable kettle = Find<KettleInteractable>();
        tasks.kettleBoilSeconds = 1f;
        Find<HearthFurnace>().burnDuration = 2.5f;
        Play(ToFurnace);
        Play("mouse 73 200");

        Play("press e");
        Assert.Contains("Чайник (холодный)  [E]", Screen());
        LightFurnace();
        Play("wait 0.3", "press e");
        Assert.False(kettle.IsTeaDrunk);
        Assert.Contains("Чайник (греется...)  [E]", Screen());
        Play("wait 1");
        Assert.Contains("Чайник вскипел — выпить чаю  [E]", Screen());
        // The fire goes out before the tea is drunk: the kettle is cold again and E does nothing.
        Play("wait 1.5", "press e");
        Assert.False(kettle.IsTeaDrunk);
        Assert.Contains("Чайник (холодный)  [E]", Screen());

        Find<HearthFurnace>().ProcessHoldIgnite(null, 2f);
        Play("wait 0.2", "press e");
        Assert.True(kettle.IsTeaDrunk);
        Play("wait 3");
        Assert.True(tasks.IsTeaDone);
        Assert.Contains("Чайник (чай выпит)  [E]", Screen());
    }

    [Fact]
    public void BedKeepsTheKeeperStillAndOnlyEOutsideTheJournalGetsHimUp()
    {
        Boot("KeeperLevel");
        Transform keeper = Find<KeeperController>().transform;
        BedRestInteractable bed = Find<BedRestInteractable>();
        Play("wait 0.5", "mouse -900 -240", "wait 0.2", "press e");
        Vector3 lying = keeper.position;

        Play("hold s 1");
        Assert.Equal(lying, keeper.position);
        Play("press escape", "press e");
        Assert.True(bed.IsResting);
        Play("press escape", "press e", "wait 0.5");
        Assert.False(bed.IsResting);
        Play("hold s 1");
        Assert.True(Vector3.Distance(lying, keeper.position) > 1f);
    }

    [Fact]
    public void EveningDoorStaysShutChairWaitsForTheFireAndMirrorSpeaksAsTheYoungKeeper()
    {
        WinRunAndRestart();
        KeeperInteraction keeper = Find<KeeperInteraction>();

        keeper.TeleportPlayer(new Vector3(2f, 0f, -2f), Quaternion.Euler(0f, 90f, 0f));
        Play("wait 0.1");
        Assert.Contains("Сейчас не время выходить в бурю — отдохните у очага", Screen());
        Play("hold e 1.5");
        Assert.Null(GameObject.Find("StormDoorTransitionCanvas"));

        keeper.TeleportPlayer(new Vector3(0f, 0f, 1f), Quaternion.identity);
        Play("mouse 473 -330", "wait 0.1");
        Assert.True(Shows("Стул у очага (сначала разведите огонь)"));
        Play("press e", "wait 0.5");
        Assert.False(Find<KeeperController>().IsInputLocked);

        MirrorEasterEgg mirror = Find<MirrorEasterEgg>();
        keeper.TeleportPlayer(new Vector3(-1.5f, 0f, -2f), Quaternion.Euler(0f, 270f, 0f));
        Play("mouse 0 330", "wait 0.1", "press e", "wait 1", "click Сказать что-то");
        Assert.Single(Screen().Intersect(mirror.youngKeeperLines));
    }
}
