/*
 * Name and Guid pair; the parameterless constructor leaves both properties at their defaults.
 */
using System;

namespace MSAmanda.CommandLine
{
    class FastaFiles
    {
        public string Name { get; set; }
        public Guid Guid { get; set; }

        public FastaFiles()
        {
        }
    }
}
