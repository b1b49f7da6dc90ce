using UnityEngine;


/// <summary>
/// Double-precision 2D vector for the simulation. It is a class, so copies share one instance;
/// every operator here returns a new one and leaves its inputs unchanged.
/// </summary>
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
        double res = _v1.x * _v2.x + _v1.y * _v2.y;
        return res;
    }
    
    public double Magnitude()
    {
        double res = System.Math.Sqrt(x * x + y * y);
        return res;
    }

    /// <summary>
    /// A zero-length vector divides by zero here and yields NaN components.
    /// </summary>
    public Vector2_double Normalized()
    {
        double m = System.Math.Sqrt(x * x + y * y);
        Vector2_double _res = new Vector2_double(x/m, y/m);
        return _res;
    }

    public static Vector2_double Zero()
    {
        Vector2_double _res = new Vector2_double(0,0);
        return _res;
    }

    /// <summary>
    /// Converts to Unity's float vector for display, so precision is lost.
    /// </summary>
    public Vector2 ToV2()
    {
        Vector2 _res = new Vector2((float)x, (float)y);
        return _res;
    }

    // Operadores //
    public static Vector2_double operator +(Vector2_double _v1, Vector2_double _v2)
    {
        Vector2_double _res = new Vector2_double(_v1.x + _v2.x, _v1.y + _v2.y);
        return _res;
    }

    public static Vector2_double operator -(Vector2_double _v1, Vector2_double _v2)
    {
        Vector2_double _res = new Vector2_double(_v1.x - _v2.x, _v1.y - _v2.y);
        return _res;
    }

    public static Vector2_double operator *(Vector2_double _v, double _a)
    {
        Vector2_double _res = new Vector2_double(_v.x*_a, _v.y*_a);
        return _res;
    }

    public static Vector2_double operator *(double _a, Vector2_double _v)
    {
        Vector2_double _res = new Vector2_double(_v.x*_a, _v.y*_a);
        return _res;
    }

    public static Vector2_double operator /(Vector2_double _v, double _a)
    {
        Vector2_double _res = new Vector2_double(_v.x/_a, _v.y/_a);
        return _res;
    }

    public static explicit operator Vector2_double(Vector2 _v)
    {
        Vector2_double _res = new Vector2_double(_v.x, _v.y);
        return _res;
    }

}
