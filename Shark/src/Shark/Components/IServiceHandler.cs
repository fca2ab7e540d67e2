/*
 * Internal handler contract: processes a request into an object, gives a request identifier and a
 * caching time, and reports its data and return types.
 */
using System;
using System.Runtime.CompilerServices;
using Shark.Runtime;

namespace Shark.Components
{
    interface IServiceHandler
    {
        int ComputeIdentifier(IServiceRequestInfo request);

        int DetermineResponseCachingTime(IServiceRequestInfo request, object response);

        object Process(IServiceRequestInfo request);

        Type DataType { get; }

        Type ReturnType { get; }
    }
}
