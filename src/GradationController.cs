/*
 * UI mesh effect that tints the graphic with two colors, colorTop and colorBottom, by rewriting
 * vertex colors.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GradationController : BaseMeshEffect
{
	public Color colorTop = Color.white;
	public Color colorBottom = Color.white;

	override public void ModifyMesh(VertexHelper vh)
	{
		if (!IsActive())
		{
			return;
		}

		List<UIVertex> vertices = new List<UIVertex>();
		vh.GetUIVertexStream(vertices);
		Gradation(vertices);
		vh.Clear();
		vh.AddUIVertexTriangleStream(vertices);
	}

	void Gradation(List<UIVertex> vertices)
	{
		for (int i = 0; i < vertices.Count; i++)
		{
			UIVertex vertex = vertices[i];
			// The stream holds six vertices per quad; positions 0, 1 and 5 of each group take
			// colorTop, and the other three take colorBottom.
			vertex.color = (i % 6 == 0 || i % 6 == 1 || i % 6 == 5) ? colorTop : colorBottom;
			vertices[i] = vertex;
		}
	}

}
