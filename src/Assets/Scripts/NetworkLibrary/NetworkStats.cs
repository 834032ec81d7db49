/*
 * Collects ping and packet-loss figures from LogPing calls. It keeps a one-second window of
 * samples for rolling averages and whole-session totals until ClearStats. Loss is inferred from
 * gaps between the tick numbers of consecutive logs. The debug graph is added to the main camera
 * on demand and fed from the same call.
 */
using System.Collections.Generic;
using UnityEngine;

public static class NetworkStats
{
    /// <summary>
    /// Most recent sample, used by dynamic interpolation.
    /// </summary>
    public static float Ping_Ms = 0f;
    const float AveragingWindow = 1f;
    public static float AveragePingMs_Window = 0f;
    public static float PacketLoss_Window = 0f;

    static List<PingLog> PingLogs = new List<PingLog>();

    static List<float> Pings_Session = new List<float>();
    static int PacketsLost_Session = 0;

    public static float CalculateSessionAveragePingMs()
    {
        // Returns -1 when no ping has been logged this session.
        if (Pings_Session.Count > 0)
        {
            float session_sum_ms = 0;
            for (int i = 0; i < Pings_Session.Count; i++)
                session_sum_ms += Pings_Session[i];
            session_sum_ms /= Pings_Session.Count;

            return session_sum_ms;
        }
        else return -1;
    }

    /// <summary>
    /// A fraction, not a percent: 3 lost over 60 logged pings gives 0.05; -1 when nothing has been
    /// logged.
    /// </summary>
    public static float CalculateSessionPacketLoss()
    {
        if (Pings_Session.Count > 0)
            return (float)PacketsLost_Session / Pings_Session.Count;
        else return -1;
    }

    public static void ClearStats()
    {
        PingLogs.Clear();
        AveragePingMs_Window = 0;
        PacketLoss_Window = 0;
        Pings_Session.Clear();
        PacketsLost_Session = 0;
    }

    public static void LogPing(float ping_ms, uint TickNumber)
    {
        Ping_Ms = ping_ms;

        Pings_Session.Add(ping_ms);

        // Logs older than AveragingWindow seconds are dropped before the new one is added, so the
        // list is never empty at the division below.
        for (int i = PingLogs.Count - 1; i >= 0; i--)
        {
            if (Time.realtimeSinceStartup - AveragingWindow > PingLogs[i].TimeLogged)
            {
                PingLogs.RemoveAt(i);
            }
        }

        PingLog log = default;
        log.TimeLogged = Time.realtimeSinceStartup;
        log.Ping_Ms = ping_ms;
        log.TickNumber = TickNumber;

        PingLogs.Add(log);

        AveragePingMs_Window = 0;
        foreach (PingLog window_log in PingLogs)
        {
            AveragePingMs_Window += window_log.Ping_Ms;
        }
        AveragePingMs_Window /= PingLogs.Count;

        int packetLossLocal = 0;
        for (int i = 0; i < PingLogs.Count; i++)
        {
            if (i != 0)
            {
                // Consecutive ticks 10 and 13 count as 2 lost packets.
                int lost = (int)(PingLogs[i].TickNumber - PingLogs[i - 1].TickNumber) - 1;
                packetLossLocal += lost;
                // Only the gap ending at the newly added log is added to the session total, so
                // each gap is counted once across calls.
                if (i == PingLogs.Count - 1)
                    PacketsLost_Session += lost;
            }
        }
        // Expressed as a percent of PingsPerSecond: 6 lost in the window gives 10.
        PacketLoss_Window = (float)packetLossLocal / PingsPerSecond * 100;

        if (graphManager == null && Camera.main != null)
            graphManager = Camera.main.gameObject.AddComponent<GraphManager>();

        if (GraphManager.Graph != null && DrawNetworkStats)
        {
            GraphManager.Graph.Plot(
                "Ping_ms",
                ping_ms,
                Color.red,
                new Rect(new Vector2(5, 5), new Vector2(250, 75))
            );
            GraphManager.Graph.Graphs["Ping_ms"].MaxNumPoints = 100;
            GraphManager.Graph.Graphs["Ping_ms"].MinValue = 0;
            // The ping graph's range follows its maximum plus 10 ms of headroom.
            GraphManager.Graph.Graphs["Ping_ms"].CurrentRange = GraphManager.Graph.Graphs["Ping_ms"].MaxValue + 10f;

            GraphManager.Graph.Plot(
                "PacketLoss",
                PacketLoss_Window,
                Color.blue,
                new Rect(new Vector2(260, 5), new Vector2(250, 75))
            );
            GraphManager.Graph.Graphs["PacketLoss"].MaxNumPoints = 100;
            GraphManager.Graph.Graphs["PacketLoss"].MinValue = 0;
            GraphManager.Graph.Graphs["PacketLoss"].MaxValue = 100;
            GraphManager.Graph.Graphs["PacketLoss"].CurrentRange = 100;
        }
    }

    public const int PingsPerSecond = 60;

    struct PingLog
    {
        public float TimeLogged;
        public float Ping_Ms;
        public uint TickNumber;
    }

    // network statistics debugging graph
    static GraphManager graphManager = null;

    static bool drawNetworkStatistics = false;
    public static bool DrawNetworkStats
    {
        get => drawNetworkStatistics;
        // Turning drawing on or off enables or disables the graph component, creating it on the
        // main camera if needed; turning it off also clears all plotted data.
        set
        {
            drawNetworkStatistics = value;

            if (graphManager == null && Camera.main != null)
            {
                graphManager = Camera.main.gameObject.AddComponent<GraphManager>();
            }

            if (graphManager != null)
            {
                graphManager.enabled = drawNetworkStatistics;
            }

            if (!drawNetworkStatistics)
            {
                GraphManager.Graph.ResetAll();
            }
        }
    }
}
