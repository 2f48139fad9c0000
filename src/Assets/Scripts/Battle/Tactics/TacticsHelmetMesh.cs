/*
 * Swaps an intact glass visor for loose physics shards and back again. BreakGlass hides the Glass
 * object, detaches every piece into world space and launches it with a random velocity. On the
 * first break only, each piece's local pose is recorded and a Rigidbody and BoxCollider are added.
 * Later breaks reuse those cached components. Restore reparents the pieces, puts back the recorded
 * pose and hides them. IsBroken makes both calls no-ops when repeated, so Restore never reads the
 * lists before they exist.
 */
using System.Collections.Generic;
using UnityEngine;

public class TacticsHelmetMesh : MonoBehaviour
{
    [SerializeField]
    private GameObject Glass = null;

    [SerializeField]
    private GameObject[] GlassPieces = null;

    private List<Vector3> glassPositions;
    private List<Quaternion> glassRotations;
    private List<Rigidbody> glassBodies;

    public bool IsBroken { get; private set; }

    public void BreakGlass()
    {
        if (IsBroken)
        {
            return;
        }

        IsBroken = true;

        ExtractGlassPositions();

        Glass.SetActive(false);

        for (int i = 0; i < GlassPieces.Length; i++)
        {
            var piece = GlassPieces[i];
            piece.SetActive(true);
            // Keeping the world pose detaches the shard exactly where it sat on the helmet.
            piece.transform.SetParent(null, true);
            // The integer Range overloads exclude the maximum, so forward speed is 1 to 4 and the
            // random sphere offset is scaled by 0 or 1.
            glassBodies[i].velocity = transform.forward * Random.Range(1, 5) + Random.insideUnitSphere * Random.Range(0, 2);
        }
    }

    public void Restore()
    {
        if (!IsBroken)
        {
            return;
        }

        IsBroken = false;

        Glass.SetActive(true);

        for (int i = 0; i < GlassPieces.Length; i++)
        {
            var piece = GlassPieces[i].transform;
            // Reparenting without keeping world pose lets the recorded local values fully reset
            // the shard.
            piece.SetParent(transform, false);
            piece.localPosition = glassPositions[i];
            piece.localRotation = glassRotations[i];
            piece.localScale = Vector3.one;
            piece.gameObject.SetActive(false);
        }
    }

    private void ExtractGlassPositions()
    {
        // Poses are captured only while pieces are still at their authored spots; running again
        // would also stack extra Rigidbody and BoxCollider components.
        if (glassPositions != null)
        {
            return;
        }

        glassPositions = new List<Vector3>();
        glassRotations = new List<Quaternion>();
        glassBodies = new List<Rigidbody>();

        for (int i = 0; i < GlassPieces.Length; i++)
        {
            var piece = GlassPieces[i].transform;
            glassPositions.Add(piece.localPosition);
            glassRotations.Add(piece.localRotation);

            var rb = piece.gameObject.AddComponent<Rigidbody>();
            glassBodies.Add(rb);
            piece.gameObject.AddComponent<BoxCollider>();
        }
    }
}
