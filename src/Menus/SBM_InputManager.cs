/*
 * Forwards Rewired controller connect and disconnect events to this object's UnityEvents. Awake
 * subscribes the handlers and OnDestroy removes them. When a controller connects, its saved data
 * is loaded from Rewired's user data store, either for each player holding it or with no player
 * when it is unassigned. Only after that load does Event_OnJoystickConnected fire.
 */
using UnityEngine;
using UnityEngine.Events;
using Rewired;
using Rewired.Data;

public class SBM_InputManager : MonoBehaviour {

	private static SBM_InputManager _instance;
	public static SBM_InputManager Instance{
		get {
			if(_instance == null){
				// The search runs only while the cached reference is null, so a destroyed instance
				// (which Unity compares equal to null) triggers a fresh search.
				_instance = (SBM_InputManager)FindObjectOfType(typeof(SBM_InputManager));
			}
			
			return _instance;
		}
	}
	
	//=========
	
	[HideInInspector] public UnityEvent Event_OnJoystickConnected;
	[HideInInspector] public UnityEvent Event_OnJoystickDisconnected;
	
	
	
	public UserDataStore_PlayerPrefs UserDataStorePlayerPrefs{
		// Looked up on every access rather than cached, and null if this object has no such
		// component.
		get { return this.GetComponent<UserDataStore_PlayerPrefs>(); }
	}
	
	void Awake(){ //Subscribe to controller connection events
		Rewired.ReInput.ControllerConnectedEvent += JoystickConnected;
		Rewired.ReInput.ControllerPreDisconnectEvent += JoystickPreDisconnect;
		Rewired.ReInput.ControllerDisconnectedEvent += JoystickDisconnected;
	}
	
	void OnDestroy(){ //Unsubscribe, so that a destroyed manager is not called
		Rewired.ReInput.ControllerConnectedEvent -= JoystickConnected;
		Rewired.ReInput.ControllerPreDisconnectEvent -= JoystickPreDisconnect;
		Rewired.ReInput.ControllerDisconnectedEvent -= JoystickDisconnected;
	}
	
	public void RestoreDefaultMappings(){
		// Only player ids 0 through 3 are reset, and for each only the keyboard and joystick maps.
		for (int i = 0; i < 4; i++){
			Rewired.ReInput.players.GetPlayer(i).controllers.maps.LoadDefaultMaps(Rewired.ControllerType.Keyboard);
			Rewired.ReInput.players.GetPlayer(i).controllers.maps.LoadDefaultMaps(Rewired.ControllerType.Joystick);
		}
	}

	void JoystickConnected(Rewired.ControllerStatusChangedEventArgs args){
		//Load controller mappings from PlayerPrefs
        if(Rewired.ReInput.controllers.IsControllerAssigned(args.controllerType, args.controllerId)){
			foreach (Rewired.Player player in Rewired.ReInput.players.AllPlayers){
				// Players that do not hold this controller are skipped, so data loads only for the
				// players it is assigned to.
				if (!player.controllers.ContainsController(args.controllerType, args.controllerId)){ continue; }
				Rewired.ReInput.userDataStore.LoadControllerData(player.id, args.controllerType, args.controllerId);
			}
        } else{
			//We can still load the data to initialize other controllers not currently assigned to a Player (like the System Player)
			Rewired.ReInput.userDataStore.LoadControllerData(args.controllerType, args.controllerId);
		}

		// Raised after the data load, so listeners see the restored mappings.
		Event_OnJoystickConnected.Invoke();
	}


	void JoystickPreDisconnect(Rewired.ControllerStatusChangedEventArgs args){
		
	}

	void JoystickDisconnected(Rewired.ControllerStatusChangedEventArgs args){
		Event_OnJoystickDisconnected.Invoke();
	}
}
