/*
 * Builds a lookup from text characters to what the display needs for each: a one-byte character
 * code and a five-byte pattern. The code often equals the character's own code ('A' gives 0x41,
 * space gives 0x20) but not always ('@' gives 0xa0, '_' gives 0xc4, '€' gives 0x00). Every entry
 * has exactly five pattern bytes. Only the characters listed are covered, and there is no fallback
 * entry for anything else.
 */
using System.Collections.Generic;

namespace ObvaRo.ObvaRo4 {
    /// <summary>
    /// Holds no state; its one static factory method makes up the whole class, so there is nothing
    /// to construct or initialise before calling it.
    /// </summary>
    public class ObvaRo4_IVCharDictionary
    {
        /// <summary>
        /// This dictionary holds the correspondence between characters and a 5 byte representation of themselves on the display
        /// </summary>
        public static Dictionary<char, KeyValuePair<byte, byte[]>> CreateCharDictionary()
        {
            // Every call returns a new Dictionary with new arrays, so a caller may change its copy
            // without affecting others. The collection initializer calls Add for each entry, so a
            // repeated key throws ArgumentException when this runs. Keys are exact and
            // case-sensitive, so 'a' and 'A' are separate entries. The indexer throws
            // KeyNotFoundException for an absent character, while TryGetValue returns false. The
            // non-ASCII keys ('€', '£', '¦') only become the intended chars if the compiler reads
            // the source file's encoding correctly.
            return new Dictionary<char, KeyValuePair<byte, byte[]>>()
                {
                    {'€', new KeyValuePair<byte, byte[]>(0x00, new byte[] { 0x14, 0x3e, 0x55, 0x41, 0x22 })}, //euro 0
                    {'^', new KeyValuePair<byte, byte[]>(0x1d, new byte[] { 0x04, 0x02, 0x01, 0x02, 0x04 })}, //exchange symbol 29
                    {' ', new KeyValuePair<byte, byte[]>(0x20, new byte[] { 0, 0, 0, 0, 0 })}, //space 32
                    {'!', new KeyValuePair<byte, byte[]>(0x21, new byte[] { 0x00, 0x00, 0x5f, 0x00, 0x00 })}, //exclamation mark 33
                    {'\"', new KeyValuePair<byte, byte[]>(0x22, new byte[] { 0x00, 0x07, 0x00, 0x07, 0x00 })}, //double-quote 34
                    {'#', new KeyValuePair<byte, byte[]>(0x23, new byte[] { 0x14, 0x7f, 0x14, 0x7f, 0x14 })}, //hash 35
                    {'%', new KeyValuePair<byte, byte[]>(0x25, new byte[] { 0x23, 0x13, 0x08, 0x64, 0x62 })}, //percent 37
                    {'&', new KeyValuePair<byte, byte[]>(0x26, new byte[] { 0x36, 0x49, 0x55, 0x22, 0x50 })}, //ampersand 38
                    {'\'', new KeyValuePair<byte, byte[]>(0x27, new byte[] { 0x00, 0x05, 0x03, 0x00, 0x00 })}, //apostrophe 39
                    {'(', new KeyValuePair<byte, byte[]>(0x28, new byte[] { 0x00, 0x1c, 0x22, 0x41, 0x00 })}, //parenthesis 40
                    {')', new KeyValuePair<byte, byte[]>(0x29, new byte[] { 0x00, 0x41, 0x22, 0x1c, 0x00 })}, //parenthesis 41
                    {'*', new KeyValuePair<byte, byte[]>(0x2a, new byte[] { 0x14, 0x08, 0x3e, 0x08, 0x14 })}, //asterisk 42
                    {'+', new KeyValuePair<byte, byte[]>(0x2b, new byte[] { 0x08, 0x08, 0x3e, 0x08, 0x08 })}, //plus 43
                    {',', new KeyValuePair<byte, byte[]>(0x2c, new byte[] { 0x00, 0x50, 0x30, 0x00, 0x00 })}, //comma 44
                    {'-', new KeyValuePair<byte, byte[]>(0x2d, new byte[] { 0x08, 0x08, 0x08, 0x08, 0x08 })}, //minus 45
                    {'.', new KeyValuePair<byte, byte[]>(0x2e, new byte[] { 0x00, 0x60, 0x60, 0x00, 0x00 })}, //period 46
                    {'/', new KeyValuePair<byte, byte[]>(0x2f, new byte[] { 0x20, 0x10, 0x08, 0x04, 0x02 })}, //slash 47
                    {'0', new KeyValuePair<byte, byte[]>(0x30, new byte[] { 0x3e, 0x51, 0x49, 0x45, 0x3e })}, //digits 48
                    {'1', new KeyValuePair<byte, byte[]>(0x31, new byte[] { 0x00, 0x42, 0x7f, 0x40, 0x00 })},
                    {'2', new KeyValuePair<byte, byte[]>(0x32, new byte[] { 0x42, 0x61, 0x51, 0x49, 0x46 })},
                    {'3', new KeyValuePair<byte, byte[]>(0x33, new byte[] { 0x21, 0x41, 0x45, 0x4b, 0x31 })},
                    {'4', new KeyValuePair<byte, byte[]>(0x34, new byte[] { 0x18, 0x14, 0x12, 0x7f, 0x10 })},
                    {'5', new KeyValuePair<byte, byte[]>(0x35, new byte[] { 0x27, 0x45, 0x45, 0x45, 0x39 })},
                    {'6', new KeyValuePair<byte, byte[]>(0x36, new byte[] { 0x3c, 0x4a, 0x49, 0x49, 0x30 })},
                    {'7', new KeyValuePair<byte, byte[]>(0x37, new byte[] { 0x01, 0x71, 0x09, 0x05, 0x03 })},
                    {'8', new KeyValuePair<byte, byte[]>(0x38, new byte[] { 0x36, 0x49, 0x49, 0x49, 0x36 })},
                    {'9', new KeyValuePair<byte, byte[]>(0x39, new byte[] { 0x06, 0x49, 0x49, 0x29, 0x1e })},
                    {':', new KeyValuePair<byte, byte[]>(0x3a, new byte[] { 0x00, 0x36, 0x36, 0x00, 0x00 })}, //colon 58
                    {';', new KeyValuePair<byte, byte[]>(0x3b, new byte[] { 0x00, 0x56, 0x36, 0x00, 0x00 })}, //semicolon 59
                    {'<', new KeyValuePair<byte, byte[]>(0x3c, new byte[] { 0x08, 0x14, 0x22, 0x41, 0x00 })}, //lt 60
                    {'=', new KeyValuePair<byte, byte[]>(0x3d, new byte[] { 0x14, 0x14, 0x14, 0x14, 0x14 })}, //eq 61
                    {'>', new KeyValuePair<byte, byte[]>(0x3e, new byte[] { 0x00, 0x41, 0x22, 0x14, 0x08 })}, //gt 62
                    {'?', new KeyValuePair<byte, byte[]>(0x3f, new byte[] { 0x02, 0x01, 0x51, 0x09, 0x06 })}, //qmark 63
                    {'A', new KeyValuePair<byte, byte[]>(0x41, new byte[] { 0x7e, 0x11, 0x11, 0x11, 0x7e })}, //upper alpha 65
                    {'B', new KeyValuePair<byte, byte[]>(0x42, new byte[] { 0x7f, 0x49, 0x49, 0x49, 0x36 })},
                    {'C', new KeyValuePair<byte, byte[]>(0x43, new byte[] { 0x3e, 0x41, 0x41, 0x41, 0x22 })},
                    {'D', new KeyValuePair<byte, byte[]>(0x44, new byte[] { 0x7f, 0x41, 0x41, 0x22, 0x1c })},
                    {'E', new KeyValuePair<byte, byte[]>(0x45, new byte[] { 0x7f, 0x49, 0x49, 0x49, 0x41 })},
                    {'F', new KeyValuePair<byte, byte[]>(0x46, new byte[] { 0x7f, 0x09, 0x09, 0x09, 0x01 })},
                    {'G', new KeyValuePair<byte, byte[]>(0x47, new byte[] { 0x3e, 0x41, 0x49, 0x49, 0x7a })},
                    {'H', new KeyValuePair<byte, byte[]>(0x48, new byte[] { 0x7f, 0x08, 0x08, 0x08, 0x7f })},
                    {'I', new KeyValuePair<byte, byte[]>(0x49, new byte[] { 0x00, 0x41, 0x7f, 0x41, 0x00 })},
                    {'J', new KeyValuePair<byte, byte[]>(0x4a, new byte[] { 0x20, 0x40, 0x41, 0x3f, 0x01 })},
                    {'K', new KeyValuePair<byte, byte[]>(0x4b, new byte[] { 0x7f, 0x08, 0x14, 0x22, 0x41 })},
                    {'L', new KeyValuePair<byte, byte[]>(0x4c, new byte[] { 0x7f, 0x40, 0x40, 0x40, 0x40 })},
                    {'M', new KeyValuePair<byte, byte[]>(0x4d, new byte[] { 0x7f, 0x02, 0x0c, 0x02, 0x7f })},
                    {'N', new KeyValuePair<byte, byte[]>(0x4e, new byte[] { 0x7f, 0x04, 0x08, 0x10, 0x7f })},
                    {'O', new KeyValuePair<byte, byte[]>(0x4f, new byte[] { 0x3e, 0x41, 0x41, 0x41, 0x3e })},
                    {'P', new KeyValuePair<byte, byte[]>(0x50, new byte[] { 0x7f, 0x09, 0x09, 0x09, 0x06 })},
                    {'Q', new KeyValuePair<byte, byte[]>(0x51, new byte[] { 0x3e, 0x41, 0x51, 0x21, 0x5e })},
                    {'R', new KeyValuePair<byte, byte[]>(0x52, new byte[] { 0x7f, 0x09, 0x19, 0x29, 0x46 })},
                    {'S', new KeyValuePair<byte, byte[]>(0x53, new byte[] { 0x46, 0x49, 0x49, 0x49, 0x31 })},
                    {'T', new KeyValuePair<byte, byte[]>(0x54, new byte[] { 0x01, 0x01, 0x7f, 0x01, 0x01 })},
                    {'U', new KeyValuePair<byte, byte[]>(0x55, new byte[] { 0x3f, 0x40, 0x40, 0x40, 0x3f })},
                    {'V', new KeyValuePair<byte, byte[]>(0x56, new byte[] { 0x1f, 0x20, 0x40, 0x20, 0x1f })},
                    {'W', new KeyValuePair<byte, byte[]>(0x57, new byte[] { 0x3f, 0x40, 0x38, 0x40, 0x3f })},
                    {'X', new KeyValuePair<byte, byte[]>(0x58, new byte[] { 0x63, 0x14, 0x08, 0x14, 0x63 })},
                    {'Y', new KeyValuePair<byte, byte[]>(0x59, new byte[] { 0x07, 0x08, 0x70, 0x08, 0x07 })},
                    {'Z', new KeyValuePair<byte, byte[]>(0x5a, new byte[] { 0x61, 0x59, 0x49, 0x4d, 0x43 })},
                    {'a', new KeyValuePair<byte, byte[]>(0x61, new byte[] { 0x20, 0x54, 0x54, 0x54, 0x78 })}, //lower alpha 97
                    {'b', new KeyValuePair<byte, byte[]>(0x62, new byte[] { 0x7f, 0x48, 0x44, 0x44, 0x38 })},
                    {'c', new KeyValuePair<byte, byte[]>(0x63, new byte[] { 0x38, 0x44, 0x44, 0x44, 0x20 })},
                    {'d', new KeyValuePair<byte, byte[]>(0x64, new byte[] { 0x38, 0x44, 0x44, 0x48, 0x7f })},
                    {'e', new KeyValuePair<byte, byte[]>(0x65, new byte[] { 0x38, 0x54, 0x54, 0x54, 0x18 })},
                    {'f', new KeyValuePair<byte, byte[]>(0x66, new byte[] { 0x08, 0x7e, 0x09, 0x01, 0x02 })},
                    {'g', new KeyValuePair<byte, byte[]>(0x67, new byte[] { 0x0c, 0x52, 0x52, 0x52, 0x3e })},
                    {'h', new KeyValuePair<byte, byte[]>(0x68, new byte[] { 0x7f, 0x08, 0x04, 0x04, 0x78 })},
                    {'i', new KeyValuePair<byte, byte[]>(0x69, new byte[] { 0x00, 0x44, 0x7d, 0x40, 0x00 })},
                    {'j', new KeyValuePair<byte, byte[]>(0x6a, new byte[] { 0x20, 0x40, 0x44, 0x3d, 0x00 })},
                    {'k', new KeyValuePair<byte, byte[]>(0x6b, new byte[] { 0x7f, 0x10, 0x28, 0x44, 0x00 })},
                    {'l', new KeyValuePair<byte, byte[]>(0x6c, new byte[] { 0x00, 0x41, 0x7f, 0x40, 0x00 })},
                    {'m', new KeyValuePair<byte, byte[]>(0x6d, new byte[] { 0x78, 0x04, 0x78, 0x04, 0x78 })},
                    {'n', new KeyValuePair<byte, byte[]>(0x6e, new byte[] { 0x7c, 0x08, 0x04, 0x04, 0x78 })},
                    {'o', new KeyValuePair<byte, byte[]>(0x6f, new byte[] { 0x38, 0x44, 0x44, 0x44, 0x38 })},
                    {'p', new KeyValuePair<byte, byte[]>(0x70, new byte[] { 0x7c, 0x14, 0x14, 0x14, 0x08 })},
                    {'q', new KeyValuePair<byte, byte[]>(0x71, new byte[] { 0x08, 0x14, 0x14, 0x7c, 0x40 })},
                    {'r', new KeyValuePair<byte, byte[]>(0x72, new byte[] { 0x7c, 0x08, 0x04, 0x04, 0x08 })},
                    {'s', new KeyValuePair<byte, byte[]>(0x73, new byte[] { 0x48, 0x54, 0x54, 0x54, 0x20 })},
                    {'t', new KeyValuePair<byte, byte[]>(0x74, new byte[] { 0x04, 0x3f, 0x44, 0x40, 0x20 })},
                    {'u', new KeyValuePair<byte, byte[]>(0x75, new byte[] { 0x3c, 0x40, 0x40, 0x20, 0x7c })},
                    {'v', new KeyValuePair<byte, byte[]>(0x76, new byte[] { 0x1c, 0x20, 0x40, 0x20, 0x1c })},
                    {'w', new KeyValuePair<byte, byte[]>(0x77, new byte[] { 0x3c, 0x40, 0x30, 0x40, 0x3c })},
                    {'x', new KeyValuePair<byte, byte[]>(0x78, new byte[] { 0x44, 0x28, 0x10, 0x28, 0x44 })},
                    {'y', new KeyValuePair<byte, byte[]>(0x79, new byte[] { 0x0c, 0x50, 0x50, 0x50, 0x3c })},
                    {'z', new KeyValuePair<byte, byte[]>(0x7a, new byte[] { 0x44, 0x64, 0x54, 0x4c, 0x44 })},
                    {'@', new KeyValuePair<byte, byte[]>(0xa0, new byte[] { 0x3e, 0x41, 0x59, 0x55, 0x1e })},
                    {'£', new KeyValuePair<byte, byte[]>(0xa1, new byte[] { 0x48, 0x3e, 0x49, 0x41, 0x20 })},
                    {'$', new KeyValuePair<byte, byte[]>(0xa2, new byte[] { 0x24, 0x2a, 0x7f, 0x2a, 0x12 })},
                    {'_', new KeyValuePair<byte, byte[]>(0xc4, new byte[] { 0x40, 0x40, 0x40, 0x40, 0x40 })}, // underscore 196
                    {'~', new KeyValuePair<byte, byte[]>(0xce, new byte[] { 0x04, 0x02, 0x04, 0x08, 0x04 })}, // tilde 206
                    {'|', new KeyValuePair<byte, byte[]>(0xda, new byte[] { 0x7f, 0x00, 0x00, 0x00, 0x00 })}, //chart 218
                    {'[', new KeyValuePair<byte, byte[]>(0xfa, new byte[] { 0x00, 0x7f, 0x41, 0x41, 0x00 })}, //nonstandard 250
                    {'\\', new KeyValuePair<byte, byte[]>(0xfb, new byte[] { 0x02, 0x04, 0x08, 0x10, 0x20 })}, //invalid 251 (close enough to a \?)
                    {']', new KeyValuePair<byte, byte[]>(0xfc, new byte[] { 0x00, 0x41, 0x41, 0x7f, 0x00 })}, //nonstandard 252
                    {'{', new KeyValuePair<byte, byte[]>(0xfd, new byte[] { 0x00, 0x08, 0x36, 0x41, 0x00 })}, //nonstandard 253
                    {'¦', new KeyValuePair<byte, byte[]>(0xfe, new byte[] { 0x00, 0x00, 0x77, 0x00, 0x00 })}, //nonstandard 254
                    {'}', new KeyValuePair<byte, byte[]>(0xff, new byte[] { 0x00, 0x41, 0x36, 0x08, 0x00 })}, //nonstandard 255
                };
        }
    }
}
