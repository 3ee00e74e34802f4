/*
 * Declares an I2C master contract that writes bytes to an address and reads a byte-counted length.
 */
namespace ObvaRo.ObvaRo3
{
    public interface II2CMaster
    {
        void WriteI2C(byte address, byte[] data);
        byte[] ReadI2C(byte address, byte length);
    }
}
