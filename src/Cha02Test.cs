/*
 * Draws four IMGUI buttons in a row at y 400; each click toggles one assigned scene object between
 * active and inactive, so it can be shown or hidden at runtime.
 */
using UnityEngine;

public class Cha02Test : MonoBehaviour {

    public GameObject m_effect = null;
    public GameObject m_high = null;
    public GameObject m_other = null;
    public GameObject m_terrain = null;

	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    /// <summary>
    /// GUI.Button returns true only for the click event, so each press flips its object once; a
    /// button whose field is unassigned throws when pressed.
    /// </summary>
    void OnGUI()
    {
        if( GUI.Button( new Rect( 0, 400, 100, 30 ), "Effect" ) )
        {
            m_effect.SetActive(!m_effect.activeSelf);
        }
        if (GUI.Button(new Rect(100, 400, 100, 30), "High"))
        {
            m_high.SetActive( !m_high.activeSelf);
        }
        if (GUI.Button(new Rect(200, 400, 100, 30), "other"))
        {
            m_other.SetActive(!m_other.activeSelf);
        }
        if (GUI.Button(new Rect(300, 400, 100, 30), "terrain"))
        {
            m_terrain.SetActive(!m_terrain.activeSelf);
        }
    }
}
