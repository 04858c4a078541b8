/*
 * Builds and positions a full-screen tint mesh with a nine-sliced opening. A 5x5 grid of quads
 * (100 vertices) spans the screen: the middle 3x3 cells map to the sliced sprite's UV slices, and
 * the outer ring of cells maps to the whole texture. CreateTintMesh allocates the vertices, colors
 * and UVs and splits the quads into two submeshes. SetTintPosition then rewrites the positions of
 * those same 100 vertices whenever the target moves, so it needs the 100-entry vertices array that
 * CreateTintMesh allocates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TintMeshControllerSliced : TintMeshController
{
	private UISlicedSprite _slicedSprite;
	private Rect _innerSpriteRect;
	private Rect _outerSpriteRect;

	public TintMeshControllerSliced(Transform parent, UISlicedSprite sprite, Material tintMaterial, Camera uiCamera, UIRoot root)
	:base(parent, sprite, tintMaterial, uiCamera, root)
	{
		_slicedSprite = sprite;
		
		// The inner and outer rects are read once here as struct copies, so they do not follow
		// later changes to spriteName.
		_innerSpriteRect = _slicedSprite.atlas.GetSprite(_slicedSprite.spriteName).inner;
		_outerSpriteRect = _slicedSprite.atlas.GetSprite(_slicedSprite.spriteName).outer;
	}

	
	public override void SetTintPosition(Vector3 position, Vector3 scale)
	{
		Rect screenSize = GUIUtils.GetScreenSize(_uiCamera, _root);
		float screenWidth = screenSize.width;
		float screenHeight = screenSize.height;
		
		float halfWidht = screenWidth / 2;
		float halfHeight = screenHeight / 2;
		
		Vector3 halfScale = scale / 2.0f;
		
		// dX and dY are how much the requested size exceeds the sprite's atlas size. Only the
		// inner rect takes up this excess. Example: outer 40x40, inner 20x20, border 10 and scale
		// 100x60 give dX 60 and dY 20, so the inner rect is 80x40 and starts 10 in from the outer
		// corner.
		float dX = scale.x - _outerSpriteRect.width;
		float dY = scale.y - _outerSpriteRect.height;
		
		Rect screenRect = new Rect(-halfWidht, -halfHeight, screenWidth, screenHeight);
		Rect outerRect = new Rect(position.x - halfScale.x, position.y - halfScale.y, scale.x, scale.y);
		Rect innerRect = new Rect(position.x - halfScale.x + _slicedSprite.border.x, position.y - halfScale.y + _slicedSprite.border.y, _innerSpriteRect.width + dX, _innerSpriteRect.height + dY);

		// These are six breakpoints per axis, running from the screen edge through the outer and
		// inner sprite edges to the far screen edge. Each consecutive pair bounds one of the 5
		// columns and 5 rows.
		Vector3[] points = new Vector3[6];
		points[0] = new Vector3(screenRect.xMin, screenRect.yMin);
		points[1] = new Vector3(outerRect.xMin, outerRect.yMin);
		points[2] = new Vector3(innerRect.xMin, innerRect.yMin);
		points[3] = new Vector3(innerRect.xMax, innerRect.yMax);
		points[4] = new Vector3(outerRect.xMax, outerRect.yMax);
		points[5] = new Vector3(screenRect.xMax, screenRect.yMax);

		int currentVertexIndex = 0;
		
		// j picks the column (x) and i picks the row (y). Each cell writes (xMin,yMin),
		// (xMax,yMin), (xMin,yMax), (xMax,yMax) in that order, which matches the UV and index
		// layout in CreateTintMesh.
		for (int j = 0; j < 5; j++)
		{
			for (int i = 0; i < 5; i++)
			{
				vertices[currentVertexIndex] 		= new Vector3(points[j].x	, points[i].y);
				vertices[currentVertexIndex + 1] 	= new Vector3(points[j + 1].x, points[i].y);
				vertices[currentVertexIndex + 2] 	= new Vector3(points[j].x	, points[i + 1].y);
				vertices[currentVertexIndex + 3] 	= new Vector3(points[j + 1].x, points[i + 1].y);
				
				currentVertexIndex += 4;
			}
		}
		
		SetupColliders(outerRect);
		
		UpdateVertices();
	}

	protected override Mesh CreateTintMesh()
	{
		Mesh mesh = new Mesh();
		
		vertices = new Vector3[100];
		colors = new Color[100];
		List<int> indices1 = new List<int>();
		List<int> indices2 = new List<int>();
		Vector2[] uvs = new Vector2[100];
		
		for (int i = 0; i < 100; i++)
		{
			colors[i] = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}
		
		List<int> pointOffsets = new List<int>();
		
		int pointIndex = 0;
		
		// This is one texel in u, used to pull the outer UV edges in by a texel; the texture width
		// is used for v as well.
		float uv = 1.0f / _slicedSprite.atlas.texture.width;
		
		Vector2[] uvPoints = new Vector2[4];
		
		uvPoints[0] = new Vector2(_slicedSprite.outerUV.xMin + uv, _slicedSprite.outerUV.yMin + uv);
		uvPoints[1] = new Vector2(_slicedSprite.innerUV.xMin, _slicedSprite.innerUV.yMin);
		uvPoints[2] = new Vector2(_slicedSprite.innerUV.xMax, _slicedSprite.innerUV.yMax);
		uvPoints[3] = new Vector2(_slicedSprite.outerUV.xMax - uv, _slicedSprite.outerUV.yMax - uv);
		
		for (int j = 0; j < 5; j++)
		{
			// pointIndex advances by 4 in the loop header, so the continue branches below still
			// move on to the next quad.
			for (int i = 0; i < 5; pointIndex += 4, i++)
			{
				// Cells in the first or last column or row lie outside the outer rect and get the
				// full 0..1 texture; only the middle 3x3 cells sample the sprite.
				if (j == 0 || j == 4)
				{
					uvs[pointIndex]		= new Vector2(0.0f, 0.0f);
					uvs[pointIndex + 1]	= new Vector2(1.0f, 0.0f);
					uvs[pointIndex + 2]	= new Vector2(0.0f, 1.0f);
					uvs[pointIndex + 3]	= new Vector2(1.0f, 1.0f);
					continue;
				}
				
				if (i == 0 || i == 4)
				{
					uvs[pointIndex]		= new Vector2(0.0f, 0.0f);
					uvs[pointIndex + 1]	= new Vector2(1.0f, 0.0f);
					uvs[pointIndex + 2]	= new Vector2(0.0f, 1.0f);
					uvs[pointIndex + 3]	= new Vector2(1.0f, 1.0f);
					continue;
				}
				
				// The pairs uvPoints[j-1]..uvPoints[j] and uvPoints[i-1]..uvPoints[i] pick the
				// slice. For example, j=1, i=1 maps the outer-min corner to the inner-min corner,
				// and j=2, i=2 maps the sprite's inner area.
				uvs[pointIndex]		= new Vector2(uvPoints[j - 1].x	, uvPoints[i - 1].y);
				uvs[pointIndex + 1]	= new Vector2(uvPoints[j].x		, uvPoints[i - 1].y);
				uvs[pointIndex + 2]	= new Vector2(uvPoints[j - 1].x	, uvPoints[i].y);
				uvs[pointIndex + 3]	= new Vector2(uvPoints[j].x		, uvPoints[i].y);
				
				pointOffsets.Add(pointIndex);
			}
		}
		
		int offset = 0;
		
		// There are 25 iterations, one per quad, with offsets 0, 4, … 96. Triangles (3,1,0) and
		// (2,3,0) share the diagonal from vertex 0 to vertex 3. Sprite cells go to submesh 0 and
		// the surrounding ring goes to submesh 1.
		for (int i = 0; i < (vertices.Length / 4) * 6; i += 6)
		{
			List<int> list = pointOffsets.Contains(offset) ? indices2 : indices1;
			
			list.Add(offset + 3);
			list.Add(offset + 1);
			list.Add(offset + 0);
			list.Add(offset + 2);
			list.Add(offset + 3);
			list.Add(offset + 0);
			
			offset += 4;
		}
		
		mesh.subMeshCount = 2;
		mesh.vertices = vertices;
		mesh.SetTriangles(indices2.ToArray(), 0);
		mesh.SetTriangles(indices1.ToArray(), 1);
		mesh.uv = uvs;
		mesh.colors = colors;
		
		return mesh;
	}
}
