/*
 * Defines an application exception that carries an ApmErrorType category with its message, so
 * callers can branch on ErrorType instead of parsing text.
 */
namespace Log.Exceptions
{
    public enum ApmErrorType
    {
        NO_HASH_VALUE_AVAILABLE, CANNOT_CONNECT_TO_DB, SELECT_RETURNS_EMPTY_DATA, PASSWORD_GENERATION_FAILURE, INVALID_URL, ACCOUNT_NOT_REACHABLE
    }

    public class ApmException : System.Exception
    {
        private readonly string _message;

        public string Message
        {
            get { return _message; }
        }

        /// <summary>
        /// Set once, by the constructor.
        /// </summary>
        public ApmErrorType ErrorType { get; private set; }

        public ApmException(string message, ApmErrorType errorType) : base(message)
        {
            _message = message;
            ErrorType = errorType;
        }
    }
}
