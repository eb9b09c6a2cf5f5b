/*
 * A reusable rumble slot. Create loads the intensities and duration from a descriptor, and each
 * Update subtracts the elapsed time until Active turns false.
 */
namespace DorneMex.FControls
{
    public class RumbleEffect
    {
        public bool Active
        {
            // Active turns false once timeLeft reaches zero or below, so a Create with zero or
            // negative duration leaves the slot inactive.
            get { return timeLeft > 0; }
        }
        private float timeLeft = 0;

        public float HighFreqIntensity { get; private set; }
        public float LowFreqIntensity { get; private set; }

        public void Create(RumbleEffectDescriptor descriptor)
        {
            timeLeft = descriptor.Duration;
            HighFreqIntensity = descriptor.HighFreqIntensity;
            LowFreqIntensity = descriptor.LowFreqIntensity;
        }

        public void Update(float timeFactor)
        {
            timeLeft -= timeFactor;
        }
    }
}
