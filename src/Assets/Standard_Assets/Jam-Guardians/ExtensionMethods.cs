/*
 * Static helpers, mostly extension methods, that edit Vector3 components in place, reset or copy
 * transforms, pack a transform into 24 bytes and back, and shuffle, slice and de-duplicate lists.
 * They also query AnimationCurves, build colours and set material values. Two MEC coroutines
 * animate a RectTransform's scale and an AudioSource's volume frame by frame, and their starters
 * return the MEC handle so callers can stop them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class ExtensionMethods {

  #region VECTOR3_SET
  /// <summary>
  /// Because the receiver is passed by ref, the caller's variable is replaced, so it must be a
  /// local or field: a property such as transform.position cannot be passed by ref.
  /// </summary>
  public static void SetX (ref this Vector3 thisVector3, float value) {
    thisVector3 = new Vector3(value, thisVector3.y, thisVector3.z);
  }
  
  public static void SetY (ref this Vector3 thisVector3, float value) {
    thisVector3 = new Vector3(thisVector3.x, value, thisVector3.z);
  }
  
  public static void SetZ (ref this Vector3 thisVector3, float value) {
    thisVector3 = new Vector3(thisVector3.x, thisVector3.y, value);
  }
  #endregion
  
  #region VECTOR3_ADD
  public static void AddX (ref this Vector3 thisVector3, float value) {
    thisVector3 = new Vector3(thisVector3.x + value, thisVector3.y, thisVector3.z);
  }
  
  public static void AddY (ref this Vector3 thisVector3, float value) {
    thisVector3 = new Vector3(thisVector3.x, thisVector3.y + value, thisVector3.z);
  }

  public static void AddZ (ref this Vector3 thisVector3, float value) {
    thisVector3 = new Vector3(thisVector3.x, thisVector3.y, thisVector3.z + value);
  }
  #endregion
  
  #region VECTOR_MUTLIPLY
  public static void MultiplyX (ref this Vector3 thisVector3, float factor) {
    thisVector3 = new Vector3(thisVector3.x * factor, thisVector3.y, thisVector3.z);
  }
  
  public static void MultiplyY (ref this Vector3 thisVector3, float factor) {
    thisVector3 = new Vector3(thisVector3.x, thisVector3.y * factor, thisVector3.z);
  }
  
  public static void MultiplyZ (ref this Vector3 thisVector3, float factor) {
    thisVector3 = new Vector3(thisVector3.x, thisVector3.y, thisVector3.z * factor);
  }
  #endregion
    
  #region VECTOR_DIVIDE
  public static void DivideX (ref this Vector3 thisVector3, float factor) {
    thisVector3 = new Vector3(thisVector3.x / factor, thisVector3.y, thisVector3.z);
  }
  
  public static void DivideY (ref this Vector3 thisVector3, float factor) {
    thisVector3 = new Vector3(thisVector3.x, thisVector3.y / factor, thisVector3.z);
  }
  
  public static void DivideZ (ref this Vector3 thisVector3, float factor) {
    thisVector3 = new Vector3(thisVector3.x, thisVector3.y, thisVector3.z / factor);
  }
  #endregion
  
  #region VECTOR3_CLAMP
  /// <summary>
  /// Axes are clamped independently, and the min test runs after the max test, so if min exceeds
  /// max the min wins: x 5 with max 2 and min 3 becomes 2, then 3.
  /// </summary>
  public static void Clamp (ref this Vector3 thisVector3, Vector3 min, Vector3 max) {
    if(thisVector3.x > max.x) {
      thisVector3 = new Vector3(max.x, thisVector3.y, thisVector3.z);
    }
    
    if(thisVector3.x < min.x) {
      thisVector3 = new Vector3(min.x, thisVector3.y, thisVector3.z);
    }
    
    if(thisVector3.y > max.y) {
      thisVector3 = new Vector3(thisVector3.x, max.y, thisVector3.z);
    }
    
    if(thisVector3.y < min.y) {
      thisVector3 = new Vector3(thisVector3.x, min.y, thisVector3.z);
    }
    
    if(thisVector3.z > max.z) {
      thisVector3 = new Vector3(thisVector3.x, thisVector3.y, max.z);
    }
    
    if(thisVector3.z < min.z) {
      thisVector3 = new Vector3(thisVector3.x, thisVector3.y, min.z);
    }
  }
  #endregion
  
  #region TRANSFORM
  public static void ResetTransformation(this Transform trans) {
    trans.position = Vector3.zero;
    trans.localRotation = Quaternion.identity;
    trans.localScale = new Vector3(1, 1, 1);
  }
  
  /// <summary>
  /// Packs six floats into 24 bytes in machine byte order: position x and y at offsets 0 and 4,
  /// then world rotation x, y, z, w at 8, 12, 16 and 20; position z is not included.
  /// </summary>
  public static byte[] ConvertToNetworkBytes(this Transform trans)
  {
      return BitConverter.GetBytes(trans.position.x)
      .Concat(BitConverter.GetBytes(trans.position.y))
      .Concat(BitConverter.GetBytes(trans.rotation.x))
      .Concat(BitConverter.GetBytes(trans.rotation.y))
      .Concat(BitConverter.GetBytes(trans.rotation.z))
      .Concat(BitConverter.GetBytes(trans.rotation.w))
      .ToArray();
  }

  /// <summary>
  /// Reads the layout written by ConvertToNetworkBytes, so bytes must hold at least 24 bytes;
  /// position z keeps its current value.
  /// </summary>
  public static void ApplyNetworkBytes(this Transform trans, byte[] bytes)
  {
      trans.position = new Vector3(BitConverter.ToSingle(bytes, 0), BitConverter.ToSingle(bytes, 4), trans.position.z);
      trans.rotation = new Quaternion(BitConverter.ToSingle(bytes, 8), BitConverter.ToSingle(bytes, 12), BitConverter.ToSingle(bytes, 16), BitConverter.ToSingle(bytes, 20));
  }
  

  #endregion
  
  #region RECT_TRANSFORM
  public static void CopyTo(this Transform copyFrom, Transform copyTo) {
    copyTo.position = copyFrom.position;
    copyTo.rotation = copyFrom.rotation;
    copyTo.localScale = copyFrom.localScale;
  }
  #endregion
  
  #region RECTTRANSFORM_ANIM
  /// <summary>
  /// Runs the pulse on MEC's timing; unlike FadeVolume it is not wrapped in CancelWith.
  /// </summary>
  public static MEC.CoroutineHandle StartUIAnim_HermiteScalePulse(this RectTransform rect, float startScale, float scaleToAdd, float pulseDuration) {
    return MEC.Timing.RunCoroutine(_StartUIAnim_HermiteScalePulse(rect, startScale, scaleToAdd, pulseDuration));
  }
  
  private static IEnumerator<float> _StartUIAnim_HermiteScalePulse(this RectTransform rect, float startScale, float scaleToAdd, float pulseDuration) {
    Vector3 scaleStart = Vector3.one * startScale;
    Vector3 scaleEnd = scaleStart + scaleToAdd*Vector3.one;
    
    float elapsed = 0;
    
    do {
      elapsed += Time.deltaTime;
      
      // norm maps to a triangle: 0 to 0.5 ramps hermiteT from 0 to 1 and 0.5 to 1 ramps it back to
      // 0, so with a 1 s duration, elapsed 0.25 and 0.75 both give 0.5. hermiteT is not clamped,
      // so a last frame at norm 1.1 passes -0.2.
      float norm = elapsed / pulseDuration;
      float hermiteT = 0;
      
      if(norm <= .5f)
        hermiteT = norm * 2f;
      
      if(norm > .5f)
        hermiteT = 1f - (norm - .5f) * 2f;
        
      rect.localScale = Mathfx.Hermite(scaleStart, scaleEnd, hermiteT);

      yield return float.NegativeInfinity;
    } while (elapsed < pulseDuration);
  }
  
  #endregion
  
  #region ARRAY
  /// <summary>
  /// Copies length elements from startIndex: [a,b,c,d] with 1, 2 gives [b,c]; a range past the end
  /// makes Array.Copy throw.
  /// </summary>
  public static T[] RangeSubset<T>(this T[] array, int startIndex, int length) {
    T[] subset = new T[length];
    Array.Copy(array, startIndex, subset, 0, length);
    return subset;
  }
  
  public static void Shuffle<T>(this IList<T> list) {
   
    int n = list.Count;
    while (n > 1) 
    {
        n--;
        // Integer Random.Range excludes its maximum, so n + 1 lets k equal n and an item may stay
        // in place.
        int k = UnityEngine.Random.Range(0, n + 1);
        T value = list[k];
        list[k] = list[n];
        list[n] = value;
    }
  }
  #endregion

  #region IENUMERABLE
  /// <summary>
  /// Contains makes each add a linear scan using Equals.
  /// </summary>
  public static void AddDistinct<T>(this List<T> thisCollection, T item) {
    if(thisCollection.Contains(item) == false) {
      thisCollection.Add(item);
    }
  }
  
  public static void AddRangeDistinct<T>(this List<T> thisCollection, List<T> collection) {  
    foreach(T item in collection)
      AddDistinct(thisCollection, item);
  }
  
  public static void AddRangeDistinct<T>(this List<T> thisCollection, T[] collection) {  
    foreach(T item in collection)
      AddDistinct(thisCollection, item);
  }
  
  /// <summary>
  /// List.Remove drops only the first match, so one occurrence is removed for each time an item
  /// appears in collection.
  /// </summary>
  public static void RemoveCollection<T>(this List<T> thisCollection, List<T> collection) {
    foreach(T item in collection)
      thisCollection.Remove(item);
  }
  
  public static void RemoveCollection<T>(this List<T> thisCollection, T[] collection) {
    foreach(T item in collection)
      thisCollection.Remove(item);
  }
  #endregion
  
  #region COMPONENT
  /// <summary>
  /// Searches this component's own GameObject and its active descendants and returns the first
  /// whose GameObject name matches exactly, or default when none does; T must be a Component type
  /// for the cast.
  /// </summary>
  public static T GetComponentInChildrenWithName<T>(this Component thisComp, string name) {
    return thisComp.GetComponentsInChildren<T>().FirstOrDefault(c => (c as Component).gameObject.name == name);
  }
  #endregion
  
  #region GAMEOBJECTS
  public static void DestroyChildren(this GameObject g, bool destroyImmediate) {
    // Children are copied to an array first so that destroying them, which DestroyImmediate does
    // at once, does not change the transform being enumerated.
    var children = g.transform.Cast<Transform>().ToArray();
    foreach(Transform child in children) {
      if(destroyImmediate) {
        GameObject.DestroyImmediate(child.gameObject);
      } else {
        GameObject.Destroy(child.gameObject);
      }
    }
  }
  #endregion
  
  #region ANIMATION CURVE
  public static float Duration(this AnimationCurve curve) {
    if(curve.keys.Length >= 1) {
      return curve.keys[curve.keys.Length - 1].time;
    } else {
      return 0;
    }
  }
  
  public static float EvaluateLooped(this AnimationCurve curve, float time) {
    // Wraps time into the curve: time 2.5 with a duration of 1 evaluates at 0.5; a keyless curve
    // gives time % 0, which is NaN, and negative time gives a negative remainder.
    float curveTime = time % curve.Duration();
    return curve.Evaluate(curveTime);
  }
  
  public static float StartValue(this AnimationCurve curve) {
    if(curve.keys.Length == 0)
      return 0;
      
    return curve.keys[0].value;
  }
  
  public static float EndValue(this AnimationCurve curve) {
    if(curve.keys.Length == 0)
      return 0;
      
    return curve.keys.Last().value;
  }
  #endregion
  
  #region AUDIO
  public static MEC.CoroutineHandle FadeVolume(this AudioSource source, float volumeStart, float volumeEnd, float fadeDuration) {
    // CancelWith ties the fade's lifetime to the source's GameObject.
    return MEC.Timing.RunCoroutine(_FadeVolume(source, volumeStart, volumeEnd, fadeDuration).CancelWith(source.gameObject));
  }
  
  private static IEnumerator<float> _FadeVolume(AudioSource source, float volumeStart, float volumeEnd, float fadeDuration) {
    float elapsed = 0;
    do {
      elapsed += Time.unscaledDeltaTime;
      // Clamp01 keeps the blend in 0 to 1, so the last frame lands on volumeEnd even if elapsed
      // overshoots; a duration of 0 gives infinity, clamped to 1, so the volume jumps to volumeEnd
      // on the first frame.
      source.volume = Mathfx.Hermite(volumeStart, volumeEnd, Mathf.Clamp01(elapsed / fadeDuration));
      yield return float.NegativeInfinity;
    } while (elapsed < fadeDuration);
  }
  #endregion
  
  #region RENDERER
  public static Color ColorFromRGB(float r_255, float g_255, float b_255, float a_255) {
    float r = r_255 / 255f;
    float g = g_255 / 255f;
    float b = b_255 / 255f;
    float a = a_255 / 255f;
    
    return new Color(r, g, b, a);
  }
  
  /// <summary>
  /// Expects eight hex digits in RRGGBBAA order with no leading '#': "FF8000FF" gives 255, 128, 0,
  /// 255; a shorter string makes Substring throw and non-hex digits make Parse throw.
  /// </summary>
  public static Color ColorFromHexCode(this string hexCode) {
    System.Globalization.NumberStyles Base16FormatStyle = System.Globalization.NumberStyles.AllowHexSpecifier | System.Globalization.NumberStyles.HexNumber;
    float r255 = Int32.Parse(hexCode.Substring(0,2), Base16FormatStyle);
    float g255 = Int32.Parse(hexCode.Substring(2,2), Base16FormatStyle);
    float b255 = Int32.Parse(hexCode.Substring(4,2), Base16FormatStyle);
    float a255 = Int32.Parse(hexCode.Substring(6,2), Base16FormatStyle);
    
    return ColorFromRGB(r255, g255, b255, a255);
  }
    
  /// <summary>
  /// Renderer.materials returns this renderer's own material instances, so only this renderer
  /// changes; an out-of-range index throws.
  /// </summary>
  public static void SetColor(this Renderer r, int materialIndex, Color color) {
    r.materials[materialIndex].color = color;
  }
  
  public static Color GetColor(this Renderer r, int materialIndex) {
    return r.materials[materialIndex].color;
  }
  
  public static void SetGlossiness(this MeshRenderer mr, int materialIndex, float glossiness) {
    mr.materials[materialIndex].SetFloat("_Glossiness", glossiness);
  }
  
  #endregion
  
  #region SKINNED_MESH_RENDERER
  public static void SetColor(this SkinnedMeshRenderer smr, int materialIndex, Color color) {
    smr.materials[materialIndex].color = color;
  }
  
  public static void SetGlossiness(this SkinnedMeshRenderer smr, int materialIndex, float glossiness) {
    smr.materials[materialIndex].SetFloat("_Glossiness", glossiness);
  }
  #endregion
}
