/*
 * Scrolls one reel of symbols downward by recycling five image objects over a circular list of
 * item IDs. Init sorts the images top to bottom and fills them around the active item, and Spin
 * starts constant-speed blurred scrolling. Stop restacks the images, puts the landing item stopGap
 * places away and sets a constant deceleration that ends slightly past it. Update then runs
 * STOPPING, then a slow upward BOUNCING back to idlePosition, then IDLE. IsItem and HighlightItem
 * address the five visible rows relative to the active item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controls each individual reel.
/// </summary>
public class SlotReel : MonoBehaviour 
{
	/// <summary>
	/// Links an entry of the ID list to the image showing it; itemObjectIndex is -1 when no image
	/// shows it.
	/// </summary>
	private struct ReelItemInfo
	{
		public int itemObjectIndex;
		public int itemID;
		public int itemPosition;
	}

	private enum ReelState
	{
		IDLE,
		SPINNING,
		STOPPING,
		BOUNCING
	}

	// Inspector variables
	public Sprite[] objects;
	public Sprite[] blurredObjects;

	public Sprite[] goldenObjects;
	public Sprite[] blurredGoldenObjects;

	public float baseSpeed = 1000;
	/// <summary>
	/// Items scrolled past between Stop and landing; bounceDistance is extra travel that BOUNCING
	/// later takes back.
	/// </summary>
	public int stopGap = 5;
	public float bounceDistance = 5;
	public float itemDistance = 55;
	public float topPosition = 107;
	/// <summary>
	/// An active item whose image falls below this y makes MoveItems recycle an image to the top.
	/// </summary>
	public float itemSwitchThreshold = -60;
	public float idlePosition = -3;

	public float itemHeight = 50;
	public float itemWidth = 80;

	private float stoppingSpeed = 1000;

	// Internal status variables
	private ReelState state;
	private UnityEngine.UI.Image[] objectImages;
	private ReelItemInfo[] items;
	private int activeItem;

	private int stopItem;
	private bool isBlurred;
	private float speed;
	private float stopDistance;

	private bool isGolden;

	public int targetItem
	{
		get { return stopItem; }
	}

	public void Init(int [] itemIDs, bool isGolden)
	{
		// Integer Random.Range excludes the upper bound, so any index of itemIDs can be the start.
		Init(itemIDs, isGolden, UnityEngine.Random.Range(0, itemIDs.Length));
	}

	public void Init(int [] itemIDs, bool isGolden, int activeItemId)
	{
		int total = itemIDs.Length;
		items = new ReelItemInfo[total];

		for (int i = 0; i < total; ++i)
		{
			items[i].itemID = itemIDs[i];
			items[i].itemPosition = i;
			items[i].itemObjectIndex = -1; 
		}

		objectImages = GetComponentsInChildren<UnityEngine.UI.Image>();
		// Sorted by descending local y so objectImages[0] is the topmost image; PopulateItems
		// relies on this order.
		Array.Sort(objectImages, (a, b) => { return -Comparer<float>.Default.Compare(a.transform.localPosition.y, b.transform.localPosition.y); } );
		activeItem = activeItemId;
		stopItem = activeItem;

		this.isGolden = isGolden;

		PopulateItems();
	}

	public void Spin()
	{
		state = ReelState.SPINNING;

		speed = baseSpeed;
		SetItemsBlurred(true);
	}

	public float Stop(int itemIndex)
	{
		state = ReelState.STOPPING;

        InvalidateItems ();

		stopItem = itemIndex;
		// The active item starts stopGap ahead of the target: stopGap 5 and stopping on 18 in a
		// 20-item reel makes it 3 after wrapping.
		activeItem = GetItemIndex(itemIndex + stopGap);

		PopulateItems();

		// With defaults the middle image sits at -3, so windowToCurrentItem is 0. That gives
		// stopDistance 280 and, at speed 1000, deceleration -1000²/560 ≈ -1786. The returned
		// 2*(280-5)/1000 = 0.55 s is the stopping time over the distance without the overshoot.
		stopDistance = stopGap * itemDistance;

		// display space from top of the window to current active item
		float windowToCurrentItem = objectImages[items[activeItem].itemObjectIndex].transform.localPosition.y + Mathf.Abs(idlePosition);
		stopDistance += windowToCurrentItem + bounceDistance;
		stoppingSpeed = -Mathf.Pow(speed, 2) / (2f * stopDistance);
        return (0-speed)/(-Mathf.Pow(speed, 2) / (2f * (stopDistance - bounceDistance)));
    }

    public float Stop(int topItem, int middleItem, int bottomItem)
    {
        state = ReelState.STOPPING;

        InvalidateItems ();

		// The current active item becomes the landing item, and its neighbours get the requested
		// top, middle and bottom IDs before the images are filled.
		stopItem = activeItem;
		activeItem = GetItemIndex(activeItem + stopGap);

        items[GetItemIndex(stopItem - 1)].itemID = topItem;
		items[stopItem].itemID = middleItem;
		items[GetItemIndex(stopItem + 1)].itemID = bottomItem;

		PopulateItems();

		stopDistance = stopGap * itemDistance;

		// display space from top of the window to current active item
		float windowToCurrentItem = objectImages[items[activeItem].itemObjectIndex].transform.localPosition.y + Mathf.Abs(idlePosition);
		stopDistance += windowToCurrentItem + bounceDistance;
		stoppingSpeed = -Mathf.Pow(speed, 2) / (2f * stopDistance);
        return (0-speed)/(-Mathf.Pow(speed, 2) / (2f * (stopDistance - bounceDistance)));
	}

	public bool IsItem(int itemID, int position)
	{
		// Position 2 is the active item, 0 and 1 are above it and 3 and 4 below, matching
		// PopulateItems.
		int index = GetItemIndex(activeItem + position - 2);

		return items[index].itemID == itemID;
	}

	public void HighlightItem(int position)
	{
		int index = GetItemIndex(activeItem + position - 2);
		int objectIndex = items[index].itemObjectIndex;
        
		Animator animator = objectImages[objectIndex].GetComponent<Animator>();
		animator.Play("ReelItemHighlight", -1, 0f);
	}

    private void Update()
    {
		switch (state)
		{
			case ReelState.STOPPING:

				// Caps this frame's speed so the step never passes the remaining distance.
				if (stopDistance - speed * Time.deltaTime < 0f)
					speed = stopDistance / Time.deltaTime;

				MoveItems();

				stopDistance -= speed * Time.deltaTime;
				speed += stoppingSpeed * Time.deltaTime;

				// Sharp sprites return once the reel slows below 400 units per second.
				if (isBlurred && speed < 400f)
					this.SetItemsBlurred(false);

				if (speed <= 0f)
				{	
					speed = 0f;
					AudioManager.Instance.PlaySound(AudioManager.SoundClip.RouletteSpinEnd);
					HapticFeedback.instance.Execute(HapticFeedbackMode.WEAK_BUMP);
					state = ReelState.BOUNCING;
				}
				break;

			case ReelState.SPINNING:

				MoveItems();

				break;

			case ReelState.BOUNCING:

				// Drifts the images up at 15 units per second until the landing item reaches
				// idlePosition, then snaps it there: at y -2.5 the shift is 0.5, leaving it at -3.
				for (int i = 0; i < objectImages.Length; ++i)
				{
					Vector3 pos = objectImages[i].transform.localPosition;
					pos.y += 15f * Time.deltaTime;
					objectImages[i].transform.localPosition = pos;
				}

				Vector3 position = objectImages[items[stopItem].itemObjectIndex].transform.localPosition;

				if (position.y >= idlePosition)
				{
                    float windowToCurrentItem = objectImages[items[stopItem].itemObjectIndex].transform.localPosition.y + Mathf.Abs(idlePosition);

					for (int i = 0; i < objectImages.Length; ++i)
					{
						Vector3 pos = objectImages[i].transform.localPosition;
						pos.y -= windowToCurrentItem;
						objectImages[i].transform.localPosition = pos;
                    }
                    
					state = ReelState.IDLE;
				}
				break;
		}
    }

    private void MoveItems()
    {
        for (int i = 0; i < objectImages.Length; ++i)
        {
            Vector3 pos = objectImages[i].transform.localPosition;
            pos.y -= speed * Time.deltaTime;
            objectImages[i].transform.localPosition = pos;
        }

        // Recycles the bottom image, two below the active item, to the item three above it and
        // lifts it by five item distances. The active item then steps back one; the loop repeats
        // as often as one fast frame needs.
        while (objectImages[items[activeItem].itemObjectIndex].transform.localPosition.y < itemSwitchThreshold)
        {
			int index = GetItemIndex(activeItem + 2);
			int imageIndex = items[index].itemObjectIndex;

			PopulateItem(GetItemIndex(activeItem - 3), imageIndex);
			PopulateItem(index, -1);

            activeItem = GetItemIndex(activeItem - 1);

            Vector3 pos = objectImages[imageIndex].transform.localPosition;
			pos.y += 5 * itemDistance;
			objectImages[imageIndex].transform.localPosition = pos;
        }
    }

	private void SetItemsBlurred(bool isBlurred)
	{
		this.isBlurred = isBlurred;

		// Re-renders only items that currently have an image.
		for (int i = 0; i < items.Length; ++i)
		{
			if (items[i].itemObjectIndex > -1)
			{
				this.UpdateItem(i, items[i].itemObjectIndex);
			}
		}
	}

    private void PopulateItems()
    {
        // The two items before the active one go to top images 0 and 1, the active item to middle
        // image 2, and the next two to 3 and 4.
        PopulateItem(GetItemIndex(activeItem - 2), 0);
        PopulateItem(GetItemIndex(activeItem - 1), 1);
        PopulateItem(GetItemIndex(activeItem), 2);
        PopulateItem(GetItemIndex(activeItem + 1), 3);
        PopulateItem(GetItemIndex(activeItem + 2), 4);
    }

    private void InvalidateItems()
    {
        // Restacks the images from topPosition down in itemDistance steps, giving 107, 52, -3,
        // -58, -113 with defaults. It also detaches them from the five items around the active
        // one.
        float yPosition = topPosition;

        for (int i = 0; i < objectImages.Length; ++i)
        {
            Vector3 pos = objectImages[i].transform.localPosition;
            pos.y = yPosition;
            objectImages[i].transform.localPosition = pos;

            yPosition -= this.itemDistance;
        }

        PopulateItem(GetItemIndex(activeItem - 2), -1);
        PopulateItem(GetItemIndex(activeItem - 1), -1);
        PopulateItem(GetItemIndex(activeItem), -1);
        PopulateItem(GetItemIndex(activeItem + 1), -1);
        PopulateItem(GetItemIndex(activeItem + 2), -1);
    }

	private void PopulateItem(int index, int imageIndex)
	{
		items[index].itemObjectIndex = imageIndex;
		
		if (imageIndex > -1)
		{
			this.UpdateItem(index, imageIndex);
		}
	}

	private void UpdateItem(int index, int imageIndex)
	{
        var rectTransform = objectImages[imageIndex].gameObject.GetComponent<RectTransform>();

        // Sprite arrays are indexed by item ID, so each ID must be a valid index into the golden
        // or regular arrays in use.
        Sprite blurredSprite = isGolden ? blurredGoldenObjects[items[index].itemID] : blurredObjects[items[index].itemID];
		Sprite unblurredSprite = isGolden ? goldenObjects[items[index].itemID] : objects[items[index].itemID];
		objectImages[imageIndex].sprite = isBlurred ? blurredSprite : unblurredSprite;
		Transform glow = objectImages[imageIndex].transform.Find("Glow");
		if (glow != null) { 
            glow.GetComponent<UnityEngine.UI.Image>().sprite = objectImages[imageIndex].sprite;
        }

		if (isBlurred) { 
			float factor = 1;
			float unblurredRatio = unblurredSprite.rect.width/unblurredSprite.rect.height;
			float blurredRatio = blurredSprite.rect.width / blurredSprite.rect.height;
			// Resizes only when the sharp sprite is wider than the blurred one by over 0.05. With
			// an 80x50 slot (1.6), sharp 2.0 and blurred 1.5, the factor is 2.0 and the width
			// becomes 160.
			if (unblurredRatio - blurredRatio > 0.05f) {
				// Current and target aspect ratio differ, adjust object size to fill the same space
				//		 so that we don't show filler images
				float setupRatio = itemWidth / itemHeight;
				// When the slot's orientation is opposite to both sprites, the default size is
				// used instead.
				if ((setupRatio < 1 && unblurredRatio>1 && blurredRatio>1) 
					|| (setupRatio > 1 && unblurredRatio<1 && blurredRatio<1)) {
					// current and target are same orientation, and setup orientation is opposite
					//   in such case we revert to default size
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, itemHeight);
					rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, itemWidth);
				} else {
					// regular resize
					if (unblurredRatio > 1) {
						factor = unblurredRatio;
					} else {
						factor = 1 / unblurredRatio;
					}

					if (unblurredRatio < setupRatio) {
                        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, itemHeight * factor);
					} else {
                        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, itemWidth * factor);
					}
				}
			}
		} else { 
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, itemHeight);
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, itemWidth);
		}
	}

	private int GetItemIndex(int index)
	{
		// Wraps by one length only, so offsets must stay within one reel length of the range: -2
		// in a 20-item reel gives 18.
		if (index < 0) 
			index = items.Length + index;
		else if (index >= items.Length) 
			index -= items.Length;

		return index;
	}
}
