/*
 * Lets the library obtain a factory for Hangfire background job clients.
 */
using System;

namespace Mimerex.API.Setting;

public interface IBackgroundJobClientProvider
{
    Func<global::Hangfire.IBackgroundJobClient> GetProvider();
}
