/*
 * Checks three small UI behaviours by stepping the engine: PositionRatioBased, whose local
 * position follows the screen's width to height ratio; Rotate, which turns by its axis over time;
 * and PunchScale, which shakes the scale and brings it back.
 */
using UnityEngine;
using Xunit;

// Small behaviours on UI objects: placing by screen ratio, spinning and punching the scale.
public class EffectsTests : GameTestBase
{
	static PositionRatioBased Positioned()
	{
		PositionRatioBased p = new GameObject("Button").AddComponent<PositionRatioBased>();
		p.position = new Vector3(0, 10, 0);
		p.position_5_4 = new Vector3(0, 20, 0);
		p.position_16_9 = new Vector3(0, 30, 0);
		return p;
	}

	[Fact]
	public void PositionFollowsTheScreenRatio()
	{
		PositionRatioBased p = Positioned();
		Screen.SetResolution(1280, 1024, false);
		Engine.Step();
		Assert.Equal(new Vector3(0, 20, 0), p.transform.localPosition);

		// 3:2 lies part of the way from 5:4 towards 16:9, which is reached.
		Screen.SetResolution(1500, 1000, false);
		Engine.Step();
		// 1500x1000 is a ratio of 1.5, which lies 0.25 of the 0.53 between 5:4 (1.25) and 16:9
		// (1.78), so y is 20 plus about 0.47 of 10, about 24.7.
		Assert.Equal(20f + 10f * (1.5f - 1.25f) / (16f / 9f - 1.25f), p.transform.localPosition.y, 3);
		Screen.SetResolution(1920, 1080, false);
		Engine.Step();
		Assert.Equal(new Vector3(0, 30, 0), p.transform.localPosition);

		// A square screen has ratio 1, below 5:4, and gets the plain position.
		Screen.SetResolution(1000, 1000, false);
		Engine.Step();
		Assert.Equal(new Vector3(0, 10, 0), p.transform.localPosition);
	}

	[Fact]
	public void PositionCanDeactivateTheObjectOncePlaced()
	{
		PositionRatioBased p = Positioned();
		p.deactivateAfterRepositioning = true;
		Screen.SetResolution(1280, 1024, false);
		Engine.Step();
		Assert.Equal(new Vector3(0, 20, 0), p.transform.localPosition);
		Assert.False(p.gameObject.active);
	}

	[Fact]
	public void RotateTurnsByItsAxisPerSecond()
	{
		Rotate r = new GameObject("Sun").AddComponent<Rotate>();
		r.axis = new Vector3(0, 0, 90);
		Run(1f);
		Assert.Equal(90f, r.transform.eulerAngles.z, 2);
	}

	[Fact]
	public void PunchScaleShakesBySizeAndSettlesBack()
	{
		PunchScale punch = new GameObject("Icon").AddComponent<PunchScale>();
		punch.transform.localScale = new Vector3(2, 2, 2);
		float widest = 0;
		for (int i = 0; i < 40; i++)
		{
			Engine.Step();
			widest = Mathf.Max(widest, Mathf.Abs(punch.transform.localScale.x - 2));
		}
		// Over 40 frames the largest swing away from 2 must lie between 0.6 and 1.2, and the scale
		// must end at exactly 2 again.
		Assert.InRange(widest, 0.6f, 1.2f);
		Assert.True(new Vector3(2, 2, 2) == punch.transform.localScale);
	}
}
