/*
 * Carries the outcome of an ACP OAuth attempt to AuthenticationChanged handlers.
 * BackendDeviceIdProvider, for example, acts only when IsAuthenticated is true.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    public class AcpOAuthEventArgs : EventArgs
    {
        /// <summary>
        /// In the success case Errors is an empty list rather than null, and StatusCode and
        /// ErrorMessagePayload stay null.
        /// </summary>
        public AcpOAuthEventArgs(AcpOAuthToken acpOAuthToken)
        {
            IsAuthenticated = true;
            AcpOAuthToken = acpOAuthToken;
            Errors = new List<Error>();
        }

        public AcpOAuthEventArgs(List<Error> errors) : this(errors, null, null)
        {
        }

        /// <summary>
        /// In the failure case AcpOAuthToken stays null, and Errors is stored exactly as given, so
        /// it may be null.
        /// </summary>
        public AcpOAuthEventArgs(List<Error> errors, string payload, HttpStatusCode? statusCode)
        {
            IsAuthenticated = false;
            Errors = errors;
            ErrorMessagePayload = payload;
            StatusCode = statusCode;
        }

        public HttpStatusCode? StatusCode { get; }
        public string ErrorMessagePayload { get; }
        public bool IsAuthenticated { get; }
        public List<Error> Errors { get; }
        public AcpOAuthToken AcpOAuthToken { get; }
    }
}
