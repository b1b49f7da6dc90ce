/*
 * Models one bar between two node indices: it derives stiffness, damping, buckling strain and mass
 * from its material data, and turns a current length into an axial force and a strain color.
 * ComputeForce keeps plastic strain and the broken and buckled flags between calls until
 * ResetState clears them. Resize re-derives everything from a new rest length.
 */
using UnityEngine;

public class BarProperties
{
    public int node_i, node_j;
    public double L0;
    public double A, J, E, rho, sigma_y, e_max;

    public double ep;
    public bool broken, buckled;

    public double K, Pcr, e_cr;
    public double mass;
    public double damping;

    public int Edit;

    public bool active;

    public Color BarColor;

    private int r,g,b;

    //Constructor
    public BarProperties(int _i, int _j, double _L0, double _A, double _J, double _E, double _rho, double _sigma_y, double _e_max, int _edit)
    {
        node_i = _i;
        node_j = _j;

        L0 = _L0;
        A = _A;
        J = _J;
        E = _E;
        rho = _rho;
        sigma_y = _sigma_y;
        e_max = _e_max;
        Edit = _edit;

        active = true;
        ep = 0;
        broken = false;
        buckled = false;
        BarColor = Color.white;
    }

    /// <summary>
    /// Must run before ComputeForce: until ComputePcr sets e_cr it stays 0, so any compression
    /// would count as buckled.
    /// </summary>
    public void ComputeDerivedProperties()
    {
        ComputeK();
        ComputePcr();
        ComputeMass();
    }

    public void Resize(double _L0)
    {
        L0 = _L0;
        ComputeDerivedProperties();
    }

    public void ResetState()
    {
        ep = 0;
        broken = false;
        buckled = false;
        active = true;
        BarColor = Color.white;
    }

    public double ComputeForce(double L)
    {
        if (broken)
        {
            return (0.0);
        }
        double e = (L - L0) / L0; // Strain total
        // Tension fades from white toward red and compression toward blue, each saturating at |e|
        // = 0.02·e_max; e.g. e_max = 0.1 and e = 0.001 give g = 127.
        if (e > 0)
        {
            r = 255;
            g = (int)((255 - 255*(e/(e_max*0.02))));
            if (g < 0){g = 0;}
            b = g;
        
            BarColor = new Color32((byte)r, (byte)g, (byte)b, 255);
            buckled = false;
            active = true;
        }
        else if (e<0)
        {
            b = 255;
            g = (int)((255 + 255*(e/(e_max*0.02))));
            if (g < 0){g = 0;}
            r = g;
            BarColor = new Color32((byte)r, (byte)g, (byte)b, 255);
        }
        else
        {
            BarColor = Color.white;
        }

        // Breaking lasts until ResetState, while buckled clears as soon as the bar is back in
        // tension.
        if (e > e_max)
        {
            broken = true;
            return 0.0;
        }
        else if (e < -e_cr)
        {
            buckled = true;
            return 0.0;
        }

        double e_t = E * (e - ep);         //Tensión

        // Only tensile stress is capped: plastic strain shifts so stress stays at sigma_y; e.g. E
        // = 200, sigma_y = 0.4, ep = 0 and e = 0.003 set ep = 0.001.
        if (e_t > sigma_y)// Yielding
        {
            double eep_max = sigma_y / E;       //Cálculo de la deformación elástica máxima.
            ep = e - eep_max;
            e_t = sigma_y;
        }

        double F = e_t * A; //Tensión * A

        return (F);
    }

    private void ComputeK()
    {
        K = E * A / L0;
        damping = 2 * System.Math.Sqrt(E * rho * A * A); // Amortiguamiento
    }

    private void ComputePcr()
    {
        Pcr = System.Math.PI * System.Math.PI * E * J / (L0 * L0);
        e_cr = Pcr / (A * E);
    }

    private void ComputeMass()
    {
        mass = A * L0 * rho;
    }


}
