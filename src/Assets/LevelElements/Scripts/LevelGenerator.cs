/*
 * Builds a row of random platforms at start-up by moving a generation cursor through the world.
 * Start alternates GeneratePlatformRandom, which draws a width and height between MinPlatformSize
 * and MaxPlatformSize, with ShiftCursorRandom, which adds a random gap. GeneratePlatform spawns a
 * scaled middle panel, four border panels and optional edge details relative to the cursor, then
 * advances the cursor by the platform's width. Each platform therefore begins where the previous
 * one ended, plus the gap. Every spawned part is parented to this object and kept in
 * GeneratedPlatformParts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelGenerator : MonoBehaviour
{
    [Header("Platform Parts")]
    [SerializeField] GameObject Platform_MidPanel;
    [SerializeField] GameObject Platform_MidPanel_Right;
    [SerializeField] GameObject Platform_MidPanel_Left;
    [SerializeField] GameObject Platform_MidPanel_Top;
    [SerializeField] GameObject Platform_MidPanel_Bottom;
    [SerializeField] GameObject EdgeDetail_Left;
    [SerializeField] GameObject EdgeDetail_Mid;
    [SerializeField] GameObject EdgeDetail_Right;
    [SerializeField] bool GenerateEdgeDetails = true;

    [Header("Generator")]
    [SerializeField] Vector3 GenCursorPos = new Vector3(25, 20, 0);

    [Header("Platform sizes")]
    [SerializeField] Vector2 MaxPlatformSize = new Vector2(8, 20);
    [SerializeField] Vector2 MinPlatformSize = new Vector2(1, 1);

    [Header("Platform gaps")]
    [SerializeField] Vector2 MinGap = new Vector2(1, 0);
    [SerializeField] Vector2 MaxGap = new Vector2(3, 2);

    private List<GameObject> GeneratedPlatformParts = new List<GameObject>();

    // Use this for initialization
    void Start ()
    {
        // All 50 platforms are created in this first frame.
        for (int i = 0; i < 50; i++)
        {
            GeneratePlatformRandom();
            ShiftCursorRandom();
        }
    }

    // Update is called once per frame
    void Update ()
    {
        
    }

    /// <summary>
    /// Generates a platform.
    /// </summary>
    /// <param name="width">Width of the platform</param>
    /// <param name="height">Height of the platform</param>
    private void GeneratePlatform(float width, float height)
    {
        // GeneratePlatformPart puts each part's pivot height units below the given position.
        // Example: with cursor y 20 and height 5, the middle panel sits at y 15; the bottom panel
        // is passed y 16 with height 1 and also lands at 15, while the top panel is passed y 21
        // and lands at 20.
        GameObject midPanel = GeneratePlatformPart(Platform_MidPanel, GenCursorPos, width, height);
        GameObject midPanelLeft = GeneratePlatformPart(Platform_MidPanel_Left, GenCursorPos, 1, height);
        // The right border is offset from the left one by the full width.
        GameObject midPanelRight = GeneratePlatformPart(Platform_MidPanel_Right, GenCursorPos + new Vector3(width, 0, 0), 1, height);
        GameObject midPanelTop = GeneratePlatformPart(Platform_MidPanel_Top, GenCursorPos + new Vector3(0, 1, 0), width, 1);
        GameObject midPanelBottom = GeneratePlatformPart(Platform_MidPanel_Bottom, GenCursorPos - new Vector3(0, height - 1, 0), width, 1);

        GeneratedPlatformParts.AddRange(new GameObject[]{ midPanel, midPanelLeft, midPanelRight, midPanelTop, midPanelBottom});

        
        if(GenerateEdgeDetails)
        {
            // Generate edge details
            int pieceCount = Mathf.Max(2,Mathf.CeilToInt(width));
            // pieceCount is the width rounded up, but at least 2, so a left and a right piece
            // always exist. Example: width 3.4 gives 4 pieces each scaled 0.85; width 0.6 gives 2
            // pieces of 0.3.
            for (int piece = 0; piece < pieceCount; piece += 1)
            {
                GameObject generatedDetail = null;
                // The left piece sits at the cursor. The right piece uses piece + 1, which equals
                // pieceCount, so it sits at the platform's far end, x + width, and has yaw 90
                // instead of 270.
                if (piece == 0)
                {
                    // Generate left piece
                    generatedDetail = Instantiate(EdgeDetail_Left, GenCursorPos + new Vector3(((float)piece / pieceCount) * width, 0, 0), Quaternion.Euler(270, 270, 0));
                    // The pieces are rotated, so their share of the width is applied on local y.
                    generatedDetail.transform.localScale = new Vector3(1, width / pieceCount, 1);
                    generatedDetail.transform.parent = this.transform;
                }
                else if (piece == (pieceCount - 1))
                {
                    // Generate right piece
                    generatedDetail = Instantiate(EdgeDetail_Right, GenCursorPos + new Vector3(((float)(piece + 1) / pieceCount) * width, 0, 0), Quaternion.Euler(270, 90, 0));
                    generatedDetail.transform.localScale = new Vector3(1, width / pieceCount, 1);
                    generatedDetail.transform.parent = this.transform;
                }
                else
                {
                    // Generate middle piece
                    generatedDetail = Instantiate(EdgeDetail_Mid, GenCursorPos + new Vector3(((float)piece / pieceCount) * width, 0, 0), Quaternion.Euler(270, 90, 0));
                    generatedDetail.transform.localScale = new Vector3(1, width / pieceCount, 1);
                    generatedDetail.transform.parent = this.transform;
                }

                if (generatedDetail != null)
                    GeneratedPlatformParts.Add(generatedDetail);
            }
        }

        // Shift cursor to side
        GenCursorPos += new Vector3(width, 0, 0);
    }

    /// <summary>
    /// Generates a randomized platform based on the constraints posed.
    /// </summary>
    private void GeneratePlatformRandom()
    {
        // Width and height are drawn independently, and fractional sizes are allowed.
        GeneratePlatform(UnityEngine.Random.Range(MinPlatformSize.x, MaxPlatformSize.x), UnityEngine.Random.Range(MinPlatformSize.y, MaxPlatformSize.y));
    }

    /// <summary>
    /// Generates a platform part.
    /// </summary>
    /// <param name="prefab">Part to create</param>
    /// <param name="position">Position to spawn at</param>
    /// <param name="width">Width size</param>
    /// <param name="height">Height size</param>
    /// <returns></returns>
    private GameObject GeneratePlatformPart(GameObject prefab, Vector3 position, float width, float height)
    {
        GameObject generatedPart = Instantiate(prefab, position, Quaternion.identity);
        generatedPart.transform.localScale = new Vector3(width, height, 1);
        // Moves the part down by its own height after spawning, so the passed position ends up
        // height units above its pivot.
        generatedPart.transform.position = position - new Vector3(0, height, 0);

        // Assigning transform.parent keeps the world position just set, so the part stays where it
        // was placed.
        generatedPart.transform.parent = this.transform;

        return generatedPart;
    }

    /// <summary>
    /// Shifts the platform generation cursor forward by the specified amount.
    /// </summary>
    private void ShiftCursor(float x, float y)
    {
        GenCursorPos += new Vector3(x, y, 0);
    }

    /// <summary>
    /// Shifts the generation cursor by a random amount.
    /// </summary>
    private void ShiftCursorRandom()
    {
        float xShift;
        float yShift;

        // Example: MinGap (1,0) and MaxGap (3,2) give a horizontal gap of 1 to 3 and a vertical
        // step between -2 and 2, with roughly equal odds of going up or down.
        xShift = UnityEngine.Random.Range(MinGap.x, MaxGap.x);
        yShift = UnityEngine.Random.Range(MinGap.y, MaxGap.y);
        yShift = UnityEngine.Random.Range(0f, 1f) > .5f ? yShift : (yShift* -1);

        GenCursorPos += new Vector3(xShift, yShift);
    }


}
