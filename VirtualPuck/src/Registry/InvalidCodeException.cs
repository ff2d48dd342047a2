/*
 * Thrown when the registry does not resolve a code. Code holds the rejected value, and no message
 * text is set.
 */
using System;
namespace VirtualPuck.Registry {
    public class InvalidCodeException : ApplicationException {
        private readonly string code;

        public InvalidCodeException(string code) {
            this.code = code;
        }

        public string Code {
            get { return code; }
        }
    }
}
