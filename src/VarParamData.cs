/*
 * Stores named values of several types in one dictionary and returns typed values, or a default
 * when a name is missing.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class VarParamData  {
    /// <summary>
    /// Values are boxed as object under one shared key space, so setting a name with a different
    /// type replaces the earlier value.
    /// </summary>
    private Dictionary<string, System.Object> varMap = new Dictionary<string, System.Object>();

    public void SetColor(string propertyName,Color color )
    {
        if (!varMap.ContainsKey(propertyName))
        {
            varMap.Add(propertyName,color);
        }
        else
        {
            varMap[propertyName] = color;
        }
    }

    public Color GetColor(string propertyName)
    {
        if (varMap.ContainsKey(propertyName))
        {
            // A direct cast: if the name holds a float or an int, this throws
            // InvalidCastException.
            return (Color)varMap[propertyName];
        }
        return Color.black;
    }

    public void SetVector(string propertyName, Vector4 vector)
    {
        if (!varMap.ContainsKey(propertyName))
        {
            varMap.Add(propertyName, vector);
        }
        else
        {
            varMap[propertyName] = vector;
        }
    }

    public Color GetVector(string propertyName)
    {
        if (varMap.ContainsKey(propertyName))
        {
            // The stored Vector4 is returned through Unity's implicit conversion to Color, with x,
            // y, z and w becoming r, g, b and a.
            return (Vector4)varMap[propertyName];
        }
        return Vector4.zero;
    }

    public void SetFloat(string propertyName, float value)
    {
        if (!varMap.ContainsKey(propertyName))
        {
            varMap.Add(propertyName,value);
        }
        else
        {
            varMap[propertyName] = value;
        }
    }

    public float GetFloat(string propertyName)
    {
        if (varMap.ContainsKey(propertyName))
        {
            // Convert accepts any numeric type stored under the name, so an int set with SetInt
            // reads back as a float.
            return Convert.ToSingle(varMap[propertyName]);
        }
        return 0;
    }

    public void SetInt(string propertyName , int value)
    {
        if (!varMap.ContainsKey(propertyName))
        {
            varMap.Add(propertyName, value);
        }
        else
        {
            varMap[propertyName] = value;
        }
    }

    public int GetInt(string propertyName)
    {
        if (varMap.ContainsKey(propertyName))
        {
            // Convert rounds a stored float to the nearest integer, with halves going to even: 3.7
            // gives 4, and 2.5 gives 2.
            return Convert.ToInt32(varMap[propertyName]);
        }
        return 0;
    }
}
