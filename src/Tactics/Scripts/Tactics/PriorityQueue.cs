/*
 * Min-priority queue of cells held as two parallel unsorted lists. Enqueue appends to both, and
 * Dequeue scans every entry for the lowest priority.
 */
using System.Collections.Generic;

public class PriorityQueue
{
    private List<CellData> elements = new List<CellData>();
    private List<float> priorities = new List<float>();

    public int Count { get { return elements.Count; } }

    public void Enqueue(CellData node, float priority)
    {
        elements.Add(node);
        priorities.Add(priority);
    }

    /// <summary>
    /// Takes time linear in the queue size; calling it on an empty queue throws from the list
    /// indexer.
    /// </summary>
    public CellData Dequeue()
    {
        int lowestIndex = 0;

        for (int i = 0; i < elements.Count; i++)
        {
            // Strict < lets the earliest enqueued entry win among equal priorities.
            if (priorities[i] < priorities[lowestIndex])
            {
                lowestIndex = i;
            }
        }

        CellData item = elements[lowestIndex];
        elements.RemoveAt(lowestIndex);
        priorities.RemoveAt(lowestIndex);

        return item;
    }

    public void Clear()
    {
        elements.Clear();
        priorities.Clear();
    }
}
