/*
 * Wraps a single Report in a class with one public, mutable field.
 */
using SyvoLor;

namespace TelveTia
{
    public class ClientReport
    {
        public Report Report;
    }
}
