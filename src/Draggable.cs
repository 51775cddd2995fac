/*
 * Drives one card slot of the player's hand. It greys the card and fills an overlay while energy
 * is short, and turns a drag onto the map into a summon request. Init binds the slot to a hand
 * controller and match processor, after which Update refreshes usability every frame. Selection
 * goes through the hand controller. While dragging, MoveElement builds a translucent ghost of the
 * card's units, snaps it to a placeable map position and keeps that in lastGoodPos. On release
 * Spawn reserves energy and sends or queues a UseCardCommand, and waitingForResponse then blocks
 * input until UpdateCard runs.
 */
using System;
using Lockstep;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Object = System.Object;

public class Draggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler {
	// Static

	static Material grayscale;


	// Public

	public int handIndex;


	// Private

	private const int CARD_MOVE = 15;
	
	/// <summary>
	/// Stays -1 until Init; used for placement checks, map colours, ghost skins and the command's
	/// player.
	/// </summary>
	private int playerId = -1;
	[SerializeField]
	private UnityEngine.Vector3 startPosition;

	private GameObject ghost;
	/// <summary>
	/// Last snapped placement, handed to Spawn on drag end; reset to zero whenever the ghost is
	/// removed or the card is refreshed.
	/// </summary>
	private Vector2d lastGoodPos = Vector2d.zero;
	private Map map;
	private Card card;
	private MatchProcessor player;
	private HandController handController;
	private bool usable = true;
	/// <summary>
	/// Set once a command is sent; selection and dragging are ignored until UpdateCard clears it
	/// and releases the reserved energy.
	/// </summary>
	private bool waitingForResponse = false;

	private Text costText;
	private Image cardImage;
	private Image fillImage;
	private Image costImage;
	private CanvasGroup canvasGroup;
	/// <summary>
	/// Set by Select, cleared by OnDeselected or CancelDragging; drag movement does nothing while
	/// false.
	/// </summary>
	private bool selected;
	private Color originalCostColor;
	private Animator animator;



	//INITIALIZERS
	void Awake()
	{
		if (grayscale == null)
		{
			grayscale = Resources.Load("Shaders/Grayscale", typeof(Material)) as Material;
		}

		costText = GetComponentInChildren<Text> ();
		originalCostColor = costText.color;
		cardImage = GetComponent<Image> ();
		fillImage = transform.Find ("FillImage").GetComponent<Image> ();
		costImage = transform.Find ("CostIcon").GetComponent<Image> ();
		canvasGroup = GetComponent<CanvasGroup> ();

		animator = GetComponent<Animator>();

		// usable starts true, so this call takes the changed-state branch and greys the card until
		// Update sees enough energy.
		SetUsable (false);
	}

	void Start () 
	{
		// The Map is found by object name once, after all Awake calls have run.
		this.map = GameObject.Find("Map").GetComponent<Map>();
	}

	void Update () 
	{
		// player is null until Init, so nothing is refreshed before the slot is bound.
		if(this.player != null)
		{
			SetUsable(this.player.energy >= this.card.data.summonCost);
			// Example: 3 energy against a cost of 5 gives 0.6, so UpdateOverlayFill leaves 40% of
			// the overlay filled.
			UpdateOverlayFill(this.player.energy.ToFloat() / card.data.summonCost.ToFloat());
		}
	}

	public void Init(HandController hController, MatchProcessor player, int playerId)
	{
		this.handController = hController;
		this.player = player;		
		this.playerId = playerId;
		// animate is false, so the first card shown in the slot skips the appear animation.
		UpdateCard(false);				
	}

	//ANUNITYZERS
	public void OnPointerDown (PointerEventData eventData)
	{
		// Pointer down may toggle: a second press on the already selected card deselects it.
		Select(deselectable: true);
	}

	public void OnBeginDrag(PointerEventData eventData) 
	{
		if (Testing.playingReplay)
		{
			PlayDebugMessage();
			return;
		}

		if(this.waitingForResponse) 
		{
			return;
		}

		// A drag never deselects, so dragging an already selected card keeps it selected.
		Select(deselectable: false);			
	}

