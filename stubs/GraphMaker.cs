// Stand-in for the Graph Maker chart library (WMG_Series, WMG_Pie_Graph), plain: a series keeps its point values and a pie its slices'
// values (the record the host and tests read); nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class WMG_Series : MonoBehaviour
{
    /// <summary>The series' points (x, y); the host sets the x values as the inspector would.</summary>
    public List<Vector2> pointValues = new List<Vector2>();

    public void SetValue(int index, Vector2 value)
    {
        while (pointValues.Count <= index) pointValues.Add(Vector2.zero);
        pointValues[index] = value;
    }
}

/// <summary>A pie chart: it keeps the slices' values it is given.</summary>
public class WMG_Pie_Graph : MonoBehaviour
{
    public List<float> sliceValues = new List<float>();
}
