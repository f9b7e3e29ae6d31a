// Stands in for the POS for .NET framework: the exception, event and DirectIO types the service object uses.
using System;

namespace Microsoft.PointOfService
{
    /// <summary>
    /// Derives straight from Exception here. In the library it derives from PosException, so a
    /// catch of PosException does not take this stub's exception.
    /// </summary>
    public class PosControlException : Exception
    {
        public PosControlException(string message, ErrorCode errorCode)
            : this(message, errorCode, 0)
        {
        }

        public PosControlException(string message, ErrorCode errorCode, int errorCodeExtended)
            : base(message)
        {
            ErrorCode = errorCode;
            ErrorCodeExtended = errorCodeExtended;
        }

        public ErrorCode ErrorCode { get; }

        public int ErrorCodeExtended { get; }
    }

    public class DirectIOData
    {
        public DirectIOData(int data, object obj)
        {
            Data = data;
            Object = obj;
        }

        public int Data { get; }

        public object Object { get; }
    }

    public class DirectIOEventArgs : EventArgs
    {
        public DirectIOEventArgs(int eventNumber, int data, object obj)
        {
            EventNumber = eventNumber;
            Data = data;
            Object = obj;
        }

        public int EventNumber { get; }

        public int Data { get; }

        public object Object { get; }
    }

    public class StatusUpdateEventArgs : EventArgs
    {
        public StatusUpdateEventArgs(int status)
        {
            Status = status;
        }

        public int Status { get; }
    }

    public interface ILegacyControlObject
    {
        BinaryConversion BinaryConversion { get; }

        string ControlObjectDescription { get; }

        Version ControlObjectVersion { get; }
    }
}
