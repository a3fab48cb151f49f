/*
 * Contract for a resource carrying read-write Version and ServerVersion strings.
 */
using System;

namespace Mobile.Core.ViewModel.Downloads
{
    public interface  ISolvoViaResourceVersion
    {
        string Version { get; set; }

        string ServerVersion { get; set; }
    }
}
