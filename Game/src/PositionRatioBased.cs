/*
 * Sets the object's local position from the screen aspect ratio on every frame, blending between
 * two anchor positions. Start places it once and can then deactivate the object and its children,
 * which stops the per-frame updates.
 */
using UnityEngine;

public class PositionRatioBased : MonoBehaviour
{
	public Vector3 position;
	public Vector3 position_5_4;
	public Vector3 position_16_9;
	
	public bool deactivateAfterRepositioning;
	
	
	void Start()
	{
		this.Reposition();
		this.Deactivate();
	}
	
	void Update()
	{
		this.Reposition();
	}
	
	void Deactivate()
	{
		if(this.deactivateAfterRepositioning)
		{
			this.gameObject.SetActiveRecursively(false);
		}
	}
	
	
	void Reposition()
	{
		float _5_4 = 1.25f;
		float _16_9 = 16f/9f;
		float _MAX = _16_9;
		float ratio = Mathf.Clamp(((float)Screen.width) / ((float)Screen.height), 0f, _MAX);
		// Ratio is capped at 16:9, which gives position_16_9. Below 1.1875 the fixed position is used.
		if(ratio >= _5_4 * 0.95f)
		{
			// At 1.25 the factor is 1, giving position_5_4. Between 1.1875 and 1.25 the factor
			// exceeds 1, which Lerp clamps, so position_5_4 holds there too.
			this.transform.localPosition = Vector3.Lerp(this.position_16_9, this.position_5_4, (_16_9 - ratio) / (_16_9 - _5_4));
		}
		else
		{
			this.transform.localPosition = this.position;
		}
	}
}
