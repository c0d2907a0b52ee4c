/*
 * Combines every block into a static batch. Batch builds a root object, then either moves each
 * block under it with faces culled (hard) or hides each block and puts a culled clone under it
 * (soft). The next Update runs StaticBatchingUtility.Combine once. Unbatch destroys the root and
 * reactivates the soft-batched originals.
 */
using System.Collections.Generic;
using UnityEngine;

public class Batcher : MonoBehaviour
{
    public enum GameMode { FFA, Teams }
    public static Batcher me;
    private GameObject root;
    private List<GameObject> inBatch = new List<GameObject>();

    private void Awake()
    {
        me = this;
        enabled = false;
    }

    private void Update()
    {
        StaticBatchingUtility.Combine(me.root);
        enabled = false;
    }

    public static void Batch(bool hardBatch = false)
    {
        // A live root means a batch already exists, so Batch does nothing until Unbatch.
        if (!me || me.root)
        {
            return;
        }
        me.root = new GameObject("root");
        me.root.transform.SetParent(me.transform);
        me.root.transform.position = Vector3.zero;
        me.inBatch.Clear();
        // BlockData is added before cloning so each clone carries its own copy, linked back to its
        // original; the originals' copies are removed afterwards.
        foreach (Block b in Block.list)
        {
            b.gameObject.AddComponent<BlockData>().Init();
        }
        foreach (Block b in Block.list)
        {
            if (hardBatch)
            {
                b.CullFaces();
                b.gameObject.transform.SetParent(me.root.transform, true);
            }
            else
            {
                me.inBatch.Add(b.gameObject);
                GameObject clone = Instantiate(b.gameObject, me.root.transform, true);
                b.gameObject.SetActive(false);
                Block cloneBlock = clone.GetComponent<Block>();
                BlockData cloneBlockData = clone.GetComponent<BlockData>();
                cloneBlockData.copyof = b;
                cloneBlockData.Init();
                cloneBlock.CullFaces();
            }
        }
        foreach (Block b in Block.list)
        {
            Destroy(b.gameObject.GetComponent<BlockData>());
        }
        me.enabled = true;
    }

    public static void Unbatch()
    {
        if (!me || !me.root)
        {
            return;
        }
        Destroy(me.root);
        foreach (GameObject go in me.inBatch)
        {
            go.SetActive(true);
        }
        me.inBatch.Clear();
    }
}
