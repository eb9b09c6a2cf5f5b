/*
 * A serializable range for random floats: a minimum plus a random span, with a posNeg flag.
 * Setting any of the three through its property marks the value active, while default(RandomValue)
 * stays inactive until a property is assigned. The constructors always mark it active.
 */
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using DorneMex;

namespace Telrato
{
    [XmlRootAttribute("randomValue")]
    public struct RandomValue
    {
        [XmlIgnore]
        public bool active;
        public float min_;
        public float random_;
        public bool posNeg_;

        public float min
        {
            get { return this.min_; }
            set
            {
                this.min_ = value;
                this.active = true;
            }
        }
        public float random
        {
            get { return this.random_; }
            set
            {
                this.random_ = value;
                this.active = true;
            }
        }
        [XmlAttribute]
        public bool posNeg
        {
            get { return this.posNeg_; }
            set
            {
                this.posNeg_ = value;
                this.active = true;
            }
        }

        public RandomValue(float min) : this(min, 0) { }
        public RandomValue(float min, float random)
        {
            this.min_ = min;
            this.random_ = random;
            this.posNeg_ = false;

            this.active = true;
        }

        public float GetValue()
        {
            // Passes min and min + random, together with posNeg, to FRandom.RndFloat. For example,
            // min 2 and random 3 give the bounds 2 and 5.
            return FRandom.RndFloat(this.min, this.min + this.random, this.posNeg);
        }

        public static RandomValue FromNode(XElement element)
        {
            // The element must be named randomValue to match the XmlRoot attribute, or Deserialize
            // throws.
            XmlSerializer serializer = new XmlSerializer(typeof(RandomValue));
            
            return (RandomValue)serializer.Deserialize(element.CreateReader());
        }
    }
}
