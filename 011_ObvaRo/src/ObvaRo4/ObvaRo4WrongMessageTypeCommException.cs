using System;


namespace ObvaRo.ObvaRo4 {
    /// <summary>
    /// Adds no members of its own; its type is the only thing that tells a catcher it apart from
    /// its base ObvaRo4CommException.
    /// </summary>
    public class ObvaRo4WrongMessageTypeCommException : ObvaRo4CommException {
        #region Methods

        public ObvaRo4WrongMessageTypeCommException(String message) : base(message) {
        }

        #endregion
    }
}
