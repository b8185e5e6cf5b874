/*
 * Holds one protein read from a FASTA file: identifier, sequence and source file name; only the
 * identifier changes after construction.
 */
namespace MSAmanda.CommandLine
{
    class ProteinDB
    {
        public string Identifier { get; set;  }
        public string Sequence { get; }
        public string DbFilename { get; }

        public ProteinDB(string identifier, string seq, string dbFilename)
        {
            Identifier = identifier;
            Sequence = seq;
            DbFilename = dbFilename;
        }
    }
}
