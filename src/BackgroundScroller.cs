/*
 * Scrolls this object's material texture sideways during a run. LevelController resets and starts
 * it when a run begins and stops it when the run ends.
 */
using UnityEngine;

public class BackgroundScroller : MonoBehaviour
{
    [Range(-1, 1)]
    public float ScrollSpeed = 0.5f;

    private float Offset;
    private Material m_Mat;
    private bool m_Scrolling = false;

    // Start is called before the first frame update
    void Start()
    {
        m_Mat = GetComponent<Renderer>().material;
    }

    // Update is called once per frame
    void Update()
    {
        if (!m_Scrolling) return;

        // Dividing by ten slows the scroll, so a ScrollSpeed of 0.5 moves the texture by 0.05 per
        // second.
        Offset += Time.deltaTime * ScrollSpeed / 10;

        m_Mat.SetTextureOffset("_MainTex", new Vector2(Offset, 0));
    }

    public void ResetAndStartBackgroundScroll()
    {
        Offset = 0f;
        m_Mat.SetTextureOffset("_MainTex", new Vector2(Offset, 0));

        m_Scrolling = true;
    }

    public void StopBackgroundScroll()
    {
        m_Scrolling = false;
    }
}
