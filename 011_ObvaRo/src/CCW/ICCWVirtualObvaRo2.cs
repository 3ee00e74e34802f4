/*
 * Text interface with Write and Read of strings plus an int ReadBufferCount query.
 */
namespace ObvaRo.CCW {
    public interface ICCWVirtualObvaRo2 {
        void Write(string msg);
        string Read();
        int ReadBufferCount();
    }
}
