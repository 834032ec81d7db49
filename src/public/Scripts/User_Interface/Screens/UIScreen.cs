using UnityEngine;

public class UIScreen : MonoBehaviour {

	[Header("Transition State")]
	public TransitionState transitionState;
	public float Transition_T;

	private UIButton selectedButton;
	protected UIButton SelectedButton {
		get { return selectedButton; }
		// Clears the old button's flag before setting the new one; assigning null just deselects.
		set { 
			if (selectedButton != null)
				selectedButton.IsSelected = false;
			selectedButton = value;
			if (selectedButton != null)
				selectedButton.IsSelected = true;
		}
	}

	/// <summary>
	/// Resets to Idle so a re-enabled screen accepts navigation again.
	/// </summary>
	void OnDisable () {
		transitionState = TransitionState.Idle;
	}

	 
	private RectTransform screenRect;
	private RectTransform ScreenRect {
		get {  
			if (screenRect == null) 
				screenRect = GetComponent<RectTransform>();
			return screenRect; 
		}
	}


	protected float ScreenWidth { get { return ScreenRect.rect.width; }}
	protected float ScreenHeight { get { return ScreenRect.rect.height; }}
	

	// GENERIC TRANSITION EVENTS

	// Ran when the screen is first loaded
	public virtual void CacheSceneObjects () {		
	}
	
	// Ran when the screen starts transitioning in
	public virtual void OnTransitionInStart () {
	}
	
	// Ran when the screen finishes transitioning in
	public virtual void OnTransitionInEnd () {
	}
	
	// Ran when the screen starts transitioning out
	public virtual void OnTransitionOutStart () {
	}
	
	// Ran when the screen finishes transitioning out
	public virtual void OnTransitionOutEnd () {
	}
	

	// Ran when the submit button is pressed
	public virtual void OnSubmitButtonPressed () {
	}

	// Ran when the back button is pressed
	public virtual void OnBackButtonPressed () {
	}

	public virtual void OnNavigation (NavigationDirection dir) {

		// Navigation is ignored while the screen is transitioning.
		if (transitionState != TransitionState.Idle) return;
		if (selectedButton == null) return;
		if (!selectedButton.NavigationEnabled) return;

		// Assigns the backing field directly, not the setter, so the old button stays flagged
		// selected until a valid target is confirmed.
		var curButton = selectedButton;

		switch (dir) {
			case NavigationDirection.Left:
				selectedButton = selectedButton.Button_Left;
			break;
			case NavigationDirection.Right:
				selectedButton = selectedButton.Button_Right;
			break;
			case NavigationDirection.Up:
				selectedButton = selectedButton.Button_Up;
			break;
			case NavigationDirection.Down:
				selectedButton = selectedButton.Button_Down;
			break;
		}

		// A missing neighbour and an unselectable one are treated alike: both keep the current
		// selection.
		if (selectedButton != null)
		if (!selectedButton.IsSelectable) 
			selectedButton = null;

		// Restores the previous button, so selection never ends up null after navigating.
		if (selectedButton == null) {
			selectedButton = curButton;
			UIManager.Instance.PlayUISoundEffect(UISoundEffect.Invalid);
		}
		else if (curButton != null) {
			curButton.IsSelected = false;
			selectedButton.IsSelected = true;
			UIManager.Instance.PlayUISoundEffect(UISoundEffect.Move);
		}


	}


}
