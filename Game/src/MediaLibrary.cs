/*
 * Acts as a scene-wide audio and prefab hub. A singleton set in Awake loads clips from Resources
 * under "Audio/" and effect prefabs under "Effects/". Each sound it plays gets its own new
 * GameObject with an AudioSource, which is usually destroyed on a timer. Only one music object is
 * kept at a time: switching fades the old one out over 0.25 s, then a delayed Invoke starts the
 * new one. Volumes are read from PlayerPrefs in Start and written back whenever they change.
 */
using UnityEngine;

public class MediaLibrary : MonoBehaviour
{
	/// <summary>
	/// Instance stays null until this component's Awake has run, so code running earlier sees null.
	/// </summary>
	public static MediaLibrary Instance
	{
		get	
		{
			return instance;
		}
	}
	
	private static MediaLibrary instance;
	
	/// <summary>
	/// Holds the single current music object; PlayMusic replaces it and MusicVolume adjusts its
	/// AudioSource.
	/// </summary>
	private GameObject music;
	
	public float musicVolume;
	public float soundVolume;
	
	public GameObject panelAlert;
	public GameObject panelAlertGetMoreGold;
	public GameObject panelAlertWithItem;
	public GameObject panelQuestion;
	public GameObject panelChatBaloon;
	public GameObject panelChatBaloonNPCRight;
	public GameObject panelChatBaloonNPCLeft;
	
	public GameObject sceneGoodie;
	public GameObject sceneGoodieShine;

	public GameObject questUpdateAlert;
	
	void Awake()
	{
		instance = this;
	}
	
	void Start() 
	{
        // The default of 1.0 applies when MusicVolume or SoundVolume has never saved a value.
        this.musicVolume = PlayerPrefs.GetFloat("musicVolume", 1.0f);
        this.soundVolume = PlayerPrefs.GetFloat("soundVolume", 1.0f);
        
        //precache
        Resources.LoadAll("Effects/");
	}
	
	public AudioClip GetAudio(string name) 
	{
		// Returns null when no clip exists at that path; PlayAudioOnLoop, PlayAudioPitch and
		// PlayAudio check for that.
		AudioClip audio = (AudioClip) Resources.Load("Audio/" + name, typeof(AudioClip));
		return audio;
	}
	
	public void MusicVolume(float value)
	{
		this.musicVolume = value;
        if (this.music)
        {
        	this.music.GetComponent<AudioSource>().volume = this.musicVolume;
		}
        PlayerPrefs.SetFloat("musicVolume", this.musicVolume);
	}
	
	/// <summary>
	/// Only sounds started after this call use the new volume; sources already playing keep the
	/// volume they were given.
	/// </summary>
	public void SoundVolume(float value)
	{
		this.soundVolume = value;
		PlayerPrefs.SetFloat("soundVolume", this.soundVolume);
	}
	
	/// <summary>
	/// The caller owns the returned looping source and its GameObject; nothing here stops or
	/// destroys it.
	/// </summary>
	public AudioSource PlayAudioOnLoop(string name)
	{
		if (name.Length == 0) 
		{
			return null;
		}

		AudioClip audio = GetAudio(name);

		if (audio == null) 
		{
			Debug.LogError("There is no audio called " + name);
			return null;
		}

		GameObject audioContainer = new GameObject(audio.name);
		
		AudioSource audioSource = audioContainer.AddComponent<AudioSource>();
		audioSource.clip = audio;
		audioSource.volume = this.soundVolume;
		audioSource.loop = true;
		audioSource.Play();
		
		return audioSource;
	}
	
	public void PlayAudioPitch(string name, float pitch)
	{
		AudioClip audio = GetAudio(name);
		
		if (audio == null) 
		{
			Debug.LogError("There is no audio called " + name);
			return;
		}
		
		GameObject audioContainer = new GameObject(audio.name);
		AudioSource audioSource = audioContainer.AddComponent<AudioSource>();		
		audioSource.clip = audio;
		audioSource.volume = this.soundVolume;
		audioSource.loop = false;
		audioSource.pitch = pitch;
		audioSource.Play();
		
		// The container is removed once the clip has played at this pitch.
		Object.Destroy(audioContainer, audio.length / pitch);
	}
	
