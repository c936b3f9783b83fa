/*
 * Signals that the given bytes did not load as a valid PDF document.
 */
using System;

namespace Assets.Converters
{
    public class InvalidPdfDocumentException : ApplicationException
    {
        public InvalidPdfDocumentException()
        {
        }
    }
}
