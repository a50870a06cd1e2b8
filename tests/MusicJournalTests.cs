using UnityEngine;
using Xunit;

public class MusicJournalTests : GameTest
{
    [Fact]
    public void EscapeOpensTheJournalInEverySceneAndPausesTheGameUntilItCloses()
    {
        // In play the cursor is locked and time runs; the storm's start menu holds both already.
        var scenes = new[]
        {
            ("SeaFishing", CursorLockMode.Locked, 1f),
            ("KeeperLevel", CursorLockMode.Locked, 1f),
            ("StormSplitLevel", CursorLockMode.None, 0f)
        };
        foreach ((string scene, CursorLockMode cursor, float timeScale) in scenes)
        {
            Boot(scene);
            Play("wait 0.5");
            Assert.Equal(cursor, Cursor.lockState);
            Assert.Equal(timeScale, Time.timeScale);

            Play("press escape");
            Assert.True(JournalMenuUI.IsOpen, scene);
            Assert.True(Shows("ПАУЗА · ЖУРНАЛ СМОТРИТЕЛЯ"), scene);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);
            // Nothing moves under the journal.
            Vector3 view = Camera.main.transform.position;
            Play("hold w 1");
            Assert.Equal(view, Camera.main.transform.position);

            // Closing gives back the time and the cursor as they were.
            Play("press escape");
            Assert.False(JournalMenuUI.IsOpen, scene);
            Assert.False(Shows("ПАУЗА · ЖУРНАЛ СМОТРИТЕЛЯ"), scene);
            Assert.Equal(timeScale, Time.timeScale);
            Assert.Equal(cursor, Cursor.lockState);
            Assert.Equal(cursor == CursorLockMode.None, Cursor.visible);
        }
    }

    [Fact]
    public void EachScenePlaysItsTrackAtTheMusicVolumeAndTurnsDarkAtTheStormDoorAndTheProloguesStorm()
    {
        Boot("KeeperLevel");
        GameMusicPlayer player = GameMusicPlayer.Instance;
        AudioSource music = player.GetComponent<AudioSource>();
        Assert.True(music.isPlaying);
        Assert.Equal("KeeperHouseTheme", music.clip.name);
        // The listener plays every source at the sfx volume; the music's own volume, music / sfx,
        // brings it back to the music volume.
        GameManager.Instance.SetMusicVolume(0.3f);
        GameManager.Instance.SetSfxVolume(0.6f);
        Assert.Equal(0.6f, AudioListener.volume);
        Assert.Equal(0.5f, music.volume, 4);

        // The storm door fades over to the dark open-sea track in 2 s, the volume shared between them.
        Find<StormDoorInteractable>().LoadStormScene(Find<KeeperInteraction>());
        Play("wait 1");
        AudioSource[] both = player.gameObject.GetComponents<AudioSource>();
        Assert.Equal(2, both.Length);
        Assert.Equal(0.5f, both[0].volume + both[1].volume, 3);
        Play("wait 1.1");
        music = Assert.Single(player.gameObject.GetComponents<AudioSource>());
        Assert.Equal("OpenSeaDark", music.clip.name);
        Assert.True(music.isPlaying);
        Assert.Equal(0.5f, music.volume, 4);
        // The storm scene plays its own track, alone.
        Play("wait 13");
        Assert.Equal("StormSplitLevel", ActiveScene);
        music = GameMusicPlayer.Instance.GetComponent<AudioSource>();
        Assert.Equal("StormTheme", music.clip.name);
        Assert.Equal(0.5f, music.volume, 4);
        Assert.Same(music, Assert.Single(Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None), s => s.isPlaying && s.loop));

        // The prologue's storm stage fades over in 4 s when the boat sails into it.
        Boot("SeaFishing");
        music = GameMusicPlayer.Instance.GetComponent<AudioSource>();
        Assert.Equal("OpenSeaTheme", music.clip.name);
        Play("wait 1", "press space", "wait 1.5", "press space", "wait 1.5", "press space", "wait 1.5", "press space", "wait 3", "press enter");
        Transform boat = Find<BoatMovement>().transform;
        boat.position = new Vector3(0f, boat.position.y, 400f);
        Play("wait 2");
        Assert.Equal(2, GameMusicPlayer.Instance.gameObject.GetComponents<AudioSource>().Length);
        Play("wait 2.1");
        Assert.Equal("OpenSeaDark", Assert.Single(GameMusicPlayer.Instance.gameObject.GetComponents<AudioSource>()).clip.name);
    }
}
