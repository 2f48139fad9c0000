using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HUDFPS : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI Text;
	public float updateInterval = 0.5f;

	private float accum = 0; // FPS accumulated over the interval
	private int frames = 0; // Frames drawn over the interval
	private float timeleft; // Left time for current interval

	void Start()
	{
		timeleft = updateInterval;
	}

	void Update()
	{
		timeleft -= Time.deltaTime;
		// Time.deltaTime is scaled, so timeScale / deltaTime gives real frames per second. At 60
		// fps and timeScale 0.5: 0.5 / 0.00833 = 60.
		accum += Time.timeScale / Time.deltaTime;
		++frames;

		// Interval ended - update GUI text and start new interval
		if (timeleft <= 0.0)
		{
			// display two fractional digits (f2 format)
			float fps = accum / frames;
			string format = System.String.Format("{0:F2} FPS", fps);
			Text.text = format;

			timeleft = updateInterval;
			accum = 0.0F;
			frames = 0;
		}
	}
}
