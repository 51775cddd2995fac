/*
 * Places child transforms on a grid of fixed-size cells, filling each row left to right, either at
 * once or through DOTween moves, and sets the parent LayoutElement's minimum height to fit the
 * rows used. Setting dirty defers a full relayout to the next LateUpdate.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LooseGridLayout : MonoBehaviour
{
	public Vector2 cellSize;
	public Vector2 spacing;

	[Header("Padding")]
	public int left;
	public int top;

	[Header("Misc")]
	[Tooltip("Set it to -1 for unlimited")]
	public int rows;
	public int columns;
	public bool debug;
	public float animationTime = 0.8f;
	public Ease easing = Ease.InOutFlash;

	/// <summary>
	/// When set, LateUpdate relays out all children without animation and clears the flag.
	/// </summary>
	[HideInInspector]
	public bool dirty;

	void LateUpdate()
	{
		if (dirty)
		{
			UpdateChildren();
			dirty = false;
		}
	}

	public void UpdateChildren(bool animate = false)
	{
		int row = 0;
		int col = 0;
		foreach (Transform t in transform)
		{
			SetPosition(t, CalculatePosition(col, row), animate);

			// col wraps at columns, so with columns 3 children 0 to 2 fill row 0 and 3 to 5 fill
			// row 1; with rows at -1 row never matches and every child is placed.
			if (++col == columns)
			{
				col = 0;
				row++;
			}

			if (row == rows)
			{
				break;
			}
		}

		// Height covers row + 1 cells plus row gaps, e.g. cell height 100, spacing 10 and row 2
		// give 200 + 100 + 20 = 320.
		GetComponentInParent<LayoutElement>().minHeight = (row * cellSize.y) + cellSize.y + (row * spacing.y);
	}

	public void UpdateChild(int index, bool animate = false)
	{
		var child = transform.GetChild(index);
		UpdateChild(child, animate);
	}

	public void UpdateChild(Transform child, bool animate = false)
	{
		var index = child.GetSiblingIndex();
		var x = index % columns;
		var y = index / columns;

		SetPosition(child, CalculatePosition(x, y), animate);
	}

	public void UpdateChild(Transform child, int index, bool animate = false)
	{
		var x = index % columns;
		var y = index / columns;

		SetPosition(child, CalculatePosition(x, y), animate);
	}

	public virtual Vector3 CalculatePosition(int column, int row)
	{
		// X is the cell centre plus left padding and y steps downward from -top. With cell
		// (100,100), spacing (10,10), left 5 and top 0, column 2 row 1 gives (275, -110).
		return new Vector3(cellSize.x / 2 + column * cellSize.x + spacing.x * column + left, (-1 * row * cellSize.y) - (spacing.y * row) - top, 0);
	}

	public virtual void SetPosition(Transform t, Vector3 position, bool animate = false)
	{
		if (animate)
		{
			Animate(t, position);
		}
		else
		{
			t.localPosition = position;
		}
	}

	public virtual void Animate(Transform t, Vector3 position)
	{
		t.DOLocalMove(position, animationTime).SetEase(easing);
	}
}
