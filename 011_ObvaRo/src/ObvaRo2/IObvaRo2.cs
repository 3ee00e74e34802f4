using ObvaRo.IR;

namespace ObvaRo.ObvaRo2
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IObvaRo2 : IObvaRo
    {
        #region General settings

        /// <summary>
        /// Whether the device blinks when it receives a signal.
        /// </summary>
        bool BlinkOnSignalRx{ get; set; }

        #endregion

        #region Device Level Methods

        /// <summary>
        /// Method for reading EEPROM data from device
        /// </summary>
        /// <param name="location">EEPROM location to read from</param>
        /// <returns>Data stored at requested EEPROM location</returns>
        int ReadEEPROM(int location);

        /// <summary>
        /// Method for writing EEPROM data to device
        /// </summary>
        /// <param name="location">EEPROM location to write to</param>
        /// <param name="value">data to write to EEPROM</param>
        void WriteEEPROM(int location, int value);
        #endregion
    }
}
