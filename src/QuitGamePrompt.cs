/*
 * Each time this object is enabled, its Text shows localized "gr_314" in solo matches and "gr_173"
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuitGamePrompt : MonoBehaviour {

    void OnEnable () {
		if (MatchManager.Instance().gameType != GameType.SOLO) GetComponent<Text>().text = Localizer.String("gr_173");
        else GetComponent<Text>().text = Localizer.String("gr_314");
    }
}
