using System;
using System.Collections.Generic;
using Xunit;

// ObsalinApi keeps static state (the EAPI flag, the running maxima, the server lists), and the
// stand-ins read the process's environment, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Sets environment variables that the stand-ins read, and puts the old values back when
    /// disposed.
    /// </summary>
    sealed class EnvironmentScope : IDisposable
    {
        private readonly Dictionary<string, string> saved = new Dictionary<string, string>();

        public EnvironmentScope Set(string name, string value)
        {
            if (!saved.ContainsKey(name)) saved[name] = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
            return this;
        }

        public void Dispose()
        {
            foreach (var pair in saved) Environment.SetEnvironmentVariable(pair.Key, pair.Value);
        }
    }
}
