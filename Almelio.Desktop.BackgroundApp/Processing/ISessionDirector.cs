/*
 * Internal contract exposing a read-only Int64 identifier and an asynchronous Process returning
 * Int32.
 */
using System;
using System.Threading.Tasks;

namespace Almelio.Desktop.BackgroundApp.Processing
{
    internal interface ISessionDirector
    {
        Int64 VsId { get; }
        Task<Int32> Process();
    }
}
