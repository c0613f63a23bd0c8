/*
 * Plays the coin-earned sound when UpdateCoinUI is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinUIupdate : MonoBehaviour
{

    public void UpdateCoinUI()
    {
        SoundManager.PlaySound2D(GameSound.Menu_CoinEarn, 1.0F);
    }

}
