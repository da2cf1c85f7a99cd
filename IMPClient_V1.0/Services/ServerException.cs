/*
 * Defines an exception type that either carries no message or passes one to Exception.
 */
using System;

namespace IMPClient_V1._0.Services
{
    public class ServerException : Exception
    {
        public ServerException()
        {
        }
        public ServerException(string msg)
          : base(msg)
        {
        }
    }
}
