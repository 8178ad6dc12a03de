/*
 * Checks how MediaLibrary plays music and effects, each found afterwards by Sound as the scene
 * object named after its clip. The tests cover volumes carried over in PlayerPrefs, place music
 * fading in and out, how long effects live, and the cutscene's timed laugh. Each test starts from
 * the level GameTestBase loaded, and time moves only through Run, which steps round(seconds /
 * 0.02) frames.
 */
using UnityEngine;
using Xunit;

// MediaLibrary's sounds and music, and the cutscene's laugh.
public class AudioTests : GameTestBase
{
	[Fact]
	public void VolumesComeFromTheLastSession()
	{
		PlayerPrefs.SetFloat("musicVolume", 0.5f);
		PlayerPrefs.SetFloat("soundVolume", 0.25f);
		// The level is loaded again after both values are stored, so they are read back as a new
		// session would read them.
		Load();

		Game.place = "Village";
		Run(1f);

		Assert.Equal(0.5f, Sound("music_village").volume, 3);
		MediaLibrary.Instance.PlayAudio("effect_attack");
		Assert.Equal(0.25f, Sound("effect_attack").volume);
	}

	[Fact]
	public void PlaceMusicStartsSilentAndFadesIn()
	{
		Game.place = "Forest";
		AudioSource music = Sound("music_open-places");
		Assert.Equal(0f, music.volume);
		Assert.False(music.isPlaying);
		Assert.True(music.loop);

		// Run(0.3f) is 15 frames: by then the track plays but is only partway up, and 15 more
		// frames bring it to full volume, so the fade ends between 0.3 and 0.6 seconds.
		Run(0.3f);
		Assert.True(music.isPlaying);
		Assert.InRange(music.volume, 0.01f, 0.99f);
		Run(0.3f);
		Assert.Equal(1f, music.volume);
	}

	[Fact]
	public void NewTrackFadesTheOldOneOutAndTheSameTrackIsNotRestarted()
	{
		Game.place = "Village";
		Run(1f);
		AudioSource village = Sound("music_village");
		Game.place = "Forest";
		AudioSource forest = Sound("music_open-places");
		Run(0.1f);
		Assert.InRange(village.volume, 0.01f, 0.99f);
		Run(0.2f);
		// By 0.3 s the old track is gone; == is used instead of Assert.Null because the variable
		// still refers to the removed object.
		Assert.True(village == null);

		// Asking again for the track already playing must keep the same source at full volume
		// instead of starting a new one from silence.
		MediaLibrary.Instance.PlayMusic("music_open-places");
		Run(0.5f);
		Assert.Same(forest, Sound("music_open-places"));
		Assert.Equal(1f, forest.volume);
	}

	[Fact]
	public void BattleMusicKeepsPlayingUnlessThePlaceHasPriority()
	{
		Game.place = "Village";
		MediaLibrary.Instance.PlayMusic("music_battle");
		MediaLibrary.Instance.PlayMusicFromPlace();
		Run(0.5f);
		Assert.NotNull(Sound("music_battle"));

		// Without the flag the place music does not replace battle music; with true it does.
		MediaLibrary.Instance.PlayMusicFromPlace(true);
		Run(0.5f);
		Assert.Null(Sound("music_battle"));
		Assert.NotNull(Sound("music_village"));
	}

	[Fact]
	public void EffectIsRemovedAfterItsClipsLength()
	{
		MediaLibrary.Instance.PlayAudio("effect_attack");
		AudioSource effect = Sound("effect_attack");
		Assert.True(effect.isPlaying);
		Assert.False(effect.loop);

		// The clip lasts between 0.06 and 0.12 s: the first 3 frames leave the effect, 3 more
		// remove it.
		Run(0.06f);
		Assert.NotNull(Sound("effect_attack"));
		Run(0.06f);
		Assert.Null(Sound("effect_attack"));
	}

	[Fact]
	public void EffectLongerThanItsClipLoopsForTheDuration()
	{
		// Asking for 0.5 s, longer than the clip, makes the source loop; it still plays at 0.4 s
		// and is gone by 0.52 s.
		MediaLibrary.Instance.PlayAudio("effect_attack", 0.5f);
		Assert.True(Sound("effect_attack").loop);
		Run(0.4f);
		Assert.True(Sound("effect_attack").isPlaying);
		Run(0.12f);
		Assert.Null(Sound("effect_attack"));
	}

	[Fact]
	public void MusicVolumeAppliesAtOnceAndSoundVolumeToLaterSounds()
	{
		Game.place = "Village";
		Run(1f);
		// This effect starts before SoundVolume changes, so it keeps volume 1 while the later one
		// gets 0.2; the music already playing takes 0.3 at once.
		MediaLibrary.Instance.PlayAudio("effect_attack", 1f);
		MediaLibrary.Instance.MusicVolume(0.3f);
		MediaLibrary.Instance.SoundVolume(0.2f);

		Assert.Equal(0.3f, Sound("music_village").volume);
		Assert.Equal(1f, Sound("effect_attack").volume);
		MediaLibrary.Instance.PlayAudio("effect_chicken");
		Assert.Equal(0.2f, Sound("effect_chicken").volume);
		Assert.Equal(0.3f, PlayerPrefs.GetFloat("musicVolume", 1f));
		Assert.Equal(0.2f, PlayerPrefs.GetFloat("soundVolume", 1f));
	}

	[Fact]
	public void MissingAudioIsReportedAndNothingPlays()
	{
		string log = Logged(delegate { MediaLibrary.Instance.PlayAudio("effect_nope"); });
		Assert.Contains("There is no audio called effect_nope", log);
		Assert.Null(Sound("effect_nope"));
	}

	[Fact]
	public void CutsceneLaughsFourSecondsIn()
	{
		GameObject screen = Panel("Panel-Cinematics");
		screen.SetActiveRecursively(true);
		screen.GetComponent<CinematicsScreen>().StartCoroutine(screen.GetComponent<CinematicsScreen>().StartCinematics(SceneQuest.cinematicsPrefab));

		// 3.9 s (195 frames) is still before the laugh, and 0.2 s more passes the four-second
		// mark.
		Run(3.9f);
		Assert.Null(Sound("effect-bosslaugh"));
		Run(0.2f);
		Assert.NotNull(Sound("effect-bosslaugh"));
	}
}
