/*
 * Declares the callbacks and interfaces particle code uses to test boxes against the level or
 * shelters and to trigger camera shake and rumble, plus enums for movement, rotation, float
 * direction and tile dispersion.
 */
namespace Telrato.FParticles
{
	using DorneMex;
	using System.Xml.Serialization;

	/// <summary>
	/// Boxes are given as left, top, width and height; the result is true on collision.
	/// </summary>
	public delegate bool CollisionCallback(float left, float top, float width, float height);

	public interface ICamShake
	{
		void Shake(float intensity, float duration);
	}

	public interface ICollidesWithLevel
	{
		bool CollidesWithLevel(float posX, float posY, float width, float height);
	}

	public interface ICollidesWithShelter
	{
		bool CollidesWithShelter(float posX, float posY, float width, float height);
	}

	public interface IControllerRumble
	{
		void Rumble(float lowFreqIntensity, float highFreqIntensity, float duration);
	}

	public enum ParticleMovementStyle
	{
		ballistic,
		straight,
		sinFloat,
		floatAway,
		slowDown
	}

	public enum ParticleTorqueBehavior
	{
		none,
		rotateInDirection,
		rotateWithVelX,
		pointInDirection
	}

	public enum SinFloatDirection
	{
		Left,
		Right
	}

	public enum TileDispersion
	{
		None,
		Grass,
		SwampGrass,
		Hollow,
		Crops,
		Snow,
		Ashes,
		Guts,
		BonesOnly
	}
}
