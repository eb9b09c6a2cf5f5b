/*
 * Names the two kinds of emitter, particles and physics objects.
 */
namespace Telrato.FEmitterEffects
{
	public enum EmitterType
	{
		particles,
		physics
	}
}
