// Stand-in for VoxelBusters Native Plugins sharing: the share sheet completes at once as shared.
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
	public enum eShareResult
	{
		CLOSED,
		SHARED
	}

	public class ShareSheet
	{
		public string Text;
		public Texture2D Image;

		public void AttachImage(Texture2D image)
		{
			Image = image;
		}
	}

	public class Sharing
	{
		public delegate void SharingCompletion(eShareResult result);

		/// <summary>
		/// Shows nothing and always reports SHARED at once, so CLOSED never comes.
		/// </summary>
		public void ShowView(ShareSheet sheet, SharingCompletion onCompletion)
		{
			Debug.Log("Share sheet: " + sheet.Text + (sheet.Image != null ? " [image]" : "") + " -> shared");
			if (onCompletion != null)
			{
				onCompletion(eShareResult.SHARED);
			}
		}
	}
}

public static class NPBinding
{
	public static readonly VoxelBusters.NativePlugins.Sharing Sharing = new VoxelBusters.NativePlugins.Sharing();
}
