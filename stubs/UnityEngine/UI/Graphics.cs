// Stand-in for UnityEngine.UI graphics (Graphic, Text, Image, mesh effects): they keep their state and draw nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		private string m_Text = string.Empty;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}
	}

	public class Image : Graphic
	{
		private float m_FillAmount = 1f;

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
	}

	public class VertexHelper
	{
		private List<UIVertex> stream = new List<UIVertex>();

		public void Clear()
		{
			stream.Clear();
		}

		public void GetUIVertexStream(List<UIVertex> output)
		{
			output.Clear();
			output.AddRange(stream);
		}

		public void AddUIVertexTriangleStream(List<UIVertex> verts)
		{
			stream.AddRange(verts);
		}
	}

	public abstract class BaseMeshEffect : UIBehaviour
	{
		public abstract void ModifyMesh(VertexHelper vh);
	}

	public class Outline : BaseMeshEffect
	{
		public Color effectColor = new Color(0f, 0f, 0f, 0.5f);

		/// <summary>
		/// Empty here: Unity's Outline adds offset copies of the vertices in effectColor; here the
		/// mesh stays as it is.
		/// </summary>
		public override void ModifyMesh(VertexHelper vh)
		{
		}
	}
}
