using System.Runtime.InteropServices;

// The key of the Add/Remove Programs entry that Install writes and Uninstall removes.
[assembly: Guid("6f1d2c84-3b7a-4e59-9c1e-8a2d5b47e013")]
