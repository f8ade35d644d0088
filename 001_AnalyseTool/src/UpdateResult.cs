/*
 * Holds a success, cancellation or error outcome together with a ZIP path and an extraction
 * directory.
 */
using System;

namespace AnalyseTool
{
    public sealed class UpdateResult
    {
        public bool Success { get; set; }
        public bool Canceled { get; set; }
        public Exception Error { get; set; }
        public string ZipPath { get; set; }
        public string ExtractDir { get; set; }
    }
}
