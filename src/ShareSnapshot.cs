using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

/// <summary>
/// The picture the player shares: the last match's character, posed by rank and rendered by its
/// own camera, in the same steps as HighScoreSnapshot. Sharing it through the share sheet unlocks
/// the clothing item that asked for the share.
/// </summary>
public class ShareSnapshot : MonoBehaviour
{
	[SerializeField] private Camera camera;
	[SerializeField] private Transform bodyParent;
	[SerializeField] private RenderTexture snapshotRenderTexture;
	[SerializeField] private Text rankText;
	[SerializeField] private string shareMessage;

	/// <summary>The picture to share; null until the first render.</summary>
	private Texture2D snapshotTexture;

	/// <summary>The item to unlock when the share completes.</summary>
	private ClothingPanelEntry prizeEntry;
	private string prizeId;

	/// <summary>Set when Share had no picture yet; the share sheet opens once it is rendered.</summary>
	private bool shareWhenProcessed;

	private static ShareSnapshot _instance;

	private void Awake()
	{
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}

	public static ShareSnapshot Instance()
	{
		return _instance;
	}

	/// <summary>
	/// Builds the posed character under bodyParent and renders it a moment later.
	/// </summary>
	public void MakeSnapshot(string headId, string[] baseClothingIds, Clothing.ClothingComboDescriptor[] armor, Gun.GunDescriptor[] guns, int rank)
	{
		foreach (Transform child in bodyParent)
		{
			if (child != bodyParent)
			{
				Destroy(child.gameObject);
			}
		}
		Head h = Head.Create(headId);
		Body b = Body.Create(h.male);
		b.GetComponentInChildren<Animator>().SetTrigger("Snapshot");
		// Same pose scale as HighScoreSnapshot: 0 at rank 10 or worse, 5 at rank 1.
		int pose = Mathf.RoundToInt(Mathf.Lerp(0, 5, Mathf.Clamp01(Mathf.InverseLerp(10, 1, rank))));
		b.GetComponentInChildren<Animator>().SetInteger("Pose", pose);
		b.transform.SetParent(bodyParent);
		b.transform.localScale = Vector3.one;
		b.transform.localPosition = Vector3.zero;
		b.transform.localRotation = Quaternion.identity;

		b.RigHead(h);
		b.RigAimUpPivot();

		if (baseClothingIds != null)
		{
			foreach (var id in baseClothingIds)
			{
				Clothing cloth = PrefabFactory.Instance().CreateClothingPrefab(id).GetComponent<Clothing>();
				if (cloth != null)
				{
					b.RigClothing(cloth);
				}
			}
		}

		if (armor != null)
		{
			foreach (var armorPiece in armor)
			{
				if (armorPiece != null && armorPiece.clothingParts != null)
				{
					// Only the first part of a piece replaces what is there; its other parts join it.
					bool first = true;
					foreach (var part in armorPiece.clothingParts)
					{
						Clothing cloth = PrefabFactory.Instance().CreateClothingPrefab(part.id).GetComponent<Clothing>();
						if (cloth != null)
						{
							cloth.type = armorPiece.type;
							b.RigClothing(cloth, first: first);
							first = false;
						}
					}
				}
			}
		}

		if (guns != null)
		{
			// The same pick as HighScoreSnapshot: lowest rarity, then lowest type, nulls last.
			List<Gun.GunDescriptor> gunList = new List<Gun.GunDescriptor>(guns);
			gunList.Sort(delegate (Gun.GunDescriptor g1, Gun.GunDescriptor g2)
			{
				return g1 == null && g2 == null ? 0 :
					g1 != null && g2 == null ? -1 :
					g2 != null && g1 == null ? 1 :
					g1.rarity != g2.rarity ? g1.rarity.CompareTo(g2.rarity) :
					g1.type.CompareTo(g2.type);
			});
			if (gunList.Count > 0 && gunList[0] != null)
			{
				Gun g = Gun.CreateFromDescriptor(gunList[0]);
				if (g != null)
				{
					b.RigGun(g);
				}
			}
		}

		if (rankText != null)
		{
			rankText.text = (rank < 1 || rank == 1000) ? string.Empty : Util.OrdinalSuffix(rank);
		}

		if (pose >= 4)
		{
			b.GetComponentInChildren<Head>().skipNormalStart = true;
		}
		b.ShowShootingHead();
		StartCoroutine(WaitThenTakeSnapshot(b));
	}

	private IEnumerator WaitThenTakeSnapshot(Body b)
	{
		// As in HighScoreSnapshot: the layer is switched after the frame ends, then the render
		// waits a little so the body is posed when the camera draws it.
		yield return new WaitForEndOfFrame();
		Util.SetLayerRecursively(b.gameObject, LayerMask.NameToLayer("HighScoreSnapshot"));
		yield return new WaitForSeconds(0.15f);
		camera.Render();
	}

	/// <summary>
	/// Called by SnapshotShareCamera after the render: copies the render texture into the picture
	/// to share, and opens the share sheet if a share was waiting for it.
	/// </summary>
	public void ProcessSnapshot()
	{
		if (snapshotRenderTexture == null)
		{
			return;
		}
		if (snapshotTexture != null)
		{
			Destroy(snapshotTexture);
		}
		snapshotTexture = new Texture2D(snapshotRenderTexture.width, snapshotRenderTexture.height, TextureFormat.ARGB32, false);
		RenderTexture.active = snapshotRenderTexture;
		snapshotTexture.ReadPixels(new Rect(0, 0, snapshotRenderTexture.width, snapshotRenderTexture.height), 0, 0, false);
		snapshotTexture.Apply();
		RenderTexture.active = null;

		if (shareWhenProcessed)
		{
			shareWhenProcessed = false;
			ShowShareSheet();
		}
	}

	/// <summary>
	/// Shares the last picture; the entry's item is unlocked only if the share completes. With no
	/// picture yet (no match played this run), the current look is rendered first.
	/// </summary>
	public void Share(ClothingPanelEntry e)
	{
		prizeEntry = e;
		prizeId = e != null ? e.id : null;
		if (snapshotTexture != null)
		{
			ShowShareSheet();
			return;
		}
		shareWhenProcessed = true;
		List<string> baseClothingIds = new List<string>();
		foreach (Clothing.Type type in new Clothing.Type[] { Clothing.Type.HAT, Clothing.Type.MASK, Clothing.Type.SHIRT, Clothing.Type.PANTS, Clothing.Type.SHOES })
		{
			string id = Clothing.SelectedClothingId(type);
			if (!string.IsNullOrEmpty(id))
			{
				baseClothingIds.Add(id);
			}
		}
		MakeSnapshot(Head.SelectedHeadId(), baseClothingIds.ToArray(), new Clothing.ClothingComboDescriptor[0], new Gun.GunDescriptor[] { Gun.DefaultDescriptor() }, 1000);
	}

	private void ShowShareSheet()
	{
		ShareSheet sheet = new ShareSheet();
		sheet.Text = shareMessage;
		sheet.AttachImage(snapshotTexture);
		NPBinding.Sharing.ShowView(sheet, FinishedSharing);
	}

	/// <summary>
	/// Only a completed share unlocks the stored item, once.
	/// </summary>
	private void FinishedSharing(eShareResult result)
	{
		Debug.Log("Share result = " + result);
		if (result != eShareResult.SHARED || string.IsNullOrEmpty(prizeId))
		{
			return;
		}
		SocialPrize.Unlock(prizeEntry, prizeId);
		prizeEntry = null;
		prizeId = null;
	}
}
