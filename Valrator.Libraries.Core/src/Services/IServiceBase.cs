/*
 * Services are disposable and report whether they have been disposed.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Valrator.Libraries.Core.Services
{
    public interface IServiceBase: IDisposable
    {
	    bool IsDisposed { get; }
    }
}
