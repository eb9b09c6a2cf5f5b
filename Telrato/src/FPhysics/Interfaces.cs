/*
 * Contracts between physics objects and the bullets and water they meet: a bullet exposes its box,
 * velocity and damage and records what it has already hit, and water reports its rectangle and
 * reacts to splashes.
 */
namespace Telrato.FPhysics
{
	using DorneMex;

	public delegate bool BulletAlreadyHitMeFunc(object objectToCheck);

	public delegate void BulletRegisterHitFunc(object objectToCheck);

	public interface ICollidesWithBullet
	{
		/// <summary>
		/// Returns whether the rectangle touches a bullet and hands that bullet out.
		/// </summary>
		bool CollidesWithBullet(DorneMex.RectangleF rect, out IPhysicsBullet bullet);
	}

	public interface ICollidesWithWater
	{
		IPhysicsWater CheckPhysicsWaterCollision(float left, float top, float width, float height);
	}

	public interface IPhysicsBullet
	{
		float Left
		{
			get;
		}

		float Top
		{
			get;
		}

		float Width
		{
			get;
		}

		float Height
		{
			get;
		}

		float VelX
		{
			get;
		}

		float VelY
		{
			get;
		}

		bool AlreadyHitMe(object objectToCheck);

		void RegisterHit(object o);

		float GetDamage();
	}

	public interface IPhysicsWater
	{
		DorneMex.RectangleF Rect
		{
			get;
		}

		void WaveAndSplash(float posX, float posY, float waveStrength, int dripCount, bool blood);
	}
}
