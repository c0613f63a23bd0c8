/*
 * Opens a fixed store listing URL through Application.OpenURL when OnClick is invoked.
 */
using UnityEngine;
using UnityEngine.UI;

public class StorePageButton : MonoBehaviour {

	public void OnClick()
	{
		string url = "https://play.google.com/store/apps/details?id=com.garsarel.bbhaw";
		Application.OpenURL(url);
	}
}
