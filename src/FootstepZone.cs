/*
 * Maps surfaces to footstep sounds and navigation area masks to surfaces. The static level and
 * default surface are shared by all callers.
 */
using UnityEngine;
using UnityEngine.AI;

public class FootstepZone : MonoBehaviour 
{
	public static SurfaceType defaultSurface = SurfaceType.Grass;

	/// <summary>
	/// Only the bit-4 case in NavMaskToSurfaceType reads this value.
	/// </summary>
	public static Level level;

	public SurfaceType surfaceType;

	/// <summary>
	/// tickTock alternates between the two sound variants of each surface. Surfaces without a case,
	/// such as Metal, fall through to the metal sounds.
	/// </summary>
	public static GameSound SurfaceToGameSound(SurfaceType surface, bool tickTock)
	{
		switch(surface)
		{
			case SurfaceType.Grass: return tickTock ? GameSound.NPC_Footstep_Grass_2 : GameSound.NPC_Footstep_Grass_1;
			case SurfaceType.Snow: return tickTock ? GameSound.NPC_Footstep_Snow_2 : GameSound.NPC_Footstep_Snow_1;
			case SurfaceType.Sand: return tickTock ? GameSound.NPC_Footstep_Sand_2 : GameSound.NPC_Footstep_Sand_1;
			case SurfaceType.Tile: return tickTock ? GameSound.NPC_Footstep_Tile_2 : GameSound.NPC_Footstep_Tile_1;
			case SurfaceType.Wood: return tickTock ? GameSound.NPC_Footstep_Wood_2 : GameSound.NPC_Footstep_Wood_1;
			case SurfaceType.Stone: return tickTock ? GameSound.NPC_Footstep_Stone_2 : GameSound.NPC_Footstep_Stone_1;
			case SurfaceType.Marsh: return tickTock ? GameSound.NPC_Footstep_Marsh_2 : GameSound.NPC_Footstep_Marsh_1;
			case SurfaceType.Dock: return tickTock ? GameSound.NPC_Footstep_Dock_2 : GameSound.NPC_Footstep_Dock_1;
			case SurfaceType.Ice: return tickTock ? GameSound.NPC_Footstep_Ice_2 : GameSound.NPC_Footstep_Ice_1;
			default: return tickTock ? GameSound.NPC_Footstep_Metal_2 : GameSound.NPC_Footstep_Metal_1;
		}
	}

	public static SurfaceType NavMaskToSurfaceType(int mask)
	{
		// The mask must be a single area bit, and any combination of bits or an unlisted bit falls
		// through to Grass. Example: 1 << 5, which is 32, gives Sand.
		switch(mask)
		{
			case 1 << 4: 
				// On MAP4 the bit-4 area counts as snow.
				if(level == Level.MAP4) return SurfaceType.Snow;
				return SurfaceType.Grass;
			case 1 << 5: return SurfaceType.Sand;
			case 1 << 6: return SurfaceType.Metal;
			case 1 << 7: return SurfaceType.Snow;
			case 1 << 8: return SurfaceType.Stone;
			case 1 << 9: return SurfaceType.Tile;
			case 1 << 10: return SurfaceType.Wood;
			case 1 << 11: return SurfaceType.Sand;
			case 1 << 12: return SurfaceType.Marsh;
			case 1 << 13: return SurfaceType.Dock;
			case 1 << 14: return SurfaceType.Stone;
			case 1 << 15: return SurfaceType.Ice;
			case 1 << 16: return SurfaceType.Ice;
			case 1 << 17: return SurfaceType.Stone;
			default: return SurfaceType.Grass;
		}
	}
}
