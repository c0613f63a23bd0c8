/*
 * Backs a create-game dialog. Each time it is enabled, it picks a random name of the form ABC-234,
 * sets the public toggle on and the kills dropdown to its first entry, and shows the name in the
 * prompt. A name the user enters replaces the random one after filtering. Launch hands the current
 * name and visibility to the network manager.
 */
using UnityEngine;

public class CreateGamePrompt : MonoBehaviour
{
    [SerializeField] private UnityEngine.UI.Text   promptText;
    [SerializeField] private UnityEngine.UI.Toggle publicPrivateToggle;
    [SerializeField] private GameObject            privateGameMessage;
    [SerializeField] private UnityEngine.UI.Dropdown capacityDropDown;
    [SerializeField] private UnityEngine.UI.Dropdown killsDropDown;

    private string gameName;
    private bool   isPublic;


    static char[] nameChars = new char[]{
        'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'J', 'K', 'L', 'M', 'N', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z',
        '2', '3', '4', '5', '6', '7', '8', '9'
    };

    private int[] levelCapacities;

    public void SetGameName(string name)
    {
        if(name == string.Empty)
        {
            SetRandomName();
        }
        else
        {
            name = Crosstales.BadWord.MultiManager.ReplaceAll(name, Crosstales.BadWord.ManagerMask.BadWord, "english", "_global", "iana");
            name = Crosstales.BadWord.MultiManager.ReplaceAll(name, Crosstales.BadWord.ManagerMask.BadWord, "english", "_global", "iana");
            name = Crosstales.BadWord.MultiManager.ReplaceAll(name, Crosstales.BadWord.ManagerMask.BadWord, "english", "_global", "iana");
            // Integer Random.Range excludes its upper bound, so the suffix runs from 100 to 999;
            // for example "my game" becomes my_game427 before URL escaping.
            gameName = name.Replace(" ", "_") + Random.Range(100, 1000).ToString();
            gameName = WWW.EscapeURL(gameName);
        }
        SetText();
    }

    public void SetPublicPrivate(bool isPublic)
    {
        this.isPublic = isPublic;
        privateGameMessage.SetActive(!isPublic);
    }

    void OnEnable()
    {
        SetRandomName();
        publicPrivateToggle.isOn = true;
        SetPublicPrivate(true);
        killsDropDown.value = 0;
    }

    private void SetRandomName()
    {
        gameName = RandomName();
        SetText();
    }

    /// <summary>
    /// Three symbols, a dash and three more give 7 characters and 32^6 possible names.
    /// </summary>
    public static string RandomName()
    {
        var name = string.Empty;
        for(int i = 0; i < 3; i++)
        {
            name += nameChars[Random.Range(0, nameChars.Length)];
        }
        name += "-";
        for(int i = 0; i < 3; i++)
        {
            name += nameChars[Random.Range(0, nameChars.Length)];
        }
        return name;
    }

    private void SetText()
    {
        promptText.text = "Launch game \"<color=#35FAD8FF>" + gameName + "</color>\"?";
    }

    public void Launch()
    {
        // The first argument is the negation of isPublic, so a public game passes false.
        NetworkManagerWiz.Instance().CreateGame(!isPublic, null, gameName);
    }
}
