using UnityEngine;

public class ZhanChangOverPage : MonoBehaviour {

    public UILabel LeftScore;
    public UILabel RightScore;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Values are shown as given, with no sorting, so callers decide which side goes left.
    /// </summary>
    public void SetInfo(int _left, int _right)
    {
        LeftScore.text = _left.ToString();
        RightScore.text = _right.ToString();
    }

}
