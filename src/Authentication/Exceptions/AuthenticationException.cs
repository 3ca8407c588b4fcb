/*
 * Exception for a rejected authentication that carries a settable AuthenticationErrorCode with the
 * message; the code defaults to None.
 */
using System;
using TelroTo.Modules.Core.Models;

namespace TelroTo.Modules.Core.Authentication.Exceptions
{
    public class AuthenticationException : Exception
    {
        public AuthenticationErrorCode AuthenticationErrorCode { get; set; }

        public AuthenticationException(string message) : base(message)
        {
        }
    }
}
