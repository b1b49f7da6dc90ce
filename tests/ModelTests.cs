/*
 * Checks the bar and joint models directly, without a scene: derived stiffness, buckling load and
 * mass, tension capped at yield with plastic strain kept, breaking and buckling states, and joint
 * snapshot restore.
 */
using System;
using Xunit;

public class ModelTests
{
	// A 1 m bar of 1e-3 m2: E = 7e10, rho = 2700, sigma_y = 1.5e8, e_max = 0.1.
	static BarProperties Bar()
	{
		BarProperties bar = new BarProperties(0, 1, 1.0, 1e-3, 1e-6, 7e10, 2700, 1.5e8, 0.1, 0);
		bar.ComputeDerivedProperties();
		return bar;
	}

	[Fact]
	public void DerivedValuesFollowTheSection()
	{
		BarProperties bar = Bar();
		// K is 7e10 × 1e-3 / 1 = 7e7, and mass is 2700 × 1e-3 × 1 = 2.7.
		Assert.Equal(7e7, bar.K, 6);
		Assert.Equal(Math.PI * Math.PI * 7e10 * 1e-6, bar.Pcr, 6);
		Assert.Equal(bar.Pcr / (1e-3 * 7e10), bar.e_cr, 12);
		Assert.Equal(2.7, bar.mass, 9);
		// Doubling the length halves K to 3.5e7 and doubles the mass to 5.4.
		bar.Resize(2.0);
		Assert.Equal(3.5e7, bar.K, 6);
		Assert.Equal(5.4, bar.mass, 9);
	}

	[Fact]
	public void TensionIsCappedAtYieldAndKeepsThePlasticStrain()
	{
		BarProperties bar = Bar();
		Assert.Equal(7e10 * 0.001 * 1e-3, bar.ComputeForce(1.001), 3);
		// At 1% strain the elastic stress of 7e8 exceeds yield, so the force is 1.5e8 × 1e-3 and
		// the plastic strain is 0.01 − 0.00214 ≈ 0.00786.
		Assert.Equal(1.5e8 * 1e-3, bar.ComputeForce(1.01), 3);
		Assert.Equal(0.01 - 1.5e8 / 7e10, bar.ep, 12);
		// Back at the rest length the plastic strain leaves the bar in compression.
		Assert.True(bar.ComputeForce(1.0) < 0);
		bar.ResetState();
		Assert.Equal(0, bar.ep);
		Assert.Equal(0, bar.ComputeForce(1.0));
	}

	[Fact]
	public void BreakingLastsUntilResetAndBucklingUntilTension()
	{
		BarProperties bar = Bar();
		// Strain 0.11 exceeds 0.1, so the bar breaks and carries no force, even at small strain,
		// until reset.
		Assert.Equal(0, bar.ComputeForce(1.11));
		Assert.True(bar.broken);
		Assert.Equal(0, bar.ComputeForce(1.001));
		bar.ResetState();
		Assert.False(bar.broken);
		Assert.True(bar.ComputeForce(1.001) > 0);

		// Compression of twice e_cr buckles the bar to zero force; at half e_cr it still pushes
		// but stays buckled until stretched.
		double buckle = 1.0 - 2 * bar.e_cr;
		Assert.Equal(0, bar.ComputeForce(buckle));
		Assert.True(bar.buckled);
		Assert.True(bar.ComputeForce(1.0 - bar.e_cr / 2) < 0);
		Assert.True(bar.buckled);
		bar.ComputeForce(1.001);
		Assert.False(bar.buckled);
	}

	[Fact]
	public void JointResetReturnsToTheLastSnapshot()
	{
		JointProperties joint = new JointProperties(new Vector2_double(1, 2), 0.1);
		joint.Weight = 50;
		joint.Constraint = 1;
		// Reset restores position, weight and constraint from this snapshot and zeroes velocity,
		// but TotalMass keeps its later value of 7.
		joint.SetInitialState();
		joint.Position = new Vector2_double(3, 4);
		joint.Velocity = new Vector2_double(5, 6);
		joint.Weight = 0;
		joint.Constraint = 2;
		joint.TotalMass = 7;
		joint.ResetState();
		Assert.Equal(1, joint.Position.x);
		Assert.Equal(2, joint.Position.y);
		Assert.Equal(0, joint.Velocity.Magnitude());
		Assert.Equal(50, joint.Weight);
		Assert.Equal(1, joint.Constraint);
		Assert.Equal(7, joint.TotalMass);
	}
}
