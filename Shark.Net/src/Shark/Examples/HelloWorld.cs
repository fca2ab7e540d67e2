/*
 * Answers a string request with a greeting built from the trimmed text, or a fixed reply when the
 * text is null or empty.
 */
using System;

using Shark;
using Shark.Components;
using Shark.Net;
using Shark.Runtime;

namespace Shark.Examples
{
    [Service]
    public class HelloWorld : NetworkServiceHandler<String, String>
    {
        protected override Int32 ComputeIdentifier(NetworkServiceRequestInfo<String> request)
        {
            // Null data gets identifier 0; otherwise equal strings share their hash code.
            return request.Data == null ? 0 : request.Data.GetHashCode();
        }

        protected override String Process(NetworkServiceRequestInfo<String> request)
        {
            // For example, " Bob " gives "Hello Bob!".
            return String.IsNullOrEmpty(request.Data) ? "Hello stranger!" : "Hello " + request.Data.Trim() + "!";
        }
    }
}
