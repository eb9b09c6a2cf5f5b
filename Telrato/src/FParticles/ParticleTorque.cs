/*
 * Holds a random torque range for particles; GetValue returns a random float from min to min plus
 * random, with posNeg passed to the random helper.
 */
namespace Telrato.FParticles
{
   public struct ParticleTorque
    {	 
        public float min;
        public float random;
		public bool posNeg;
        [System.Xml.Serialization.XmlAttribute]
        public ParticleTorqueBehavior style;
        public bool randomInitialRotation;

        public float GetValue()
        {
            return DorneMex.FRandom.RndFloat(min, min + random, posNeg);
        }
    }
}
