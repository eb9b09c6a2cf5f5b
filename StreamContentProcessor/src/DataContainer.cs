/*
 * Holds a byte array given at construction and exposes it through Data, without copying it.
 */
namespace StreamContentProcessor
{
    public class DataContainer
    {
        byte[] data;

        public DataContainer(byte[] data)
        {
            this.data = data;
        }

        public byte[] Data
        {
            get
            {
                return data;
            }
        }
    }
}
