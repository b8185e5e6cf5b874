/*
 * Declares a disposable spectrum source that callers poll for reader state and parse in batches,
 * reporting a parsed count.
 */
using System;
using System.Collections.Generic;
using Utils = MSAmanda.Utils;

namespace MSAmanda.CommandLine
{
    internal interface IParserInput : IDisposable
    {
        Dictionary<int, string> SpectTitleMap { get; }

        bool ReaderIsActiveAndNotEOF();

        List<Utils.Spectrum> ParseNextSpectra(int numberOfSpectraToRead, out int nrOfParsed);
    }
}
