/*
 * Drives a connection overlay that persists across scene loads and is reached through a static
 * accessor. Callers switch it between four prompts (connectivity, join failure, connecting,
 * loading) or hide it. Each Show method turns on exactly one prompt and the canvas and turns the
 * failsafe button off, while HideAll reverses that, so the failsafe button is visible only while
 * the overlay is hidden. The two join-failure methods share one prompt and differ only in the
 * localized text they write into it. All three close handlers just call HideAll.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectionOverlay : MonoBehaviour
{
    [SerializeField] private GameObject connectivityPrompt;
    [SerializeField] private GameObject joinFailPrompt;
    [SerializeField] private Text      joinFailText;
    [SerializeField] private GameObject connectingPrompt;
    [SerializeField] private GameObject loadingPrompt;
    [SerializeField] private GameObject canvas;
    [SerializeField] private GameObject failsafeButton;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        // The last overlay to run Awake is the one returned; Instance returns null until some
        // overlay has woken.
        _instance = this;
    }

    public static ConnectionOverlay Instance()
    {
        return _instance;
    }

    public void HideAll()
    {
        canvas.SetActive(false);
        connectivityPrompt.SetActive(false);
        joinFailPrompt.SetActive(false);
        loadingPrompt.SetActive(false);
        connectingPrompt.SetActive(false);
        failsafeButton.SetActive(true);
    }

    public void ShowConnectivityPrompt()
    {
        connectivityPrompt.SetActive(true);
        joinFailPrompt.SetActive(false);
        connectingPrompt.SetActive(false);
        loadingPrompt.SetActive(false);
        canvas.SetActive(true);
        failsafeButton.SetActive(false);
    }

    public void ShowJoinFailPrompt(int code)
    {
        connectivityPrompt.SetActive(false);
        joinFailPrompt.SetActive(true);
        // The numeric code goes to the localizer as text, together with the gr_171 key.
        joinFailText.text = string.Format(Localizer.String("gr_171", false, code.ToString()));
        connectingPrompt.SetActive(false);
        loadingPrompt.SetActive(false);
        canvas.SetActive(true);
        failsafeButton.SetActive(false);
    }

    public void ShowJoinFriendFailPrompt()
    {
        connectivityPrompt.SetActive(false);
        joinFailPrompt.SetActive(true);
        joinFailText.text = string.Format(Localizer.String("gr_264"));
        connectingPrompt.SetActive(false);
        loadingPrompt.SetActive(false);
        canvas.SetActive(true);
        failsafeButton.SetActive(false);
    }

    public void ShowConnectingPrompt()
    {
        // While the connecting prompt is already up, repeated calls neither re-show it nor call
        // the Android interstitial again.
        if (!connectingPrompt.active)
        {
            var cnect = new AndroidJavaClass("com.crazy.craft.Ads");
            cnect.CallStatic("showInterstitial", "intervalloading");
            connectivityPrompt.SetActive(false);
            joinFailPrompt.SetActive(false);
            connectingPrompt.SetActive(true);
            loadingPrompt.SetActive(false);
            canvas.SetActive(true);
            failsafeButton.SetActive(false);
        }
    }

    public void ShowLoadingPrompt()
    {
        connectivityPrompt.SetActive(false);
        joinFailPrompt.SetActive(false);
        connectingPrompt.SetActive(false);
        loadingPrompt.SetActive(true);
        canvas.SetActive(true);
        failsafeButton.SetActive(false);
    }

    public void OnConnectivityPromptClosed()
    {
        HideAll();
    }

    public void OnJoinFailPromptClosed()
    {
        HideAll();
    }

    public void OnConnectingPromptClosed()
    {
        HideAll();
    }

    private static ConnectionOverlay _instance;
}
