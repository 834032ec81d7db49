/*
 * Holds one slot for each kind of synchronized state: scene, rigidbody group with its tick number,
 * story level, local and remote player, and remote badge data, plus a pending-processing flag per
 * kind. Reset gives every slot a fresh value and then clears the flags through ClearFlags.
 * ClearFlags can also be called alone to drop pending flags while keeping the stored states.
 */
using UnityEngine;
using System;


[Serializable]
public class LastReceived{
	
	//===================== CONSTANTS
	const int MaxRecords = 30;
	
	//===================== INSTANCE MEMBERS
	
	public SceneState SceneState; //Store which scene the local player was last in
	
	/// <summary>
	/// Unlike the other states, this group is created once here and reused, because Reset empties
	/// it with ClearAllStates instead of allocating a new one.
	/// </summary>
	public RigidbodyStateGroup RbStateGroup = new RigidbodyStateGroup();
	public uint RbStateGroupTickNumber = 0;
	
	public StoryLevelState StoryLevelState;
	
	public PlayerState LocalPlayerState;
	public PlayerState RemotePlayerState;
	
	public BadgeData RemotePlayerBadgeData;
	
	//Flags used for keeping ticks resent and queued properly
	public bool ProcessingPending_SceneState = false;
	public bool ProcessingPending_StoryLevelState = false;
	public bool ProcessingPending_WorldState = false;
	public bool ProcessingPending_LocalPlayerState = false;
	public bool ProcessingPending_RemotePlayerState = false;
	

	
	//=============================================
	
	public LastReceived(){
	}
	
	//=============================================
	
	public void Reset(){
		this.SceneState = new SceneState();
		this.RbStateGroup.ClearAllStates();
		// The tick number is zeroed together with the group, so a cleared group never keeps an old
		// tick.
		this.RbStateGroupTickNumber = 0;
		this.StoryLevelState = new StoryLevelState();
		this.LocalPlayerState = new PlayerState();
		this.RemotePlayerState = new PlayerState();
		this.RemotePlayerBadgeData = new BadgeData();
		
		ClearFlags();
	}
	
	public void ClearFlags(){
		//Flags used for keeping ticks resent and queued properly
		this.ProcessingPending_SceneState = false;
		this.ProcessingPending_StoryLevelState = false;
		this.ProcessingPending_WorldState = false;
		this.ProcessingPending_LocalPlayerState = false;
		this.ProcessingPending_RemotePlayerState = false;
	}
}