	public void OnDrag(PointerEventData eventData) 
	{	
		if(Testing.playingReplay || this.waitingForResponse) 
		{
			return;
		}

		// Dragging animation
		if (!selected)
		{
			return;
		}				

		// Lifts the ghost above the finger by an integer share of the screen height, e.g. 1080 /
		// 15 = 72 pixels.
		float yOffset = Screen.height / CARD_MOVE;

		UnityEngine.Vector3 pos = Camera.main.ScreenToWorldPoint(new UnityEngine.Vector3(eventData.position.x, eventData.position.y + yOffset, 1));
		// The card follows the raw screen position, while the ghost uses the lifted world point.
		transform.position = eventData.position;
		this.MoveElement(pos);
	}

	public void OnEndDrag(PointerEventData eventData) 
	{
		if(Testing.playingReplay || this.waitingForResponse) 
		{
			return;
		}

		// Spawn returns false when no ghost exists, such as after the card was dragged back to the
		// hand, so the card then stays selected.
		if(this.Spawn(this.lastGoodPos))
		{
			Deselect();
		}			
	}

	//Used to spawn the cards
	private void MoveElement(UnityEngine.Vector3 pos) 
	{
		if (!selected)
		{
			return;
		}

		Vector2d position = new Vector2d(pos);		
		bool insidePlayableArea = this.map.IsInsidePlayableArea(position);

		// The ghost exists only while the pointer is over the playable map and not over UI;
		// leaving either removes it and shows the card again.
		if (insidePlayableArea && !IsPointerOverGameObject()) 
		{
			if(!this.ghost) 
			{
				CreateGhost();
			}

			this.Snap(position);

		} 
		else if(this.ghost) 
		{
			OnDraggedGhostToHand();
		}
	}

	// If for some unknow reason our ghost don't exist anymore
	private bool DoesGhostExist()
	{
		if(this.ghost == null)
		{
			DestroyGhost();
			lastGoodPos = Vector2d.zero;
			Debug.LogError("Investigate this issue!");

			return false;
		}

		return true;
	}

	// If for some unknow reason our childrens don't exist anymore
	private bool DoGhostChildrenExist()
	{
		Transform unit = this.ghost.transform.FindDeepChild("UnitPlaceholder");
		Transform billboard = this.ghost.transform.FindDeepChild("GhostBillboard");

		if(unit == null || billboard == null)
		{
			DestroyGhost();
			lastGoodPos = Vector2d.zero;
			Debug.LogError("Investigate this issue! 2");

			return false;
		}
		return true;
	}

	// Snap to grid
	private bool Snap(Vector2d position) 
	{
		if(!DoesGhostExist())
		{
			return false;
		}

		// First moves to the nearest position the map accepts for this player and ghost, then
		// aligns that to the grid.
		lastGoodPos = map.FindClosestPlacablePosition(position, ghost, playerId, false);		
		lastGoodPos = map.GetSnapPosition(lastGoodPos);

		Transform unit = this.ghost.transform.FindDeepChild("UnitPlaceholder");
		Transform billboard = this.ghost.transform.FindDeepChild("GhostBillboard");

		if(!DoGhostChildrenExist())
		{
			return false;
		}

		this.SnapInPosition(unit, billboard);

		return true;
	}

	private void SnapInPosition(Transform unit, Transform billboard)
	{
		// One unit in front of the main camera on z.
		Vector3 ghostInfoPosition = this.lastGoodPos.ToVector3(Camera.main.transform.position.z + 1);

		// When the local player is 0, team is 1 and the billboard sits 0.5 right and 3 up of the
		// snap point; otherwise it sits 0.5 left and 3 down and its local rotation is reset.
		int team = (Singleton<GameContext>.Instance.mc.myPlayer == 0) ? 1 : -1;

		ghostInfoPosition.x += team * 0.5f;
		ghostInfoPosition.y += team * 3;

		Unit spawnUnit = unit.GetComponentInChildren<Unit>();

		if (spawnUnit)
		{
			// Extra height for the billboard, read from the first Unit found under the
			// placeholder.
			ghostInfoPosition.y += spawnUnit.ghostInfoOffset;
		}

		billboard.position = ghostInfoPosition;
		if (team < 0)
		{ 
			billboard.localRotation = Quaternion.Euler(Vector3.zero);
		}


		unit.position = lastGoodPos.ToVector3(Camera.main.transform.position.z + 1);
	}

