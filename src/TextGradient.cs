using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic; 

[AddComponentMenu ("UI/Effects/Gradient")]
public class TextGradient : BaseMeshEffect 
{
	[SerializeField]
	private Color32 topColor = Color.white;
	
	[SerializeField]
	private Color32 bottomColor = Color.black;

	/// <summary>
	/// Recolours UI geometry with a vertical gradient from bottomColor at the lowest vertex to
	/// topColor at the highest.
	/// </summary>
	public override void ModifyMesh (VertexHelper vh) 
	{
		if (!IsActive ())
		{
			return;
		}

		List<UIVertex> vertexList = new List<UIVertex>();
		vh.GetUIVertexStream(vertexList);
		ModifyVertices (vertexList);
		vh.Clear ();
		// The recoloured list is a triangle stream, so the helper is cleared and rebuilt from
		// triangles rather than edited in place.
		vh.AddUIVertexTriangleStream(vertexList);
	}

	/// <summary>
	/// The first pass finds the lowest and highest y values. The second sets each vertex's colour
	/// by its relative height: with bottomY 0 and topY 20, a vertex at y 5 gets t 0.25, a quarter
	/// of the way toward topColor.
	/// </summary>
	public void ModifyVertices (List<UIVertex> vertexList)
	{
		int count = vertexList.Count;
		if (count == 0)
		{
			return;
		}

		float bottomY = vertexList[0].position.y;
		float topY = vertexList[0].position.y;

		for (int i = 1; i < count; i++) 
		{
			float y = vertexList[i].position.y;
			if (y > topY) 
			{
				topY = y;
			}
			else if (y < bottomY) 
			{
				bottomY = y;
			}
		}
		
		float height = topY - bottomY;
						
		for (int i = 0; i < vertexList.Count; i++) 
		{
			UIVertex vertex = vertexList[i];
			vertex.color = Color32.Lerp(bottomColor, topColor, (vertex.position.y - bottomY) / height);
			vertexList[i] = vertex;
		}
	}
}
