/*
 * Draws green gizmo lines between connected skills in the Scene view, only in the editor and
 * outside play mode. The skill data is built lazily from the sibling "Skills_Placed" under the
 * parent transform. Any failure while building or drawing clears the cache, so the next gizmo pass
 * tries again.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class GveSkillTreeEditor : MonoBehaviour
{
    private GveSkillTreeData skillTreeData;

    public GveSkillTreeEditor()
    {
    }

    /// <summary>
    /// Initializes skillTreeData if not done already.
    /// </summary>
    /// <returns><c>true</c>, if Init was successful, <c>false</c> otherwise.</returns>
    private bool Init()
    {
        if (this.skillTreeData == null)
        {
            // An exception from finding the sibling or building the data is logged and leaves the
            // field null, so Init returns false and the next call retries.
            try
            {
                var parent = base.transform.parent;
                var skillsPlaced = GveSkillTree.FindChildOrThrow(parent, "Skills_Placed");
                this.skillTreeData = new GveSkillTreeData(skillsPlaced);
            }
            catch (Exception e)
            {
                Debug.LogError("GveSkillTreeEditor.Init failed: " + e);
                this.skillTreeData = null;
            }
        }

        return this.skillTreeData != null;
    }

    private void OnDrawGizmos()
    {
        // Gizmos are drawn only while editing; play mode and built players return at once.
        if (Application.isPlaying || !Application.isEditor)
        {
            return;
        }

        if (!Init())
        {
            return;
        }

        try
        {
            Gizmos.color = Color.green;

            foreach (var connection in this.skillTreeData.AllConnections)
            {
                Gizmos.DrawLine(connection.SkillA.SkillTransform.position, connection.SkillB.SkillTransform.position);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("GveSkillTreeEditor.OnDrawGizmos failed: " + e);
            // Clearing the cached data makes Init rebuild it on the next gizmo pass instead of
            // reusing data that just failed.
            this.skillTreeData = null;
        }
    }
}
