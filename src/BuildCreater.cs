/*
 * Spawns randomly chosen tree prefabs at fixed spacing along straight stretches and keeps them in
 * PointList so ClearAll can kill their tweens and destroy them. The Dir0 methods lay trees along
 * +x from start toward end.x, and the Dir1 methods lay them along -z toward end.z. The Left and
 * Right versions place trees the same way.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class BuildCreater : MonoBehaviour
{
    /// <summary>
    /// Spacing between trees. The loops integer-divide by it, so a value of zero throws
    /// DivideByZeroException.
    /// </summary>
    public int treedis;

    public List<Transform> PointList = new List<Transform>();

    public List<GameObject> Trees;

    void Awake()
    {
    }


    public void AddPointLeftDir0(Vector3 start, Vector3 end)
    {
        // The span is cast to int before the integer division. For example, start.x 0, end.x 25.7
        // and treedis 5 give 25 / 5 = 5 trees at offsets 0, 5, 10, 15 and 20. A span shorter than
        // treedis, or a negative span, places no trees.
        for (int i = 0; i < (int)(end.x - start.x) / treedis; i++)
        {
            GameObject go = Instantiate(Trees[Random.Range(0, Trees.Count)]);
            go.transform.position = start + Vector3.right * treedis * (i);
            go.transform.SetParent(transform, false);
            go.SetActive(true);
            PointList.Add(go.transform);
        }
    }

    public void AddPointLeftDir1(Vector3 start, Vector3 end)
    {
        for (int i = 0; i < (int)(start.z - end.z) / treedis; i++)
        {
            GameObject go = Instantiate(Trees[Random.Range(0, Trees.Count)]);
            go.transform.position = start + Vector3.back * treedis * (i);
            go.transform.SetParent(transform, false);
            go.SetActive(true);
            PointList.Add(go.transform);
        }

    }

    public void AddPointRightDir0(Vector3 start, Vector3 end)
    {
        for (int i = 0; i < (int)(end.x - start.x) / treedis; i++)
        {
            GameObject go = Instantiate(Trees[Random.Range(0, Trees.Count)]);
            go.transform.position = start + Vector3.right * treedis * (i);
            go.transform.SetParent(transform, false);
            go.SetActive(true);
            PointList.Add(go.transform);
        }
    }

    public void AddPointRightDir1(Vector3 start, Vector3 end)
    {
        for (int i = 0; i < (int)(start.z - end.z) / treedis; i++)
        {
            GameObject go = Instantiate(Trees[Random.Range(0, Trees.Count)]);
            go.transform.position = start + Vector3.back * treedis * (i);
            go.transform.SetParent(transform, false);
            go.SetActive(true);
            PointList.Add(go.transform);
        }
    }

    public void ClearAll()
    {
        foreach (var tree in PointList)
        {
            if (tree != null)
            {
                // Tweens are killed before Destroy so none keeps running on the removed transform.
                tree.transform.DOKill();
                Destroy(tree.gameObject);
            }
        }
        PointList.Clear();
    }
}