	public void UpdateCard(bool animate = true, bool destroyGhost = false)
	{
		// Either the whole ghost goes, or only its unit previews while the billboard is kept.
		if(destroyGhost) 
		{
			DestroyGhost();
		}
		else
		{
			DestroyGhostUnit();
		}

		if(this.waitingForResponse) 
		{
			// Runs before the card is replaced, so the released reserve matches the cost of the
			// card that was played.
			this.player.ClearReserve(this.card.data.summonCost);
		}

		// Icon, cost text and appear animation change only when the hand slot now holds a
		// different card.
		if (this.player.GetCardFromHand(this.handIndex) != this.card) 
		{
			this.card = this.player.GetCardFromHand(this.handIndex);
			this.cardImage.sprite = this.card.GetIcon();
			this.costText.text = this.card.GetSummonCost().ToInt().ToString();

			if(animate) 
			{
				this.PlayAppear();
			}
		}

		// Undoes the alpha 0 set by CreateGhost.
		this.canvasGroup.alpha = 1;
		this.lastGoodPos = Vector2d.zero;
		this.waitingForResponse = false;
	}

	/// <summary>
	/// Places the card at a given world point without dragging, using the same ghost, snap and
	/// spawn steps.
	/// </summary>
	public void TryToSpawn(UnityEngine.Vector3 pos) 
	{
		Vector2d position = new Vector2d(pos);		
		bool insidePlayableArea = this.map.IsInsidePlayableArea(position);

		if(insidePlayableArea) 
		{
			if(!this.ghost) 
			{
				this.CreateGhost();
			}

			// Short-circuits: if snapping fails, no spawn is attempted.
			if(this.Snap(position) && this.Spawn(this.lastGoodPos))
			{
				this.Deselect();
			}
		} 
		else 
		{
			this.PlayDebugMessage("Can't place there!".T("MATCH_CANT_PLACE"));
		}
	}

	// Make a call to the server with the current position
	private bool Spawn(Vector2d position) 
	{
		if(ghost) 
		{
			// UpdatePlacement decides whether the ghost fits here; a miss, or too little energy
			// below, destroys the ghost through UpdateCard.
			bool space = this.map.UpdatePlacement(position, this.ghost, this.playerId);

			if(space) 
			{
				if(this.player.GetCardFromHand(this.handIndex).GetSummonCost() <= this.player.GetAvailableEnergy()) 
				{
					MatchController matchController = MatchController.FindObjectOfType<MatchController>();
					UseCardCommand command = new UseCardCommand(this.playerId, (byte)this.handIndex, position);

					// The cost is held back now and released by UpdateCard while
					// waitingForResponse is set.
					this.player.ReserveEnergy(this.player.GetCardFromHand(this.handIndex).GetSummonCost());

					Transform billboard = ghost.transform.FindDeepChild("GhostBillboard");
					Animator billboardAnimator = billboard.GetComponent<Animator>();
					billboardAnimator.SetTrigger("Released");
					
					// Online matches send the command over the network; otherwise it is queued for
					// the next simulation step, e.g. step 41 while the manager is at 40.
					if(Singleton<GameContext>.Instance.matchType == MatchController.MatchType.Online) 
					{
						matchController.matchNetwork.SendGameCommand(command);
					}
 					else 
					{
						matchController.commandManager.collection.AddCommand((matchController.GetComponent<SimStepManager>().SimStep+1), command);
					}

					this.map.ResetColors();
					this.waitingForResponse = true;

					return true;
				} 
				else 
				{
					this.PlayDebugMessage("Not enough Goon Power!".T("MATCH_NO_TOKENS"));
					this.UpdateCard(destroyGhost:true);

					return false;
				}
			} 
			else 
			{				
				this.PlayDebugMessage("~Cant place there!~");
				this.UpdateCard(destroyGhost:true);
				return false;
			}
		} 
		else 
		{
			return false;
		}
	}

