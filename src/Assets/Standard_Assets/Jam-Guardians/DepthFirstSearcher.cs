using System.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

public class DepthFirstSearcher<T> {
  
  /// <summary>
  /// Vistied and stack persist this class so that reinatializing the 
  /// collections with each iteration isn't needed.
  /// </summary>
  private List<T> visited = new List<T>();
  private List<T> stack = new List<T>();
  
  public List<T> Search(T searchFrom, Func<T, List<T>> func_GetAdjacentNodes) {  
    
    visited.Clear();
    stack.Add(searchFrom);

    
    // GET ADJACENTS OF SEARCHROOT

    do {

      T node = this.stack[this.stack.Count - 1]; // get the last node in the stack
      this.stack.Remove(node);
      
      visited.AddDistinct(node);

      foreach(T adjNode in func_GetAdjacentNodes(node)) {
        if(!visited.Contains(adjNode) && !stack.Contains(adjNode)) {
          stack.Add(adjNode);
        }
      }

    } while (stack.Count > 0);
    
    this.stack.Clear();
    return visited;
  }   
}
