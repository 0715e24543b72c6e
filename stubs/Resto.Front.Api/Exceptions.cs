// Stand-in for the exceptions of iikoFront's plug-in API that the SDK catches (Resto.Front.Api.Exceptions, API V8).
using System;

namespace Resto.Front.Api.Exceptions
{
    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string message) : base(message)
        {
        }
    }

    public class EntityAlreadyInUseException : Exception
    {
        public EntityAlreadyInUseException(string message) : base(message)
        {
        }
    }

    public class EntityModifiedException : Exception
    {
        public EntityModifiedException(string message) : base(message)
        {
        }
    }

    public class ConstraintViolationException : Exception
    {
        public ConstraintViolationException(string message) : base(message)
        {
        }
    }

    public class ExternalOperationFailedException : Exception
    {
        public ExternalOperationFailedException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
