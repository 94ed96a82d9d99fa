using UnityEngine;

public class PositionRatioBased : MonoBehaviour {

	// Use this for initialization
	void Start () {
        Reposition();
        this.Deactivate();
	}

	// Update is called once per frame
	void Update () {
        this.Reposition();
	}

    void Deactivate()
    {
        if (this.deactivateAfterRepositioning)
            this.gameObject.SetActive(false);
    }

    void Reposition()
	{
		float width_5_4 = 1280f/1024f;
		float width_16_9 = 1280f/720f;

        // and just for that 3:2, somewhere between 16:9 and 5:4. including the common
        // iPhone 960 × 640 resolution.
		float width_3_2 = 3f/2f;

		float current = Mathf.Clamp( (float)Screen.width / (float)Screen.height, 0f, width_3_2);

		if (current >= width_5_4 * 0.95f)
		{
			transform.localPosition = Vector3.Lerp( position_16_9,position_5_4, ( width_16_9-current)/(width_16_9-width_5_4));
		}
		else
		{
			transform.localPosition = position;
		}
	}

    public Vector3 position;
    public Vector3 position_5_4;
    public Vector3 position_16_9;

    // for instance, for status bar positioning.
    public bool deactivateAfterRepositioning;
}
