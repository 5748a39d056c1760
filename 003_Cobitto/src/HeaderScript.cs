/*
 * Keeps one persistent instance that animates the header shared through Core, fading the current
 * header out before a pending one is swapped in and faded in, and draws the log and header each
 * GUI pass.
 */
using UnityEngine;

public class HeaderScript : MonoBehaviour
{
    public AnimationCurve In, Out;
    
    void Start()
    {
        Core.AvoidDuplication<HeaderScript>(this);
        DontDestroyOnLoad(this);
    }

    void Update()
    {
        float dir = 1f;
        if (Core.NextHeader != null)
        {
            if (Core.Header == null)
            {
                Core.Header = Core.NextHeader;
                Core.HeaderFade = 0f;
            }
            else if (Core.HeaderFade > 0f)
            {
                dir = -1f;
            }
            else
            {
                Core.Header = Core.NextHeader;
                Core.NextHeader = null;
            }
        }
        // HeaderFade moves one unit per second and is clamped to 0..1, so a full fade lasts one
        // second; In shapes the position while fading in and Out while fading out.
        Core.HeaderFade = Mathf.Clamp01(Core.HeaderFade + Time.deltaTime * dir);
        Core.HeaderPosition = (dir > 0f ? In : Out).Evaluate(Core.HeaderFade);
    }

	void OnGUI()
	{
		Core.OnLogGUI();
		Core.SetGUIMatrix();
		Core.OnHeaderGUI();
	}
}
