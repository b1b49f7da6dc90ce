/*
 * Stores a parent index, two bar indices, two node indices, an area and a rest length as given,
 * with no logic of its own.
 */
using UnityEngine;


public class BuckledBarProperties
{
    public int parent,bar_1, bar_2;
    public int node_1,node_2;
    public double A, L0;

    public BuckledBarProperties(int _parent, int _bar_1, int _bar_2, int _node_1, int _node_2, double _A, double _L0)
    {
        parent = _parent;
        bar_1 = _bar_1;
        bar_2 = _bar_2;
        node_1 = _node_1;
        node_2 = _node_2;

        A = _A;
        L0 = _L0;
    }
}
