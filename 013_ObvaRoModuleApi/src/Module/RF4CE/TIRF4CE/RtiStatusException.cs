/*
 * An exception that carries an RTI status code; neither constructor sets RtiStatusCode, so it
 * stays RTI_SUCCESS (zero) unless the thrower assigns it afterwards.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE
{
    public class RtiStatusException : Exception
    {
        public RtiStatusException(string message) : base(message)
        {
        }

        public RtiStatusException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public RtiStatusReturn.RtiStatusCode RtiStatusCode { get; set; }
    }
}
