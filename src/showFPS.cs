/*
 * Shows a smoothed frame rate: frame time is averaged with weight 0.1, the rate averaged again,
 * then rounded up.
 */
using UnityEngine;
using UnityEngine.UI;

public class showFPS : MonoBehaviour
{
    public Text fpsText;
    public float deltaTime;
    public float gfps;
    private void Update()
    {
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        float frps = 1.0f / deltaTime;
        gfps = (gfps * 9.0f + frps) / 10;
        fpsText.text=Mathf.Ceil(gfps).ToString();
    }

    
}
