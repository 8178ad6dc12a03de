// Stand-in for the iTween animation plug-in: each call adds an iTween component to the target that
// moves one value over its time on the engine's frames (linear easing only), then removes itself.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		linear
	}

	enum Kind
	{
		PunchScale,
		MoveBy,
		AudioTo
	}

	Kind kind;
	float duration;
	float delay;
	float elapsed;
	Vector3 start;
	Vector3 amount;
	AudioSource audioSource;
	float fromVolume;
	float toVolume;
	bool launched;
	bool begun;

	/// <summary>Pairs of key and value into a Hashtable.</summary>
	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i < args.Length; i += 2)
			table[args[i]] = args[i + 1];
		return table;
	}

	/// <summary>Shakes localScale by amount, fading out over time, and returns it to where it was.</summary>
	public static void PunchScale(GameObject target, Vector3 amount, float time)
	{
		iTween t = Launch(target, Kind.PunchScale, time, 0f);
		t.start = target.transform.localScale;
		t.amount = amount;
	}

	/// <summary>Moves localPosition by "amount" over "time" after "delay".</summary>
	public static void MoveBy(GameObject target, Hashtable args)
	{
		iTween t = Launch(target, Kind.MoveBy, Number(args, "time", 1f), Number(args, "delay", 0f));
		t.amount = (Vector3)args["amount"];
	}

	/// <summary>Moves the volume of the target's AudioSource to "volume" over "time" (default 1 s)
	/// after "delay" (default 0).</summary>
	public static void AudioTo(GameObject target, Hashtable args)
	{
		AudioSource source = target.GetComponent<AudioSource>();
		iTween t = Launch(target, Kind.AudioTo, Number(args, "time", 1f), Number(args, "delay", 0f));
		t.audioSource = source;
		t.toVolume = Number(args, "volume", source.volume);
	}

	static float Number(Hashtable args, string key, float defaultValue)
	{
		return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : defaultValue;
	}

	// A new tween of a kind replaces the one of that kind already running on the target.
	static iTween Launch(GameObject target, Kind kind, float time, float delay)
	{
		foreach (iTween old in target.GetComponents<iTween>())
			if (old.kind == kind)
				Destroy(old);
		iTween t = target.AddComponent<iTween>();
		t.launched = true;
		t.kind = kind;
		t.duration = time;
		t.delay = delay;
		return t;
	}

	void Update()
	{
		// A copy made by Instantiate carries no tween.
		if (!launched)
		{
			Destroy(this);
			return;
		}
		elapsed += Time.deltaTime;
		if (elapsed < delay)
			return;
		float p = duration <= 0f ? 1f : Mathf.Clamp((elapsed - delay) / duration, 0f, 1f);
		if (!begun)
			Begin();
		switch (kind)
		{
			case Kind.PunchScale:
				transform.localScale = start + amount * ((float)Math.Sin(p * Math.PI * 4) * (1f - p));
				break;
			case Kind.MoveBy:
				transform.localPosition = start + amount * p;
				break;
			case Kind.AudioTo:
				if (audioSource)
					audioSource.volume = fromVolume + (toVolume - fromVolume) * p;
				break;
		}
		if (p >= 1f)
			Destroy(this);
	}

	// Values are taken when the tween starts moving (after its delay).
	void Begin()
	{
		begun = true;
		if (kind == Kind.MoveBy)
			start = transform.localPosition;
		else if (kind == Kind.AudioTo && audioSource)
			fromVolume = audioSource.volume;
	}
}
