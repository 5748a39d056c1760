/*
 * Measures the render-loop rate and the fixed-step rate over windows of at least one second. When
 * Visible is set, it draws both, with the target rate and screen size, as two boxes near the
 * bottom of the screen.
 */
using UnityEngine;

class FrameRateScript : MonoBehaviour 
{

	private int frameCount;	
	private float elapsedTime;
	
	private int fixedFrameCount;
	private float fixedElapsedTime;

	private string message = string.Empty;
	private string fixedMessage = string.Empty;

	public bool Visible = true;

	public FrameRateScript()
		: base()
	{
	}
	
	public void Awake() 
	{
	}
	
	public void Update()
	{
		this.elapsedTime += Time.deltaTime;
		this.frameCount++;

		// The rate is frames divided by the actual window length; for example, 61 frames over 1.02
		// s shows 59.80 fps. Both counters then restart from zero.
		if (this.elapsedTime >= 1.0f) 
		{
			this.message = string.Format("Update: {0:###0.00} fps (Target {1:###0.00} fps)", this.frameCount / this.elapsedTime, Application.targetFrameRate);
			this.elapsedTime = 0.0f;
			this.frameCount = 0;
		}
	}
	 
	public void FixedUpdate()
	{
		this.fixedElapsedTime += Time.fixedDeltaTime;
		this.fixedFrameCount++;
		
		if(this.fixedElapsedTime >= 1.0f)
		{
			this.fixedMessage = string.Format("FixedUpdate: {0:###0.00} fps, Screen Resolution: {1} x {2}", this.fixedFrameCount / this.fixedElapsedTime, Screen.width, Screen.height);
			this.fixedElapsedTime = 0.0f;
			this.fixedFrameCount = 0;
		}
	}

	public void OnGUI()
	{
		if (this.Visible)
		{
			GUILayout.Space(Screen.height - 50);
			GUILayout.Box(this.message);
			GUILayout.Box(this.fixedMessage);
		}
	}
}
