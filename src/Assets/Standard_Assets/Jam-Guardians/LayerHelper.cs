/*
 * Caches the layer indices and masks for the Default and HideFromPhysicsAndRender layers on first
 * property access. It hides or shows an object tree by moving it between those layers and toggling
 * its rigidbodies' kinematic state.
 */
using UnityEngine;

public static class LayerHelper {
  private static int layer_default;
  private static int layer_hidden;
  
  private static LayerMask lm_default;
  private static LayerMask lm_hidden;
  
  private static bool initialized = false;
  
  private static void Initialize() {
    layer_default = LayerMask.NameToLayer("Default");
    layer_hidden = LayerMask.NameToLayer("HideFromPhysicsAndRender");
    
    // Each mask is every layer except the other one: DefaultMask excludes the hidden layer and
    // HiddenMask excludes Default.
    lm_default = ~LayerMask.GetMask("HideFromPhysicsAndRender");
    lm_hidden = ~LayerMask.GetMask("Default");
    
    initialized = true;
  }
  
  public static int DefaultLayer { 
    get {
      if(!initialized) Initialize();
      return layer_default;
    }
  }
  
  public static int HiddenLayer { 
    get {
      if(!initialized) Initialize();
      return layer_hidden;
    }
  }
  
  public static LayerMask DefaultMask { 
    get {
      if(!initialized) Initialize();
      return lm_default;
    }
  }
  
  public static LayerMask HiddenMask { 
    get {
      if(!initialized) Initialize();
      return lm_hidden;
    }
  }
  
  public static void SetHidden(GameObject gameObject, bool hidden) {
    int layer = hidden ? HiddenLayer : DefaultLayer;
    gameObject.layer = layer;
    
    // GetComponentsInChildren includes the root and skips inactive children, which keep their
    // layer.
    Transform[] trans = gameObject.GetComponentsInChildren<Transform>();
    foreach(Transform t in trans) {
      t.gameObject.layer = layer;
      
      Rigidbody rb = t.GetComponent<Rigidbody>();
      if(rb != null)
        rb.isKinematic = hidden;
    }
  }
}