	// When dragged to the hand, let go button triggers it
	private void OnDraggedGhostToHand() 
	{
		// Removes the ghost, shows the card again and restores the map's placement colours for
		// this card type.
		this.DestroyGhost();
		this.canvasGroup.alpha = 1f;
		this.map.SetColors(this.playerId, this.card.type);
		this.lastGoodPos = Vector2d.zero;

	}


	// Cancel spawnt card
	public void CancelDragging() 
	{		
		// Destroys the whole ghost and releases any reserved energy before clearing the local
		// selection.
		this.UpdateCard(false, destroyGhost:true);
		this.selected = false;		
		this.map.SetColors (this.playerId, this.card.type);
	}

	// Spawn ghost map a position value
	private void CreateGhost() 
	{
		// Without an InfoCanvas no ghost is made, and a later Snap then fails through
		// DoesGhostExist.
		if (!GameObject.Find("InfoCanvas"))
		{
			return;
		}

		// GhostUnit holds UnitPlaceholder, with the unit previews and platform, and
		// GhostBillboard, with the card's name, cost and level.
		this.ghost = new GameObject ("GhostUnit");
		this.ghost.transform.SetParent (GameObject.Find ("InfoCanvas").transform, false);

		GameObject ghostUnit = new GameObject ("UnitPlaceholder");
		ghostUnit.transform.SetParent (this.ghost.transform);
		GameObject ghostBillboard = this.AttachUIPrefab (this.ghost, Vector2.one, name:"GhostBillboard");
		Vector2 itemScale = Vector2.one;

		Transform parent = ghostBillboard.transform;

		this.SetTexts(parent);
								
		bool addPlatform = true;

		if (Singleton<GameContext>.Instance.mc.gameType == MatchController.GameType.Deathmatch || Singleton<GameContext>.Instance.mc.gameType == MatchController.GameType.Coop)
		{
			Vector2 offsetVector = Vector2.zero;

			// In Deathmatch and Coop the unit info shifts by player: player 1 to (-60, 60), player
			// 3 to (60, 60), all others stay centred.
			switch (playerId)
			{
				case 1:
					offsetVector = new Vector3(-60, 60);
					break;
				case 3:
					offsetVector = new Vector3(60, 60);
					break;
				default:
					offsetVector = Vector2.zero;
					break;
			}

			parent.Find("Unit Info").GetComponent<RectTransform>().anchoredPosition = offsetVector;
		}

		for (int i = 0; i < this.card.GetNumUnitsToSpawn (); i++) 
		{
			GameObject gObj = GameObject.Instantiate(card.GetPrefab(i), ghostUnit.transform);

			if (card.GetNumUnitsToSpawn () > 1) 
			{				
				// Multi-unit cards spread their previews by the shared offset pattern, scaled by
				// each unit's radius.
				gObj.transform.localPosition = Card.offsets [i].ToVector3() * gObj.GetComponent<MapObject>().GetRadius().ToFloat();
			}

			MapObject spawn = gObj.GetComponent<MapObject>();

			if(spawn && spawn.GetRenderer())
			{
				spawn.GetRenderer().color = new Color(1,1,1,0.5f);				
			}

			Building building = spawn as Building;

			if(building) 
			{
				// The platform takes the full building footprint, twice its half size; with
				// several buildings the last one sets it.
				itemScale = new Vector2(building.halfSize.x.ToFloat() * 2f, building.halfSize.y.ToFloat() * 2f);

				SpeedModule speedModule = building.GetComponent<SpeedModule>();

				if(speedModule) 
				{
					GameObject marker = AddAoeMarker(gObj.transform);
					// The speed module's range sets the marker scale.
					float scale = speedModule.range.ToFloat();

					marker.transform.localScale = new UnityEngine.Vector3(scale, scale, scale);
					marker.name = "BuildingAoeMarker";
				}
			}

			Transform childUnit = gObj.transform.FindDeepChild("Visual");

			if(childUnit)
			{
				MaterialPropertyBlock propBlock = new MaterialPropertyBlock();

				MeshRenderer meshRenderer = childUnit.GetComponent<MeshRenderer>();
				SpriteRenderer spriteRenderer = childUnit.GetComponent<SpriteRenderer>();

				if(meshRenderer != null)
				{
					meshRenderer.GetPropertyBlock(propBlock);
				}
				else if(spriteRenderer != null)
				{
					spriteRenderer.GetPropertyBlock(propBlock);
				}
				
				SpineAnimator spineAnimator = childUnit.GetComponent<SpineAnimator>();
				if(spineAnimator)
				{
					// The property block gets the Spine renderer's texture and the skin follows
					// playerId. The animation is frozen on idle with timeScale 0, so the preview
					// stands still.
					propBlock.SetTexture("_MainTex", spineAnimator.GetRenderer().material.mainTexture);

					if (meshRenderer != null)
					{
						meshRenderer.SetPropertyBlock(propBlock);
					}
					else if (spriteRenderer != null)
					{
						spriteRenderer.SetPropertyBlock(propBlock);
					}

					spineAnimator.SetSkin(playerId);

					Material ghostMaterial = Resources.Load("Materials/GhostMat", typeof(Material)) as Material;
					ghostMaterial.mainTexture = spineAnimator.GetRenderer().material.mainTexture;
					spineAnimator.ghostMaterial = ghostMaterial;

					Spine.Unity.SkeletonAnimation sa = childUnit.GetComponent<Spine.Unity.SkeletonAnimation>();

					if(spineAnimator is BuildingAnimator)
					{
						sa.AnimationName = BuildingAnimator.ANIMATION_IDLE;
					}
					else
					{
						sa.AnimationName = UnitAnimator.AnimationArrays[SpineAnimator.Animations.Idle][0];
					}

					sa.timeScale = 0;
				}
			}

			Spell spellEff = gObj.GetComponent<Spell> ();

			if (spellEff) 
			{
				// Spells get an AOE marker instead of a platform and are scaled to the spell
				// radius; their visual shrinks to zero, so only the area shows.
				addPlatform = false;

				AddAoeMarker(gObj.transform);

				// Stats come from the card level before GetRadius reads the radius the preview is
				// scaled to.
				spellEff.InitStats(level: this.card.level);

				float scale = spellEff.GetRadius().ToFloat();

				gObj.transform.localScale = new UnityEngine.Vector3(scale, scale, scale);
				if (childUnit)
				{
					childUnit.transform.localScale = UnityEngine.Vector3.zero;
				}
			}
		}

		if (addPlatform) 
		{
			this.AttachUIPrefab (ghostUnit, itemScale, name:"platform");
		}

		// Points the InfoCanvas at the main camera and hides the card while the ghost stands in
		// for it.
		this.ghost.transform.parent.GetComponent<Canvas>().worldCamera = Camera.main;
		this.canvasGroup.alpha = 0;
	}

