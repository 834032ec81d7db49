using UnityEngine;

/// <summary>
/// Every overload instantiates and registers each IWorldResettable in the clone, the root included,
/// with WorldResetHandler.
/// </summary>
public static class PrefabHandler{

	public static GameObject GetPrefab(string path){
		Object prefab = Resources.Load(path);
		// Logging does not stop the call. With nothing loaded, Instantiate below throws.
		if (prefab == null){
			Debug.Log("PrefabManager: GetPrefab(" + path + ") was not found at the path specified.");
		}
		
		GameObject clone;
		
		// "as" yields null when the resource is not a GameObject, and the lookup below then
		// throws.
		clone = Object.Instantiate(prefab) as GameObject;
		
		//Iterate through each component attached to the new prefab clone
		Component[] components = clone.GetComponentsInChildren<Component>();
		foreach (Component component in components){
			//If the component is a resettable object, add it to the WorldReset list
			if (component is IWorldResettable){
				// Instantiate has already run Awake on active components, so PalmTree's pose
				// records exist before registration.
				WorldResetHandler.RegisterWorldResettable((IWorldResettable)component);
			}
		}
		
		return clone;
	}
	
	public static GameObject GetPrefab(string path, Vector3 position, Quaternion rotation){
		GameObject clone = Object.Instantiate(Resources.Load(path)) as GameObject;
		// Set after Instantiate, so Awake sees the prefab's own pose rather than this one.
		clone.transform.position = position;
		clone.transform.rotation = rotation;
		
		//Iterate through each component attached to the new prefab clone
		Component[] components = clone.GetComponentsInChildren<Component>();
		foreach (Component component in components){
			//If the component is a resettable object, add it to the WorldReset list
			if (component is IWorldResettable){
				WorldResetHandler.RegisterWorldResettable((IWorldResettable)component);
			}
		}
		
		return clone;
	}
	
	public static GameObject GetPrefab(GameObject prefabGameObject){
		GameObject clone = Object.Instantiate(prefabGameObject);
		
		//Iterate through each component attached to the new prefab clone
		Component[] components = clone.GetComponentsInChildren<Component>();
		foreach (Component component in components){
			//If the component is a resettable object, add it to the WorldReset list
			if (component is IWorldResettable){
				WorldResetHandler.RegisterWorldResettable((IWorldResettable)component);
			}
		}
		
		return clone;
	}
	
	public static GameObject GetPrefab(GameObject prefabGameObject, Vector3 position, Quaternion rotation){
		GameObject clone = Object.Instantiate(prefabGameObject);
		clone.transform.position = position;
		clone.transform.rotation = rotation;
		
		//Iterate through each component attached to the new prefab clone
		Component[] components = clone.GetComponentsInChildren<Component>();
		foreach (Component component in components){
			//If the component is a resettable object, add it to the WorldReset list
			if (component is IWorldResettable){
				WorldResetHandler.RegisterWorldResettable((IWorldResettable)component);
			}
		}
		
		return clone;
	}
}
