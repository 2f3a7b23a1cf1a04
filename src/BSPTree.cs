/*
 * Builds a two-dimensional binary space partition over positioned items and answers point queries
 * by walking down it. ConstructSubTree picks an axis with YDiffDecision and splits the items at
 * their mean coordinate on that axis with SplitArray. If one side would be empty it tries the
 * other axis, and each leaf ends up holding one item. Min and Max are widened as leaves are
 * created, so they describe the tree only once construction is done. GetClosestObject and
 * GetClosestNode repeat the same comparisons from Root down to a single leaf, without
 * backtracking.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Generic binary space partition tree. Where BSPNode's only need have a Vector2 position value.
/// </summary>
public class BSPTree<E> where E : NavigationMesh2D.IPositionable
{
    /// <summary>
    /// Interior nodes carry SplitValue and Axis and leave LeafTarget at its default, while leaf
    /// nodes carry only LeafTarget; the queries rely on LeafTarget being null to tell an interior
    /// node from a leaf.
    /// </summary>
    [Serializable]
    public class BSPNode
    {
        public E LeafTarget;
        public float SplitValue;
        public SplitAxis Axis;
        public BSPNode Left;
        public BSPNode Right;

        public BSPNode(E target)
        {
            LeafTarget = target;
        }

        public BSPNode(float split, SplitAxis ax)
        {
            SplitValue = split;
            Axis = ax;
        }
    }

    public enum SplitAxis
    {
        X,
        Y
    }

    public BSPNode Root;
    public Vector2 Min;
    public Vector2 Max;

    public BSPTree() { }

    public BSPTree(E[] nodes)
    {
        // Min starts at 1000 and Max at -1000 on each axis, so each is replaced by the first leaf
        // position below or above it; for example, leaves at x = 2 and x = 7 leave Min.x at 2 and
        // Max.x at 7.
        Min = new Vector2(1000, 1000);
        Max = new Vector2(-1000, -1000);
        Root = ConstructSubTree(nodes);
    }

    /// <summary>
    /// Returns null for a null array, a leaf for a single item, and otherwise an interior node
    /// whose two children are built recursively from the two halves of the split.
    /// </summary>
    public BSPNode ConstructSubTree(E[] nodes)
    {
        if(nodes == null)
        {
            return null;
        }
        if(nodes.Length == 1)
        {
            BSPNode node = new BSPNode(nodes[0]);

            Vector2 position = node.LeafTarget.Position;
            // Update min and max.
            Min.x = position.x < Min.x ? position.x : Min.x;
            Min.y = position.y < Min.y ? position.y : Min.y;
            Max.x = position.x > Max.x ? position.x : Max.x;
            Max.y = position.y > Max.y ? position.y : Max.y;

            return node;
        }

        SplitAxis axis = YDiffDecision(nodes);
        // Example: x values 0, 1 and 5 give a mean of 2, so SplitArray puts 0 and 1 on the left
        // (strictly below 2) and 5 on the right.
        float val = GetAverage(nodes, axis);
        BSPNode root = new BSPNode(val, axis);

        List<E> leftNodes = null;
        List<E> rightNodes = null;
        SplitArray(nodes, axis, val, out leftNodes, out rightNodes);
        // A mean split leaves a side empty only when every coordinate on that axis is equal, so
        // checking both halves here guarantees that the recursive calls below always receive at
        // least one item.
        if (leftNodes.Count == 0 || rightNodes.Count == 0)
        {
            axis = axis == SplitAxis.X ? SplitAxis.Y : SplitAxis.X;
            val = GetAverage(nodes, axis);
            root = new BSPNode(val, axis);
            SplitArray(nodes, axis, val, out leftNodes, out rightNodes);
            if (leftNodes.Count == 0 || rightNodes.Count == 0)
            {
                // Only the position of nodes[0] feeds Min and Max for this collapsed group of
                // points.
                return ConstructSubTree(new E[] { nodes[0] });
            }
        }

        // If every point shares the same coordinate on the chosen axis, the other axis is tried;
        // points that neither axis separates collapse to a single leaf.
        root.Left = ConstructSubTree(leftNodes.ToArray());
        root.Right = ConstructSubTree(rightNodes.ToArray());
        return root;
    }

    public E GetClosestObject(Vector2 pos)
    {
        BSPNode node = Root;
        // Positions strictly greater than SplitValue go right, and equal or smaller ones go left;
        // the returned item belongs to the leaf those comparisons select, and neighbouring cells
        // are not checked.
        while(node.LeafTarget == null)
        {
            switch (node.Axis)
            {
                case SplitAxis.X:
                    node = pos.x > node.SplitValue ? node.Right : node.Left;
                    break;
                default:
                    node = pos.y > node.SplitValue ? node.Right : node.Left;
                    break;
            }
        }
        return node.LeafTarget;
    }

    /// <summary>
    /// Performs the same descent as GetClosestObject but returns the leaf node itself rather than
    /// its item.
    /// </summary>
    public BSPNode GetClosestNode(Vector2 pos)
    {
        BSPNode node = Root;
        while (node.LeafTarget == null)
        {
            switch (node.Axis)
            {
                case SplitAxis.X:
                    node = pos.x > node.SplitValue ? node.Right : node.Left;
                    break;
                default:
                    node = pos.y > node.SplitValue ? node.Right : node.Left;
                    break;
            }
        }
        return node;
    }

    private float GetCenteredMedian(E[] data, SplitAxis axis)
    {
        switch (axis)
        {
            case SplitAxis.X:
                // The index is n/2 + n%2 - 1: for n = 4 it reads indices 1 and 2, and for n = 5 it
                // reads indices 2 and 3, so the result is a middle value only when data is ordered
                // on that axis.
                int indX = data.Length / 2 + data.Length % 2 -1;
                return ((data[indX].Position.x + data[indX + 1].Position.x) / 2);
            default:
                int indY = data.Length / 2 + data.Length % 2 - 1;
                return ((data[indY].Position.y + data[indY + 1].Position.y) / 2);
        }
    }

    /// <summary>
    /// Sums the chosen coordinate and divides by the count; for example, 0, 1 and 5 give 2.
    /// </summary>
    private float GetAverage(E[] data, SplitAxis axis)
    {
        float average = 0;
        for (int i = 0; i < data.Length; ++i)
        {
            switch (axis)
            {
                case SplitAxis.X:
                    average += data[i].Position.x;
                    break;
                default:
                    average += data[i].Position.y;
                    break;
            }
        }
        return average / data.Length;
    }

    private List<E> SortAxisedArray(E[] data, SplitAxis axis)
    {
        // Sorts a copy in ascending order; values that Mathf.Approximately treats as equal compare
        // as 0, and List.Sort is not stable, so their relative order is unspecified.
        List<E> sortedList = new List<E>(data);
        switch (axis)
        {
            case SplitAxis.X:
                sortedList.Sort((fst, snd) =>
                {
                    if (Mathf.Approximately(fst.Position.x, snd.Position.x))
                    {
                        return 0;
                    }
                    if(fst.Position.x > snd.Position.x)
                    {
                        return 1;
                    }
                    return -1;
                });
                break;
            default:
                sortedList.Sort((fst, snd) =>
                {
                    if (Mathf.Approximately(fst.Position.y, snd.Position.y))
                    {
                        return 0;
                    }
                    if (fst.Position.y > snd.Position.y)
                    {
                        return 1;
                    }
                    return -1;
                });
                break;
        }
        return sortedList;
    }

    private void SplitArray(E[] data, SplitAxis axis, float val, out List<E> l1, out List<E> l2)
    {
        // l1 receives coordinates strictly below val and l2 receives everything else, including
        // values equal to val.
        l1 = new List<E>();
        l2 = new List<E>();
        for(int i = 0; i < data.Length; ++i)
        {
            switch(axis)
            {
                case SplitAxis.X:
                    if(data[i].Position.x < val)
                    {
                        l1.Add(data[i]);
                    }
                    else
                    {
                        l2.Add(data[i]);
                    }
                    break;
                case SplitAxis.Y:
                    if (data[i].Position.y < val)
                    {
                        l1.Add(data[i]);
                    }
                    else
                    {
                        l2.Add(data[i]);
                    }
                    break;
            }
        }
        
    }

    /// <summary>
    /// Returns Y whenever the summed absolute deviation of y from its mean exceeds 2.0, whatever
    /// the x spread; for example, y values 0, 1 and 4 have mean 5/3 and deviations summing to about
    /// 4.67, so Y is chosen.
    /// </summary>
    private SplitAxis YDiffDecision(E[] data)
    {
        Vector2 distanceToMean = new Vector2();
        Vector2 mean = new Vector2();
        // Step 1
        for (int i = 0; i < data.Length; ++i)
        {
            mean += data[i].Position;
        }
        mean /= data.Length;

        // Step 2
        for (int i = 0; i < data.Length; ++i)
        {
            distanceToMean.x += Mathf.Abs(data[i].Position.x - mean.x);
            distanceToMean.y += Mathf.Abs(data[i].Position.y - mean.y);
        }
        
        //Step 3
        if(distanceToMean.y > 2.0f)
        {
            return SplitAxis.Y;
        }
        return SplitAxis.X;
    }

    /// <summary>
    /// Picks the axis with the larger summed absolute deviation from the mean, and a tie goes to Y.
    /// </summary>
    private SplitAxis VarianceDecision(E[] data)
    {
        Vector2 distanceToMean = new Vector2();
        Vector2 mean = new Vector2();
        // Step 1
        for (int i = 0; i < data.Length; ++i)
        {
            mean += data[i].Position;
        }
        mean /= data.Length;

        // Step 2
        for (int i = 0; i < data.Length; ++i)
        {
            distanceToMean.x += Mathf.Abs(data[i].Position.x - mean.x);
            distanceToMean.y += Mathf.Abs(data[i].Position.y - mean.y);
        }

        //Step 3
        if (distanceToMean.x > distanceToMean.y)
        {
            return SplitAxis.X;
        }
        return SplitAxis.Y;
    }
}
