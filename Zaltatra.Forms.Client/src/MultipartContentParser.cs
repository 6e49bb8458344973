/*
 * Splits a multipart body, held in one string, into named parts. The internal parser keeps a
 * forward-only cursor into the string and reads it line by line: it skips to the first boundary
 * line, then for each part reads header lines up to a blank line and data lines up to the next
 * boundary. It records a MultipartContentElement for each part that has a name. Parsing stops at a
 * boundary followed by two dashes or at the end of the string. Parse builds a new parser for each
 * call, so cursor state is never shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// Holds one parsed part. Only code in this assembly can construct it, and its values never
    /// change afterwards.
    /// </summary>
    public sealed class MultipartContentElement
    {
        private string _name;
        private string _filename;
        private string _contentDispositionType;
        private string _contentType;
        private string _contentTransferEncoding;
        private string _data;

        internal MultipartContentElement(string name, string filename, string contentDispositionType, string contentType, string contentTransferEncoding, string data)
        {
            _name = name;
            _filename = filename;
            _contentDispositionType = contentDispositionType;
            _contentType = contentType;
            _contentTransferEncoding = contentTransferEncoding;
            _data = data;
        }

        /// <summary>
        /// A present but empty filename attribute gives string.Empty rather than null, so that part
        /// still counts as a file.
        /// </summary>
        public bool IsFile
        {
            get { return (_filename != null); }
        }

        public string ContentDispositionType
        {
            get { return _contentDispositionType; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string ContentType
        {
            get { return _contentType; }
        }

        public string ContentTransferEncoding
        {
            get { return _contentTransferEncoding; }
        }

        /// <summary>
        /// Null when the part body is empty, never an empty string.
        /// </summary>
        public string DataPayload
        {
            get { return _data; }
        }
    }

    internal sealed class MultipartContentParser
    {
        private string _data;
        private int _length;
        /// <summary>
        /// Index of the next unread character; it only ever moves forward.
        /// </summary>
        private int _pos;
        /// <summary>
        /// Once set, AtEndOfData reports true even if text remains, so anything after the closing
        /// boundary is ignored.
        /// </summary>
        private bool _lastBoundaryFound;

        private string _boundary;

        private string _partName;
        private string _partFilename;
        private string _partContentDispositionType;
        private string _partContentType;
        private string _partContentTransferEncoding;

        private List<MultipartContentElement> _elements = new List<MultipartContentElement>();

        /// <summary>
        /// Set by GetNextLine; a _lineStart of -1 means no line was read.
        /// </summary>
        private int _lineStart = -1;
        private int _lineLength = -1;
        private int _partDataStart = -1;
        /// <summary>
        /// Stays -1 unless a boundary line ended the current part's data.
        /// </summary>
        private int _partDataLength = -1;

        private MultipartContentParser(string data, string boundary)
        {
            _data = data;
            _length = data.Length;
            _boundary = boundary;
        }

        private bool AtEndOfData()
        {
            return (_pos >= _length || _lastBoundaryFound);
        }

        /// <summary>
        /// Returns the next line without its '\n' or a trailing '\r'; a final line with no newline
        /// is still returned. For "ab\r\ncd" from position 0, the first call gives start 0 and
        /// length 2 and moves _pos to 4; the second gives start 4 and length 2 and moves _pos to 6.
        /// It returns false only when nothing is left.
        /// </summary>
        private bool GetNextLine()
        {
            int i = _pos;

            _lineStart = -1;

            while (i < _length)
            {
                if (_data[i] == '\n')
                {
                    _lineStart = _pos;
                    _lineLength = i - _pos;
                    _pos = i + 1;
                    if (_lineLength > 0 && _data[i - 1] == '\r')
                    {
                        _lineLength--;
                    }
                    break;
                }
                else
                {
                    i++;
                    if (i == _length)
                    {
                        _lineStart = _pos;
                        _lineLength = i - _pos;
                        _pos = _length;
                    }
                }
            }

            return (_lineStart >= 0);
        }

        /// <summary>
        /// Searches from pos, ignoring case, for name="...", and returns the text up to the next
        /// quote. It gives null when the attribute or its closing quote is missing, and empty for
        /// "". In `form-data; filename="b"; name="a"` the first hit for "name" falls inside
        /// filename, is skipped, and "a" is returned.
        /// </summary>
        private string ExtractValueFromContentDispositionHeader(string l, int pos, string name)
        {
            string s = name + "=\"";
            int start = CultureInfo.InvariantCulture.CompareInfo.IndexOf(l, s, pos, CompareOptions.IgnoreCase);
            // A match that ends a longer attribute name, such as "name" in "filename", is skipped.
            while (start > 0 && char.IsLetterOrDigit(l[start - 1]))
            {
                start = CultureInfo.InvariantCulture.CompareInfo.IndexOf(l, s, start + 1, CompareOptions.IgnoreCase);
            }
            if (start < 0)
            {
                return null;
            }

            start += s.Length;

            int end = l.IndexOf('"', start);
            if (end < 0)
            {
                return null;
            }

            if (end == start)
            {
                return string.Empty;
            }

            return l.Substring(start, end - start);
        }

        private void ParsePartHeaders()
        {
            // Reset first so header values from the previous part cannot carry over to this one.
            _partName = null;
            _partFilename = null;
            _partContentDispositionType = null;
            _partContentType = null;
            _partContentTransferEncoding = null;

            while (GetNextLine())
            {
                if (_lineLength == 0)
                {
                    // empty line -- done
                    break;
                }

                string h = _data.Substring(_lineStart, _lineLength);
                int c = h.IndexOf(':');

                // Only three header names are recognised; lines without a colon and all other
                // headers are ignored.
                if (c >= 0)
                {
                    string name = h.Substring(0, c);
                    if (name.Equals("Content-Disposition", StringComparison.OrdinalIgnoreCase))
                    {
                        int valueStart = h.IndexOf('=');
                        int dispoStart = h.IndexOf(';');
                        // The type is taken only when a ';' follows the colon and comes before the
                        // first '='. "Content-Disposition: form-data; name=\"x\"" gives
                        // "form-data"; with no '=' at all, valueStart is -1 and the type stays
                        // null.
                        if (dispoStart > 0 && dispoStart < valueStart && dispoStart > c)
                        {
                            _partContentDispositionType = h.Substring(c + 1, dispoStart - c - 1).Trim();
                        }
                        _partName = ExtractValueFromContentDispositionHeader(h, c + 1, "name");
                        _partFilename = ExtractValueFromContentDispositionHeader(h, c + 1, "filename");
                    }
                    else if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        _partContentType = h.Substring(c + 1).Trim();
                    }
                    else if (name.Equals("Content-Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                    {
                        _partContentTransferEncoding = h.Substring(c + 1).Trim();
                    }
                }
            }
        }

        /// <summary>
        /// The line must match the boundary string exactly as given, so any leading dashes must be
        /// part of _boundary. With boundary "--xyz", the line "--xyz" matches, "--xyz--" matches
        /// and marks the end, and "--xyzab" fails the dash check.
        /// </summary>
        private bool AtBoundaryLine()
        {
            int boundaryLen = _boundary.Length;

            if (_lineLength != boundaryLen && _lineLength != boundaryLen + 2)
            {
                return false;
            }

            for (int i = 0; i < boundaryLen; i++)
            {
                if (_data[_lineStart + i] != _boundary[i])
                {
                    return false;
                }
            }

            if (_lineLength == boundaryLen)
            {
                return true;
            }

            if (_data[_lineStart + boundaryLen] != '-' || _data[_lineStart + boundaryLen + 1] != '-')
            {
                return false;
            }

            _lastBoundaryFound = true;
            return true;
        }

        private void ParsePartData()
        {
            // Data starts right after the blank line that ended the headers.
            _partDataStart = _pos;
            _partDataLength = -1;

            while (GetNextLine())
            {
                if (AtBoundaryLine())
                {
                    // The line break before the boundary belongs to the delimiter, so CR and LF
                    // are trimmed off the data end, but never before its start; an empty part
                    // gives length 0.
                    int end = _lineStart - 1;
                    if (end >= _partDataStart && _data[end] == '\n')
                    {
                        end--;
                    }
                    if (end >= _partDataStart && _data[end] == '\r')
                    {
                        end--;
                    }
                    _partDataLength = end - _partDataStart + 1;
                    return;
                }
            }
        }

        /// <summary>
        /// Skips any preamble up to the first boundary line. If none is found, the loop consumes
        /// all lines and AtEndOfData returns true.
        /// </summary>
        private void ParseIntoElementList()
        {
            while (GetNextLine())
            {
                if (AtBoundaryLine())
                {
                    break;
                }
            }

            // This also returns when the first boundary found is already the closing one.
            if (AtEndOfData())
            {
                return; // _boundary not found
            }

            do
            {
                ParsePartHeaders();
                if (AtEndOfData())
                {
                    return; // unexpected eof
                }
                ParsePartData();
                if (_partDataLength == -1)
                {
                    return; // unexpected eof
                }
                // A part without a name attribute is still consumed, but it adds no element.
                if (_partName != null)
                {
                    string data = null;
                    // An empty part gives null data rather than an empty string.
                    if (_partDataStart > 0 && _partDataLength > 0)
                    {
                        data = _data.Substring(_partDataStart, _partDataLength);
                    }
                    _elements.Add(new MultipartContentElement(_partName, _partFilename, _partContentDispositionType,
                                                              _partContentType, _partContentTransferEncoding, data));
                }
            } while (!AtEndOfData());
        }

        internal static IList<MultipartContentElement> Parse(string data, string boundary)
        {
            MultipartContentParser mcp = new MultipartContentParser(data, boundary);
            mcp.ParseIntoElementList();

            // The caller gets a read-only view, so the element list cannot be changed through it.
            return mcp._elements.AsReadOnly();
        }
    }
}