	private GameObject AttachUIPrefab(GameObject obj, Vector2 scale, string name = "DraggableText") 
	{
		// Loads Prefabs/UI/ plus the name, e.g. platform or GhostBillboard; position is set before
		// parenting, and SetParent keeps that world placement.
		string prefabLocation = "Prefabs/UI/" + name;
		GameObject textObj = GameObject.Instantiate (GSResources.Load (prefabLocation)) as GameObject;
		textObj.name = name;
		textObj.transform.position = obj.transform.position;
		textObj.transform.localScale = new Vector3 (scale.x, scale.y, 1);
		textObj.transform.SetParent (obj.transform);

		return textObj;
	}

	public void PlayDebugMessage( string text = "This is a replay!" ) 
	{
		// Shows the text in red, sets the renderer colour back to opaque, then fades it to zero
		// alpha over two seconds.
		Text replayMessage = GameObject.FindGameObjectWithTag("DebugMessage").GetComponent<Text>();
		replayMessage.text = text;
		replayMessage.color = Color.red;

		replayMessage.canvasRenderer.SetColor(Color.white);
		replayMessage.CrossFadeAlpha(0, 2, false);
	}

	private void Select(bool deselectable = false) 
	{
		if (waitingForResponse)
		{
			return;
		}

		if (!selected)
		{
			// The hand controller is told first, then the sound, the Active animation and the
			// map's placement colours for this card type follow.
			handController.Select(handIndex);

			AudioManager.Instance.PlaySound(AudioManager.SoundClip.GenericClickForSpawn);
			selected = true;
			Play("Active", true);
			map.SetColors(playerId, card.type);
		}
		else if (deselectable)
		{
			Deselect();
		}
	}