	public void PlayAudio(string name) 
	{
		AudioClip audio = GetAudio(name);
		if (audio != null) 
		{
			// Passing the clip length as the duration makes the other overload play the clip once,
			// because it loops only when the duration exceeds the length.
			this.PlayAudio(name, audio.length);	
		} 
		else 
		{
			Debug.LogError("There is no audio called " + name);
		}
	}
	
	public void PlayAudio(string name, float duration)
	{
		if (name.Length == 0) 
		{
			return;
		}
		
		AudioClip audio = GetAudio(name);
		
		if (audio == null) 
		{
			Debug.LogError("There is no audio called " + name);
			return;
		}
		
		GameObject audioContainer = new GameObject(audio.name);
		
		AudioSource audioSource = audioContainer.AddComponent<AudioSource>();
		audioSource.clip = audio;
		audioSource.volume = this.soundVolume;
		// For example, a 2 s clip with duration 5 loops and is destroyed after 5 s, mid-play; with
		// duration 1 it plays once and is cut off after 1 s.
		audioSource.loop = duration>audio.length;
		audioSource.Play();
		
		Object.Destroy(audioContainer, duration);
	}
	
	public void PlayMusicFromPlace()
	{
		this.PlayMusicFromPlace(false);
	}
	
	public void PlayMusicFromPlace(bool priority)
	{
		// Without priority, battle music is left playing, so a place change does not interrupt it.
		if (!priority && this.music != null)
		{
			AudioClip clip = this.music.GetComponent<AudioSource>().clip;
			if (clip.name == "music_battle")
				return;
		}
		switch(GameLibrary.Instance.GetCurrentPlace().placeMusic)
		{
			case PlaceMusic.ClosedPlaces:
				PlayMusic("music_closed-places");
				break;				
			case PlaceMusic.OpenPlaces:
				PlayMusic("music_open-places");
				break;				
			case PlaceMusic.Village:
				PlayMusic("music_village");
				break;	
		}	
	}
		
	public void PlayMusic(string name)
	{
		PlayMusic(name, true);
	}
		
	public void PlayMusic(string name, bool loop)
	{ 
		if (this.music != null)
		{
			AudioClip clip = this.music.GetComponent<AudioSource>().clip;
			// Requesting the song already loaded does nothing, so repeated calls don't restart it.
			if (clip.name == name)
				return;
		}
		
      	if (this.music) 
      	{
    		// The old track fades to silence over 0.25 s and is destroyed at the same moment.
    		iTween.AudioTo(this.music, iTween.Hash("volume", 0, "time", 0.25f));
      		GameObject.Destroy(this.music, 0.25f);
		}

		AudioClip song = this.GetAudio(name);
		
		GameObject gameObj = new GameObject(song.name);
		AudioSource audioSource = gameObj.AddComponent<AudioSource>();
		audioSource.clip = song;
		audioSource.loop = loop;
		// The new track starts silent and not playing; StartMusic, invoked after the fade-out,
		// plays it and fades it up to musicVolume.
		audioSource.volume = 0;
		audioSource.playOnAwake = false;
		this.music = gameObj;
		
		Invoke("StartMusic", 0.25f);
	}
	
	private void StartMusic()
	{
		// Reads this.music when the call runs, so if PlayMusic ran again within 0.25 s, the latest
		// track is the one started.
		this.music.GetComponent<AudioSource>().Play();
	    iTween.AudioTo(this.music, iTween.Hash("volume", this.musicVolume, "time", 0.25f));
	}

	public GameObject GetEffectByName(string name) 
	{
		// Returns null after logging when the prefab is missing, so callers must check before
		// instantiating.
		GameObject effect = (GameObject) Resources.Load("Effects/" + name, typeof(GameObject));
		
		if (effect == null) 
		{
			Debug.LogError("Could not find Effect called " + name);
		}
		
		return effect;
	}
}
