using System;
using System.Collections.Generic;

public static class InputLookup {
  
  private static Dictionary<string, string> LookupTable = new Dictionary<string, string>() {
    {"A", "a"},
    {"B", "b"},
    {"C", "c"},
    {"D", "d"},
    {"E", "e"},
    {"F", "f"},
    {"G", "g"},
    {"H", "h"},
    {"I", "i"},
    {"J", "j"},
    {"K", "k"},
    {"L", "l"},
    {"M", "m"},
    {"N", "n"},
    {"O", "o"},
    {"P", "p"},
    {"Q", "q"},
    {"R", "r"},
    {"S", "s"},
    {"T", "t"},
    {"U", "u"},
    {"V", "v"},
    {"W", "w"},
    {"X", "x"},
    {"Y", "y"},
    {"Z", "z"}
  };

  /// <summary>
  /// Convert an inputted Keycode to it's Input Manager equivalent. Returns null if it is a mouse button or incorrect input.
  /// </summary>
  /// <param name="keycode"></param>
  /// <returns></returns>
	public static String ConvertKeycodeToInputManager(UnityEngine.KeyCode keycode) {
    string keycodeStr = keycode.ToString();
    
    if(keycodeStr.ToLower().Contains("mouse"))
      return null;
    
    if(LookupTable.ContainsKey(keycodeStr)) {
      return LookupTable[keycodeStr];
    } else {
      return null;
    }
  }
}
