/*
 * A networked world pickup carrying one generated clothing combination as a descriptor. The master
 * client rolls a random item, spawns the scene object and sends the descriptor to all clients
 * through SetUp, which builds the world model, centers it, adds convex mesh colliders and
 * registers the pickup with the arena. Late joiners get the existing descriptor again, or a new
 * one if setup never happened. PickUp runs on the master, has the picking player equip the
 * descriptor and hides the pickup.
 */
using UnityEngine;

public class ClothingPickup : WorldPickup {

    [SerializeField]
    private Transform clothingParent;

    [HideInInspector]
    public Clothing.ClothingComboDescriptor descriptor;

#region Server

    /// <summary>
    /// COUNT means no rarity was given; the weighted roll is then used, otherwise replaced by the
    /// given rarity.
    /// </summary>
    public static ClothingPickup CreateRandom(Rarity ofRarity = Rarity.COUNT) {
        // Callers other than the master client get null.
        if (!PhotonNetwork.isMasterClient) {
            return null;
        }
        // Weights 2, 1.5 and 1 go to common, uncommon and rare in that order.
        Rarity actualRarity = Util.WeightedChoice(new float[] { 2, 1.5f, 1 }, Rarity.COMMON, Rarity.UNCOMMON, Rarity.RARE);
        if (ofRarity != Rarity.COUNT) {
            actualRarity = ofRarity;
        }
        Clothing.Type clothingType = Clothing.RandomArmorType(true);
        Clothing clothing = PrefabFactory.Instance().CreateClothingPrefab(PrefabFactory.Instance().RandomArmorPrefabId(actualRarity, clothingType, true)).GetComponent<Clothing>();
        clothing.Generate(actualRarity);

        // Spawned ten units below the origin with no instantiation data.
        ClothingPickup networkedPickup = PhotonNetwork.InstantiateSceneObject("Prefabs/ClothingPickup", Vector3.down * 10, Quaternion.identity, 0, new object[] { }).GetComponent<ClothingPickup>();
        if (networkedPickup != null) {
            // Sent to all, the master included, so every client builds the model in SetUp.
            networkedPickup.photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(clothing.comboDescriptor));
            networkedPickup.isHidden = false;
        }
        // The local prefab only served to generate the descriptor.
        clothing.Recycle();
        return networkedPickup;
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
        if (photonView.isMine) {
            if (isSetUp) {
                // Only the new player receives the existing descriptor.
                photonView.RPC("SetUp", newPlayer, JsonUtility.ToJson(descriptor));
            }
            else if (ServerSideSettings.CurrentSettings().lootSetupRecovery_onJoin) {
                Rarity actualRarity = Util.WeightedChoice(new float[] { 2, 1.5f, 1 }, Rarity.COMMON, Rarity.UNCOMMON, Rarity.RARE);
                Clothing.Type clothingType = Clothing.RandomArmorType(true);
                Clothing clothing = PrefabFactory.Instance().CreateClothingPrefab(PrefabFactory.Instance().RandomArmorPrefabId(actualRarity, clothingType, true)).GetComponent<Clothing>();
                clothing.Generate(actualRarity);
                photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(clothing.comboDescriptor));

                clothing.Recycle();
            }
        }
    }
