/*
 * Exception raised for malformed SELECT text, carrying a message and, optionally, an inner
 * exception.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.ado.sql
    {
    class SqlParserException : ApplicationException
        {
        public SqlParserException(string message, Exception innerException) : base(message, innerException)
            {
            }

        public SqlParserException(string message) : base(message)
            {
            }

        public SqlParserException()
            {
            }
        }
    }
