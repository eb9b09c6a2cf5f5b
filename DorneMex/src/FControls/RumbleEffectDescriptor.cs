/*
 * An immutable set of rumble parameters: two motor intensities and a duration, which
 * RumbleEffect.Create copies into a slot.
 */
namespace DorneMex.FControls
{
    public class RumbleEffectDescriptor
    {
        public float Duration { get; private set; }
        public float LowFreqIntensity { get; private set; }
        public float HighFreqIntensity { get; private set; }

        /// <summary>
        /// The argument order is low, high, duration, which differs from the property order.
        /// </summary>
        public RumbleEffectDescriptor(float lowFreqIntensity, float highFreqIntensity, float duration)
        {
            Duration = duration;
            LowFreqIntensity = lowFreqIntensity;
            HighFreqIntensity = highFreqIntensity;
        }
    }
}
