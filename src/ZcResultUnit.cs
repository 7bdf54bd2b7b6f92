/*
 * Unity component that fills one team's result row from a ZcResultTeamInfo: a side label looked up
 * by string key, one of two win/lose labels shown, and the score as text.
 */
using UnityEngine;

public class ZcResultUnit : MonoBehaviour
{
    public UILabel name_label;
    public UILabel win_label;
    public UILabel lose_label;
    public UILabel score_labe;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// _info must not be null; with its default values the row shows the own side as winning.
    /// </summary>
    public void SetInfo(ZcResultTeamInfo _info)
    {
        if (_info.self)
        {
            name_label.text = StaticDataMgr.GetStr("WoFang");
        }
        else
        {
            name_label.text = StaticDataMgr.GetStr("DiFang");
        }

        // Setting both flags each call keeps exactly one label visible even when the row is
        // reused.
        if (_info.win)
        {
            win_label.enabled = true;
            lose_label.enabled = false;
        }
        else
        {
            win_label.enabled = false;
            lose_label.enabled = true;
        }

        score_labe.text = _info.score.ToString();
    }
}
