/*
 * Resizes the scaffold panels in the scene so that panels meeting at an angle leave a gap between
 * them. AutosizeAllPanels first resets each non-corner panel's scale and snaps its position. It
 * then casts rays up to 1 unit both ways along the panel's right axis to find the nearest panel on
 * each side. When that neighbour's right axis differs by more than 1 degree, the panel is queued
 * to be shortened on the side facing it: by 0.15 for a regular neighbour or 0.05 for a corner
 * panel. All shortening happens after every raycast has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScaffoldPanel : MonoBehaviour
{
    #region static references

    /// <summary>
    /// Distance each non-corner panel is moved along its own up axis after snapping.
    /// </summary>
    public const float PanelOffsetUnderneath = 0.04f;
    public const float SidePanelsGap         = 0.1f;
    public const float SidePanelsRightAngleGap = 0.15f;
    public const float SidePanelsCornerPanelGap = 0.05f;

    #endregion

    #region inspector references

    public bool IsCorner;

    #endregion

    #region static methods

    public static void AutosizeAllPanels()
    {
        // shorten panels depending on surrounding panels
        List<ScaffoldPanel> panelsToShortenLeft = new List<ScaffoldPanel>(),
            panelsToShortenRight = new List<ScaffoldPanel>(),
            panelsToShortenLeftFromCorner = new List<ScaffoldPanel>(),
            panelsToShortenRightFromCorner = new List<ScaffoldPanel> ();

        foreach (var panel in UnityEngine.Object.FindObjectsOfType<ScaffoldPanel>())
        {
            // Corner panels keep their scale and position and are never shortened, but they still
            // count as neighbours for the raycasts.
            if (!panel.IsCorner) // corner panels are handled differently
            {                
                // Without this reset, every run would subtract the gap again, e.g. 1 → 0.85 → 0.7.
                panel.transform.localScale = Vector3.one; // restore original scale
                // Rounding to whole units also undoes the shift left by an earlier ShortenLeft,
                // e.g. x 3.15 back to 3 when the panel's right axis runs along the parent's x.
                panel.transform.localPosition = new Vector3(Mathf.RoundToInt(panel.transform.localPosition.x), Mathf.RoundToInt(panel.transform.localPosition.y), Mathf.RoundToInt(panel.transform.localPosition.z));
                // Because the snap comes first, this offset is applied once per run instead of
                // building up.
                panel.transform.position += panel.transform.up * PanelOffsetUnderneath; // push underneath floor

                // Rays start from the rendered mesh's centre rather than the pivot.
                var panelPos = panel.GetComponent<MeshRenderer>().bounds.center;                

                // RaycastAll returns hits in no order, so they are sorted by distance and the loop
                // stops at the first panel. Closer colliders without a panel are skipped, and only
                // the nearest panel is judged.
                foreach (var right in Physics.RaycastAll(panelPos, panel.transform.right, 1, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore).OrderBy(h => h.distance)) // all colliders on the default layer (no floors)
                {
                    var rightPanel = right.collider.GetComponent<ScaffoldPanel>();
                    if (rightPanel != null)
                    {                        
                        // A neighbour with a parallel right axis leaves this side full length, and
                        // the break still ends the search.
                        if (Mathf.Abs(Vector3.Angle(panel.transform.right, rightPanel.transform.right)) > 1f)
                        {
                            if (rightPanel.IsCorner)
                            {
                                panelsToShortenRightFromCorner.AddDistinct(panel);
                            }
                            else
                            {
                                panelsToShortenLeft.AddDistinct(panel);
                            }
                        }
                        break;
                    }
                }

                foreach (var left in Physics.RaycastAll(panelPos, -panel.transform.right, 1, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore).OrderBy(h => h.distance))
                {
                    var leftPanel = left.collider.GetComponent<ScaffoldPanel>();

                    if (leftPanel != null)
                    {                        
                        if (Mathf.Abs(Vector3.Angle(panel.transform.right, leftPanel.transform.right)) > 1f)
                        {
                            if (leftPanel.IsCorner)
                            {
                                panelsToShortenLeftFromCorner.AddDistinct(panel);
                            }
                            else
                            {
                                panelsToShortenRight.AddDistinct(panel);
                            }
                        }
                        break;
                    }
                }
            }
        }

        // A panel queued on both sides is shortened on both.
        foreach (var panel in panelsToShortenRight)
        {
            panel.ShortenLeft(SidePanelsRightAngleGap);
        }

        foreach (var panel in panelsToShortenLeft)
        {            
            panel.ShortenRight(SidePanelsRightAngleGap);
        }

        foreach (var panel in panelsToShortenLeftFromCorner)
        {
            panel.ShortenLeft(SidePanelsCornerPanelGap);
        }

        foreach (var panel in panelsToShortenRightFromCorner)
        {
            panel.ShortenRight(SidePanelsCornerPanelGap);
        }
    }

    #endregion

    #region public methods

    /// <summary>
    /// Scale and position change by the same amount, so for a mesh one unit wide with its pivot at
    /// its left end, the right edge stays put: scale 1 becomes 0.85 and the pivot moves right by
    /// 0.15.
    /// </summary>
    public void ShortenLeft(float amount) 
    {
        transform.localScale = new Vector3(transform.localScale.x - amount, transform.localScale.y, transform.localScale.z);
        transform.position  += transform.right * amount;
    }

    /// <summary>
    /// Only the scale changes, so the pivot end stays fixed and the far end pulls in.
    /// </summary>
    public void ShortenRight(float amount)
    {
        transform.localScale = new Vector3(transform.localScale.x - amount, transform.localScale.y, transform.localScale.z);
    }
    #endregion
}
