/*
 * Two-component double-precision vector for simulation math, whose operators each return a new
 * instance, with ToV2 and an explicit cast bridging to Unity's float Vector2.
 */
using UnityEngine;


public class Vector2_double
{

    public double x, y;

    public Vector2_double(double _x, double _y) // Constructor
    {
        x = _x;
        y = _y;
    }

    public static double Dot(Vector2_double _v1, Vector2_double _v2)
    {
        return _v1.x * _v2.x + _v1.y * _v2.y;
    }
    
    public double Magnitude()
    {
        return System.Math.Sqrt(x * x + y * y);
    }

    /// <summary>
    /// A zero vector yields NaN components, since both divisions become 0/0.
    /// </summary>
    public Vector2_double Normalized()
    {
        double m = System.Math.Sqrt(x * x + y * y);
        return new Vector2_double(x/m, y/m);
    }

    public static Vector2_double Zero()
    {
        return new Vector2_double(0,0);
    }

    public Vector2 ToV2()
    {
        // Casting to float keeps about seven significant digits, so tiny differences between
        // double values can vanish.
        return new Vector2((float)x, (float)y);
    }

    // Operadores //
    public static Vector2_double operator +(Vector2_double _v1, Vector2_double _v2)
    {
        return new Vector2_double(_v1.x + _v2.x, _v1.y + _v2.y);
    }

    public static Vector2_double operator -(Vector2_double _v1, Vector2_double _v2)
    {
        return new Vector2_double(_v1.x - _v2.x, _v1.y - _v2.y);
    }

    public static Vector2_double operator *(Vector2_double _v, double _a)
    {
        return new Vector2_double(_v.x*_a, _v.y*_a);
    }

    public static Vector2_double operator *(double _a, Vector2_double _v)
    {
        return new Vector2_double(_v.x*_a, _v.y*_a);
    }

    public static Vector2_double operator /(Vector2_double _v, double _a)
    {
        return new Vector2_double(_v.x/_a, _v.y/_a);
    }

    /// <summary>
    /// Explicit, so a float Vector2 becomes this type only through a visible cast.
    /// </summary>
    public static explicit operator Vector2_double(Vector2 _v)
    {
        return new Vector2_double(_v.x, _v.y);
    }

}
