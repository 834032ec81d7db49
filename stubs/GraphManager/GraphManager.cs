// Stand-in for GraphManager (on-screen debug graph script used by NetworkStats): keeps the plotted values, draws nothing.
using System.Collections.Generic;
using UnityEngine;

public class GraphManager : MonoBehaviour
{
    public class GraphData
    {
        public readonly List<float> Points = new List<float>();
        public int MaxNumPoints = 100;
        public float MinValue;
        public float MaxValue;
        public float CurrentRange;
        public Color Color;
        public Rect Rect;
    }

    public static GraphManager Graph { get; private set; }

    public readonly Dictionary<string, GraphData> Graphs = new Dictionary<string, GraphData>();

    private void Awake()
    {
        Graph = this;
    }

    private void OnDestroy()
    {
        if (Graph == this)
        {
            Graph = null;
        }
    }

    public void Plot(string name, float value, Color color, Rect rect)
    {
        if (!Graphs.TryGetValue(name, out GraphData g))
        {
            g = new GraphData();
            Graphs[name] = g;
        }
        g.Color = color;
        g.Rect = rect;
        g.Points.Add(value);
        while (g.Points.Count > Mathf.Max(1, g.MaxNumPoints))
        {
            g.Points.RemoveAt(0);
        }
        g.MaxValue = Mathf.Max(g.MaxValue, value);
    }

    public void ResetAll()
    {
        Graphs.Clear();
    }
}
