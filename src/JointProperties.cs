/*
 * Holds the double-precision state of one joint (position, motion, force, masses, constraint code)
 * with a snapshot of part of that state, so a run can be rewound: SetInitialState records the
 * current values and ResetState restores them.
 */
using UnityEngine;

public class JointProperties
{
    public Vector2_double Position, Velocity, Acceleration;
    public Vector2_double Force;
    public double StructuralMass, Weight, TotalMass;
    public double Radius;
    public int Edit;
    public int Constraint;
    public Vector2_double TRoller;

    // Valores iniciales
    public Vector2_double Position0, Velocity0, Acceleration0;
    public Vector2_double Force0;
    public double Weight0;
    public int Constraint0;

    //Constructor
    public JointProperties(Vector2_double _Position, double _Radius)
    {
        Position = _Position;
        Velocity = Vector2_double.Zero();
        Acceleration = Vector2_double.Zero();
        Force = Vector2_double.Zero();
        StructuralMass = 0;
        Weight = 0;
        TotalMass = 0;
        Radius = _Radius;
        Edit = 0;
        Constraint = 0;
        // Valores iniciales //
        Position0 = Position;
        Velocity0 = Velocity;
        Acceleration0 = Acceleration;
        Force0 = Force;
        Weight0 = Weight;
        Constraint0 = Constraint;
    }

    /// <summary>
    /// Converts the float Vector2 to double components; otherwise it matches the other constructor.
    /// </summary>
    public JointProperties(Vector2 _Position, double _Radius) // Overload para poder inicializar con un Vector2
    {
        Position = new Vector2_double(_Position.x, _Position.y);
        Velocity = Vector2_double.Zero();
        Acceleration = Vector2_double.Zero();
        Force = Vector2_double.Zero();
        StructuralMass = 0;
        Weight = 0;
        TotalMass = 0;
        Radius = _Radius;
        Edit = 0;
        Constraint = 0;
        // Valores iniciales //
        Position0 = Position;
        Velocity0 = Velocity;
        Acceleration0 = Acceleration;
        Force0 = Force;
        Weight0 = Weight;
        Constraint0 = Constraint;
    }

    /// <summary>
    /// Vector2_double is a class, so the snapshot shares objects with the live fields; it stays
    /// intact only while vectors are replaced by operator results, as changing x or y in place
    /// would alter both.
    /// </summary>
    public void SetInitialState()
    {
        Position0 = Position;
        Velocity0 = Velocity;
        Acceleration0 = Acceleration;
        Force0 = Force;
        Weight0 = Weight;
        Constraint0 = Constraint;
    }

    /// <summary>
    /// StructuralMass, TotalMass, Radius, Edit and TRoller are not part of the snapshot and keep
    /// their current values.
    /// </summary>
    public void ResetState()
    {
        Position = Position0;
        Velocity = Velocity0;
        Acceleration = Acceleration0;
        Force = Force0;
        Weight = Weight0;
        Constraint = Constraint0;
    }



}