#endregion

    [PunRPC]
    public void SetUp(string descriptorJson) {
        Clothing.ClothingComboDescriptor descriptorOut = JsonUtility.FromJson<Clothing.ClothingComboDescriptor>(descriptorJson);
        // If parsing yields null the model steps are skipped, but the pickup is still registered
        // and marked set up.
        if (descriptorOut != null) {
            descriptor = descriptorOut;
            // Stamps the descriptor with this pickup's view id.
            descriptor.worldCounterpartId = photonView.viewID;
            // Models from an earlier SetUp are recycled first, so repeated calls don't stack
            // models.
            Clothing[] oldClothing = GetComponentsInChildren<Clothing>();
            foreach (Clothing clothing in oldClothing) {
                clothing.Recycle();
            }
            // Rotation is cleared while the model is centered and restored afterwards, so bounds
            // are measured unrotated.
            Quaternion oldRotation = this.transform.rotation;
            this.transform.rotation = Quaternion.identity;
            clothingParent.localPosition = Vector3.zero;
            GameObject clothingModel = Clothing.CreateWorldModelFromDescriptor(descriptorOut);
            if (clothingModel != null) {
                clothingModel.transform.SetParent(clothingParent);
                clothingModel.transform.localScale = Vector3.one;
                clothingModel.transform.localRotation = Quaternion.identity;
                clothingModel.transform.localPosition = Vector3.zero;
            }

            Bounds totalBounds = new Bounds();
            bool first = true;
            foreach (MeshRenderer mr in clothingParent.GetComponentsInChildren<MeshRenderer>()) {
                if (first) {
                    totalBounds = mr.bounds;
                    first = false;
                } else {
                    totalBounds.Encapsulate(mr.bounds);
                }
            }

            // Moves the model so its bounds center sits on the pickup's origin.
            Vector3 diff = this.transform.position - totalBounds.center;
            clothingParent.position = clothingParent.position + diff;

            // Each mesh gets a convex collider on the pickup's own layer.
            foreach (MeshFilter mf in clothingParent.GetComponentsInChildren<MeshFilter>()) {
                MeshCollider mc = mf.gameObject.AddComponent<MeshCollider>();
                mc.sharedMesh = mf.sharedMesh;
                mc.convex = true;
                mc.gameObject.layer = this.gameObject.layer;
            }
            this.transform.rotation = oldRotation;
            this.name = string.Format("{0}", descriptor.type.ToString());
        }
        // A hidden state set before this call is applied to the new model.
        if (isHidden) {
            Hide();
        }
        Arena.Current().RegisterClothingPickup(this);
        isSetUp = true;
    }

#region Server

    [PunRPC]
    private void PickUp(int pickerId) {
        if (!PhotonNetwork.isMasterClient) {
            return;
        }
        // A hidden pickup outside a crate can't be picked up again.
        if (isHidden && crateId == NOCRATE) {
            return;
        }
        PhotonView playerView = PhotonView.Find(pickerId);
        NetworkedPlayer player;
        if (playerView != null && NetworkedPlayer.TryGetFromPhotonView(playerView, out player) && player != null) {
            string descriptorData = JsonUtility.ToJson(descriptor);
            if (!string.IsNullOrEmpty(descriptorData)) {
                // The equip runs on all clients; then the pickup is hidden and removed from its
                // crate.
                player.photonView.RPC("EquipClothingWithDescriptor", PhotonTargets.All, descriptorData);
                isHidden = true;
                Uncrate();
            }
        }
    }
#endregion
    public Clothing.Type GetClothingType() {
        if (descriptor != null) {
            return descriptor.type;
        }
        // With no descriptor yet, SHIRT is returned.
        return Clothing.Type.SHIRT;
    }

    public override void RegisterWithPlayer(NetworkedPlayer player) {
        // Only the local player registers pickups for comparison.
        if (player != null && player == NetworkedPlayer.myPlayer) {
            player.RegisterClothingForComparison(this);
        }
    }

    public override void DeregisterWithPlayer(NetworkedPlayer player) {
        if (player != null && player == NetworkedPlayer.myPlayer) {
            player.DeregisterClothingForComparison(this);
        }
    }

    /// <summary>
    /// Same random recovery as for a joining player, sent to all, only while not set up and only by
    /// the owner.
    /// </summary>
    public override void RecoverSetup() {
        if (photonView.isMine && !isSetUp) {
            Rarity actualRarity = Util.WeightedChoice(new float[] { 2, 1.5f, 1 }, Rarity.COMMON, Rarity.UNCOMMON, Rarity.RARE);
            Clothing.Type clothingType = Clothing.RandomArmorType(true);
            Clothing clothing = PrefabFactory.Instance().CreateClothingPrefab(PrefabFactory.Instance().RandomArmorPrefabId(actualRarity, clothingType, true)).GetComponent<Clothing>();
            clothing.Generate(actualRarity);
            photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(clothing.comboDescriptor));

            clothing.Recycle();
        }
    }

}
