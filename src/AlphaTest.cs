using UnityEngine;

public class AlphaTest : MonoBehaviour {

    public GameObject[] gos;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

        if (Input.GetKeyDown(KeyCode.P))
        {
            for (int i = 0; i < gos.Length; ++i )
            {
                // Reading material gives each renderer its own copy, so shared materials stay
                // unchanged.
                gos[i].GetComponent<Renderer>().material.renderQueue = gos[i].GetComponent<Renderer>().material.shader.renderQueue;
            }
        }
	}
}