	private void Deselect()
	{
		// Only notifies the hand controller; selected, the animation and map colours are reset in
		// OnDeselected.
		handController.Deselect();
	}	

	public void OnDeselected()
	{		
		Play("Reset", true);
		selected = false;
		map.ResetColors();
	}

	public void DestroyGhostUnit()
	{
		if (ghost) 
		{
			Transform unit = this.ghost.transform.FindDeepChild("UnitPlaceholder");

			if(unit)
			{
				GameObject.Destroy (unit.gameObject);
			}
		}
	}

	public void DestroyGhost() 
	{
		if(ghost) 
		{
			GameObject.Destroy(ghost);
			this.ghost = null;
		}
	}

	public void SetUsable(bool u = true) 
	{
		// Visuals change only when the state flips, so the call from Update on every frame does no
		// repeated work.
		if (this.usable != u)
		{
			if (u == true)
			{
				cardImage.material = null;
				costImage.material = null;
				costText.color = originalCostColor;

				if (!selected)
				{
					// Available plays only while the card isn't selected and the animator is in
					// Idle.
					Play("Available", false);
				}
			}
			else
			{
				cardImage.material = grayscale;
				costImage.material = grayscale;

				costText.color = Color.white;
			}

			// The fill overlay is shown only while the card is unusable.
			fillImage.enabled = !u;
		}

		this.usable = u;
	}

	private void SetTexts(Transform obj) 
	{
		obj.FindDeepChild ("Name").GetComponent<Text> ().text = card.GetName ();
		// Cost shown as a negative number, e.g. a cost of 4 reads -4.
		obj.FindDeepChild ("TokenShadow/CostText").GetComponent<Text> ().text = "-" + card.GetSummonCost ().ToInt () + "";
		obj.FindDeepChild ("LevelIcon/Leveltext").GetComponent<Text> ().text = card.level.ToString();
	}

	private void UpdateOverlayFill(float value)
	{
		// Inverted: the fill shows the missing share, from 1 with no energy down to 0 at full cost
		// or more.
		fillImage.fillAmount = 1f - Mathf.Clamp01(value);
	}

	private GameObject AddAoeMarker(Transform parent)
	{
		GameObject marker = GameObject.Instantiate(GSResources.Load("Prefabs/Spells/Visuals/SpellAOEMarker")) as GameObject;		
		marker.transform.SetParent(parent);

		// A marker colour with zero alpha keeps the prefab's own colour.
		if (card.data.markerColor.a > 0)
		{
			marker.transform.FindDeepChild("MarkerColor").GetComponent<SpriteRenderer>().color = card.data.markerColor;
		}

		Transform ps = marker.transform.FindDeepChild("Particle System");

		if(ps) 
		{
			var main = marker.transform.FindDeepChild("Particle System").GetComponent<ParticleSystem>().main;
			// Particles start with a random colour between the card's two particle colours.
			main.startColor = new ParticleSystem.MinMaxGradient (card.data.PSColor2, card.data.PSColor1);
		}

		return marker;
	}

	private void Play(string animation, bool ignore = false)
	{
		if(animator)
		{
			// Without ignore, the clip starts only while layer 0 is in Idle, so another clip isn't
			// cut off.
			if(ignore || animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
			{
				animator.Play( "BattleHudDeckCard" + animation );
			}
		}
	}

	private void PlayAppear()
	{
		// Slot-based clip: handIndex 0 plays BattleHudDeckCard1Appear.
		Play((this.handIndex + 1) + "Appear", false);
	}

	private bool IsPointerOverGameObject() 
	{
		// Reads the first touch; with no active touch it asks for the mouse pointer (-1).
		return EventSystem.current.IsPointerOverGameObject(Input.touchCount > 0 ? Input.GetTouch(0).fingerId : -1);
	}
}
