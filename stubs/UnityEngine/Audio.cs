// Part of the stand-in for the Unity engine (UnityEngine.dll): AudioClip (a sound loaded from a WAV
// file; only its name and length) and AudioSource (play state only, no sound is made).
using System;
using System.IO;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		readonly float clipLength;

		internal AudioClip(string name, float length)
		{
			this.name = name;
			clipLength = length;
		}

		/// <summary>Seconds, from the WAV header (data size / bytes per second).</summary>
		public float length
		{
			get { return clipLength; }
		}

		internal static float ReadWavLength(string file)
		{
			byte[] data = File.ReadAllBytes(file);
			int byteRate = 0;
			long dataSize = 0;
			int pos = 12;
			while (pos + 8 <= data.Length)
			{
				string id = System.Text.Encoding.ASCII.GetString(data, pos, 4);
				long size = BitConverter.ToUInt32(data, pos + 4);
				if (id == "fmt " && pos + 16 <= data.Length)
					byteRate = BitConverter.ToInt32(data, pos + 16);
				else if (id == "data")
				{
					dataSize = Math.Min(size, data.Length - pos - 8);
					break;
				}
				pos += 8 + (int)size + (int)(size & 1);
			}
			return byteRate > 0 ? (float)((double)dataSize / byteRate) : 0f;
		}
	}

	public sealed class AudioSource : Behaviour
	{
		[SerializeField] AudioClip audioClip;
		[SerializeField] float audioVolume = 1f;
		[SerializeField] float audioPitch = 1f;
		[SerializeField] bool audioLoop;
		[SerializeField] bool audioPlayOnAwake = true;
		bool playing;
		double playStart;

		public AudioClip clip
		{
			get { return audioClip; }
			set { audioClip = value; }
		}

		/// <summary>0 to 1.</summary>
		public float volume
		{
			get { return audioVolume; }
			set { audioVolume = Mathf.Clamp(value, 0f, 1f); }
		}

		public float pitch
		{
			get { return audioPitch; }
			set { audioPitch = value; }
		}

		public bool loop
		{
			get { return audioLoop; }
			set { audioLoop = value; }
		}

		/// <summary>Plays the clip when the source is enabled (when it has one).</summary>
		public bool playOnAwake
		{
			get { return audioPlayOnAwake; }
			set { audioPlayOnAwake = value; }
		}

		/// <summary>True from Play until the clip has run out (length / pitch) when not looping, or
		/// until the source is disabled.</summary>
		public bool isPlaying
		{
			get
			{
				if (!playing || audioClip == null || destroyed || !enabled || !gameObject.activeInHierarchy)
					return false;
				return audioLoop || Engine.time - playStart < audioClip.length / Math.Abs(audioPitch);
			}
		}

		public void Play()
		{
			playing = true;
			playStart = Engine.time;
		}

		void OnEnable()
		{
			if (audioPlayOnAwake && audioClip != null)
				Play();
		}

		void OnDisable()
		{
			playing = false;
		}
	}
}
