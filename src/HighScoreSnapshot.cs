/*
 * Keeps the player's best-rank loadout in PlayerPrefs as JSON and renders a posed character
 * wearing it into a picture. Start calls MakeHighestSnapshot, which loads the saved record or
 * builds a default one and passes it to MakeSnapshot. MakeSnapshot rebuilds the character under
 * bodyParent, then a coroutine waits, moves the body onto the "HighScoreSnapshot" layer and
 * renders the camera. ProcessSnapshot copies snapshotRenderTexture into a texture shown on
 * snapshotRenderers. SaveInfo only writes the record and highestRank, so a new picture needs a
 * later MakeSnapshot or MakeHighestSnapshot call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

///<summary>High score snapshot.</summary> 
public class HighScoreSnapshot : MonoBehaviour {
	/// <summary>
	/// Drawn once per snapshot through Camera.Render in TakeSnapshot.
	/// </summary>
	[SerializeField] private Camera camera;
	/// <summary>
	/// Stay as they are until ProcessSnapshot activates them and assigns the copied texture as
	/// their main texture.
	/// </summary>
	[SerializeField] private MeshRenderer[] snapshotRenderers;
	[SerializeField] private Image snapshotImage;
	[SerializeField] private Transform bodyParent;
	[SerializeField] private RenderTexture snapshotRenderTexture;
	[SerializeField] private MenuMatchOverMP mmo;
	[SerializeField] private Text rankText;
	/// <summary>
	/// Indexed by rank minus one, so only the entry matching the rank is shown.
	/// </summary>
	[SerializeField] private GameObject[] rankPlaqueImages;
	[SerializeField] private Image frame;

	/// <summary>The snapshot texture.</summary>
	private Texture2D snapshotTexture;


	/// <summary>The highest rank this session</summary> 
	public static int highestRank = 1000;


	/// <summary>Singleton internal instance.</summary>
	private static HighScoreSnapshot _instance;

	/// <summary>Handling awake.</summary>
	private void Awake() {
		// Each Awake overwrites the static reference, so Instance returns the most recently
		// awakened component, and DontDestroyOnLoad keeps it across scene loads.
		_instance = this;
		DontDestroyOnLoad( gameObject );

	}

	/// <summary>Getting internal instance.</summary>
	/// <returns>The instance.</returns>
	public static HighScoreSnapshot Instance() {
		return _instance;
	}

	/// <summary>The last rank.</summary>
	private int lastRank;

	/// <summary>The prize item to award if people try to share.</summary>
	private ClothingPanelEntry prizeEntry;

	// Use this for initialization
	void Start() {
		MakeHighestSnapshot();
	}

	/// <summary>Makes the highest snapshot.</summary>
	public void MakeHighestSnapshot() {
		HighScoreInfo info;
		string json;
		// The stored record is used only if the key exists, holds a non-empty string and
		// deserializes to an object; a failure at any step falls through to the default record
		// below.
		if ( PlayerPrefs.HasKey( "highScoreInfo" ) ) {
			json = PlayerPrefs.GetString( "highScoreInfo" );
			if ( !string.IsNullOrEmpty( json ) ) {
				info = JsonUtility.FromJson<HighScoreInfo>( json );
				if ( info != null ) {
					highestRank = info.rank;
					makeSnapshot( info.headId, info.baseClothingIds, info.armor, info.guns, info.rank );
					return;
				}
			}
		}
		// Default record: rank 1000 means unranked, so MakeSnapshot shows no rank text and uses
		// pose 0. The current head, shirt, pants and default gun are saved so the next load takes
		// the stored path.
		info = new HighScoreInfo();
		info.rank = 1000;
		info.headId = Head.SelectedHeadId();
		info.baseClothingIds = new string[] { Clothing.SelectedClothingId( Clothing.Type.SHIRT ), Clothing.SelectedClothingId( Clothing.Type.PANTS ) };
		info.armor = new Clothing.ClothingComboDescriptor[0];
		info.guns = new Gun.GunDescriptor[] { Gun.DefaultDescriptor() };
		json = JsonUtility.ToJson( info );
		if ( !string.IsNullOrEmpty( json ) ) {
			PlayerPrefs.SetString( "highScoreInfo", json );
		}
		MakeSnapshot( info.headId, info.baseClothingIds, info.armor, info.guns, info.rank );
	}

	// Update is called once per frame
	void Update() {

	}

	/// <summary>Saves the info.</summary>
	/// <param name="headId">Head identifier.</param>
	/// <param name="baseClothingIds">Base clothing identifiers.</param>
	/// <param name="armor">Armor.</param>
	/// <param name="guns">Guns.</param>
	public void SaveInfo( string headId, string[] baseClothingIds, Clothing.ClothingComboDescriptor[] armor, Gun.GunDescriptor[] guns, int rank ) {
		// Overwrites the stored record without comparing it to the saved rank. highestRank changes
		// only if serialization produced text.
		var info = new HighScoreInfo();
		info.rank = rank;
		info.headId = headId;
		info.baseClothingIds = baseClothingIds;
		info.armor = armor;
		info.guns = guns;
		string json = JsonUtility.ToJson( info );
		if ( !string.IsNullOrEmpty( json ) ) {
			PlayerPrefs.SetString( "highScoreInfo", json );
			highestRank = info.rank;
		}
	}

	/// <summary>Makes a snapshot.</summary>
	/// <param name="headId">Head identifier.</param>
	/// <param name="baseClothingIds">Base clothing identifiers.</param>
	/// <param name="armor">Armor.</param>
	/// <param name="guns">Guns.</param>
	private void makeSnapshot( string headId, string[] baseClothingIds, Clothing.ClothingComboDescriptor[] armor, Gun.GunDescriptor[] guns, int rank ) {
		MakeSnapshot( headId, baseClothingIds, armor, guns, rank );
	}

	/// <summary>Makes a snapshot.</summary>
	/// <param name="headId">Head identifier.</param>
	/// <param name="baseClothingIds">Base clothing identifiers.</param>
	/// <param name="armor">Armor.</param>
	/// <param name="guns">Guns.</param>
	public void MakeSnapshot( string headId, string[] baseClothingIds, Clothing.ClothingComboDescriptor[] armor, Gun.GunDescriptor[] guns, int rank ) {
		//destroy everything
		foreach ( Transform child in bodyParent ) {
			// Iterating a Transform visits only its direct children. Destroy is deferred to the
			// end of the frame, so old bodies remain until then alongside the new one.
			if ( child != bodyParent ) {
				Destroy( child.gameObject );
			}
		}
		lastRank = rank;
		Head h = Head.Create( headId );
		Body b = Body.Create( h.male );
		b.GetComponentInChildren<Animator>().SetTrigger( "Snapshot" );
		// Maps rank onto poses 0 to 5: InverseLerp(10,1,rank) is 0 at rank 10 and 1 at rank 1,
		// clamped, then scaled by 5 and rounded. Rank 1 gives 5, rank 2 gives 4 (4.44), rank 3
		// gives 4 (3.89), rank 4 gives 3 (3.33), and rank 10 or worse, including 1000, gives 0.
		// Ranks below 1 clamp to 5.
		int pose = Mathf.RoundToInt( Mathf.Lerp( 0, 5, Mathf.Clamp01( Mathf.InverseLerp( 10, 1, rank ) ) ) );
		b.GetComponentInChildren<Animator>().SetInteger( "Pose", pose );
		// The local transform is reset after parenting so the body sits at bodyParent's origin
		// with unit scale, whatever the prefab's own values.
		b.transform.SetParent( bodyParent );
		b.transform.localScale = Vector3.one;
		b.transform.localPosition = Vector3.zero;
		b.transform.localRotation = Quaternion.identity;

		b.RigHead( h );
		b.RigAimUpPivot();

		//plain shirt & pants
		if ( baseClothingIds != null ) {
			foreach ( var id in baseClothingIds ) {
				Clothing cloth = PrefabFactory.Instance().CreateClothingPrefab( id ).GetComponent<Clothing>();
				if ( cloth != null ) {
					b.RigClothing( cloth );
				}
			}
		}

		//any armor
		if ( armor != null ) {
			foreach ( var armorPiece in armor ) {
				if ( armorPiece != null && armorPiece.clothingParts != null ) {
					// first is true only for the first part of each armor combo that is actually
					// rigged. Every part takes the combo's type, replacing the prefab's own.
					bool first = true;
					foreach ( var part in armorPiece.clothingParts ) {
						Clothing cloth = PrefabFactory.Instance().CreateClothingPrefab( part.id ).GetComponent<Clothing>();
						if ( cloth != null ) {
							cloth.type = armorPiece.type;
							b.RigClothing( cloth, first: first );
							first = false;
						}
					}
				}
			}
		}

		if ( guns != null ) {
			// Sorting a copy leaves the caller's array order untouched. The comparer puts nulls
			// last, then orders by ascending rarity value, then by type, and only the first
			// element is rigged.
			List<Gun.GunDescriptor> gunList = new List<Gun.GunDescriptor>( guns );
			//sort by rarity
			gunList.Sort( delegate ( Gun.GunDescriptor g1, Gun.GunDescriptor g2 ) {
				//if you don't have either (impossible) return 0
				//if you have one and not the other return you
				//if you have both and rarity is different return based on rarity
				//if you have both and rarity is same return based on type
				return g1 == null && g2 == null ? 0 :
					g1 != null && g2 == null ? -1 :
					g2 != null && g1 == null ? 1 :
					g1.rarity != g2.rarity ? g1.rarity.CompareTo( g2.rarity ) :
					g1.type.CompareTo( g2.type );
			} );

			//take the first now
			if ( gunList.Count > 0 ) {
				if ( gunList[0] != null ) {
					Gun g = Gun.CreateFromDescriptor( gunList[0] );
					if ( g != null ) {
						b.RigGun( g );
					}
				}
			}
		}
		for ( int i = 0; i < rankPlaqueImages.Length; i++ ) {
			// Rank 1 shows element 0; ranks below 1 or past the array length show none.
			rankPlaqueImages[i].SetActive( i == rank - 1 );
		}

		// 1000 is the unranked default, so it and ranks below 1 leave the text empty.
		if ( rank < 1 || rank == 1000 ) {
			rankText.text = string.Empty;
		} else {
			rankText.text = Util.OrdinalSuffix( rank );
		}

		// Per the mapping above, ranks 1 to 3 and ranks below 1 reach pose 4 or 5. The flag is set
		// before ShowShootingHead runs.
		if ( pose >= 4 ) {
			b.GetComponentInChildren<Head>().skipNormalStart = true;
		}
		b.ShowShootingHead();
		StartCoroutine( WaitThenTakeSnapshot( b ) );
	}

	private IEnumerator WaitThenTakeSnapshot( Body b ) {
		// Waits for the end of the frame in which the body was built before changing its layer.
		// The extra 0.15 seconds lets the Snapshot trigger and Pose run before the render.
		yield return new WaitForEndOfFrame();
		Util.SetLayerRecursively( b.gameObject, LayerMask.NameToLayer( "HighScoreSnapshot" ) );
		yield return new WaitForSeconds( 0.15f );
		TakeSnapshot();
	}

	private void TakeSnapshot() {
		camera.Render();
	}
	public void ProcessSnapshot() {
		// Does nothing without a render texture. Each call allocates a new Texture2D, so the
		// previous one is destroyed first.
		if ( snapshotRenderTexture == null ) {
			return;
		}

		if ( snapshotTexture != null ) {
			Destroy( snapshotTexture );
		}
		snapshotTexture = new Texture2D( snapshotRenderTexture.width, snapshotRenderTexture.height, TextureFormat.ARGB32, false );
		// ReadPixels copies from whichever RenderTexture is active, so it is set before the read
		// and cleared after. Apply uploads the copied pixels so the materials can show them.
		RenderTexture.active = snapshotRenderTexture;
		snapshotTexture.ReadPixels( new Rect( 0, 0, snapshotRenderTexture.width, snapshotRenderTexture.height ), 0, 0, false );
		snapshotTexture.Apply();
		RenderTexture.active = null;
		foreach ( var snapshotRenderer in snapshotRenderers ) {
			snapshotRenderer.gameObject.SetActive( true );
			snapshotRenderer.material.mainTexture = snapshotTexture;
		}
		mmo.ShowPictureButton();
	}

	public void Share( ClothingPanelEntry e = null ) {
		// With an entry, it unlocks it and confirms at once, without waiting for a share result;
		// with null it only clears prizeEntry.
		prizeEntry = e;
		if ( prizeEntry != null ) {
			prizeEntry.Unlock();
			ConfirmationWindow.Instance().Open( Localizer.String( "gr_1" ) );
		}
	}

	/// <summary>
	/// Only a SHARED result unlocks the stored prize and opens the same confirmation as Share.
	/// </summary>
	private void FinishedSharing( eShareResult _result ) {
		Debug.Log( "Finished sharing\n" );
		Debug.Log( "Share Result = " + _result );
		if ( _result == eShareResult.SHARED ) {
			if ( prizeEntry != null ) {
				prizeEntry.Unlock();
				ConfirmationWindow.Instance().Open( Localizer.String( "gr_1" ) );
			}
		}
	}


	#region support classes
	/// <summary>High score info.</summary>
	[System.Serializable]
	public class HighScoreInfo {
		/// <summary>
		/// Public fields so JsonUtility serializes them; rank 1000 is the value used when no record
		/// exists.
		/// </summary>
		public int rank;
		public string headId;
		public string[] baseClothingIds;
		public Clothing.ClothingComboDescriptor[] armor;
		public Gun.GunDescriptor[] guns;
	}
	#endregion
}
