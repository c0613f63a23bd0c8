/*
 * Defines a wearable clothing item that sits in an object pool: it attaches its mesh parts to a
 * character's bone transforms and later puts them back and returns itself to the pool. Awake saves
 * the local scale, position and rotation of every part. Rig moves the parts onto the skeleton, and
 * Recycle puts them back under this object and restores the saved values by index, so Awake must
 * run before the first Recycle. Generate can combine this item with randomly chosen companion
 * pieces into a ClothingComboDescriptor with summed stats and an adjusted rarity. Unlock state and
 * the selected clothing for each slot are stored in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pooled item: Rig and Recycle move the same ClothingPart objects back and forth between this
/// object and the character's bones.
/// </summary>
public class Clothing : MonoBehaviour {
    public enum Type {
        SHIRT,
        PANTS,
        GLOVES,
        SHOES,
        LEG_ARMOR,
        BODY_ARMOR,
        BELT,
        MASK,
        HAT,
        BACKPACK,
        JACKET,
        HEAD_ARMOR,
        /// <summary>
        /// COUNT comes after the twelve real slots, so its underlying value, 12, equals the number
        /// of slots.
        /// </summary>
        COUNT
    }

    [SerializeField]
    public Clothing.UnlockType unlockType;

    /// <summary>
    /// Each member has an explicit number because Unity stores serialized enum fields as integers,
    /// so renumbering would change the value that assets already saved.
    /// </summary>
    public enum UnlockType
    {
        LOOTBOX = 0,
        FACEBOOK_LIKE = 1,
        TWITTER_FOLLOW = 2,
        YOUTUBE_SUBSCRIBE = 3,
        SHARE_SOCIAL = 4,
        RATE_US = 5,
        NONE = 6
    }

    /// <summary>
    /// Drop logic outside this class reads these inspector flags; nothing in this class branches on
    /// them.
    /// </summary>
    [SerializeField]
    public bool isBaseItem = false;

    /// <summary>
    /// Prefab used by CreateWorldModelFromDescriptor for the standalone world version; when it is
    /// null, that piece adds no geometry.
    /// </summary>
    [SerializeField]
    public GameObject worldModel;

    [SerializeField]
    public bool doNotUse = false;

    [SerializeField]
    public Rarity rarity = Rarity.COMMON;

    [SerializeField]
    public bool isStarterItem = false;

    /// <summary>
    /// Used as the PlayerPrefs key for unlock state and as the id written into descriptors by
    /// Generate.
    /// </summary>
    [SerializeField]
    protected string id = null;

    [SerializeField]
    public Clothing.Type type;

    /// <summary>
    /// Part lists for each bone. Each list can hold male and female variants, and Rig activates
    /// only the ones whose gender matches.
    /// </summary>
    [SerializeField]
    private ClothingPart[] bodyParts = null;

    [SerializeField]
    private ClothingPart[] rightArmParts = null;

    [SerializeField]
    private ClothingPart[] leftArmParts = null;

    [SerializeField]
    private ClothingPart[] rightLegParts = null;

    [SerializeField]
    private ClothingPart[] leftLegParts = null;

    [SerializeField]
    private ClothingPart[] headParts_A = null;

    [SerializeField]
    private ClothingPart[] headParts_B = null;

    /// <summary>
    /// Inspector stats on a -10 to 10 scale. Generate adds them up across combo pieces, so a combo
    /// total can go outside this range.
    /// </summary>
    [SerializeField]
    [Range(-10.0f, 10.0f)]
    private float baseArmorStat = 0.0f;

    [SerializeField]
    [Range(-10.0f, 10.0f)]
    private float baseSpeedStat = 0.0f;

    [SerializeField]
    [Range(-10.0f, 10.0f)]
    private float baseVisiblityStat = 0.0f;

    [SerializeField]
    [Range(0f, 10.0f)]
    private float baseCapacityStat = 0.0f;

    [SerializeField]
    [Range(0.0f, 10.0f)]
    private int baseHealthStat = 0;

    [SerializeField]
    [Range(0.0f, 10.0f)]
    private int baseGrenadeStat = 0;

    /// <summary>
    /// Local transforms saved by Awake, index-aligned with the matching part arrays. Recycle writes
    /// them back after the parts return under this object.
    /// </summary>
    private Vector3[] bodyPartsScale;
    private Vector3[] rightArmPartsScale;
    private Vector3[] leftArmPartsScale;
    private Vector3[] rightLegPartsScale;
    private Vector3[] leftLegPartsScale;
    private Vector3[] headPartsScale_A;
    private Vector3[] headPartsScale_B;

    private Vector3[] bodyPartsPosition;
    private Vector3[] rightArmPartsPosition;
    private Vector3[] leftArmPartsPosition;
    private Vector3[] rightLegPartsPosition;
    private Vector3[] leftLegPartsPosition;
    private Vector3[] headPartsPosition_A;
    private Vector3[] headPartsPosition_B;

    private Quaternion[] bodyPartsRotation;
    private Quaternion[] rightArmPartsRotation;
    private Quaternion[] leftArmPartsRotation;
    private Quaternion[] rightLegPartsRotation;
    private Quaternion[] leftLegPartsRotation;
    private Quaternion[] headPartsRotation_A;
    private Quaternion[] headPartsRotation_B;

    private float armor;

    private float speed;

    private float visibility;

    private float capacity;

    /// <summary>
    /// Filled by Generate; stays null until Generate has been called.
    /// </summary>
    [HideInInspector]
    public ClothingComboDescriptor comboDescriptor;

    /// <summary>
    /// Layer this object had in Awake; Recycle puts the whole hierarchy back on it.
    /// </summary>
    private int defaultLayer;

    /// <summary>
    /// Output ranges for ActualArmor, ActualSpeed and ActualVisibility.
    /// </summary>
    private const float minArmor = 0.0f;

    private const float maxArmor = 0.6f;

    private const float minSpeed = 0.75f;

    private const float maxSpeed = 1.25f;

    private const float minVisibility = 0.75f;

    private const float maxVisibility = 1.25f;

    /// <summary>
    /// Local downward shift of the head parts, applied only when Rig is called with verticalOffset
    /// set.
    /// </summary>
    private const float headVerticalOffset = -0.04f;

    [Serializable]
    public class ClothingComboDescriptor {
        public Rarity rarity;
        public Clothing.Type type;
        public ClothingDescriptor[] clothingParts;
        public float armorStat;
        public float speedStat;
        public float visibilityStat;
        public float capacityStat;
        public int healthStat;
        public int grenadeStat;

        /// <summary>
        /// Derived values computed at the end of Generate from the summed stats above.
        /// </summary>
        public float _actualArmor;
        public float _actualSpeed;
        public float _actualVisibility;

        public int worldCounterpartId;
    }

    [Serializable]
    public class ClothingDescriptor {
        public string id;
        public Type type;
        public float armorStat;
        public float speedStat;
        public float visibilityStat;
        public float capacityStat;
        public int healthStat;
        public int grenadeStat;
    }

    /// <summary>
    /// An id counts as unlocked only when its PlayerPrefs value is exactly 1; a missing key reads
    /// as 0.
    /// </summary>
    public static bool IsIdUnlocked(string id)
    {
        if(PlayerPrefs.GetInt(id, 0) == 1)
        {
            return true;
        }

        return false;
    }

    public static void UnlockId(string id)
    {
        PlayerPrefs.SetInt(id, 1);
    }

    /// <summary>
    /// Removes the key instead of writing 0; either way IsIdUnlocked then returns false.
    /// </summary>
    public static void LockId(string id)
    {
        if (PlayerPrefs.HasKey(id))
        {
            PlayerPrefs.DeleteKey(id);
        }
    }

    public bool IsUnlocked()
    {
        return IsIdUnlocked(id);
    }

    /// <summary>
    /// Writes the same flag as UnlockId, keyed on this instance's id.
    /// </summary>
    public void Unlock() {
        PlayerPrefs.SetInt(id, 1);
    }

    /// <summary>
    /// Maps levels 0 to 5 linearly onto 0 to 3, clamped: level 2 gives 0.4 * 3 = 1.2, and level 7
    /// clamps to 3. The other two bonus methods use the same curve.
    /// </summary>
    public static float ArmorBonus(int level) {
        return Mathf.Lerp(0, 3.0f, Mathf.InverseLerp(0, 5, level));
    }

    public static float SpeedBonus(int level) {
        return Mathf.Lerp(0, 3.0f, Mathf.InverseLerp(0, 5, level));
    }

    public static float CapacityBonus(int level) {
        return Mathf.Lerp(0, 3.0f, Mathf.InverseLerp(0, 5, level));
    }

    /// <summary>
    /// Maps a stat of -10 to 10 onto 0 to 0.6 without clamping: stat 0 gives 0.3, and a combo total
    /// of 20 gives 0.6 * 1.5 = 0.9.
    /// </summary>
    public static float ActualArmor(float armorStat) {
        return Mathf.LerpUnclamped(minArmor, maxArmor, (armorStat + 10.0f) / 20.0f);
    }

    /// <summary>
    /// Clamped mapping onto 0.75 to 1.25: stat 5 gives 0.75 + 0.75 * 0.5 = 1.125, and any total
    /// above 10 stays at 1.25.
    /// </summary>
    public static float ActualSpeed(float speedStat) {
        return Mathf.Lerp(minSpeed, maxSpeed, Mathf.InverseLerp(-10.0f, 10.0f, speedStat));
    }

    public static float ActualVisibility(float visibilityStat) {
        return Mathf.Lerp(minVisibility, maxVisibility, Mathf.InverseLerp(-10.0f, 10.0f, visibilityStat));
    }

    /// <summary>
    /// Picks a slot type by weight. The drop-rate weights from the current server settings are
    /// listed in the same order as the types they belong to.
    /// </summary>
    public static Clothing.Type RandomArmorType(bool baseItemsOnly) {
        // Without baseItemsOnly, gloves are added as a ninth choice with their own drop rate.
        if (baseItemsOnly) {
            return Util.WeightedChoice(new float[] {
                ServerSideSettings.CurrentSettings().backpackDropRate,
                ServerSideSettings.CurrentSettings().shoesDropRate,
                ServerSideSettings.CurrentSettings().beltDropRate,
                ServerSideSettings.CurrentSettings().legArmorDropRate,
                ServerSideSettings.CurrentSettings().maskDropRate,
                ServerSideSettings.CurrentSettings().headArmorDropRate,
                ServerSideSettings.CurrentSettings().jacketDropRate,
                ServerSideSettings.CurrentSettings().bodyArmorDropRate
            }, new Clothing.Type[] {
                Clothing.Type.BACKPACK,
                Clothing.Type.SHOES,
                Clothing.Type.BELT,
                Clothing.Type.LEG_ARMOR,
                Clothing.Type.MASK,
                Clothing.Type.HEAD_ARMOR,
                Clothing.Type.JACKET,
                Clothing.Type.BODY_ARMOR
            });
        } else {
            return Util.WeightedChoice(new float[] {
                ServerSideSettings.CurrentSettings().backpackDropRate,
                ServerSideSettings.CurrentSettings().shoesDropRate,
                ServerSideSettings.CurrentSettings().beltDropRate,
                ServerSideSettings.CurrentSettings().legArmorDropRate,
                ServerSideSettings.CurrentSettings().maskDropRate,
                ServerSideSettings.CurrentSettings().headArmorDropRate,
                ServerSideSettings.CurrentSettings().jacketDropRate,
                ServerSideSettings.CurrentSettings().bodyArmorDropRate,
                ServerSideSettings.CurrentSettings().glovesDropRate
            }, new Clothing.Type[] {
                Clothing.Type.BACKPACK,
                Clothing.Type.SHOES,
                Clothing.Type.BELT,
                Clothing.Type.LEG_ARMOR,
                Clothing.Type.MASK,
                Clothing.Type.HEAD_ARMOR,
                Clothing.Type.JACKET,
                Clothing.Type.BODY_ARMOR,
                Clothing.Type.GLOVES
            });
        }
    }

    /// <summary>
    /// Saves the local transform values of every part before Rig moves them. Recycle needs these
    /// arrays filled, so this must run before the first Recycle.
    /// </summary>
    void Awake() {
        // Saved here so that a layer change made while the item is worn can be undone when it is
        // recycled.
        defaultLayer = this.gameObject.layer;
        bodyPartsScale = new Vector3[bodyParts.Length];
        rightArmPartsScale = new Vector3[rightArmParts.Length];
        leftArmPartsScale = new Vector3[leftArmParts.Length];
        rightLegPartsScale = new Vector3[rightLegParts.Length];
        leftLegPartsScale = new Vector3[leftLegParts.Length];
        headPartsScale_A = new Vector3[headParts_A.Length];
        headPartsScale_B = new Vector3[headParts_B.Length];
        for (int i = 0; i < bodyParts.Length; i++) {
            bodyPartsScale[i] = bodyParts[i].transform.localScale;
        }
        for (int i = 0; i < rightArmParts.Length; i++) {
            rightArmPartsScale[i] = rightArmParts[i].transform.localScale;
        }
        for (int i = 0; i < leftArmParts.Length; i++) {
            leftArmPartsScale[i] = leftArmParts[i].transform.localScale;
        }
        for (int i = 0; i < rightLegParts.Length; i++) {
            rightLegPartsScale[i] = rightLegParts[i].transform.localScale;
        }
        for (int i = 0; i < leftLegParts.Length; i++) {
            leftLegPartsScale[i] = leftLegParts[i].transform.localScale;
        }
        for (int i = 0; i < headParts_A.Length; i++) {
            headPartsScale_A[i] = headParts_A[i].transform.localScale;
        }
        for (int i = 0; i < headParts_B.Length; i++) {
            headPartsScale_B[i] = headParts_B[i].transform.localScale;
        }

        // Positions are saved the same way, with the same index alignment as the scales.
        bodyPartsPosition = new Vector3[bodyParts.Length];
        rightArmPartsPosition = new Vector3[rightArmParts.Length];
        leftArmPartsPosition = new Vector3[leftArmParts.Length];
        rightLegPartsPosition = new Vector3[rightLegParts.Length];
        leftLegPartsPosition = new Vector3[leftLegParts.Length];
        headPartsPosition_A = new Vector3[headParts_A.Length];
        headPartsPosition_B = new Vector3[headParts_B.Length];
        for (int i = 0; i < bodyParts.Length; i++) {
            bodyPartsPosition[i] = bodyParts[i].transform.localPosition;
        }
        for (int i = 0; i < rightArmParts.Length; i++) {
            rightArmPartsPosition[i] = rightArmParts[i].transform.localPosition;
        }
        for (int i = 0; i < leftArmParts.Length; i++) {
            leftArmPartsPosition[i] = leftArmParts[i].transform.localPosition;
        }
        for (int i = 0; i < rightLegParts.Length; i++) {
            rightLegPartsPosition[i] = rightLegParts[i].transform.localPosition;
        }
        for (int i = 0; i < leftLegParts.Length; i++) {
            leftLegPartsPosition[i] = leftLegParts[i].transform.localPosition;
        }
        for (int i = 0; i < headParts_A.Length; i++) {
            headPartsPosition_A[i] = headParts_A[i].transform.localPosition;
        }
        for (int i = 0; i < headParts_B.Length; i++) {
            headPartsPosition_B[i] = headParts_B[i].transform.localPosition;
        }

        // Rotations too, so all three saved values match the prefab pose.
        bodyPartsRotation = new Quaternion[bodyParts.Length];
        rightArmPartsRotation = new Quaternion[rightArmParts.Length];
        leftArmPartsRotation = new Quaternion[leftArmParts.Length];
        rightLegPartsRotation = new Quaternion[rightLegParts.Length];
        leftLegPartsRotation = new Quaternion[leftLegParts.Length];
        headPartsRotation_A = new Quaternion[headParts_A.Length];
        headPartsRotation_B = new Quaternion[headParts_B.Length];
        for (int i = 0; i < bodyParts.Length; i++) {
            bodyPartsRotation[i] = bodyParts[i].transform.localRotation;
        }
        for (int i = 0; i < rightArmParts.Length; i++) {
            rightArmPartsRotation[i] = rightArmParts[i].transform.localRotation;
        }
        for (int i = 0; i < leftArmParts.Length; i++) {
            leftArmPartsRotation[i] = leftArmParts[i].transform.localRotation;
        }
        for (int i = 0; i < rightLegParts.Length; i++) {
            rightLegPartsRotation[i] = rightLegParts[i].transform.localRotation;
        }
        for (int i = 0; i < leftLegParts.Length; i++) {
            leftLegPartsRotation[i] = leftLegParts[i].transform.localRotation;
        }
        for (int i = 0; i < headParts_A.Length; i++) {
            headPartsRotation_A[i] = headParts_A[i].transform.localRotation;
        }
        for (int i = 0; i < headParts_B.Length; i++) {
            headPartsRotation_B[i] = headParts_B[i].transform.localRotation;
        }
    }

    public string Id() {
        return id;
    }

    /// <summary>
    /// Passes the request to the PrefabFactory singleton.
    /// </summary>
    public static Clothing CreateRandomPrize(Rarity targetRarity, bool shirtsOnly = false, bool noDuplicates = false) {
        return PrefabFactory.Instance().CreateRandomPrizeClothing(targetRarity, shirtsOnly, noDuplicates);
    }

    public static Clothing CreateFromDescriptor(Clothing.ClothingDescriptor descriptor) {
        return null;
    }

    /// <summary>
    /// Builds one parent object that holds the world model of every piece in the combo. It returns
    /// null for a null descriptor or an empty parts list.
    /// </summary>
    public static GameObject CreateWorldModelFromDescriptor(Clothing.ClothingComboDescriptor descriptor) {
        if (descriptor == null || descriptor.clothingParts == null || descriptor.clothingParts.Length == 0) {
            return null;
        }

        // The first piece's prefab sets the world position, rotation and scale of the root. Each
        // piece is created only to read its worldModel and is then recycled.
        Clothing mainClothing = PrefabFactory.Instance().CreateClothingPrefab(descriptor.clothingParts[0].id).GetComponent<Clothing>();
        GameObject root = new GameObject(string.Format("WorldModel_{0}", descriptor.type.ToString()));
        root.transform.position = mainClothing.transform.position;
        root.transform.rotation = mainClothing.transform.rotation;
        root.transform.localScale  = mainClothing.transform.localScale;
        if (mainClothing.worldModel != null) {
            // Each world model is placed at the root's origin with identity rotation and unit
            // scale, so all pieces line up in the root's space.
            GameObject worldModel = GameObject.Instantiate(mainClothing.worldModel);
            worldModel.transform.SetParent(root.transform);
            worldModel.transform.localScale = Vector3.one;
            worldModel.transform.localRotation = Quaternion.identity;
            worldModel.transform.localPosition = Vector3.zero;
        }
        mainClothing.Recycle();
        // The rest of the pieces follow the same steps, starting at index 1 because the main piece
        // was handled above.
        for (int i = 1; i < descriptor.clothingParts.Length; i++) {
            Clothing subClothing = PrefabFactory.Instance().CreateClothingPrefab(descriptor.clothingParts[i].id).GetComponent<Clothing>();
            if (subClothing.worldModel != null) {
                GameObject worldModel = GameObject.Instantiate(subClothing.worldModel);
                worldModel.transform.SetParent(root.transform);
                worldModel.transform.localScale = Vector3.one;
                worldModel.transform.localRotation = Quaternion.identity;
                worldModel.transform.localPosition = Vector3.zero;
            }
            subClothing.Recycle();
        }

        return root;
    }

    /// <summary>
    /// The rarity parameter hides the field: it chooses how many companion pieces to look for and
    /// which rarity they are drawn from. The field value is kept as desiredRarity and used as the
    /// lowest rarity the result can have.
    /// </summary>
    public void Generate(Rarity rarity) {
        Rarity desiredRarity = this.rarity;
        
        // count is the number of extra pieces to add, and typesToAdd holds the companion slots
        // they can come from.
        int count = 0;
        List<Clothing.Type> typesToAdd = new List<Clothing.Type>();
        Clothing.Type finalType = type;
        switch (type) {
            // Belt and leg armor pair with each other. Only RARE asks for one extra piece, and the
            // combo is always reported as LEG_ARMOR.
            case Type.LEG_ARMOR:
            case Type.BELT:
                // A rarity not listed here leaves count at 0, so no companions are added.
                switch(rarity) {
                    case Rarity.COMMON:
                        count = 0;
                        break;
                    case Rarity.UNCOMMON:
                        count = 0;
                        break;
                    case Rarity.RARE:
                        count = 1;
                        break;
                }
                typesToAdd.Add(Clothing.Type.BELT);
                typesToAdd.Add(Clothing.Type.LEG_ARMOR);
                typesToAdd.Remove(type);
                finalType = Clothing.Type.LEG_ARMOR;
                break;
            // Gloves, body armor and jacket form a three-piece set. UNCOMMON adds one of the other
            // two, RARE adds both, and the combo is reported as BODY_ARMOR.
            case Type.GLOVES:
            case Type.BODY_ARMOR:
            case Type.JACKET:
                switch(rarity) {
                    case Rarity.COMMON:
                        count = 0;
                        break;
                    case Rarity.UNCOMMON:
                        count = 1;
                        break;
                    case Rarity.RARE:
                        count = 2;
                        break;
                }
                typesToAdd.Add(Clothing.Type.BODY_ARMOR);
                typesToAdd.Add(Clothing.Type.GLOVES);
                typesToAdd.Add(Clothing.Type.JACKET);
                // Removes this item's own slot so it can't be drawn as its own companion.
                typesToAdd.Remove(type);
                finalType = Clothing.Type.BODY_ARMOR;
                break;
            default:
                count = 0;
                break;
        }

        List<string> idsToAdd = new List<string>();
        // Each remaining slot is tried once, in random order, and removed whether or not the
        // factory returns an id. If ids run out, the loop ends with fewer pieces than count asked
        // for.
        while(count > 0 && typesToAdd.Count > 0) {
            Clothing.Type typeToAdd = typesToAdd[UnityEngine.Random.Range(0, typesToAdd.Count)];
            string id = PrefabFactory.Instance().RandomArmorPrefabId(rarity, typeToAdd, false);
            if (string.IsNullOrEmpty(id) == false) {
                idsToAdd.Add(id);
                count--;
            }
            typesToAdd.Remove(typeToAdd);
        }

        // The combo stats start from this item's base stats, and each companion's stats are added
        // to them below.
        comboDescriptor = new Clothing.ClothingComboDescriptor();
        comboDescriptor.rarity = rarity;
        comboDescriptor.type = finalType;
        comboDescriptor.armorStat = baseArmorStat;
        comboDescriptor.speedStat = baseSpeedStat;
        comboDescriptor.visibilityStat = baseVisiblityStat;
        comboDescriptor.capacityStat = baseCapacityStat;
        comboDescriptor.healthStat = baseHealthStat;
        comboDescriptor.grenadeStat = baseGrenadeStat;

        List<Clothing.ClothingDescriptor> descriptors = new List<Clothing.ClothingDescriptor>();
        Clothing.ClothingDescriptor mainDescriptor = new ClothingDescriptor();
        // This is the item's own id field. The loop variable of the same name only exists inside
        // the while block.
        mainDescriptor.id = id;
        mainDescriptor.type = type;
        mainDescriptor.armorStat = baseArmorStat;
        mainDescriptor.speedStat = baseSpeedStat;
        mainDescriptor.visibilityStat = baseVisiblityStat;
        mainDescriptor.capacityStat = baseCapacityStat;
        mainDescriptor.healthStat = baseHealthStat;
        mainDescriptor.grenadeStat = baseGrenadeStat;
        descriptors.Add(mainDescriptor);
        foreach (string partId in idsToAdd) {
            // Each companion prefab is created only to read its inspector stats, then sent back to
            // the pool with Recycle.
            Clothing part = PrefabFactory.Instance().CreateClothingPrefab(partId).GetComponent<Clothing> ();
            Clothing.ClothingDescriptor descriptor = new ClothingDescriptor();
            descriptor.id = part.id;
            descriptor.type = part.type;
            descriptor.armorStat = part.baseArmorStat;
            descriptor.speedStat = part.baseSpeedStat;
            descriptor.visibilityStat = part.baseVisiblityStat;
            descriptor.capacityStat = part.baseCapacityStat;
            descriptor.healthStat = part.baseHealthStat;
            descriptor.grenadeStat = part.baseGrenadeStat;
            descriptors.Add(descriptor);
            comboDescriptor.armorStat += descriptor.armorStat;
            comboDescriptor.speedStat += descriptor.speedStat;
            comboDescriptor.visibilityStat += descriptor.visibilityStat;
            comboDescriptor.capacityStat += descriptor.capacityStat;
            comboDescriptor.healthStat += descriptor.healthStat;
            comboDescriptor.grenadeStat += descriptor.grenadeStat;
            part.Recycle();
        }
        comboDescriptor.clothingParts = descriptors.ToArray();

        // handle weird rarity exceptions
        switch(comboDescriptor.type) {
            // A two-piece leg combo becomes UNCOMMON; a belt or leg armor with no companion keeps
            // the item's own rarity.
            case Type.LEG_ARMOR:
                if (comboDescriptor.clothingParts.Length == 2) {
                    comboDescriptor.rarity = Rarity.UNCOMMON;
                } else {
                    comboDescriptor.rarity = desiredRarity;
                }
                break;
            case Type.BODY_ARMOR:
                if (comboDescriptor.clothingParts.Length == 3) {
                    comboDescriptor.rarity = Rarity.RARE;
                } else if (comboDescriptor.clothingParts.Length == 2) {
                    comboDescriptor.rarity = Rarity.UNCOMMON;
                } else {
                    comboDescriptor.rarity = Rarity.COMMON;
                }
                break;
            default:
                comboDescriptor.rarity = desiredRarity;
                break;
        }

        // Raises the result to the item's own rarity, comparing by the enum's underlying order.
        if (comboDescriptor.rarity < desiredRarity) {
            comboDescriptor.rarity = desiredRarity;
        }

        // final stat generation
        comboDescriptor._actualArmor = ActualArmor(comboDescriptor.armorStat);
        comboDescriptor._actualSpeed = ActualSpeed(comboDescriptor.speedStat);
        comboDescriptor._actualVisibility = ActualVisibility(comboDescriptor.visibilityStat);
    }

    /// <summary>
    /// Attaches this item's parts to a character's bones, with only the variants for the given
    /// gender shown. A null bone skips that group.
    /// </summary>
    public void Rig(Transform headParent, Transform headParent_A, Transform headParent_B, Transform bodyParent, Transform rightArmParent, Transform leftArmParent, Transform rightLegParent, Transform leftLegParent, bool male, bool purgeExistingItems, bool verticalOffset = false) {
        // clear out existing
        if (purgeExistingItems) {
            // Recycles every clothing under bodyParent that has the same slot type, so at most one
            // item per slot stays attached there.
            Clothing[] clothings = bodyParent.GetComponentsInChildren<Clothing>();
            foreach (Clothing c in clothings) {
                if (c.type == this.type) {
                    c.Recycle();
                }
            }
        }

        RigParts(bodyParent, bodyParts, male);
        RigParts(rightArmParent, rightArmParts, male);
        RigParts(leftArmParent, leftArmParts, male);
        RigParts(rightLegParent, rightLegParts, male);
        RigParts(leftLegParent, leftLegParts, male);
        RigHeadParts(headParent, headParent_A, headParts_A, male, verticalOffset);
        RigHeadParts(headParent, headParent_B, headParts_B, male, verticalOffset);

        // Parenting the item under bodyParent lets a later purge of the same slot find it and
        // recycle it.
        this.gameObject.transform.SetParent(bodyParent);
    }

    /// <summary>
    /// Head parts are first placed at the head's origin and then moved under the A or B transform
    /// with their world pose kept. This lines them up with the head while they follow the specific
    /// transform. Nothing is done if either transform is null.
    /// </summary>
    private void RigHeadParts(Transform headTransform, Transform specificTransform, ClothingPart[] parts, bool male, bool verticalOffset) {
        if (headTransform == null || specificTransform == null) {
            return;
        }
        foreach (ClothingPart part in parts) {
            if (part.male == male) {
                part.gameObject.SetActive(true);
                part.transform.SetParent(headTransform);
                part.transform.localScale = Vector3.one;
                part.transform.localRotation = Quaternion.identity;
                part.transform.localPosition = Vector3.zero;
                if (verticalOffset) {
                    // Moves the part by -0.04 along the head's local up axis.
                    part.transform.localPosition += Vector3.up * headVerticalOffset;
                }
                part.transform.SetParent(specificTransform, true);
            } else {
                part.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Each matching part gets identity local scale, rotation and position under the bone. The
    /// prefab layout is not needed here because Recycle restores it later.
    /// </summary>
    private void RigParts(Transform parentTransform, ClothingPart[] parts, bool male) {
        if (parentTransform == null) {
            return;
        }

        foreach (ClothingPart part in parts) {
            if (part.male == male) {
                part.gameObject.SetActive(true);
                part.transform.SetParent(parentTransform);
                part.transform.localScale = Vector3.one;
                part.transform.localRotation = Quaternion.identity;
                part.transform.localPosition = Vector3.zero;
            } else {
                part.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Brings the item back to its prefab state before returning it to the pool. Parts are made
    /// active and put back under this object first, so the saved local values are measured against
    /// this transform again.
    /// </summary>
    public void Recycle() {
        foreach (ClothingPart part in bodyParts) {
            part.gameObject.SetActive(true);
            part.transform.SetParent(this.transform);
        }
        foreach (ClothingPart part in rightArmParts) {
            part.gameObject.SetActive(true);
            part.transform.SetParent(this.transform);
        }
        foreach (ClothingPart part in leftArmParts) {
            part.gameObject.SetActive(true);
            part.transform.SetParent(this.transform);
        }
        foreach (ClothingPart part in rightLegParts) {
            part.gameObject.SetActive(true);
            part.transform.SetParent(this.transform);
        }
        foreach (ClothingPart part in leftLegParts) {
            part.gameObject.SetActive(true);
            part.transform.SetParent(this.transform);
        }
        foreach (ClothingPart part in headParts_A) {
            part.gameObject.SetActive(true);
            part.transform.SetParent(this.transform);
        }
        foreach (ClothingPart part in headParts_B) {
            part.gameObject.SetActive(true);
            part.transform.SetParent(this.transform);
        }

        // Saved values are restored by index, so each part array must keep the same length and
        // order it had in Awake.
        for (int i = 0; i < bodyParts.Length; i++) {
            bodyParts[i].transform.localScale = bodyPartsScale[i];
        }
        for (int i = 0; i < rightArmParts.Length; i++) {
            rightArmParts[i].transform.localScale = rightArmPartsScale[i];
        }
        for (int i = 0; i < leftArmParts.Length; i++) {
            leftArmParts[i].transform.localScale = leftArmPartsScale[i];
        }
        for (int i = 0; i < rightLegParts.Length; i++) {
            rightLegParts[i].transform.localScale = rightLegPartsScale[i];
        }
        for (int i = 0; i < leftLegParts.Length; i++) {
            leftLegParts[i].transform.localScale = leftLegPartsScale[i];
        }
        for (int i = 0; i < headParts_A.Length; i++) {
            headParts_A[i].transform.localScale = headPartsScale_A[i];
        }
        for (int i = 0; i < headParts_B.Length; i++) {
            headParts_B[i].transform.localScale = headPartsScale_B[i];
        }

        for (int i = 0; i < bodyParts.Length; i++) {
            bodyParts[i].transform.localPosition = bodyPartsPosition[i];
        }
        for (int i = 0; i < rightArmParts.Length; i++) {
            rightArmParts[i].transform.localPosition = rightArmPartsPosition[i];
        }
        for (int i = 0; i < leftArmParts.Length; i++) {
            leftArmParts[i].transform.localPosition = leftArmPartsPosition[i];
        }
        for (int i = 0; i < rightLegParts.Length; i++) {
            rightLegParts[i].transform.localPosition = rightLegPartsPosition[i];
        }
        for (int i = 0; i < leftLegParts.Length; i++) {
            leftLegParts[i].transform.localPosition = leftLegPartsPosition[i];
        }
        for (int i = 0; i < headParts_A.Length; i++) {
            headParts_A[i].transform.localPosition = headPartsPosition_A[i];
        }
        for (int i = 0; i < headParts_B.Length; i++) {
            headParts_B[i].transform.localPosition = headPartsPosition_B[i];
        }

        for (int i = 0; i < bodyParts.Length; i++) {
            bodyParts[i].transform.localRotation = bodyPartsRotation[i];
        }
        for (int i = 0; i < rightArmParts.Length; i++) {
            rightArmParts[i].transform.localRotation = rightArmPartsRotation[i];
        }
        for (int i = 0; i < leftArmParts.Length; i++) {
            leftArmParts[i].transform.localRotation = leftArmPartsRotation[i];
        }
        for (int i = 0; i < rightLegParts.Length; i++) {
            rightLegParts[i].transform.localRotation = rightLegPartsRotation[i];
        }
        for (int i = 0; i < leftLegParts.Length; i++) {
            leftLegParts[i].transform.localRotation = leftLegPartsRotation[i];
        }
        for (int i = 0; i < headParts_A.Length; i++) {
            headParts_A[i].transform.localRotation = headPartsRotation_A[i];
        }
        for (int i = 0; i < headParts_B.Length; i++) {
            headParts_B[i].transform.localRotation = headPartsRotation_B[i];
        }

        // Undoes any layer change made while the item was worn, down to all children, before
        // pooling.
        Util.SetLayerRecursively(gameObject, defaultLayer);

        ObjectPoolManager.DestroyPooled(this.gameObject);
    }

    /// <summary>
    /// Only hat, mask, shirt, pants and shoes have a saved selection; every other type, and a
    /// missing key, returns an empty string.
    /// </summary>
    public static string SelectedClothingId(Clothing.Type type) {
        switch (type) {
        case Type.HAT:
            if (PlayerPrefs.HasKey("selectedClothing_Head")) {
                return PlayerPrefs.GetString("selectedClothing_Head");
            }
            break;
        case Type.MASK:
            if (PlayerPrefs.HasKey("selectedClothing_Face")) {
                return PlayerPrefs.GetString("selectedClothing_Face");
            }
            break;
        case Type.SHIRT:
            if (PlayerPrefs.HasKey("selectedClothing_Torso")) {
                return PlayerPrefs.GetString("selectedClothing_Torso");
            }
            break;
        case Type.PANTS:
            if (PlayerPrefs.HasKey("selectedClothing_Legs")) {
                return PlayerPrefs.GetString("selectedClothing_Legs");
            }
            break;
        case Type.SHOES:
            if (PlayerPrefs.HasKey("selectedClothing_Feet")) {
                return PlayerPrefs.GetString("selectedClothing_Feet");
            }
            break;
        }

        return string.Empty;
    }

    /// <summary>
    /// Stores the chosen id for one of the five selectable slots; any other type is ignored.
    /// </summary>
    public static void SelectClothing(Clothing.Type type, string id) {
        switch (type) {
        case Type.HAT:
            PlayerPrefs.SetString("selectedClothing_Head", id);
            break;
        case Type.MASK:
            PlayerPrefs.SetString("selectedClothing_Face", id);
            break;
        case Type.SHIRT:
            PlayerPrefs.SetString("selectedClothing_Torso", id);
            break;
        case Type.PANTS:
            PlayerPrefs.SetString("selectedClothing_Legs", id);
            break;
        case Type.SHOES:
            PlayerPrefs.SetString("selectedClothing_Feet", id);
            break;
        }
    }

    /// <summary>
    /// Stores an empty string instead of deleting the key, so SelectedClothingId returns empty
    /// either way.
    /// </summary>
    public static void DeselectClothing(Clothing.Type type) {
        SelectClothing(type, string.Empty);
    }
}
