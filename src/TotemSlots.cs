/*
 * Keeps one player side's totem, a stack of animal weights backed by the Slots objects. The stack
 * fills from board, highscore and result-screen events, and each side's instance ignores events
 * addressed to the other side. A placed animal is cloned and queued in commandList. ProcessCommand
 * drains the queue one entry at a time: AddAnimalToTotem decides which lighter animals on top get
 * knocked off, and ReplaceAnimalInTotem animates the drop and swaps the clone into the slot list.
 * Freeze power-ups shield the bottom entries through freezedTotems. The switch power-up swaps slot
 * lists between the two sides. Static events report placements, a completed six-high totem and
 * when power-ups may be unlocked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TotemSlots : MonoBehaviour
{
	/// <summary>
	/// Parent transform that slot objects are moved under when a switch hands this side the other
	/// side's slots.
	/// </summary>
	public GameObject SlotContainer;
	
	/// <summary>
	/// Index 0 is the bottom of the totem. ReplaceAnimalInTotem reads slotPositions[5] as its drop
	/// point, so at least six slots are needed.
	/// </summary>
	public List<GameObject> Slots;

	public AnimalPlayerSide.Side CurrentTotemSide;

	public SpriteRenderer TotemBackground;

	/// <summary>
	/// Scales every tween time and most waits: 1 for live play, 0.1 for fast result-screen replays.
	/// </summary>
	private float animationSpeed = 1.0f;
	/// <summary>
	/// Weights currently stacked, ordered top to bottom (index 0 is the newest animal), the reverse
	/// of Slots order.
	/// </summary>
	private List<int> totemAnimals;
	/// <summary>
	/// Clones waiting to be dropped onto the totem, processed front first by ProcessCommand.
	/// </summary>
	private List<SortAnimal> commandList;
	/// <summary>
	/// Local slot positions captured at enable time, used as fixed drop targets even after slot
	/// objects are swapped out.
	/// </summary>
	private List<Vector3> slotPositions;
	/// <summary>
	/// True while a ProcessCommand coroutine is draining the queue, so only one drain runs at a
	/// time.
	/// </summary>
	private bool replaceAnimalInTotemIsRunning = false;
	/// <summary>
	/// True while ReplaceAnimalInTotem animates one drop. ProcessCommand waits on it before taking
	/// the next command.
	/// </summary>
	private bool replaceAnimalInTotemAnimationIsRunning = false;
	private bool animateFromMiddleToTop = false;
	/// <summary>
	/// Number of bottom totem entries shielded from being knocked off.
	/// </summary>
	private int freezedTotems = 0;
	/// <summary>
	/// Every clone made by HandleOnPlaceTotemAnimal, tracked so resets can destroy those not yet in
	/// the totem and result screens can relayer them.
	/// </summary>
	private List<GameObject> instantiatedAnimals;

	public delegate void TotemFinishedAction(AnimalPlayerSide.Side side, int totemCount, List<int> animalWeights);

	/// <summary>
	/// Raised with this side, the stack height and GetTotemInformation's weights when the totem
	/// reaches six or the challenge timer ends.
	/// </summary>
	public static event TotemFinishedAction OnTotemFinishedAction;

	public delegate void TotemPlacedAction(int animalWeight, AnimalPlayerSide.Side side);

	public static event TotemPlacedAction OnTotemPlaced;

	public delegate void TotemPlacedAnimationFinishedAction(List<GameObject> slots, AnimalPlayerSide.Side side);

	public static event TotemPlacedAnimationFinishedAction OnTotemPlacedAnimationFinished;

	public delegate void TotemSwitchAction(List<GameObject> slots, AnimalPlayerSide.Side side);

	/// <summary>
	/// Static and subscribed by every instance, so one side's raise reaches the other side's
	/// instance too.
	/// </summary>
	public static event TotemSwitchAction OnTotemSwitch;

	public delegate void PlaceFirstAnimalAtTotemAction();

	public static event PlaceFirstAnimalAtTotemAction OnPlaceFirstAnimalAtTotem;
	public delegate void UnlockPowerUpButtons();

	/// <summary>
	/// Raised once the placement queue has been fully drained.
	/// </summary>
	public static event UnlockPowerUpButtons OnUnlockPowerUps;

	private void Awake()
	{
		commandList = new List<SortAnimal>(); 
		instantiatedAnimals = new List<GameObject>();
		totemMatchFxResource = Resources.Load("Fx/TowerMatchGlow_Fx") as GameObject;
		totemMissFxResource = Resources.Load("Fx/TowerMissGlow_Fx") as GameObject;
	}

	/// <summary>
	/// Slot positions are copied here, before any slot is moved or swapped, so later drops target
	/// the original layout. OnDisable removes every subscription made below.
	/// </summary>
	private void OnEnable() 
	{
		freezedTotems = 0;
		totemAnimals = new List<int>();
		slotPositions = new List<Vector3>();
		
		foreach(GameObject slot in this.Slots) 
		{
			slotPositions.Add(new Vector3(slot.transform.localPosition.x, slot.transform.localPosition.y, slot.transform.localPosition.z));
		}

		DefaultBoard.FreezeTotems += FreezeTotems;
		DefaultBoard.DeFreezeTotems += DeFreezeTotems;
		DefaultBoard.PlaceTotemAnimal += HandleOnPlaceTotemAnimal;
		DefaultBoard.ResetTotems += HandleOnResetTotems;
		DefaultBoard.AboutToPlaceTotemAnimal += HandleAboutToPlaceTotemAnimal;
		GameState.OnGameScreenChanged += HandleOnGameScreenChanged;

		TeamHighscoreManager.PlaceTotemAnimal += HandleOnPlaceTotemAnimal;
		TeamHighscoreManager.ResetTotems += HandleOnResetTotems;

		HighscoreManager.PlaceTotemAnimal += HandleOnPlaceTotemAnimal;
		HighscoreManager.OnClearTotem += HandleOnResetTotems;

		GooglePlayMultiplayerManager.OnResetTotems += HandleOnResetTotems;

		ResultScreenManager.FreezeTotems += FreezeTotems;

		ResultScreenManager.OnPlaceTotemAnimal += HandleOnPlaceTotemAnimalResult;

		ChallengeBordManager.OnChallengeTimerFinished += HandleOnChallengeTimerFinished;

		ResultScreenManager.OnResultScreenOpened += HandleOnOnResultScreenOpened;
		TutorialResultScreenManager.OnTutorialResultScreenOpened += HandleOnOnResultScreenOpened;

		DefaultBoard.MatchEffect += HandleOnTotemEffect;

		SortBordManager.SwitchTotem += UsePowerUpSwitchTotems;
		OnTotemSwitch += OnSwitchTotems;
	}

	private void OnDisable()
	{
		DefaultBoard.FreezeTotems -= FreezeTotems;
		DefaultBoard.DeFreezeTotems -= DeFreezeTotems;
		DefaultBoard.PlaceTotemAnimal -= HandleOnPlaceTotemAnimal;
		DefaultBoard.ResetTotems -= HandleOnResetTotems;
		DefaultBoard.AboutToPlaceTotemAnimal -= HandleAboutToPlaceTotemAnimal;
		GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;

		TeamHighscoreManager.PlaceTotemAnimal -= HandleOnPlaceTotemAnimal;
		TeamHighscoreManager.ResetTotems -= HandleOnResetTotems;

		HighscoreManager.PlaceTotemAnimal -= HandleOnPlaceTotemAnimal;
		HighscoreManager.OnClearTotem -= HandleOnResetTotems;

		GooglePlayMultiplayerManager.OnResetTotems -= HandleOnResetTotems;

		ResultScreenManager.OnPlaceTotemAnimal -= HandleOnPlaceTotemAnimalResult;

		TutorialResultScreenManager.OnTutorialResultScreenOpened -= HandleOnOnResultScreenOpened;
		ChallengeBordManager.OnChallengeTimerFinished -= HandleOnChallengeTimerFinished;

		ResultScreenManager.FreezeTotems -= FreezeTotems;
		ResultScreenManager.OnResultScreenOpened -= HandleOnOnResultScreenOpened;

		DefaultBoard.MatchEffect -= HandleOnTotemEffect;

		SortBordManager.SwitchTotem -= UsePowerUpSwitchTotems;
		OnTotemSwitch -= OnSwitchTotems;
	}

	/// <summary>
	/// Drops animate from mid-screen for most screens. The right side in network challenges and the
	/// menu and result screens instead spawn from above the top slot. Any screen except the two
	/// result screens also clears the totem.
	/// </summary>
	private void HandleOnGameScreenChanged(GameState.GameScreen currentScreen)
	{
		if(currentScreen == GameState.GameScreen.NetworkChallengeChallenger && CurrentTotemSide == AnimalPlayerSide.Side.Right 
		   || currentScreen == GameState.GameScreen.NetworkChallengeChallenged && CurrentTotemSide == AnimalPlayerSide.Side.Right 
		   || currentScreen == GameState.GameScreen.MenuDailyHighscore 
		   || currentScreen == GameState.GameScreen.None 
		   || currentScreen == GameState.GameScreen.MenuNewsfeed
		   || currentScreen == GameState.GameScreen.Result)
		{
			animateFromMiddleToTop = false;
		}
		else 
		{
			animateFromMiddleToTop = true;
		}

		if(currentScreen != GameState.GameScreen.Result && currentScreen != GameState.GameScreen.TutorialResult)
		{
			HandleOnResetTotems();
		}
	}

	/// <summary>
	/// Unfreezes every frozen animal in the first totemAnimals.Count slots and drops the shield
	/// count to zero.
	/// </summary>
	private void DeFreezeTotems(PowerUp powerUp){
		if (powerUp.PlayerSide == CurrentTotemSide){
			freezedTotems = 0;
			for (int i = 0; i < totemAnimals.Count; i++)
			{
				if (Slots[i].GetComponent<SortAnimal>().IsFreezed()){
					Slots[i].GetComponent<SortAnimal>().DeFreeze();
				}
			}
		}
	}

	/// <summary>
	/// Shields up to two bottom entries. With one animal stacked, freezedTotems becomes 1 and only
	/// Slots[0] is frozen.
	/// </summary>
	private void FreezeTotems(PowerUp powerUp)
	{
		if (powerUp.PlayerSide == CurrentTotemSide){
			freezedTotems = 2;
			int numberOfTotems = totemAnimals.Count;
			if (freezedTotems > numberOfTotems) {
				freezedTotems = numberOfTotems;
			}
			for (int i = 0; i < freezedTotems; i++)
			{
				SortAnimal sAnimal = Slots[i].GetComponent<SortAnimal>();
				if (sAnimal!=null) {
					sAnimal.Freeze();
				}
			}
		}
	}

	/// <summary>
	/// Parks the totem off screen, then hands this side's slots to the opposite side. Both
	/// instances handle the board's switch event, so each receives the other's list through
	/// OnSwitchTotems.
	/// </summary>
	private void UsePowerUpSwitchTotems()
	{
		GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.OffScreen;
		if(OnTotemSwitch != null)
		{
			if(CurrentTotemSide == AnimalPlayerSide.Side.Left)
			{
				OnTotemSwitch(this.Slots, AnimalPlayerSide.Side.Right);
			}
			else
			{
				OnTotemSwitch(this.Slots, AnimalPlayerSide.Side.Left);
			}
		}
	}

	private List<GameObject> rightSlots;
	private List<GameObject> leftSlots;

	/// <summary>
	/// Only the instance whose side matches keeps the incoming list, storing it by side for Switch
	/// to adopt.
	/// </summary>
	private void OnSwitchTotems(List<GameObject> slots, AnimalPlayerSide.Side side)
	{
		if(CurrentTotemSide != side)
		{
			return;
		}
		
		if(side == AnimalPlayerSide.Side.Right)
		{
			rightSlots = new List<GameObject>();
			rightSlots.AddRange(slots);
		}
		else
		{
			leftSlots = new List<GameObject>();
			leftSlots.AddRange(slots);
		}

		StartCoroutine(Switch());
	}
		
	/// <summary>
	/// After a short delay, adopts the received slots and rebuilds state from them. Each slot is
	/// reparented under this SlotContainer and centred at x 0. Frozen active animals are recounted
	/// as shielded, and their sides are retagged. Weights are collected bottom to top and then
	/// reversed to match totemAnimals' top-first order. Input and the multiplayer totem position
	/// are restored only after a second delay.
	/// </summary>
	private IEnumerator Switch()
	{
		yield return new WaitForSeconds(0.25f);

		if(CurrentTotemSide == AnimalPlayerSide.Side.Right)
		{
			Slots = rightSlots;
		}
		else
		{
			Slots = leftSlots;
		}

		freezedTotems = 0;
		totemAnimals.Clear();
	
		for(int i = 0; i < Slots.Count; i++)
		{
			Slots[i].transform.parent = SlotContainer.transform;
			Vector3 pos = Slots[i].transform.localPosition;
			pos.x = 0;
			Slots[i].transform.localPosition = pos;

			// Inactive slots are still moved, but they add no weight and no frozen count.
			if(!Slots[i].activeSelf) continue; 

			SortAnimal sAnimal = Slots[i].GetComponent<SortAnimal>();
			if (sAnimal!=null) {
				if (sAnimal.IsFreezed()){
					freezedTotems++;
				}
			}
			AnimalPlayerSide animalSide = Slots[i].GetComponent<AnimalPlayerSide>();
			if(animalSide != null)
			{
				animalSide.CurrentSide = CurrentTotemSide;
			}
			AnimalWeight animalWeight = Slots[i].GetComponent<AnimalWeight>();
			if(animalWeight != null) 
			{
				totemAnimals.Add(animalWeight.Weight);
			}
		}
		
		totemAnimals.Reverse();

		yield return new WaitForSeconds(0.25f);
		GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.Multiplayer;
		SortBordManager.Instance.ReenableInputAfterSwitchTotems();
	}

	private void HandleOnChallengeTimerFinished()
	{
		if(OnTotemFinishedAction != null) 
		{
			OnTotemFinishedAction(CurrentTotemSide,	totemAnimals.Count, GetTotemInformation());
		}
	}

	/// <summary>
	/// Returns weights in Slots order, bottom first, skipping slots that lack either component. A
	/// frozen animal in the bottom two slots counts 20 heavier, so a frozen weight 4 is reported as
	/// 24.
	/// </summary>
	private List<int> GetTotemInformation()
	{
		List<int> animalWeights = new List<int>();
		for(int i = 0; i < Slots.Count; i++)
		{
			if(Slots[i] != null && Slots[i].GetComponent<SortAnimal>() != null && Slots[i].GetComponent<AnimalWeight>() != null)
			{
				if(i < 2 && Slots[i].GetComponent<SortAnimal>().IsFreezed())
				{
					animalWeights.Add(Slots[i].GetComponent<AnimalWeight>().Weight + 20);
				}
				else
				{
					animalWeights.Add(Slots[i].GetComponent<AnimalWeight>().Weight);
				}
			}
		}
	
		return animalWeights;
	}

	/// <summary>
	/// Previews an upcoming drop. Each stacked and queued animal lighter than the newcomer and not
	/// frozen plays the could-be-smashed reaction; the others play the safe one. All of them turn
	/// toward the newcomer a second later.
	/// </summary>
	private void HandleAboutToPlaceTotemAnimal(SortAnimal animalToPlace, bool isTutorial)
	{	
		int weightOfAnimalToBePlaced = animalToPlace.gameObject.GetComponent<AnimalWeight>().Weight;

		for(int i = 0; i < Slots.Count; i++) 
		{
			SortAnimal currentAnimal = Slots[i].GetComponent<SortAnimal>();
			if(currentAnimal == null) 
			{
				continue;
			}

			int currentWeightInTotem = Slots[i].GetComponent<AnimalWeight>().Weight;
			if(weightOfAnimalToBePlaced > currentWeightInTotem && !currentAnimal.IsFreezed()) 
			{
				currentAnimal.PlayCouldBeSmashed(true);
			}
			else
			{
				currentAnimal.PlayWontBeSmashed(true);
			}

			StartCoroutine(LookAtTargetTask(currentAnimal, animalToPlace));
		}
		
		for(int i = 0; i < commandList.Count; i++)
		{
			if(commandList[i] == null) 
			{
				continue;
			}

			SortAnimal currentAnimal = commandList[i].GetComponent<SortAnimal>();
			if(currentAnimal == null) 
			{
				continue;
			}

			int weightInCommand = commandList[i].GetComponent<AnimalWeight>().Weight;
			if(weightOfAnimalToBePlaced > weightInCommand && !currentAnimal.IsFreezed()) 
			{
				currentAnimal.PlayCouldBeSmashed(true);
			}
			else
			{
				currentAnimal.PlayWontBeSmashed(true);
			}

			StartCoroutine(LookAtTargetTask(currentAnimal, animalToPlace));
		}
	}

	/// <summary>
	/// The look is skipped if a drop is already being processed by then.
	/// </summary>
	private IEnumerator LookAtTargetTask(SortAnimal currentAnimal, SortAnimal animalToBePlaced) 
	{
		yield return new WaitForSeconds(1.0f);

		if(!replaceAnimalInTotemIsRunning) 
		{
			currentAnimal.LookAtTarget(animalToBePlaced.transform.position);
		}
	}

	/// <summary>
	/// Side-filtered variant of the reset for events that name a side.
	/// </summary>
	private void HandleOnResetTotems(AnimalPlayerSide.Side side) 
	{
		if(CurrentTotemSide != side) 
		{
			return;
		}
		freezedTotems = 0;
		HandleOnResetTotems();
	}

	/// <summary>
	/// Hides every slot object and clears the stack. It destroys clones still waiting outside the
	/// totem; those already swapped in are slot objects and are only hidden.
	/// </summary>
	private void HandleOnResetTotems() 
	{
		animationSpeed = 1;
		freezedTotems = 0;
		for (int i = 0; i < Slots.Count; i++)
		{
			if (Slots [i] != null) {
				Slots [i].SetActive(false);
			}
		}
		
		totemAnimals.Clear ();
		
		for (int i = 0; i < instantiatedAnimals.Count; i++) 
		{
			if (instantiatedAnimals [i] != null &&
			    instantiatedAnimals [i].GetComponent<SortAnimal> () != null && !instantiatedAnimals [i].GetComponent<SortAnimal> ().IsInTotem) {
				Destroy (instantiatedAnimals [i]);
			}
		}
		
		instantiatedAnimals.Clear ();

		//kill the totem command insertion all 
		this.StopAllCoroutines ();
		// StopAllCoroutines above also ends ProcessCommand and ReplaceAnimalInTotem mid-run, so
		// their flags must be cleared here or no later drop would ever start.
		replaceAnimalInTotemIsRunning = false;
		replaceAnimalInTotemAnimationIsRunning = false;
		commandList.Clear ();
	}

	/// <summary>
	/// Result-screen replays run at a tenth of normal animation time.
	/// </summary>
	private void HandleOnPlaceTotemAnimalResult(AnimalPlayerSide.Side side, SortAnimal animalToPlace)
	{
		animationSpeed = 0.1f;
		HandleOnPlaceTotemAnimal(side, animalToPlace);
	}

	/// <summary>
	/// Clones the prefab registered for the animal's weight at the animal's pose and marks it not
	/// alive with its collider off. The clone is queued, and a drain is started only if none is
	/// running, since a running drain picks up new entries itself.
	/// </summary>
	private void HandleOnPlaceTotemAnimal(AnimalPlayerSide.Side side, SortAnimal animalToPlace, bool freeze = false) 
	{
		if(CurrentTotemSide != side)
		{
			return;
		}

		if(GameState.Instance.CurrentScreen==GameState.GameScreen.WeightGame && !DialogTutorialMask.Instance.HasExplainedTower()){
			if (OnPlaceFirstAnimalAtTotem != null) 
			{
				OnPlaceFirstAnimalAtTotem();
			}
		}

		int animalWeight = animalToPlace.gameObject.GetComponent<AnimalWeight>().Weight;
		GameObject go = Instantiate(AnimalsManager.ResourcesAnimalsWeight[animalWeight], animalToPlace.gameObject.transform.position, animalToPlace.gameObject.transform.rotation);
		go.transform.position = animalToPlace.gameObject.transform.position;
		go.GetComponent<SortAnimal>().IsAlive = false;
		if (freeze){
			go.GetComponent<SortAnimal>().Freeze();
		}
		go.GetComponent<BoxCollider2D>().enabled = false;
		go.GetComponent<AnimalPlayerSide>().CurrentSide = side;

		instantiatedAnimals.Add(go);

		if(!animateFromMiddleToTop)
		{
			// Spawn far above so the clone appears from the top instead of from the board.
			go.transform.localPosition = new Vector3(0, 500, 0);
		}

		commandList.Add(go.GetComponent<SortAnimal>());

		if(!replaceAnimalInTotemIsRunning) 
		{
			StartCoroutine(ProcessCommand());
		}
	}

	/// <summary>
	/// While a result screen is open, clones render on the UI layer; otherwise they are moved back
	/// to Default.
	/// </summary>
	private void HandleOnOnResultScreenOpened(bool isOpen)
	{
		for(int i = 0; i < this.instantiatedAnimals.Count; i++)
		{
			GameObject go = instantiatedAnimals[i];
			if(go != null)
			{
				Helpers.SetLayer(go.transform, isOpen ? LayerMask.NameToLayer("UI") : LayerMask.NameToLayer("Default"));
			}
		}
	}

	/// <summary>
	/// Takes commandList[0] each pass, waits for its drop animation, and reports a finished totem
	/// at exactly six entries. It removes the entry only after the drop, so a newly queued entry
	/// goes to the back.
	/// </summary>
	private IEnumerator ProcessCommand() 
	{
		replaceAnimalInTotemIsRunning = true;

		while(commandList.Count > 0) 
		{
			totemAnimals = AddAnimalToTotem(totemAnimals, this.Slots, commandList[0]); 
			while(replaceAnimalInTotemAnimationIsRunning) 
			{
				yield return new WaitForEndOfFrame();
			}

			if(totemAnimals.Count == 6 && OnTotemFinishedAction != null) 
			{
				OnTotemFinishedAction(CurrentTotemSide,	6, GetTotemInformation());
			}

			// Guards RemoveAt against a list that is already empty.
			if(commandList.Count > 0) 
			{
				commandList.RemoveAt(0);
			}
			
			yield return new WaitForEndOfFrame();
		}

		replaceAnimalInTotemIsRunning = false;
		if(OnUnlockPowerUps != null)
		{
			OnUnlockPowerUps();
		}
	}

	/// <summary>
	/// Computes the new stack without touching Slots and starts the drop animation. A frozen
	/// newcomer weighs 20 more. Example: stack [3,7,9] top first, no freeze, newcomer 8. Entries 3
	/// and 7 are lighter and their slots 2 and 1 are marked for removal; 9 stops the scan. The
	/// result is [8,9].
	/// </summary>
	private List<int> AddAnimalToTotem(List<int> totemAnimals, List<GameObject> slot, SortAnimal animalToBePlaced)
	{
		if (GameState.Instance.CurrentScreen == GameState.GameScreen.Result) 
		{
			Helpers.SetLayer (animalToBePlaced.transform, LayerMask.NameToLayer ("Dialog"));
		}
		
		int freezeWeight = animalToBePlaced.gameObject.GetComponent<SortAnimal> ().IsFreezed() ? 20 : 0;
		int animalWeight = animalToBePlaced.gameObject.GetComponent<AnimalWeight> ().Weight+ freezeWeight;
		
		// A working copy so entries can be removed while the loop still indexes the original list.
		List<int> newTotemAnimals = new List<int>();
		List<GameObject> toBeRemovedAnimals = new List<GameObject>();
		
		//get all animals and find out which one is not strong enough to remain
		//always remove from top if animal is weaker
		newTotemAnimals.AddRange(totemAnimals);
		
		// totemAnimals runs top to bottom while Slots runs bottom to top, so entry i sits in slot
		// Count - i - 1. Stopping at Count - freezedTotems leaves the frozen bottom entries out of
		// the comparison, so they are never knocked off. The first kept animal ends the removal, so
		// only lighter animals above it go and the newcomer lands on it.
		for (int i = 0; i < totemAnimals.Count-freezedTotems; i++)
		{
			// Strictly lighter animals go, so an equal weight stays and ends the removals.
			int weight = totemAnimals[i];
			
			if (weight < animalWeight) {
				newTotemAnimals.Remove(totemAnimals[i]);
				toBeRemovedAnimals.Add(slot[totemAnimals.Count - i - 1]);
			} else {
				//force look down at kept animal
				slot[totemAnimals.Count - i - 1].GetComponent<SortAnimal> ().LookAtDirection(new Vector2(0, 1));
				break;
			}
		}
		
		//turn new animal down
		animalToBePlaced.LookAtDirection (new Vector2 (0, -1));
		
		// The newcomer becomes the top entry.
		newTotemAnimals.Insert(0, animalWeight);
		totemAnimals = newTotemAnimals;
		
		StartCoroutine(ReplaceAnimalInTotem(totemAnimals, slot, animalToBePlaced.gameObject, toBeRemovedAnimals, animalWeight));

		return totemAnimals;
	}
	
	/// <summary>
	/// Runs the drop for one command. The clone reaches a point just above the sixth slot, then
	/// slides through each removed animal's spot while they are smashed. It lands at
	/// slotPositions[newCount - 1] and replaces that slot's object in the shared Slots list. The
	/// old object is destroyed.
	/// </summary>
	private IEnumerator ReplaceAnimalInTotem(IList<int> totemAnimals, List<GameObject> slot, GameObject go, IList<GameObject> toBeRemovedAnimals, int animalWeight)
	{
		replaceAnimalInTotemAnimationIsRunning = true;

		go.transform.parent = slot[0].transform.parent;
		go.GetComponent<Rigidbody2D> ().isKinematic = true;
		
		if (go.GetComponentsInChildren<SpriteRenderer> () != null) {
			// Every sprite renderer under this totem is pushed back by the new stack height plus
			// one.
			SpriteRenderer[] spriteRenderers = this.GetComponentsInChildren<SpriteRenderer>();
			foreach (SpriteRenderer spriteRenderer in spriteRenderers) {
				spriteRenderer.sortingOrder -= totemAnimals.Count + 1;
			}
		}
		
		if(animateFromMiddleToTop)
		{
			iTween.MoveTo(go, iTween.Hash("position", (new Vector3(slotPositions[5].x, slotPositions[5].y + 1f, slotPositions[5].z)), "islocal", true, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.5f * animationSpeed));
			iTween.ScaleTo(go, iTween.Hash("scale", Vector3.one * 0.9f, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.25f * animationSpeed));
		
			yield return new WaitForSeconds(0.5f * animationSpeed);
		}
		else
		{
			go.transform.localPosition = (new Vector3(slotPositions[5].x, slotPositions[5].y + 1f, slotPositions[5].z));
			go.transform.localScale = Vector3.one * 0.001f;
			iTween.ScaleTo(go, iTween.Hash("scale", Vector3.one * 0.9f, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.25f * animationSpeed));
			yield return new WaitForSeconds(0.5f * animationSpeed);
		}

		//needed when destroying the old one
		iTween.Stop(go);
		// Forces the final scale, since stopping the tween can leave it short.
		go.transform.localScale = Vector3.one * 0.9f;
		
		// Positions are copied before the removed animals are smashed or shrunk, because that
		// moves them.
		List<Vector3> oldToBeRemovedAnimalsPositions = new List<Vector3>();
		for(int i = 0; i < toBeRemovedAnimals.Count; i++)
		{
			oldToBeRemovedAnimalsPositions.Add(new Vector3(toBeRemovedAnimals[i].transform.localPosition.x, toBeRemovedAnimals[i].transform.localPosition.y, toBeRemovedAnimals[i].transform.localPosition.z));
		}

		//hit totem
		int realAnimalWeight = animalWeight>20? animalWeight-20:animalWeight;
		// Shake grows exponentially with the unfrozen weight. Weight 10 gives exp(3.368) ≈ 29.03,
		// times 0.00243943 and halved, about 0.035. A drop that knocks animals off shakes 0.4
		// later, at 0.65 instead of 0.25.
		float shakeImpact = (Mathf.Exp(0.336824f*realAnimalWeight)*0.00243943f)/2;
		float shakeDelay = 0.25f;
		if (toBeRemovedAnimals.Count >0){
			shakeDelay = shakeDelay +0.4f;
		}
		iTween.ShakePosition(Camera.allCameras[0].gameObject, iTween.Hash("delay", shakeDelay*animationSpeed, "amount", new Vector3(shakeImpact, shakeImpact, 0), "time", 0.5f * animationSpeed));
		
		
		// The placement event fires with the same delay as the camera shake.
		StartCoroutine(TotemPlaced(realAnimalWeight, shakeDelay * animationSpeed));
		
		//destroyAnimal
		for (int i = 0; i < toBeRemovedAnimals.Count; i ++){
			// Only the first removal gets the initial-smash flag. Each removed animal costs a 0.6
			// second pause.
			iTween.MoveTo(go, iTween.Hash("delay", 0.4f*animationSpeed, "position", oldToBeRemovedAnimalsPositions[i], "islocal", true, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.25f * animationSpeed));
			StartCoroutine(HideTotemItem(0, toBeRemovedAnimals[i], i == 0));
			iTween.PunchScale(go, iTween.Hash("delay", 0.6f*animationSpeed, "amount",new Vector3(0.4f, -0.8f, 0.0f), "time", 0.45f * animationSpeed));
			yield return new WaitForSeconds(0.6f);
			iTween.Stop(go);
		}
		
		//replace it by the new one
		iTween.MoveTo(go, iTween.Hash("position", slotPositions[totemAnimals.Count - 1], "islocal", true, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.25f * animationSpeed));		
		
		iTween.PunchScale(go, iTween.Hash("delay", 0.15f*animationSpeed, "amount",new Vector3(0.2f, -0.45f, 0.0f), "time", 1.15f * animationSpeed));

		yield return new WaitForSeconds(0.25f);
		
		//needed when destroying the old one
		iTween.Stop(go);
		// Snap to the exact slot position in case the stopped tween fell short. In the earlier
		// example the new count is 2, so the clone takes slot 1.
		go.transform.localPosition = slotPositions[totemAnimals.Count - 1];

		GameObject oldObject = slot[totemAnimals.Count - 1];
		slot[totemAnimals.Count - 1] = go;
		go.GetComponent<SortAnimal>().IsInTotem = true;
		Destroy(oldObject);
		
		slot[totemAnimals.Count - 1].SetActive(true);
		slot[totemAnimals.Count - 1].gameObject.transform.localScale = Vector3.one * 0.9f;
		
		if(OnTotemPlacedAnimationFinished != null)
		{
			OnTotemPlacedAnimationFinished(slot, CurrentTotemSide);
		}

		replaceAnimalInTotemAnimationIsRunning = false;
	}
	
	/// <summary>
	/// Reports one destroyed totem piece per removed animal. Active animals are smashed, with the
	/// power-up variant only when power-ups are on and the screen is neither WeightGame nor Result.
	/// Anything else just shrinks away.
	/// </summary>
	IEnumerator HideTotemItem(float delay, GameObject totemItem, bool initSmash) 
	{
		yield return new WaitForSeconds(delay);
		TotemPower.Instance.DestroyTotems(CurrentTotemSide, 1);
		if(totemItem != null){
			if (totemItem.activeSelf && totemItem.GetComponent<SortAnimal> () != null) {
				if (GameState.IsPowerUpEnabled && GameState.Instance.CurrentScreen != GameState.GameScreen.WeightGame && GameState.Instance.CurrentScreen != GameState.GameScreen.Result) {
					totemItem.GetComponent<SortAnimal> ().Smash (initSmash, true); 
				} else {
					totemItem.GetComponent<SortAnimal> ().Smash (initSmash, false); 
				}
			}
			else {
				StartCoroutine(HideTotemSlotItem(totemItem));
			}
		}
	}
	
	/// <summary>
	/// Existing tweens are stopped and a frame passes before the shrink, so it isn't fought by a
	/// running tween.
	/// </summary>
	IEnumerator HideTotemSlotItem(GameObject go)
	{
		
		iTween.Stop(go);
		yield return new WaitForEndOfFrame();
		iTween.ScaleTo(go, iTween.Hash("scale", Vector3.one * 0.0001f, "easetype", iTween.EaseType.easeOutQuint, "time", 0.5f * animationSpeed));
	}

	IEnumerator TotemPlaced(int animalWeight, float delay) 
	{
		yield return new WaitForSeconds(delay);
		if (OnTotemPlaced != null) 
		{
			OnTotemPlaced(animalWeight, CurrentTotemSide);
		}
	}

	private GameObject totemMatchFx;
	private GameObject totemMissFx;
	
	GameObject totemMatchFxResource;
	GameObject totemMissFxResource;

	/// <summary>
	/// For this side only, spawns a match or miss particle effect at the totem background, sorted
	/// 15 below the background's own order.
	/// </summary>
	void HandleOnTotemEffect (AnimalPlayerSide.Side animalPlayerSide, bool showEffect, bool miss, SortAnimal animal)
	{
		if(this.CurrentTotemSide == animalPlayerSide)
		{
			if (!showEffect){
				return;
			}

			if(!miss) {
				totemMatchFx = Instantiate(totemMatchFxResource, TotemBackground.transform.position, totemMatchFxResource.transform.rotation);
				totemMatchFx.GetComponent<ParticleSystemRenderer> ().sortingOrder = TotemBackground.sortingOrder - 15;
				Vector3 localPos = totemMatchFx.transform.position;
				totemMatchFx.transform.position = localPos;
			}
			else {
				totemMissFx = Instantiate(totemMissFxResource, TotemBackground.transform.position, totemMissFxResource.transform.rotation);
				totemMissFx.GetComponent<ParticleSystemRenderer> ().sortingOrder = TotemBackground.sortingOrder - 15;
				Vector3 localPos = totemMissFx.transform.position;
				totemMissFx.transform.position = localPos;
			}
		}

	}
}
